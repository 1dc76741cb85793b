using System;
using System.Collections;
using Mediators.LedRendering;
using UnityEngine;

/// <summary>
/// Sub-panel of the steering wheel master for the shift lights: their brightness slider and an
/// automatic RPM sweep that previews the lights in the menu.
/// </summary>
[Serializable]
public class MediatorSteeringWheelShiftLights : Mediators.SubPanelMediatorBase
{
    [SerializeField] private SliderHandler sliderBrightness;
    [SerializeField] private float brightnessMinFactor = 0.3f;
    /// <summary>
    /// Seconds for one sweep of the preview from no RPM to full RPM.
    /// </summary>
    [SerializeField] private float autoRpmSweepTime = 2f;

    private Coroutine autoRpmRoutine;

    public override void Init()
    {
        sliderBrightness.AddToSliderDelegate((float val) =>
        {
            LedMediatorSteeringWheel.brightnessRpmLeds = NormalizationUtil.GetRawValue(sliderBrightness.sliderValue, brightnessMinFactor, 1f);
            return null;
        });
    }

    public override void OnSubPanelEnable()
    {
        GetSavedSettings();
    }

    public override void OnSubPanelDisable()
    {
        StopAutoRpm();
    }

    public override void GetSavedSettings()
    {
        sliderBrightness.SetSliderValue(NormalizationUtil.GetNormalizedValue(LedMediatorSteeringWheel.brightnessRpmLeds, brightnessMinFactor, 1f), true);
    }

    public void SetSliderBrightness(float value)
    {
        sliderBrightness.SetSliderValue(value, donotCallHandlers: false);
    }

    /// <summary>
    /// Sweeps the preview RPM from 0 to 1 and over again until StopAutoRpm.
    /// </summary>
    public void StartAutoRpm()
    {
        if (autoRpmRoutine != null) return;
        autoRpmRoutine = MediatorSteeringWheelMaster.Instance.StartCoroutine(AutoRpm());
    }

    public void StopAutoRpm()
    {
        if (autoRpmRoutine != null)
        {
            MediatorSteeringWheelMaster.Instance.StopCoroutine(autoRpmRoutine);
            autoRpmRoutine = null;
        }

        LedMediatorSteeringWheel.RpmLedDemoVal = 0f;
    }

    private IEnumerator AutoRpm()
    {
        while (true)
        {
            LedMediatorSteeringWheel.RpmLedDemoVal = (LedMediatorSteeringWheel.RpmLedDemoVal + Time.deltaTime / autoRpmSweepTime) % 1f;
            yield return null;
        }
    }
}
