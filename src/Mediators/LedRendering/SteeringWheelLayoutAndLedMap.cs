/*
 * Serializable record that pairs a wheel layout type and its device classes with LED coordinate
 * and index tables; it holds only data.
 */
using System.Collections.Generic;
using QuavaVex.SimSportsDevices;
using UnityEngine;

namespace Mediators.LedRendering
{
    /// <summary>
    /// The attribute lets Unity serialize these public fields when the class is used inside other
    /// serialized objects.
    /// </summary>
    [System.Serializable]
    public class SteeringWheelLayoutAndLedMap
    {
        public SimDeviceWheelType wheelLayoutType;
        public List<SimDeviceClass> wheelTypes;
        public bool withDisplay;
        public Vector2Int[] wheelLedMap;
        public Vector2Int wheelLedMapOffset;
        public int[] indexMap;
        public List<int> flagLedSimHubMap;
    }
}
