/*
 * Connects one UI button to a pedal map preset. Each listener added through AddButtonAction gets
 * the serialized preset on click. SetActiveState shows one of the two linked objects and hides the
 * other.
 */
using System;
using Handlers.Pedals;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Button
{
    public class ButtonPedalMapPresetHandler : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Button _button;
        [SerializeField] private GameObject _activeObject;
        [SerializeField] private GameObject _inactiveObject;
        [SerializeField] private PedalMapPreset _presetEnum;

        public void SetActiveState(bool state)
        {
            _activeObject.SetActive(state);
            _inactiveObject.SetActive(!state);
        }

        public PedalMapPreset GetPresetEnum() => _presetEnum;

        public void AddButtonAction(Action<PedalMapPreset> action)
        {
            // Each call adds one more listener, so actions registered twice run twice per click.
            _button.onClick.AddListener(()=> action.Invoke(_presetEnum));
        }
    }
}
