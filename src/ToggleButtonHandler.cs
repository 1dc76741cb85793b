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

    [SerializeField] private Button toggleButton;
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

        toggleButton.onClick.AddListener(ToggleState);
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

    private void ToggleState()
    {
        buttonState = !buttonState;
        UpdateVisuals();
        toggleButtonDelegates.TryRunActionListWithT(buttonState);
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
