using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI toggle with its own list of actions told of every change of its value; enumType is the
/// value the toggle stands for inside a ToggleGroupHandler.
/// </summary>
public class ToggleButtonDataHandler : MonoBehaviour
{
    public Toggle toggleButton;
    public Enum enumType;

    private readonly List<Action<bool>> toggleButtonDelegates = new List<Action<bool>>();

    private void Awake()
    {
        toggleButton.onValueChanged.AddListener(state => toggleButtonDelegates.TryRunActionListWithT(state));
    }

    public void AddToggleButtonDelegate(Action<bool> action)
    {
        toggleButtonDelegates.Add(action);
    }

    public void SetToggleValue(bool value, bool withoutNotify = false)
    {
        if (withoutNotify)
        {
            toggleButton.SetIsOnWithoutNotify(value);
        }
        else
        {
            toggleButton.isOn = value;
        }
    }

    /// <summary>
    /// Whether the toggle can be pressed.
    /// </summary>
    public void SetToggleActiveState(bool state)
    {
        toggleButton.interactable = state;
    }

    /// <summary>
    /// Shows or hides the whole toggle, e.g. for a feature the device lacks.
    /// </summary>
    public void SetToggleGameObjectState(bool state)
    {
        gameObject.SetActive(state);
    }
}
