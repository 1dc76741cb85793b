using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// A two-state button (checkbox or switch) with its label on the left or right side; each press
/// flips the state and tells the registered actions.
/// </summary>
public class ToggleButtonHandler : MonoBehaviour
{
    public bool autoInit = true;
    public TMP_Text textOn;
    public TMP_Text textOnLeft;
    public TMP_Text textOff;
    public TMP_Text textOffLeft;
    public LocalizedString textOnStringLocalized;
    public LocalizedString textOffStringLocalized;
    public bool textLeftSide;
    public Button button;
    public CanvasGroup canvasGroup;

    [SerializeField] private GameObject stateOnObject;
    [SerializeField] private GameObject stateOffObject;
    [SerializeField] private bool buttonState;

    private readonly List<Action<bool>> toggleButtonDelegates = new List<Action<bool>>();
    private bool initialized;

    private void Start()
    {
        if (autoInit)
        {
            Init();
        }
    }

    /// <summary>
    /// Sets the labels from the localized strings and wires the button; runs once.
    /// </summary>
    public void Init()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;

        if (!textOnStringLocalized.IsEmpty)
        {
            textOn.text = textOnStringLocalized.GetLocalizedString();
            textOnLeft.text = textOn.text;
        }
        if (!textOffStringLocalized.IsEmpty)
        {
            textOff.text = textOffStringLocalized.GetLocalizedString();
            textOffLeft.text = textOff.text;
        }

        button.onClick.AddListener(ToggleState);
        UpdateVisuals();
    }

    public void AddToToggleButtonDelegate(Action<bool> action)
    {
        toggleButtonDelegates.Add(action);
    }

    public bool GetButtonState()
    {
        return buttonState;
    }

    /// <summary>
    /// Sets the state as a press would; the actions are told only of a real change and only
    /// without withoutNotify.
    /// </summary>
    public void SetButtonState(bool state, bool withoutNotify = false)
    {
        bool changed = state != buttonState;
        buttonState = state;
        UpdateVisuals();
        if (changed && !withoutNotify)
        {
            toggleButtonDelegates.TryRunActionListWithT(buttonState);
        }
    }

    public void SetInteractability(bool state)
    {
        button.interactable = state;
    }

    /// <summary>
    /// Whether the toggle can be pressed; the same as SetInteractability.
    /// </summary>
    public void SetToggleActiveState(bool state)
    {
        SetInteractability(state);
    }

    public void SetVisibility(bool state)
    {
        gameObject.SetActive(state);
    }

    public bool GetVisibility()
    {
        return gameObject.activeSelf;
    }

    private void ToggleState()
    {
        SetButtonState(!buttonState);
    }

    /// <summary>
    /// Only the label of the current state on the chosen side is shown.
    /// </summary>
    private void UpdateVisuals()
    {
        textOn.gameObject.SetActive(buttonState && !textLeftSide);
        textOnLeft.gameObject.SetActive(buttonState && textLeftSide);
        textOff.gameObject.SetActive(!buttonState && !textLeftSide);
        textOffLeft.gameObject.SetActive(!buttonState && textLeftSide);
        stateOnObject.SetActive(buttonState);
        stateOffObject.SetActive(!buttonState);
    }
}
