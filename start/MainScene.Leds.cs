using System;
using System.Linq;
using System.Reflection;
using QuavaVex.SimSportsDevices;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// A device's LED mediator, built inactive and activated once wired (the colour picker's
        /// Awake reads its brightness slider): the colour picker, LED toggle and default-colour
        /// button on the device's panel of the LED base sub-panel, its canvas groups and preview
        /// materials, then the values the device's own builder sets.
        /// </summary>
        private static T DeviceLeds<T>(Transform canvas, SimDeviceType device, Action<T> values = null) where T : MonoBehaviour
        {
            var panel = canvas.Find("ContentPanelLEDCONFIG/ledMediatorBase/Panel" + device);
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var led = go.AddComponent<T>();
            Set(led, "_colorPickerHSV", AddObject<LEDColorPickerHSV>(device + "ColorPicker", panel));
            Set(led, "_toggleButtonHandler", AddObject<ToggleButtonHandler>(device + "LedToggle", panel));
            Set(led, "_defaultColorButton", AddObject<Button>(device + "DefaultColor", panel));
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(Material))
                {
                    field.SetValue(led, new Material((Shader)null));
                }
            }
            if (led is Mediators.LedRendering.LedMediatorShifter)
            {
                // The shifter's OSP fills its whole strip, as the handbrake's input does.
                Set(led, "programmedLedEffect", Mediators.LedRendering.PedalProgrammedLedEffect.InputFullStrip);
                // Its OSP colours are built and coloured by the car-assist mediator.
                canvas.GetComponentsInChildren<LEDSelectorGroup>(true).Single(g => g.name == "ColorSelectorShifterOSP").rebuildOnStart = false;
            }
            values?.Invoke(led);
            Add<T>(go);
            go.SetActive(true);
            return led;
        }
    }
}
