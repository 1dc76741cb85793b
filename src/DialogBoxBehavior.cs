/*
 * Drives one dialog instance whose behaviour is chosen by the serialized DialogType. A
 * notification counts dialogTime down and then destroys itself, while the other types map Enter
 * and Escape to the Yes button, the No button or closing. Setters fill optional text and localized
 * button fields and log through ErrorInformer when a field is not assigned. For WarningUserAsk,
 * clicking Yes passes the checkbox state to every action registered with AddCheckBoxAction.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using QuavaVex.Services;
using UnityEngine.Localization.Components;

public class DialogBoxBehavior : MonoBehaviour
{
	[SerializeField] float dialogTime;
	[SerializeField] DialogType DialogType;

	[SerializeField] Text dialogText;
	
	[SerializeField] Text titleText;
	[SerializeField] Text subtitleText;
	
	[SerializeField] Text dialogTitle;
	//Buttons
	[SerializeField] LocalizeStringEvent ButtonOkText;
	[SerializeField] LocalizeStringEvent ButtonCancelText;
	[SerializeField] TMP_InputField inputField;
	[SerializeField] Button userAskButtonYes;

	[SerializeField] Button userAskButtonNo;
	
	[SerializeField] ToggleButtonHandler userAskCheckBox;

	/// <summary>
	/// The list is read when Yes is clicked, so actions added after Start still run.
	/// </summary>
	List<System.Action<bool>> checkBoxActions = new List<System.Action<bool>>();
	


	void Start()
	{
		switch (DialogType)
		{
			case DialogType.EnterText:
				// Focuses the field so the user can type without clicking it first.
				inputField.ActivateInputField();
				break;
			
			case DialogType.WarningUserAsk:
				//Set button YES input
				userAskButtonYes.onClick.AddListener(() =>
				{
					ActionUtil.RunActionListWithArguments(checkBoxActions, userAskCheckBox.GetButtonState());
				});
				break;

			case DialogType.Notification:
			case DialogType.Confirmation:
			case DialogType.UserAsk:
				break;
		}
	}

	void Update()
	{
		switch (DialogType)
		{
			case DialogType.Notification:
				NotificationUpdateStep();
				break;
			
			case DialogType.Confirmation:
				// Confirmation reacts to Enter only; Escape does nothing here.
				if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
				{
					userAskButtonYes.onClick.Invoke();
				}
				break;
			
			case DialogType.UserAsk:
				// Escape destroys the dialog without clicking No, so No-button listeners do not
				// run.
				if (Keyboard.current.escapeKey.wasPressedThisFrame)
				{
					CloseDialog();
				}

				if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
				{
					userAskButtonYes.onClick.Invoke();
				}
				break;
			
			case DialogType.EnterText:
				if (Keyboard.current.escapeKey.wasPressedThisFrame)
				{
					CloseDialog();
				}

				if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
				{
					userAskButtonYes.onClick.Invoke();
				}
				break;

			case DialogType.WarningUserAsk:
				if (Keyboard.current.escapeKey.wasPressedThisFrame)
				{
					// Here Escape clicks No instead, so its listeners run; Enter is not handled
					// for this type.
					userAskButtonNo.onClick.Invoke();
				}
				break;
		}
	}

	public void CloseDialog()
	{
		Destroy(gameObject);
	}

	void NotificationUpdateStep()
	{
		// Counts down in scaled frame time. With dialogTime 2 at 60 frames per second, the dialog
		// closes after about 120 frames; a value of 0 or less closes it on the first Update.
		if (dialogTime > 0)
		{
			dialogTime -= Time.deltaTime;
		}
		else
		{
			CloseDialog();
		}
	}

	public void SetDialogText(string text)
	{
		if (dialogText != null)
		{
			dialogText.text = text;
		}
		else
		{
			ErrorInformer.AddErrorMessage("Dialog text is null. Are you sure this dialog supports dialog Text?");
		}
	}
	
	public void SetTitleText(string text)
	{
		if (titleText != null)
		{
			titleText.text = text;
		}
		else
		{
			ErrorInformer.AddErrorMessage("Title text is null. Are you sure this dialog supports a title Text?");
		}
	}
	
	public void SetSubTitleText(string text)
	{
		if (subtitleText != null)
		{
			subtitleText.text = text;
		}
		else
		{
			ErrorInformer.AddErrorMessage("Title text is null. Are you sure this dialog supports a title Text?");
		}
	}
	
	public void SetDialogTitleText(string text)
	{
		if (dialogTitle != null)
		{
			dialogTitle.text = text;
		}
		else
		{
			ErrorInformer.AddErrorMessage("Title text is null. Are you sure this dialog supports a title Text?");
		}
	}

	public void SetButtonOKText(LocalizedString text)
	{
		if(ButtonOkText != null)
		{
			ButtonOkText.StringReference = text;
			// RefreshString makes the component update its shown text for the new reference.
			ButtonOkText.RefreshString();
		}
		else
		{
			ErrorInformer.AddErrorMessage("Button text is null. Are you sure this dialog supports a button Text?");
		}
	}
	
	public void SetButtonCancelText(LocalizedString text)
	{
		if(ButtonCancelText != null)
		{
			ButtonCancelText.StringReference = text;
			ButtonCancelText.RefreshString();
		}
		else
		{
			ErrorInformer.AddErrorMessage("Button text is null. Are you sure this dialog supports a button Text?");
		}
	}

	public void SetDialogTime(float seconds)
	{
		// Only read by Notification dialogs.
		dialogTime = seconds;
	}

	public TMP_InputField GetInputField()
	{
		return inputField;
	}

	public Button GetUserAskButtonYes() { return userAskButtonYes; }

	public Button GetUserAskButtonNo()
	{
		return userAskButtonNo;
	}

	public void OnDestroyButtonClick()
	{
		// Entry point for a UI button that closes the dialog.
		CloseDialog();
	}

	public void AddCheckBoxAction(System.Action<bool> action)
	{
		checkBoxActions.Add(action);
	}
}
