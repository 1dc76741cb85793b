/*
 * Builds dialog boxes through one shared UIBuilder. SpawnDefaultFrame has to run first: it creates
 * the master frame at DialogBoxHandler's spawn location, adds background, shadow and border, and
 * returns the frame inactive. The Spawn methods that follow work on the builder's state from that
 * call. Each creates a new content frame through AddContentFrame unless a frameOverride is passed,
 * which lets several elements share one frame. Buttons added with closeUIBuilderFrame destroy the
 * current master frame and clear DialogBoxManager's running flag.
 */
using System;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using MyBox;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using System.Text;
using ServicesAndManagers;

public static class DialogBoxBuilder
{
	/// <summary>
	/// Static, so its state, including the current master frame, is shared by every call in this
	/// class.
	/// </summary>
	public static UIBuilder uiBuilder = new UIBuilder();

	public static UIBuilderFrame SpawnDefaultFrame(int width)
	{
		var spawnedComponent = uiBuilder.SpawnMasterFrame(DialogBoxHandler.Instance.dialogBoxConfirmationSpawnLocation, 0, 0, width);
		
		uiBuilder.AddBackgroundFrame();
		uiBuilder.AddShadow(null, 0.9f);
		uiBuilder.AddBorderFrame(ColorStyleNames.BACKGROUND);
		
		// The frame is returned hidden; nothing here shows it.
		spawnedComponent.gameObject.SetActive(false);
        
		return spawnedComponent.GetComponent<UIBuilderFrame>();
	}

	public static UIBuilderFrame SpawnHeader(string headerText, UIBuilderFrame frameOverride = null)
	{
		UIBuilderFrame contentFrame;

		if (frameOverride == null)
		{
			contentFrame = uiBuilder.AddContentFrame();
		}
		else
		{
			contentFrame = frameOverride;
		}
		
		// Header text goes through AddText at size L, while SpawnTitle uses AddTitle.
		uiBuilder.AddText(contentFrame, headerText, TextBaseType.L, ColorStyleNames.TEXTNORMAL);
		contentFrame.GetLayoutGroup().childAlignment = TextAnchor.UpperLeft;

		return contentFrame;
	}

	public static UIBuilderFrame SpawnTitle(string titleText, UIBuilderFrame frameOverride = null)
	{
		UIBuilderFrame contentFrame;

		if (frameOverride == null)
		{
			contentFrame = uiBuilder.AddContentFrame();
		}
		else
		{
			contentFrame = frameOverride;
		}
		
		contentFrame.GetLayoutGroup().childAlignment = TextAnchor.UpperLeft;
		
		uiBuilder.AddTitle(contentFrame, titleText, TextTitleType.L, ColorStyleNames.TEXTNORMAL);

		return contentFrame;
	}

	public static UIBuilderFrame SpawnText(string text, TextBaseType textSize = TextBaseType.S, UIBuilderFrame frameOverride = null)
	{
		UIBuilderFrame contentFrame;
		
		if (frameOverride == null)
		{
			contentFrame = uiBuilder.AddContentFrame();
		}
		else
		{
			contentFrame = frameOverride;
		}

		contentFrame.GetLayoutGroup().childAlignment = TextAnchor.UpperLeft;
		
		uiBuilder.AddText(contentFrame, text, textSize, ColorStyleNames.TEXTNORMAL);

		return contentFrame;
	} 

	public static UIBuilderFrame SpawnText(List<string> elements, int indentPercent = 5, bool numbered = true, UIBuilderFrame frameOverride = null)
	{
		// A null or empty list creates no frame and returns null.
		if (elements.IsNullOrEmpty())
		{
			return null;
		}
		
		StringBuilder sb = new StringBuilder();
		
		for(var i = 0; i < elements.Count; i++) 
		{
			// Blank entries become an empty line but still use up a number, because numbering
			// follows the list index.
			if (elements[i].IsNullOrEmpty())
			{
				sb.Append("\n");
				continue;
			}
			if (numbered)
			{
				// Example: a, empty, b with the defaults gives "1. <indent=5%>a</indent> " plus a
				// newline, then a bare newline, then "3. <indent=5%>b</indent> " plus a newline.
				// The indent tag is TextMeshPro rich text.
				sb.Append((i+1) + String.Format(". <indent={0}%>", indentPercent) + elements[i] +"</indent> \n");
			}
			else
			{
				sb.Append(String.Format("• <indent={0}%>", indentPercent) + elements[i] + "</indent> \n");
			}
		}

		// The whole list is rendered as one text element at size XS.
		return SpawnText(sb.ToString(), TextBaseType.XS, frameOverride);
	}

	public static UIBuilderFrame SpawnText(string text, UIBuilderFrame frameOverride) { return SpawnText(text, TextBaseType.S, frameOverride); }

	public static UIBuilderFrame SpawnText(string text, TextBaseType textSize) { return SpawnText(text, textSize, null); }

	public static UIBuilderFrame SpawnText(string text) { return SpawnText(text, TextBaseType.S, null); }
	
	public static UIBuilderFrame SpawnImage(Sprite sprite, UIBuilderFrame frameOverride = null)
	{
		UIBuilderFrame contentFrame;
		
		if (frameOverride == null)
		{
			contentFrame = uiBuilder.AddContentFrame();
		}
		else
		{
			contentFrame = frameOverride;
		}

		uiBuilder.AddImage(contentFrame, sprite);

		return contentFrame;
	}
	
	public static TMPro.TMP_InputField SpawnInputField(string defaultInput = "", UIBuilderFrame frameOverride = null)
	{
		UIBuilderFrame contentFrame;
		if (frameOverride == null)
		{
			contentFrame = uiBuilder.AddContentFrame();
		}
		else
		{
			contentFrame = frameOverride;
		}

		// Returns the input field itself, not its frame.
		return uiBuilder.AddInputField(contentFrame, defaultInput);
	}
	
	public static UIBuilderFrame SpawnSpacer(int spacerSize = 0)
	{
		return uiBuilder.AddSpacerFrame(spacerSize);
	}

	public static UIBuilderFrame SpawnCheckBox(Action<bool> toggleAction, LocalizedString textOn, LocalizedString textOff, bool textLeft = false)
	{
		var buttonFrame = uiBuilder.SpawnSubFrame(UIBuilderLayoutGroup.Horizontal, "SubFrame");

		// The null-conditional call allows a null toggleAction to be passed.
		uiBuilder.AddCheckBox(buttonFrame, textOn, textOff, textLeft).AddToToggleButtonDelegate((state) => toggleAction?.Invoke(state));
		
		return buttonFrame;
	}
	
	public static UIBuilderFrame SpawnButtonFrame()
	{
		return uiBuilder.AddButtonFrame(TextAnchor.MiddleRight);
	}
	
	public static UIBuilderFrame SpawnLinkButtonFrame()
	{
		return uiBuilder.AddButtonLink(TextAnchor.MiddleLeft);
	}
	
	/// <summary>
	/// Adds a scroll frame and returns the content frame gameobject as well as the scrollrect.
	/// </summary>
	/// <param name="height"></param>
	/// <returns></returns>
	public static (UIBuilderFrame, ScrollRect) SpawnScrollFrame(int height)
	{
		var spawnedData = uiBuilder.AddScrollFrame(uiBuilder.GetCurrentMasterFrame(), height);
		spawnedData.Item1.SetContentSizeFitterState(true);
		return (spawnedData.Item1, spawnedData.Item2);
	}

	public static List<Button> AddButtons(List<ButtonInfo> buttonInfos, UIBuilderFrame frameOverride = null)
	{
		UIBuilderFrame buttonHolder;
		
		if (frameOverride == null)
		{
			buttonHolder = SpawnButtonFrame();
		}
		else
		{
			buttonHolder = frameOverride;
		}

		List<Button> createdButtons = new List<Button>();
		
		foreach (var v in buttonInfos)
		{
			var spawnedButton = v.CreateButton(buttonHolder.transform);
			
			if (v.closeUIBuilderFrame)
			{
				// Destroys whichever master frame is current when AddButtons runs, as captured at
				// that moment.
				AddDestroyActionToButton(spawnedButton, uiBuilder.GetCurrentMasterTransform().gameObject);
			}
			
			createdButtons.Add(spawnedButton);
		}

		return createdButtons;
	}

	public static Button AddButtonActive(UIBuilderFrame buttonFrame, string buttonString, System.Action action = null)
	{
		var spawnedButton = uiBuilder.AddButtonActive(buttonFrame, buttonString);
		// Without an action, the button is returned with no click listener added here.
		if(action != null)
			spawnedButton.onClick.AddListener(() => action.Invoke());
		return spawnedButton;
	}

	public static Button AddButtonText(UIBuilderFrame buttonFrame, string buttonString, System.Action action = null)
	{
		var spawnedButton = uiBuilder.AddButtonText(buttonFrame, buttonString);
		if(action != null)
			spawnedButton.onClick.AddListener(() => action.Invoke());

		return spawnedButton;
	}
	
	public static void AddDestroyActionToButton(Button button, GameObject destroyObj)
    {
        button.onClick.AddListener(() =>
        {
	        // The running flag is cleared before the frame is destroyed.
	        DialogBoxManager.Instance.SetDialogBoxRunningBool(false);
	        GameObject.Destroy(destroyObj);
        });
    }
}
