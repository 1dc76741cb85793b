using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// One button of a RadioButtonGroup; the on-state object shows while it is selected. Its own
/// event (wired in the scene, e.g. to show a matching panel) runs when the group selects it with
/// toggleAction.
/// </summary>
public class RadioButtonHandler : MonoBehaviour
{
    public Button button;
    public UnityEvent radioButtonOnEvent;
    [SerializeField] private GameObject stateOnObject;
    [SerializeField] private RadioButtonState radioButtonState = RadioButtonState.OFF;

    public RadioButtonState RadioButtonState => radioButtonState;

    public void SetRadioButtonStateWithBool(bool state)
    {
        radioButtonState = state ? RadioButtonState.ON : RadioButtonState.OFF;
        stateOnObject.SetActive(state);
    }
}
