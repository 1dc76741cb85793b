using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggles of which exactly one is on, like tabs: switching one on switches the others off and
/// tells the toggle actions its index; pressing the one that is on keeps it on. As a two-way
/// switch, index 0 stands for false and any other index for true.
/// </summary>
public class ToggleGroupHandler : MonoBehaviour
{
    public List<ToggleButtonDataHandler> toggleButtonHandlers;

    private readonly List<Action<int>> toggleActions = new List<Action<int>>();
    private int currentIndex;

    private void Awake()
    {
        currentIndex = Math.Max(0, toggleButtonHandlers.FindIndex(x => x.toggleButton.isOn));
        for (int i = 0; i < toggleButtonHandlers.Count; i++)
        {
            int index = i;
            toggleButtonHandlers[i].toggleButton.onValueChanged.AddListener(state => OnToggleChanged(index, state));
        }
    }

    public void AddToggleAction(Action<int> action)
    {
        toggleActions.Add(action);
    }

    public void SetToggleState(bool state, bool withoutNotify = false)
    {
        Select(state ? 1 : 0, !withoutNotify);
    }

    public bool GetToggleStateAsBool()
    {
        return currentIndex > 0;
    }

    public Enum GetToggleEnum()
    {
        return toggleButtonHandlers[currentIndex].enumType;
    }

    /// <summary>
    /// Switches the toggle at index on without telling the actions and gives it the interactable
    /// state; the others become interactable.
    /// </summary>
    public void SetToggleIndexEnabled(int index, bool interactable)
    {
        Select(index, false);
        for (int i = 0; i < toggleButtonHandlers.Count; i++)
        {
            toggleButtonHandlers[i].SetToggleActiveState(i != index || interactable);
        }
    }

    public void SetToggleEnumEnabled(Enum enumType, bool interactable)
    {
        SetToggleIndexEnabled(IndexOf(enumType), interactable);
    }

    /// <summary>
    /// Switches the toggle at index on without telling the actions and locks every toggle.
    /// </summary>
    public void DisableTogglesHighlight(int index)
    {
        Select(index, false);
        foreach (var handler in toggleButtonHandlers)
        {
            handler.SetToggleActiveState(false);
        }
    }

    public void EnableAllToggles()
    {
        foreach (var handler in toggleButtonHandlers)
        {
            handler.SetToggleActiveState(true);
        }
    }

    public void SetToggleGroupVisibilityState(bool state)
    {
        foreach (var handler in toggleButtonHandlers)
        {
            handler.gameObject.SetActive(state);
        }
    }

    public void SetToggleEnumVisibilityState(Enum enumType, bool state)
    {
        toggleButtonHandlers[IndexOf(enumType)].gameObject.SetActive(state);
    }

    private int IndexOf(Enum enumType)
    {
        return toggleButtonHandlers.FindIndex(x => Equals(x.enumType, enumType));
    }

    private void OnToggleChanged(int index, bool state)
    {
        if (state)
        {
            Select(index, true);
        }
        else if (index == currentIndex)
        {
            toggleButtonHandlers[index].toggleButton.SetIsOnWithoutNotify(true);
        }
    }

    private void Select(int index, bool notify)
    {
        currentIndex = index;
        for (int i = 0; i < toggleButtonHandlers.Count; i++)
        {
            toggleButtonHandlers[i].toggleButton.SetIsOnWithoutNotify(i == index);
        }
        if (notify)
        {
            toggleActions.TryRunActionListWithT(index);
        }
    }
}
