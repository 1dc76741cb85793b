/*
 * Picks the wheel picture for the connected wheel and keeps one instance of it under
 * selectorParent. A prefab entry matches only when its device class, manufacturer, wheel type and
 * display flag all equal the arguments. The old picture is dropped before the search, so a wheel
 * with no match leaves the panel empty. Callers can check Ready to know Awake has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices;
using UnityEngine;

/// <summary>
/// Puts the wheel picture that matches the connected wheel into the button configuration panel,
/// replacing the previous one, and tells listeners when it changed.
/// </summary>
public class WheelButtonSelectorInstantiator : MonoBehaviour
{
    [Serializable]
    private class WheelButtonSelectorPrefab
    {
        public SimDeviceClass deviceClass;
        public SimDeviceManufacturer deviceManufacturer;
        public SimDeviceWheelType wheelType;
        public bool hasDisplay;
        public WheelButtonSelectorHandler prefab;
    }

    [SerializeField] private List<WheelButtonSelectorPrefab> wheelButtonSelectorPrefabs = new List<WheelButtonSelectorPrefab>();
    [SerializeField] private Transform selectorParent;

    private WheelButtonSelectorHandler currentWheelButtonSelector;
    private readonly List<Action> wheelButtonSelectorChangedActions = new List<Action>();
    private bool ready;

    private void Awake()
    {
        ready = true;
    }

    public bool Ready()
    {
        return ready;
    }

    public WheelButtonSelectorHandler GetCurrentWheelButtonSelector()
    {
        return currentWheelButtonSelector;
    }

    public void AddWheelButtonSelectorChangedAction(Action action)
    {
        wheelButtonSelectorChangedActions.Add(action);
    }

    /// <summary>
    /// Returns the new picture, or null (and none shown) when no prefab matches the wheel.
    /// </summary>
    public WheelButtonSelectorHandler InstantiateWheelButtonSelector(SimDeviceClass deviceClass,
        SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType wheelType, bool hasDisplay)
    {
        // Unity destroys the object later in the frame, so the reference is cleared now to keep
        // GetCurrentWheelButtonSelector from returning it.
        if (currentWheelButtonSelector != null)
        {
            Destroy(currentWheelButtonSelector.gameObject);
            currentWheelButtonSelector = null;
        }

        // When several entries match, the first in the list wins, so list order sets priority.
        WheelButtonSelectorPrefab match = wheelButtonSelectorPrefabs.FirstOrDefault(x =>
            x.deviceClass == deviceClass && x.deviceManufacturer == deviceManufacturer &&
            x.wheelType == wheelType && x.hasDisplay == hasDisplay);

        if (match?.prefab != null)
        {
            currentWheelButtonSelector = Instantiate(match.prefab, selectorParent);
        }

        // Listeners run even when nothing matched, so they must handle a null current picture.
        foreach (Action action in wheelButtonSelectorChangedActions)
        {
            action();
        }

        return currentWheelButtonSelector;
    }
}
