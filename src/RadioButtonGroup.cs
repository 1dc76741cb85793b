using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Radio buttons of which at most one is on. Only a press tells the actions: pressing a button
/// that is off selects it and hands its index to the actions; pressing the one that is on does
/// nothing. Selecting from code only shows the choice, so showing a device's mode never writes it
/// back.
/// </summary>
public class RadioButtonGroup : MonoBehaviour
{
    public List<RadioButtonHandler> radioButtons;

    private readonly List<Action<int>> radioButtonOnActions = new List<Action<int>>();

    private void Awake()
    {
        for (int i = 0; i < radioButtons.Count; i++)
        {
            int index = i;
            radioButtons[i].button.onClick.AddListener(() =>
            {
                if (radioButtons[index].RadioButtonState == RadioButtonState.OFF)
                {
                    RadioButtonSelectWithIndex(index, true);
                    radioButtonOnActions.TryRunActionListWithT(index);
                }
            });
        }
    }

    public void AddRadioButtonOnAction(Action<int> action)
    {
        radioButtonOnActions.Add(action);
    }

    /// <summary>
    /// The index of the button that is on, or -1 when none is.
    /// </summary>
    public int GetCurrentIndex()
    {
        return radioButtons.FindIndex(x => x.RadioButtonState == RadioButtonState.ON);
    }

    /// <summary>
    /// Selects the button at index and switches the others off; an index that matches no button
    /// (e.g. -1 for mixed modes) switches all off. With toggleAction the selected button's own
    /// event runs.
    /// </summary>
    public void RadioButtonSelectWithIndex(int index, bool toggleAction = false)
    {
        for (int i = 0; i < radioButtons.Count; i++)
        {
            radioButtons[i].SetRadioButtonStateWithBool(i == index);
            if (i == index && toggleAction)
            {
                radioButtons[i].radioButtonOnEvent.Invoke();
            }
        }
    }
}
