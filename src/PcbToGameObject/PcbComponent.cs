/*
 * Defines serialized components attached to PCB game objects, each holding the device input or
 * visual mappings for one board part. The base class gives an empty label and a zero offset. The
 * encoder, hat and hall-sensor subclasses override the label to print their mapping indexes, and
 * the hall sensor also moves its label sideways. The display subclass only stores data. A caller
 * can ask any component for its text and offset without knowing which kind it is.
 */
using System;
using System.Linq;
using QuavaVex.Services.CsvService;
using QuavaVex.Settings.ReferenceContainer;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using UnityEngine;
using UnityEngine.Serialization;
using PaddleMode = Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes.PaddleMode;

namespace PcbToGameObject
{
    [Serializable]
    public class  PcbComponent : MonoBehaviour
    {
        public BomObject bomObject;

        /// <summary>
        /// The default label is empty, so subclasses that do not override it, such as the display,
        /// show no text.
        /// </summary>
        public virtual string GetVisualizationText()
        {
            return string.Empty;
        }
        
        /// <summary>
        /// The default offset is zero, which puts the label at the component's own position; only
        /// the hall sensor overrides it.
        /// </summary>
        public virtual Vector3 GetVisualizationPositionOffset()
        {
            return Vector3.zero;
        }
    }

    [Serializable]
    public class PcbComponentEncoder : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;
        public HIDInputMapping HidInputMappingMinus;
        public HIDInputMapping HidInputMappingPlus;

        /// <summary>
        /// Prints three lines. For example, encoder index 2 with minus 5 and plus 6 gives "Encoder
        /// 2", "Minus: 5", "Plus: 6".
        /// </summary>
        public override string GetVisualizationText()
        {
            var toReturn = $"Encoder {InputMapping.Index}\n";
            toReturn += ($"Minus: {HidInputMappingMinus.Index}\nPlus: {HidInputMappingPlus.Index}");
            return toReturn;
        }
    }

    [Serializable]
    public class PcbComponentHat : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;

        public HIOHatType HIOHatType;

        /// <summary>
        /// MyBox shows this field in the inspector only while HIOHatType equals HIDHat; the buttons
        /// field below appears only for HIDButtons.
        /// </summary>
        [MyBox.ConditionalFieldAttribute("HIOHatType", false, Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes.HIOHatType.HIDHat)]
        public HIDInputMapping HidInputMappingHat;
        
        [MyBox.ConditionalFieldAttribute("HIOHatType", false, Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes.HIOHatType.HIDButtons)]
        public HidInputMappingHatButton HidInputMappingHatButtons;

        public override string GetVisualizationText()
        {
            // Button-style hats report the range of their direction button indexes. For example,
            // indexes 8, 9, 10 and 11 print "Direction Buttons: 8 - 11". The list must not be
            // empty, because Min and Max throw on an empty sequence.
            if (HIOHatType == Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes.HIOHatType.HIDButtons)
            {
                var toReturn = $"Hat {InputMapping.Index}\n";
                toReturn += ($"Direction Buttons: {HidInputMappingHatButtons.HidButtonIndexes.Min(x => x.Index)} - {HidInputMappingHatButtons.HidButtonIndexes.Max(x => x.Index)}");
                return toReturn;
            }
            else
            {
                // Every hat type other than HIDButtons lands here, not only HIDHat, and prints the
                // single HID hat index.
                var toReturn = $"Hat {InputMapping.Index}\n";
                toReturn += ($"HID Index: {HidInputMappingHat.Index}");
                return toReturn;
            }
        }
    }

    [Serializable]
    public class PcbComponentHallSensor : PcbComponent
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the old lowercase name still load into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("inputMapping")] public SimDeviceInputMapping InputMapping;
        public HIDInputMapping hidInputMappingButton;
        /// <summary>
        /// Inverse condition: the axis mapping appears in the inspector only when paddleMode is not
        /// Button.
        /// </summary>
        [MyBox.ConditionalField("paddleMode", true, PaddleMode.Button)]
        public HIDInputMapping hidInputMappingAxis;
        public PaddleMode paddleMode;
        public HIDInputRangeType hidInputRange;
        
        public override string GetVisualizationText()
        {
            var toReturn = $"Paddle {InputMapping.Index}\n";
            // Button mode leaves out the axis line. For example, paddle 1, button 3 and axis 4 in
            // any other mode give "Paddle 1", "Button: 3", "Axis: 4".
            var axisIndex = paddleMode == PaddleMode.Button ? "" : $"\nAxis: {hidInputMappingAxis.Index}";
            toReturn += ($"Button: {hidInputMappingButton.Index}{axisIndex}");

            return toReturn;
        }
        
        public override Vector3 GetVisualizationPositionOffset()
        {
            // Moves the label 45 units along x from the component's position.
            return new Vector3(45f, 0f, 0f); // long tail on paddle
        }
    }

    [Serializable]
    public class PcbComponentDisplay : PcbComponent
    {
        /// <summary>
        /// Holds display data only and inherits the empty label and zero offset.
        /// </summary>
        public SimDeviceVisualMapping  visualMapping;
        public int displayIndex;
        public Vector2Int resolution;
    }
}
