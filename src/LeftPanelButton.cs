/*
 * Drives one side-panel button's look from three flags: activated, the toggle (selected) state and
 * pointer hover. Pointer events, public calls from the panel handler and theme changes all set
 * buttonState, then repaint through UpdateGraphics, which applies one of five ColorObject sets.
 * Each paint helper checks activated, so a deactivated button keeps its deactivated colours even
 * when the pointer moves over it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuavaVex.SimSportsDevices;
using QuavaVex.Services;



public class LeftPanelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private enum ButtonStates
    {
        ActiveNoHover,
        ActiveHover,
        SelectedNoHover,
        SelectedHover,
        Deactivated,
        None
    }

    public List<SimDeviceType> deviceType;
    public ContentPanelType panelType;
    public Button button;
    public bool toggleButton;
    public bool activated = false;
    private bool toggleState = false;
    /// <summary>
    /// Starts as None; Start replaces it through CheckState before the first paint.
    /// </summary>
    ButtonStates buttonState = ButtonStates.None;
    /// <summary>
    /// Tracks the pointer so that CheckState can keep the hover variant after activation or
    /// deactivation.
    /// </summary>
    private bool mouseHover = false;

    public ColorObject colorActiveObj;
    public ColorObject colorActiveSelectObj;
    public ColorObject colorActiveHoverObj;
    public ColorObject colorActiveHoverSelectObj;
    public ColorObject colorDeactivatedObj;

    void Start()
    {
        CheckState();
        UpdateGraphics();
    }

    private void OnEnable()
    {
        // Subscribed only while enabled, so a disabled button is not repainted on theme changes.
        ColorStyleUtil.ThemeChangedEvent += OnThemeChanged;
    }

    private void OnDisable()
    {
        ColorStyleUtil.ThemeChangedEvent -= OnThemeChanged;
    }

    private void OnThemeChanged(object sender, EventArgs eventArgs)
    {
        UpdateGraphics();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseHover = true;
        // On enter, the selected or plain hover colours are chosen from toggleState alone.
        if (toggleState)
        {
            buttonState = ButtonStates.SelectedHover;
            UpdateGraphics();
        }
        else 
        {
            buttonState = ButtonStates.ActiveHover;
            UpdateGraphics();
        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {        
        mouseHover = false;
        // On exit, the selected colours are kept only for toggle buttons; other buttons fall back
        // to the plain active colours.
        if (toggleState && toggleButton)
        {            
            buttonState = ButtonStates.SelectedNoHover;
            UpdateGraphics();
        }
        else
        {            
            buttonState = ButtonStates.ActiveNoHover;
            UpdateGraphics();
        }
    }

    /// <summary>
    /// buttonState is worked out again from the flags, and the colours are painted through
    /// UpdateGraphics.
    /// </summary>
    public void ButtonActivate()
    {
        // Keeps toggleState and mouseHover, so CheckState restores the matching selected or hover
        // variant.
        activated = true;
        button.interactable = true;
        CheckState();
        UpdateGraphics();
    }

    public void ButtonDeactivate()
    {
        activated = false;
        button.interactable = false;
        // The selection is cleared along with activation.
        toggleState = false;
        buttonState = ButtonStates.Deactivated;
        UpdateGraphics();
    }

    private void ButtonActiveDefault()
    {
        if (activated)
        {
            // Each helper paints only when activated matches its kind of state. If it does not
            // match, the call leaves the colours unchanged.
            colorActiveObj.SetColors();
        }
    }

    private void ButtonActiveSelect()
    {
        if (activated)
        {
            colorActiveSelectObj.SetColors();
        }
    }

    private void ButtonActiveHover()
    {
        if (activated)
        {
            colorActiveHoverObj.SetColors();
        }
    }

    private void ButtonActiveHoverSelect()
    {
        if (activated)
        {
            colorActiveHoverSelectObj.SetColors();
        }
    }

    private void ButtonInactive()
    {
        if (!activated)
        {            
            colorDeactivatedObj.SetColors();
        }
    }

    public void UpdateGraphics()
    {
        switch (buttonState)
        {
            case ButtonStates.ActiveNoHover:
                ButtonActiveDefault();
                break;

            case ButtonStates.ActiveHover:
                ButtonActiveHover();
                break;

            case ButtonStates.SelectedNoHover:
                ButtonActiveSelect();
                break;

            case ButtonStates.SelectedHover:
                ButtonActiveHoverSelect();
                break;

            case ButtonStates.Deactivated:
                ButtonInactive();
                break;

            case ButtonStates.None:
                // None reaches here only if UpdateGraphics runs before any state has been set, for
                // example before Start.
                ErrorInformer.AddErrorMessage("A button had no state when trying to update graphics state for button");
                break;


        }
    }

    private void CheckState()
    {
        // Example: activated, no hover and toggled gives SelectedNoHover. Not activated gives
        // Deactivated, whatever the other flags are.
        if (activated)
        {
            if (mouseHover)
            {
                if (toggleState)
                {
                    buttonState = ButtonStates.SelectedHover;
                }
                else
                {
                    buttonState = ButtonStates.ActiveHover;
                }
            }
            else 
            {
                if (toggleState)
                {
                    buttonState = ButtonStates.SelectedNoHover;
                }
                else
                {
                    buttonState = ButtonStates.ActiveNoHover;
                }
            }
        }
        else 
        {
            buttonState = ButtonStates.Deactivated;
        }
    }

    public void ButtonSetToggleState(bool state)
    {
        toggleState = state;
        // Hover is cleared, so the button shows the no-hover variant until the pointer enters
        // again.
        mouseHover = false;
        CheckState();
        UpdateGraphics();
    }
}
