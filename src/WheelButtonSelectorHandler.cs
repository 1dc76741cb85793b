using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using UnityEngine;

/// <summary>
/// The wheel picture of the button configuration panel with its selectors. Selected controls are
/// always of one type: clicking a control of another type starts a new selection. Listeners get
/// the selected type, NONE when nothing is selected.
/// </summary>
public class WheelButtonSelectorHandler : MonoBehaviour
{
    private List<SelectorButtonHandler> selectorButtons;
    /// <summary>
    /// Found when first read: the picture may sit under a closed screen, where Awake has not run yet.
    /// </summary>
    public List<SelectorButtonHandler> SelectorButtons => selectorButtons ??= GetComponentsInChildren<SelectorButtonHandler>(true).ToList();
    public List<SelectorButtonHandler> SelectorButtonsSelected { get; } = new List<SelectorButtonHandler>();

    private readonly List<Action<WheelButtonType>> groupSelectionActions = new List<Action<WheelButtonType>>();

    private void Awake()
    {
        foreach (SelectorButtonHandler selector in SelectorButtons)
        {
            selector.ClickedEvent += OnSelectorClicked;
        }
    }

    public void AddGroupSelectionAction(Action<WheelButtonType> action)
    {
        groupSelectionActions.Add(action);
    }

    public void RemoveGroupSelectionAction(Action<WheelButtonType> action)
    {
        groupSelectionActions.Remove(action);
    }

    public void SelectGroupNone()
    {
        SetAllSelectorsToState(false);
    }

    /// <summary>
    /// Shows the wheel's input state: a selector looks pressed while its control is pressed.
    /// </summary>
    public void OnHIODeviceInputChanged(HIO_Device hioDevice)
    {
        if (hioDevice == null) return;

        foreach (SelectorButtonHandler selector in SelectorButtons)
        {
            int i = selector.buttonIndex;
            bool pressed = selector.selectorType switch
            {
                WheelButtonType.BUTTON => i < hioDevice.Buttons.Count && hioDevice.Buttons[i].Pressed,
                WheelButtonType.ROCKERSWITCH => i < hioDevice.RockerSwitches.Count && (hioDevice.RockerSwitches[i].PressedMinus || hioDevice.RockerSwitches[i].PressedPlus),
                WheelButtonType.ROTARY => i < hioDevice.AbsoluteEncoders.Count && hioDevice.AbsoluteEncoders[i].Pulsed,
                WheelButtonType.PADDLE => i < hioDevice.Clutches.Count && hioDevice.Clutches[i].Pressed,
                _ => false
            };
            selector.SetInputPressed(pressed);
        }
    }

    public List<int> GetCurrentlySelectedIndexes()
    {
        return SelectorButtonsSelected.Select(x => x.buttonIndex).ToList();
    }

    public void ClearAllSelectorColors()
    {
        SetAllSelectorsToOneColor(Color.black, Color.black);
    }

    public void SetSelectorColor(int index, Color color, Color colorPressed)
    {
        SetSelectorColor(SelectorButtons[index], color, colorPressed);
    }

    public void SetSelectorColor(SelectorButtonHandler selector, Color color, Color colorPressed)
    {
        selector.SetButtonColor(color, colorPressed);
    }

    public void SetSelectorColorOnSelectedIndexes(Color color, Color colorPressed)
    {
        foreach (SelectorButtonHandler selector in SelectorButtonsSelected)
        {
            selector.SetButtonColor(color, colorPressed);
        }
    }

    /// <summary>
    /// Selector i gets colours i; selectors past the end of a list keep theirs.
    /// </summary>
    public void SetAllSelectorColorWithColorList(List<Color> colors, List<Color> colorsPressed)
    {
        for (int i = 0; i < SelectorButtons.Count && i < colors.Count && i < colorsPressed.Count; i++)
        {
            SelectorButtons[i].SetButtonColor(colors[i], colorsPressed[i]);
        }
    }

    public void SetAllSelectorsToOneColor(Color color, Color colorPressed)
    {
        foreach (SelectorButtonHandler selector in SelectorButtons)
        {
            selector.SetButtonColor(color, colorPressed);
        }
    }

    /// <summary>
    /// Selects or deselects every selector; selecting all of them mixes types, so only false is
    /// reported as a group change (NONE).
    /// </summary>
    public void SetAllSelectorsToState(bool state)
    {
        SelectorButtonsSelected.Clear();
        foreach (SelectorButtonHandler selector in SelectorButtons)
        {
            selector.SetSelected(state);
            if (state) SelectorButtonsSelected.Add(selector);
        }

        if (!state) OnGroupSelection(WheelButtonType.NONE);
    }

    public void SetShowPressedOnAll(bool show)
    {
        foreach (SelectorButtonHandler selector in SelectorButtons)
        {
            selector.SetShowPressed(show);
        }
    }

    /// <summary>
    /// Shows or hides the selector of the given type and index.
    /// </summary>
    public void SetSelectorOfTypeActive(WheelButtonType type, bool active, int index)
    {
        foreach (SelectorButtonHandler selector in SelectorButtons.Where(x => x.selectorType == type && x.buttonIndex == index))
        {
            selector.gameObject.SetActive(active);
        }
    }

    private void OnSelectorClicked(SelectorButtonHandler selector)
    {
        if (SelectorButtonsSelected.Count > 0 && SelectorButtonsSelected[0].selectorType != selector.selectorType)
        {
            foreach (SelectorButtonHandler selected in SelectorButtonsSelected)
            {
                selected.SetSelected(false);
            }
            SelectorButtonsSelected.Clear();
        }

        if (SelectorButtonsSelected.Remove(selector))
        {
            selector.SetSelected(false);
        }
        else
        {
            SelectorButtonsSelected.Add(selector);
            selector.SetSelected(true);
        }

        OnGroupSelection(SelectorButtonsSelected.Count == 0 ? WheelButtonType.NONE : selector.selectorType);
    }

    private void OnGroupSelection(WheelButtonType type)
    {
        foreach (Action<WheelButtonType> action in groupSelectionActions.ToList())
        {
            action(type);
        }
    }
}
