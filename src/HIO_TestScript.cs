/*
 * Debug actions that build HIO device objects, one bound to DebugManager's first debug button and
 * both available as inspector buttons. Any exception is passed to ErrorInformer instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Manager;
using MyBox;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using ServicesAndManagers;
using UnityEngine;

public class HIO_TestScript : SingletonMonoBehaviour<HIO_TestScript>
{
    // Start is called before the first frame update
    void Start()
    {
        DebugManager.AddDebugButton1Action(CreateHIO_DeviceTest);
    }

    [ButtonMethod(ButtonMethodDrawOrder.BeforeInspector)]
    private void CreateHIO_DeviceTest()
    {
        try
        {
            var list = new List<IHumanInterfaceObject>();
            var buttons = new List<HIO_HIDButton>()
            {
                new HIO_HIDButton(0, Vector3.zero, 16, 0),
                new HIO_HIDButton(0, Vector3.zero, 6, 0),
                new HIO_HIDButton(0, Vector3.zero, 7, 1),
            };
            // The encoder is given the three buttons; the encoder and then each of its Buttons are
            // added to the device's object list.
            var encoder = new HIO_Encoder(0, Vector3.one, new SimDeviceInputMapping(SimDeviceInputType.Encoder, 0), buttons, null);
            list.Add(encoder);
            foreach (var button in encoder.Buttons)
            {
                list.Add((IHumanInterfaceObject)button);
            }
            HIO_Device device = new HIO_Device(0, Vector3.zero, Vector3.zero, list);
        }
        catch (Exception e)
        {
            QuavaVex.Services.ErrorInformer.AddException(e);
        }
    }

    [ButtonMethod(ButtonMethodDrawOrder.BeforeInspector)]
    private void CreateHIO_DeviceTest2_GetHIOForWheel()
    {
        try
        {
            var wheels = GlobalDeviceManager.GetAllDevicesOfType<SimSportsSteeringWheel>();
            // With no steering wheel connected, the method returns without building anything.
            if (wheels.IsNullOrEmpty())
                return;

            // Only the first wheel returned is used.
            var wheel = wheels[0];
            HIODeviceFactory.CreateHioDevice(wheel.GetSteeringWheelIdentifier().WheelHardwareId, wheel);
        }
        catch (Exception e)
        {
            ErrorInformer.AddException(e);
        }
    }
}
