/*
 * Builds a wheel's control tree as one flat list. Each LED, HID button, HID axis and HID hat goes
 * into the list as its own child, and the composite that wraps it follows it. AddLed and
 * AddHidButton both add the new leaf and return it, so a composite holds the same objects the list
 * holds. Some composites stay out of the list and are reached only through their parent: the
 * rocker switch sides and the kinky switch's encoder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// Builds the control tree of a device from its hardware id. Steering wheel layout (HID button
    /// bits in brackets): 12 push buttons [0-11], 2 rocker switches [12-15, minus then plus],
    /// 3 rotaries with 12 positions [16-51] and minus/plus pulses [52-57], 2 thumb encoders
    /// [58-61], a kinky switch with middle button [62], encoder [63-64] and HID hat 0, 2 clutch
    /// paddles on axes 0 and 1 with buttons [65-66]. LEDs by index: 15 RPM lights 0-14, 6 flag
    /// lights 15-20, push buttons 21-32, rocker switch sides 33-36, rotaries 37-39. The RPM lights
    /// come on green, red and blue in blocks of five and blink blue at the shift point.
    /// </summary>
    public static class HIODeviceFactory
    {
        /// <summary>
        /// Positions below stay inside x -140 to 140 and y -70 to 80.
        /// </summary>
        private static readonly Vector3 SteeringWheelSize = new Vector3(300f, 200f, 0f);

        /// <summary>
        /// Only SimSportsWheelHardwareId gets a layout; any other enum logs an error and returns
        /// null, so callers must check for null.
        /// </summary>
        public static HIO_Device CreateHioDevice<T>(T hardwareId, SimSportsDevice device) where T : Enum
        {
            if (hardwareId is not SimSportsWheelHardwareId)
            {
                ErrorInformer.AddErrorMessage($"No human interface layout for hardware id {hardwareId}");
                return null;
            }

            HIO_Device hioDevice = new HIO_Device(0f, Vector3.zero, SteeringWheelSize, CreateSteeringWheelObjects());
            hioDevice.SetRenroTorDevice(device);
            return hioDevice;
        }

        private static List<IHumanInterfaceObject> CreateSteeringWheelObjects()
        {
            List<IHumanInterfaceObject> children = new List<IHumanInterfaceObject>();
            // Every button, each rocker side included, offers push and toggle, and all of them
            // share this one list instance.
            List<ButtonMode> buttonModes = new List<ButtonMode> { ButtonMode.Push, ButtonMode.Toggle };

            for (int i = 0; i < 15; i++)
            {
                // x steps by 15 from -105, so i 7 sits at x 0 and i 14 at x 105; the LED number
                // equals i.
                HIO_LED led = AddLed(children, i, new Vector3(-105f + i * 15f, 80f, 0f));
                HIO_RPMLED rpmLed = new HIO_RPMLED(0f, led.Position, new SimDeviceVisualMapping(SimDeviceVisualType.LEDRPM, i), new List<HIO_LED> { led });
                // Five per colour: i 0 to 4 are green, 5 to 9 red and 10 to 14 blue, so i 7 is
                // red.
                rpmLed.SetColorActive(i < 5 ? Color.green : i < 10 ? Color.red : Color.blue);
                rpmLed.SetColorBlink(Color.blue);
                children.Add(rpmLed);
            }

            for (int i = 0; i < 6; i++)
            {
                // The LEDs are numbered 15 to 20 but the flag mapping runs 0 to 5; i 4 gives x
                // 140, y 60 - 1*20 = 40 and LED 19.
                HIO_LED led = AddLed(children, 15 + i, new Vector3(i < 3 ? -140f : 140f, 60f - (i % 3) * 20f, 0f));
                children.Add(new HIO_FlagLED(0f, led.Position, new SimDeviceVisualMapping(SimDeviceVisualType.LEDFlag, i), new List<HIO_LED> { led }));
            }

            for (int i = 0; i < 12; i++)
            {
                // Two columns of six; i 8 gives x 100, y 40 - 2*20 = 0, HID bit 8 and LED 29.
                Vector3 position = new Vector3(i < 6 ? -100f : 100f, 40f - (i % 6) * 20f, 0f);
                children.Add(CreateButton(children, i, i, 21 + i, position, buttonModes));
            }

            for (int i = 0; i < 2; i++)
            {
                Vector3 position = new Vector3(i == 0 ? -60f : 60f, -70f, 0f);
                // For i 1 the sides use HID bits 14 and 15 and LEDs 35 and 36. The side buttons
                // are not added as children, only their HID buttons and LEDs.
                List<HIO_Button> sides = new List<HIO_Button>
                {
                    CreateButton(children, 0, 12 + i * 2, 33 + i * 2, position, buttonModes),
                    CreateButton(children, 1, 13 + i * 2, 34 + i * 2, position, buttonModes)
                };
                // The switch takes the LEDs of both sides, so it shares those LED objects with its
                // buttons.
                children.Add(new HIO_RockerSwitch(0f, position, new SimDeviceInputMapping(SimDeviceInputType.RockerSwitch, i), sides, sides.SelectMany(x => x.Leds).ToList()));
            }

            for (int i = 0; i < 3; i++)
            {
                Vector3 position = new Vector3(-50f + i * 50f, -30f, 0f);
                List<HIO_HIDButton> positions = new List<HIO_HIDButton>();
                for (int step = 0; step < 12; step++)
                {
                    // step is the button's position inside the rotary; i 2 covers HID bits 40 to
                    // 51.
                    positions.Add(AddHidButton(children, 16 + i * 12 + step, step, position));
                }

                // Pulses start at 52, after all 36 position bits; i 2 uses 56 and 57 and gets LED
                // 39.
                List<HIO_HIDButton> pulses = new List<HIO_HIDButton>
                {
                    AddHidButton(children, 52 + i * 2, 0, position),
                    AddHidButton(children, 53 + i * 2, 1, position)
                };
                HIO_LED led = AddLed(children, 37 + i, position);
                children.Add(new HIO_AbsoluteEncoder(0f, position, new SimDeviceInputMapping(SimDeviceInputType.AbsoluteEncoder, i), positions, pulses, 12, new List<HIO_LED> { led }));
            }

            for (int i = 0; i < 2; i++)
            {
                Vector3 position = new Vector3(i == 0 ? -30f : 30f, 0f, 0f);
                // Encoder mappings 0 and 1; i 1 reads HID bits 60 and 61.
                children.Add(CreateEncoder(children, i, 58 + i * 2, position));
            }

            Vector3 kinkyPosition = new Vector3(0f, -60f, 0f);
            HIO_HIDButton middle = AddHidButton(children, 62, 0, kinkyPosition);
            // Built with no list, so the encoder itself stays out of the tree and only its Buttons
            // are added next; its mapping 2 follows the two thumb encoders.
            HIO_Encoder kinkyEncoder = CreateEncoder(null, 2, 63, kinkyPosition);
            children.AddRange(kinkyEncoder.Buttons);
            HIO_HIDHat hidHat = new HIO_HIDHat(0f, kinkyPosition, 0);
            children.Add(hidHat);
            // The hat is read from HID hat 0, so its list of one button per direction stays empty.
            HIO_Hat hat = new HIO_Hat(0f, kinkyPosition, new SimDeviceInputMapping(SimDeviceInputType.Hat, 0), hidHat, HIOHatType.HIDHat, new List<HIO_HIDButton>());
            children.Add(new HIO_KinkySwitch(0f, kinkyPosition, new SimDeviceInputMapping(SimDeviceInputType.KinkySwitch, 0), middle, kinkyEncoder, hat));

            for (int i = 0; i < 2; i++)
            {
                Vector3 position = new Vector3(i == 0 ? -130f : 130f, -40f, 0f);
                // Paddle i reads axis i at 16-bit resolution, plus HID bit 65 + i.
                HIO_HIDAxis axis = new HIO_HIDAxis(0f, position, i, HIDInputRangeType.Bit16);
                children.Add(axis);
                HIO_HIDButton button = AddHidButton(children, 65 + i, 0, position);
                children.Add(new HIO_PaddleClutch(0f, position, new SimDeviceInputMapping(SimDeviceInputType.Paddle, i), axis, button));
            }

            return children;
        }

        private static HIO_LED AddLed(List<IHumanInterfaceObject> children, int index, Vector3 position)
        {
            HIO_LED led = new HIO_LED(0f, position, index);
            children.Add(led);
            return led;
        }

        /// <summary>
        /// Adds the HID button to children when a list is given.
        /// </summary>
        private static HIO_HIDButton AddHidButton(List<IHumanInterfaceObject> children, int hidIndex, int compositeIndex, Vector3 position)
        {
            // compositeIndex is the button's place inside its composite: 0 or 1 for minus and
            // plus, or the rotary step.
            HIO_HIDButton button = new HIO_HIDButton(0f, position, hidIndex, compositeIndex);
            children?.Add(button);
            return button;
        }

        private static HIO_Button CreateButton(List<IHumanInterfaceObject> children, int index, int hidIndex, int ledIndex, Vector3 position, List<ButtonMode> buttonModes)
        {
            HIO_HIDButton hidButton = AddHidButton(children, hidIndex, 0, position);
            HIO_LED led = AddLed(children, ledIndex, position);
            return new HIO_Button(0f, position, new SimDeviceInputMapping(SimDeviceInputType.Button, index), new List<HIO_LED> { led }, buttonModes, hidButton);
        }

        private static HIO_Encoder CreateEncoder(List<IHumanInterfaceObject> children, int index, int hidIndexMinus, Vector3 position)
        {
            List<HIO_HIDButton> buttons = new List<HIO_HIDButton>
            {
                AddHidButton(children, hidIndexMinus, 0, position),
                AddHidButton(children, hidIndexMinus + 1, 1, position)
            };
            return new HIO_Encoder(0f, position, new SimDeviceInputMapping(SimDeviceInputType.Encoder, index), buttons, null);
        }
    }
}
