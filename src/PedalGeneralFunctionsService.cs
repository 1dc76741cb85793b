/*
 * Sends general pedal commands over USB and stores the replies on the SimSportsPedal. Every
 * command except EnterBootloaderDirectly is wrapped in AddToQueue, so it runs later in queue
 * order. A command builds a packet, either from GeneralFunctionsUtilPIC or from a serialized
 * command struct, then sends it. Replies are judged by a status byte compared with
 * CommunicationResult.Success, and their payload is deserialized starting at offset 1. Results go
 * into pedal properties, mech containers or property-changed events, and failures are reported
 * through ErrorInformer instead of being thrown.
 */
using System;
using System.Linq;
using System.Text;
using QuavaVex.Services;
using USBHandler = QuavaVex.Services.USBHandler;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.Utils;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using UnityEngine;

public partial class PedalGeneralFunctionsService : ICommunicationService, IDisposable
{
    protected DeviceUsbCommunicator deviceUsbCommunicator;
    protected SimSportsPedal pedal;

    /// <summary>
    /// Both references are used in later queued actions. Dispose clears them.
    /// </summary>
    public PedalGeneralFunctionsService(DeviceUsbCommunicator deviceUsbCommunicator, SimSportsPedal pedal)
    {
        this.deviceUsbCommunicator = deviceUsbCommunicator;
        this.pedal = pedal;
    }

    public void SaveAllSettingsWithAction()
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // Sent without reading a reply, so a failed save is not reported here.
            deviceUsbCommunicator.SendDataNoRead(GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage());
        });
    }

    public void SetFactoryDefaults(byte deviceDefaultType, bool rebootDevice = false)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // The byte is cast to SimSportsPedalHardwareId only to name it in the log.
            ErrorInformer.AddMessage($"Setting Pedal hardware id to {(SimSportsPedalHardwareId)deviceDefaultType}");
            byte[] data = GeneralFunctionsUtilPIC.SetFactoryDefaults(deviceDefaultType);
            // When rebooting, the two-byte reboot package is appended to the factory-defaults
            // packet so both go out in one send.
            if (rebootDevice)
            {
                byte[] rebootDevicePackage = { 0x01, 0xFF };
                data = data.Concat(rebootDevicePackage).ToArray();
            }
            deviceUsbCommunicator.SendDataNoRead(data);
        });
    }

    public void SetProductSerial(string serial)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // ASCII encoding turns every character into one byte, with non-ASCII characters
            // replaced. The byte count therefore equals the string length. "ABCDE12345" passes,
            // while a 9-character serial is rejected before anything is sent.
            byte[] serialBytes = Encoding.ASCII.GetBytes(serial);
            if (serialBytes.Length != 10)
            {
                ErrorInformer.AddMessageWithTrace($"Incorrect serial number lenght: {serialBytes.Length} - should be 10", Environment.StackTrace);
                return;
            }

            byte[] data = GeneralFunctionsUtilPIC.SetProductSerial(serialBytes);
            byte[] result = deviceUsbCommunicator.SendDataWithReturn(data);

            // A null reply from SendDataWithReturn is reported the same way as a failed send.
            if (result == null || result[0] != (byte)USBHandler.CommunicationResult.Success)
            {
                ErrorInformer.AddMessageWithTrace("Error while sending serial number", Environment.StackTrace);
            }

            pedal.SetSerialNumber(serial);
        });
    }

    public void GetProductSerial()
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // Sends through the pedal's analog service DAO rather than deviceUsbCommunicator. The
            // action is still queued on deviceUsbCommunicator.
            byte[] result = pedal.analogService.DAO.SendDataWithReturn(GeneralFunctionsUtilPIC.GetProductSerial());

            if (result != null && result[(int)Analogidx.AbsState] == (byte)USBHandler.CommunicationResult.Success)
            {
                // The range 2..12 excludes its end, so it takes the 10 bytes after the status and
                // command bytes. This matches the length SetProductSerial requires.
                string gotSerial = Encoding.ASCII.GetString(result[2..12]);
                pedal.SetSerialNumber(gotSerial);
            }
        });
    }

    /// <summary>
    /// The timeout is passed through unchanged to SendDataWithReturn.
    /// </summary>
    public void GetFirmwareVersionWithAction(int timeout = 1000)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            GetFirmwareVersion(timeout);
        });
    }

    /// <summary>
    /// Virtual, so a derived service can replace how the version is requested. The queued wrapper
    /// stays the same.
    /// </summary>
    protected virtual void GetFirmwareVersion(int timeout)
    {
        USB_COMMAND_HEADER_TYPE package = new USB_COMMAND_HEADER_TYPE
        {
            UsbCollection = (byte)DeviceCollection.General,
            UsbGroupCommand = (byte)WheelGroupSubFunction.Get_Firmware_Version
        };

        byte[] data = StructUtil.Serialize(package);
        byte[] result = deviceUsbCommunicator.SendDataWithReturn(data, timeout: timeout);
        if (result == null)
        {
            ErrorInformer.AddErrorWithTrace($"{pedal.GetDeviceName()} | GetFirmwareVersion - communication was not successful. return buffer null", Environment.StackTrace);
            return;
        }

        if (result[(int)Analogidx.AbsState] == (byte)USBHandler.CommunicationResult.Success)
        {
            // Deserializes from offset 1 to skip the status byte. The pedal parses the struct
            // before the event is raised, so handlers receive the updated firmware and bootloader
            // versions as a tuple.
            USB_FIRMWARE_VERSION_RESP firmwareVersionResponse = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP>(result, 1);
            pedal.ParseFirmwareVersionStruct(firmwareVersionResponse);
            pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.FirmwareVersion, (pedal.FirmwareVersion, pedal.BootloaderVersion)));
        }
        else
        {
            ErrorInformer.AddErrorWithTrace($"GetFirmwareVersion - communication was not successful. Result is {(USBHandler.CommunicationResult)result[(int)Analogidx.AbsState]}", Environment.StackTrace);
        }
    }

    /// <summary>
    /// Not queued: the packet goes out at once with a 5-unit wait and no reply read. This can run
    /// ahead of commands still in the queue.
    /// </summary>
    public void EnterBootloaderDirectly()
    {
        var package = new USB_COMMAND_HEADER_TYPE
        {
            UsbCollection = (byte)DeviceCollection.General,
            UsbGroupCommand = (byte)WheelGroupSubFunction.Reboot_Into_Bootloader
        };

        byte[] data = StructUtil.Serialize(package, 2);
        const int shortWaitTimeoutms = 5;
        deviceUsbCommunicator.SendDataNoRead(data, shortWaitTimeoutms);
    }

    public void GetHardwareIdWithAction()
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            var package = GeneralFunctionsUtilPIC.GetFactoryDefaults();
            // Accepted only if the status is Success and byte 1 echoes Get_Factory_Default. On
            // success the hardware id comes from the HwID1 position.
            var result = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(package, DeviceCollection.General);
            if (result != null && result[0] == (byte)USBHandler.CommunicationResult.Success &&
                result[1] == (byte)PedalSubFunctions.Get_Factory_Default)
            {
                pedal.MechOverridesContainer.HwIdActual = (SimSportsPedalHardwareId)result[(int)Analogidx.HwID1];
            }
            else
                ErrorInformer.AddErrorWithTrace(result != null ? $"GetHardwareId - communication was not successful. Result is {(USBHandler.CommunicationResult)result[(int)Analogidx.AbsState]}"
                                                               : "GetHardwareId - communication was not successful. return was null");
        });
    }

    public void RebootDeviceWithAction(bool discardDevice = false)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            var package = GeneralFunctionsUtilPIC.RebootDevice();
            // A failed send is logged, but the device is still discarded when discardDevice is
            // set.
            if (!deviceUsbCommunicator.SendDataNoRead(package, 5))
            {
                ErrorInformer.AddErrorWithTrace("Error while rebooting pedals");
            }
                
            // Runs after the reboot packet, so the instance is dropped only once the send has been
            // attempted.
            if (discardDevice)
                pedal.DiscardDeviceInstance();
        });
    }

    public void SetMechOverrideWithAction(MechOverridePropertyType overridePropertyType, byte value, bool useBooleanTypeOverride = false)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // The bool flag becomes 0 or 1 through Convert.ToByte. The reply is only checked for
            // status, and no local override is changed.
            var package = new USB_SET_MECH_OVERRIDES_COMMAND_TYPE
            {
                UsbCollection = DeviceCollection.General,
                UsbGroupCommand = PedalSubFunctions.Set_Mech_Overrides,
                OverrideType = overridePropertyType,
                OverrideValue = value,
                UseBooleanTypeOverride = Convert.ToByte(useBooleanTypeOverride)
            };

            var data = StructUtil.Serialize(package);
            var returnData = deviceUsbCommunicator.SendDataWithReturn(data);

            if (returnData == null || returnData[(int)Analogidx.AbsState] != (byte)USBHandler.CommunicationResult.Success)
            {
                ErrorInformer.AddErrorWithTrace("Error while sending Mech Override");
            }
        });
    }

    public void GetMechOverridesWithAction(bool logOverrides = false)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            var package = new USB_GET_MECH_OVERRIDES_COMMAND_TYPE
            {
                UsbCollection = DeviceCollection.General,
                UsbGroupCommand = PedalSubFunctions.Get_Mech_Overrides
            };

            var data = StructUtil.Serialize(package);
            var returnData = deviceUsbCommunicator.SendDataWithReturn(data);

            if (returnData == null || returnData[(int)Analogidx.AbsState] != (byte)USBHandler.CommunicationResult.Success)
            {
                ErrorInformer.AddMessageWithTrace("Error while getting Mech Override");
                return;
            }

            // The overrides are stored and overridesLoaded is set before SetActualMechLayout. The
            // layout step then reads the new values, and the DeviceOverrides event fires last with
            // the filled container.
            var returnPackage = StructUtil.Deserialize<USB_GET_MECH_OVERRIDES_COMMAND_TYPE>(returnData, 1);
            pedal.MechOverridesContainer.SetValuesFromOverrides(returnPackage.Overrides);
            pedal.MechOverridesContainer.overridesLoaded = true;
            
            pedal.SetActualMechLayout();

            if(logOverrides)
                ErrorInformer.AddMessage($"Pedal Mech Overrides: {pedal.MechOverridesContainer}");

            pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.DeviceOverrides, pedal.MechOverridesContainer));
        });
    }

    public void GetMechLayoutWithAction(bool logLayout = false)
    {
        deviceUsbCommunicator.AddToQueue(() =>
        {
            // The request reuses the overrides command struct with the Get_Mech_Layout command.
            // The reply is read as USB_GET_MECH_LAYOUT_COMMAND_TYPE.
            var package = new USB_GET_MECH_OVERRIDES_COMMAND_TYPE
            {
                UsbCollection = DeviceCollection.General,
                UsbGroupCommand = PedalSubFunctions.Get_Mech_Layout
            };

            var data = StructUtil.Serialize(package);
            var returnData = deviceUsbCommunicator.SendDataWithReturn(data);

            if (returnData == null || returnData[(int)Analogidx.AbsState] != (byte)USBHandler.CommunicationResult.Success)
            {
                ErrorInformer.AddMessageWithTrace("Error while getting Mech Override");
                return;
            }

            var returnPackage = StructUtil.Deserialize<USB_GET_MECH_LAYOUT_COMMAND_TYPE>(returnData, 1);
            // A new container replaces MechLayout, then SetActualMechLayout runs so the actual
            // layout reflects it.
            pedal.MechLayout = new PedalMechLayoutContainer(returnPackage.Layout);

            pedal.SetActualMechLayout();

            if (logLayout)
                ErrorInformer.AddMessage($"Pedal Mech Layout: {pedal.MechLayout}");
        });
    }

    public void SetAbsWithAction(bool state)
    {
        deviceUsbCommunicator.AddToQueue(() => { SetAbs(state); });
    }

    void SetAbs(bool state)
    {
        var package = new PedalUSBAbsCommand
        {
            UsbCollection = DeviceCollection.General,
            UsbGroupCommand = PedalSubFunctions.SET_GAME_ABS,
            GameAbs = state
        };

        var data = StructUtil.Serialize(package);
        var returnData = deviceUsbCommunicator.SendDataWithReturn(data);

        if (returnData == null || returnData[(int)Analogidx.AbsState] != (byte)USBHandler.CommunicationResult.Success)
        {
            // The nullable cast lets a null reply log an empty status instead of throwing while
            // the message is built.
            ErrorInformer.AddErrorWithTrace($"Error when setting ABS on Pedals: {(USBHandler.CommunicationResult?)returnData?[(int)Analogidx.AbsState]}");
        }
    }

    public void GetAbsWithAction()
    {
        deviceUsbCommunicator.AddToQueue(GetAbs);
    }

    void GetAbs()
    {
        var package = new PedalUSBAbsCommand
        {
            UsbCollection = DeviceCollection.General,
            UsbGroupCommand = PedalSubFunctions.GET_GAME_ABS,
        };

        var data = StructUtil.Serialize(package);
        var returnData = deviceUsbCommunicator.SendDataWithReturn(data);
        if (returnData == null)
        {
            ErrorInformer.AddErrorWithTrace("Error when getting ABS on Pedals: return buffer null");
            return;
        }

        // The reply payload starts at offset 1, after the status byte. The GameAbs field read from
        // it is stored in pedal.AbsActive.
        var receivedPackage = StructUtil.Deserialize<PedalUSBAbsCommand>(returnData, 1);

        if (returnData[(int)Analogidx.AbsState] != (byte)USBHandler.CommunicationResult.Success)
        {
            ErrorInformer.AddErrorWithTrace($"Error when setting ABS on Pedals: {(USBHandler.CommunicationResult)returnData[(int)Analogidx.AbsState]}");
        }

        pedal.AbsActive = receivedPackage.GameAbs;
    }

    public void GetGameProfileIDWithAction()
    {
        deviceUsbCommunicator.AddToQueue(GetGameProfileID);
    }

    void GetGameProfileID()
    {
        var package = new GetGameProfileIDPackage
        {
            DeviceCollection = (byte)DeviceCollection.General,
            SubFunctions = (byte)PedalSubFunctions.GET_CURRENT_GAME_PROFILE,
            GetAnalogOptions = (byte)Analogidx.SimProfileID14
        };

        // Get
        var data = StructUtil.Serialize(package);
        var result = deviceUsbCommunicator.SendDataWithReturn(data, DeviceCollection.General);

        if (result != null && result[0] == (byte)USBHandler.CommunicationResult.Success)
        {
            // Bytes 2 to 17 are 16 bytes, the length the Guid byte-array constructor needs.
            var byteGuid = result[2..18];
            Guid guid;
            try
            {
                guid = new Guid(byteGuid);
            }
            catch (Exception ex)
            {
                // A failed conversion is logged, and currentProfileGuid keeps its previous value.
                ErrorInformer.AddMessageWithTrace(ex.Message, ex.StackTrace);
                return;
            }

            pedal.currentProfileGuid = guid;
        }
        else
        {
            ErrorInformer.AddErrorMessage(result != null ? $"GetGameProfileID - communication was not successful. Result is {(USBHandler.CommunicationResult)result[0]}"
                                                         : "GetGameProfileID - communication was not successful. return was null");
        }
    }

    public void SetGameProfileIDWithAction(Guid profileID)
    {
        deviceUsbCommunicator.AddToQueue(() => { SetGameProfileID(profileID); });
    }

    public void GetDeviceInfoAndStatus()
    {
        // Each call queues its own action, so the firmware request runs before the serial request.
        GetFirmwareVersionWithAction();
        GetProductSerial();
    }

    public void Dispose()
    {
        // Queued actions use these fields when they run, so actions still pending at disposal find
        // them null.
        deviceUsbCommunicator = null;
        pedal = null;
        GC.SuppressFinalize(this);
    }
}
