using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using UnityEngine;

/// <summary>
/// One flag in the flag light setup; the wheel previews its colours, one per flag light, while it
/// is selected.
/// </summary>
public class FlagLightSetupItemHandler : MonoBehaviour
{
    [SerializeField] private List<Color> flagLightColors = new List<Color>();

    /// <summary>
    /// A new list on every call, LED i holding colour i.
    /// </summary>
    public List<SimDeviceLed> GetFlagLightColors()
    {
        return flagLightColors.Select((color, index) => new SimDeviceLed(index) { Color = color }).ToList();
    }
}
