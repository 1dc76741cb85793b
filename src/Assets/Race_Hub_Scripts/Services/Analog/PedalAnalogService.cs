/*
 * Sends USB commands to a pedal set, handbrake or gear shifter and stores the replies on the
 * device object or in the analog settings. One of three constructors fixes which device this
 * service talks to, and so the value of deviceType. Each public method queues its work on the DAO,
 * and the queued action later does a blocking send-and-return. Private helpers check the device's
 * SupportedFeatures table first. They check the first reply byte, log failures to ErrorInformer,
 * and then deserialize the payload from offset 1 or 2.
 */
using System;
using System.Linq;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.Utils;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using Race_Hub_Scripts.Utils;
using QuavaVex.Services;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QuavaVex.SimSportsDevices;
using CommunicationResult = QuavaVex.Services.USBHandler.CommunicationResult;

namespace Assets.Race_Hub_Scripts.Services.Analog
{
    /// <summary>
    /// Service for one device, whose concrete type is chosen by the constructor overload and
    /// recorded in deviceType; every cast of device below depends on that pairing.
    /// </summary>
    public class PedalAnalogService : AnalogService
    {
        /// <summary>
        /// The two byte pairs that PeripheralConnectionPackageValidationFunc accepts at reply
        /// positions 1 and 2.
        /// </summary>
        public static readonly byte[] ClutchConnectedReturnExpectedCommandTrue = { 0x02, 0x01 };
        public static readonly byte[] ClutchConnectedReturnExpectedCommandFalse = { 0x02, 0x00 };

        public SimSportsDevice device;
        private SimDeviceType deviceType;
        private Type deviceClass;
        /// <summary>
        /// Reused receive buffers: three analog entries for a pedal set, one for a handbrake or
        /// shifter. Each extended read overwrites them and then passes the same array instance to
        /// the device.
        /// </summary>
        private PedalAnalogValues[] pedalAnalogValues = new PedalAnalogValues[3];
        private PedalAnalogValues[] handbrakeShifterAnalogValues = new PedalAnalogValues[1];
        /// <summary>
        /// Marshalled byte size of the receive array for this device type; for example, a pedal
        /// gives 3 × Marshal.SizeOf&lt;PedalAnalogValues&gt;().
        /// </summary>
        private readonly int sizeOfPedalAnalogValuesArr;

        public PedalAnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, SimSportsPedal pedal) : base(DAO, analogSettings)
        {
            device = pedal;
            deviceType = SimDeviceType.Pedal;
            sizeOfPedalAnalogValuesArr = Marshal.SizeOf<PedalAnalogValues>() * pedalAnalogValues.Length;
        }
        public PedalAnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, SimSportsHandbrake handbrake) : base(DAO, analogSettings)
        {
            device = handbrake;
            deviceType = SimDeviceType.Handbrake;
            sizeOfPedalAnalogValuesArr = Marshal.SizeOf<PedalAnalogValues>() * handbrakeShifterAnalogValues.Length;
        }
        public PedalAnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings analogSettings, SimSportsShifter shifter) : base(DAO, analogSettings)
        {
            device = shifter;
            deviceType = SimDeviceType.GearShifter;
            sizeOfPedalAnalogValuesArr = Marshal.SizeOf<PedalAnalogValues>() * handbrakeShifterAnalogValues.Length;
        }

        /// <summary>
        /// Looks the feature up in the SupportedFeatures table of the concrete device type; any
        /// deviceType other than the three handled here yields false.
        /// </summary>
        private bool IsFeatureSupported(PedalFeatureType feature)
        {
            bool isSupported = false;

            switch (deviceType)
            {
                case SimDeviceType.Pedal:
                    isSupported = ((SimSportsPedal)device).SupportedFeatures[feature];
                    break;
                case SimDeviceType.Handbrake:
                    isSupported = ((SimSportsHandbrake)device).SupportedFeatures[feature];
                    break;
                case SimDeviceType.GearShifter:
                    isSupported = ((SimSportsShifter)device).SupportedFeatures[feature];
                    break;
            }

            return isSupported;
        }

        /// <summary>
        /// Queued under the GetInput key through AddToUniqueReplacementQueue instead of AddToQueue.
        /// The feature check runs when the action executes, so it picks the extended or the basic
        /// read at that time.
        /// </summary>
        public void GetAnalogInputsWithAction()
        {
            DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, () =>
            {
                if (IsFeatureSupported(PedalFeatureType.AnalogValuesExtended))
                {
                    GetAnalogInputsExtended();
                }
                else
                {
                    GetAnalogInputs();
                }
            });
        }
        public void GetPedalPositionsWithAction()
        {
            // The feature check runs at call time, before anything is queued; if the feature is
            // unsupported, nothing is sent.
            if (!((SimSportsPedal)device).SupportedFeatures[PedalFeatureType.PedalPosition]) return;

            DAO.AddToQueue(() =>
            {
                // All three positions are read in one queued action, one after another, indices 0,
                // 1 and 2.
                GetPedalPosition(0);
                GetPedalPosition(1);
                GetPedalPosition(2);
            });
        }
        private void GetPedalPosition(int analogIndex)
        {
            var outputBuffer = new USB_GET_PEDAL_POSITION_COMMAND_TYPE()
            {
                UsbCollection = DeviceCollection.General,
                UsbGroupCommand = PedalSubFunctions.Get_Pedal_Position,
                AnalogIndex = (byte)analogIndex
            };
            // The request is serialized to 3 bytes, not to the full structure size.
            uint packageSize = 3;
            byte[] serializedOutputBuffer = StructUtil.Serialize(outputBuffer, packageSize);
            byte[] returnBuffer = DAO.SendDataWithReturn(serializedOutputBuffer, FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Pedal_Position));

            // A null reply or a first byte other than 0x02 is treated as failure. The log casts
            // that byte to CommunicationResult and shows null when there was no reply.
            if (returnBuffer == null || returnBuffer[0] != 0x02)
            {
                ErrorInformer.AddMessageWithTrace($"Error while getting Pedal Position: {(CommunicationResult?)returnBuffer?[0]}");
                return;
            }

            var returnStructure = StructUtil.Deserialize<USB_GET_PEDAL_POSITION_COMMAND_TYPE>(returnBuffer, 1); //the buffer has to be larger because of the accomodating size of the sent data structure
            // The pin is chosen by the AnalogIndex echoed in the reply, not by the analogIndex
            // argument.
            deviceAnalogSettings.AnalogPins[returnStructure.AnalogIndex].PedalPosition = returnStructure.PedalPosition;
        }
        /// <summary>
        /// Basic analog read: the raw reply goes to the device only for a pedal set; for a
        /// handbrake or shifter the reply is dropped.
        /// </summary>
        private void GetAnalogInputs()
        {
            byte[] packageInput = AnalogUtilPIC.CreateGetAnalogInputsDataPackage();
            byte[] data = DAO.SendDataWithReturn(packageInput);

            if (data is null || deviceType != SimDeviceType.Pedal) return;
            ((SimSportsPedal)device).SetAnalogInputs(data);
        }
        /// <summary>
        /// Extended analog read. It treats the reply from byte 2 on as packed PedalAnalogValues
        /// structs, three for a pedal set and one for the other types.
        /// </summary>
        private unsafe void GetAnalogInputsExtended()
        {
            byte[] packageInput = AnalogUtilPIC.CreateGetAnalogInputExtendedDataPackage();
            byte[] data = DAO.SendDataWithReturn(packageInput, (DeviceCollection)0x02);

            if (data == null || data[0] != 0x02)
            {
                ErrorInformer.AddErrorMessage("Failed to get pedal analog inputs");
                return;
            }

            // The buffer is pinned so that its address stays fixed while the span points into it.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Span<PedalAnalogValues> analogValues;
            if (deviceType == SimDeviceType.Pedal)
            {
                // The span starts at offset 2 and is copied into the field array before
                // handle.Free(). After the free the span must not be used, because the array may
                // move.
                analogValues = new Span<PedalAnalogValues>((void*)Marshal.UnsafeAddrOfPinnedArrayElement(data, 2), pedalAnalogValues.Length);
                analogValues.CopyTo(pedalAnalogValues);
                handle.Free();
                ((SimSportsPedal)device).SetAnalogInputs(pedalAnalogValues);
            }
            else
            {
                analogValues = new Span<PedalAnalogValues>((void*)Marshal.UnsafeAddrOfPinnedArrayElement(data, 2), handbrakeShifterAnalogValues.Length);
                analogValues.CopyTo(handbrakeShifterAnalogValues);
                handle.Free();

                if (deviceType == SimDeviceType.Handbrake)
                {
                    ((SimSportsHandbrake)device).SetAnalogInputs(handbrakeShifterAnalogValues);
                }
                else if (deviceType == SimDeviceType.GearShifter)
                {
                    ((SimSportsShifter)device).SetAnalogInputs(handbrakeShifterAnalogValues);
                }
            }
        }

        /// <summary>
        /// Reads flash one byte per address from startAddress up to but not including endAddress;
        /// if start &gt;= end, an empty list is stored. If any reply is null, the method logs and
        /// returns, and flashContents is left unchanged, so the bytes already read are dropped.
        /// </summary>
        public void ReadFlash(int startAddress, int endAddress)
        {
            DAO.AddToQueue(() =>
            {
                var l = new List<byte>();
                for (int address = startAddress; address < endAddress; address++)
                {
                    // Only the low 16 bits of the address are sent, high byte first; for example,
                    // 0x0123 gives MSB 0x01 and LSB 0x23.
                    byte LSB = (byte)(address & 0xFF);
                    byte MSB = (byte)((address >> 8) & 0xFF);
                    var buffer = new byte[64];
                    buffer[0] = 0x02;
                    buffer[1] = 0x00;
                    buffer[2] = 0x01;
                    buffer[3] = MSB;
                    buffer[4] = LSB;
                    byte[] data = DAO.SendDataWithReturn(buffer);
                    if (data == null)
                    {
                        ErrorInformer.AddErrorMessage("Read flash call failed in device " + device.GetDeviceName() + ": return was null");
                        return;
                    }
                    // Keeps only byte 2 of each reply.
                    l.Add(data[2]);
                }
                ((SimSportsPedal)device).flashContents = l;
            });
        }
        /// <summary>
        /// Updates ClutchConnected only when two reads in a row both disagree with the stored
        /// value. For example, with stored false, a first reply of 1 triggers a second read; a
        /// second reply of 1 sets true, and a reply of 0 leaves it false. The first reply compares
        /// byte 2 with 1, while the second uses BitConverter.ToBoolean, which treats any nonzero
        /// byte as true.
        /// </summary>
        public void GetPeripheralConnectionState()
        {
            DAO.AddToQueue(() =>
            {
                SimSportsPedal pedal = (SimSportsPedal)device;

                byte[] packageInput = AnalogUtilPIC.CreateGetPeripheralConnectionStateDataPackage();
                byte[] data = DAO.SendDataWithReturn(packageInput, PeripheralConnectionPackageValidationFunc);

                if (data != null && data[0] == (int)CommunicationResult.Success)
                {
                    // There is a chance for the connection state to be not correct due to the timing of the processor and the USB interface.
                    // In this case, the second return will be correct.
                    bool connectedState = data[2] == 1;
                    if (pedal.ClutchConnected != connectedState)
                    {
                        data = DAO.SendDataWithReturn(packageInput, PeripheralConnectionPackageValidationFunc);
                        if (data == null)
                        {
                            ErrorInformer.AddErrorMessage($"Peripheral connection state call failed in device {pedal.GetDeviceHashId()}: return was null");
                            return;
                        }
                        connectedState = BitConverter.ToBoolean(data, 2);
                        if (pedal.ClutchConnected != connectedState)
                        {
                            pedal.ClutchConnected = connectedState;
                        }
                    }
                }
                else
                {
                    // Reached when the first reply is null or its byte 0 is not Success; no state
                    // changes.
                    ErrorInformer.AddErrorMessage($"Peripheral connection state call failed in device {pedal.GetDeviceHashId()} with result: {(CommunicationResult?)data?[0]}");
                }
            });
        }
        /// <summary>
        /// Accepts a reply whose bytes 1 and 2 (the range 1..3 excludes 3) match either expected
        /// pair.
        /// </summary>
        private bool PeripheralConnectionPackageValidationFunc(CommunicationThread communicationThread)
        {
            return ClutchConnectedReturnExpectedCommandTrue.SequenceEqual(communicationThread.Buffer[1..(ClutchConnectedReturnExpectedCommandTrue.Length + 1)])
                || ClutchConnectedReturnExpectedCommandFalse.SequenceEqual(communicationThread.Buffer[1..(ClutchConnectedReturnExpectedCommandFalse.Length + 1)]);
        }
        public void GetPedalCalibrationModeWithAction()
        {
            DAO.AddToQueue(() =>
            {
                GetPedalCalibrationMode();
            });
        }
        private unsafe void GetPedalCalibrationMode()
        {
            // Without calibration-mode support, pedals and handbrakes are set to Manual locally
            // with no USB call; a shifter, which has no calibration mode, is left as it is.
            if (!IsFeatureSupported(PedalFeatureType.CalibrationModes))
            {
                // Workaround, for pedal manual calibration is default state and don't need to be supported also if feature not exist, actual abspos just worked
                if (deviceType == SimDeviceType.Pedal)
                {
                    ((SimSportsPedal)device).SetCalibrationType(PedalCalibrationModeType.Manual);
                    return;
                }
                else if (deviceType == SimDeviceType.Handbrake)
                {
                    ((SimSportsHandbrake)device).SetCalibrationType(PedalCalibrationModeType.Manual);
                    return;
                }
                return;
            }

            // The request is a UsbCommandPacketHid with usbCommand 0x31 and subCommand 0x12, and
            // the reply must pass the Get_Calibration_Mode validation within the timeout.
            byte[] package = StructUtil.Serialize(new UsbCommandPacketHid() { id = 2, usbCommand = 0x31, subCommand = 0x12 });
            byte[] data = DAO.SendDataWithReturn(package, FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Get_Analog_Options, GetAnalogOptions.Get_Calibration_Mode), timeout: 1000);

            if (data == null || !((CommunicationResult)data[0]).Equals(CommunicationResult.Success))
            {
                ErrorInformer.AddErrorMessage($"Get Pedal Calibration Mode call failed in device {device.GetDeviceHashId()} with result: {(CommunicationResult?)data?[0]}");
                return;
            }

            // The reply is deserialized from offset 1 because byte 0 holds the
            // CommunicationResult; the mode is the first data byte.
            UsbCommandPacketHid responseUsbCommand = StructUtil.Deserialize<UsbCommandPacketHid>(data, 1);
            PedalCalibrationModeType calibrationMode = (PedalCalibrationModeType)responseUsbCommand.data[0];

            // A shifter has no calibration mode to keep.
            if (deviceType == SimDeviceType.Pedal)
            {
                ((SimSportsPedal)device).SetCalibrationType(calibrationMode);
            }
            else if (deviceType == SimDeviceType.Handbrake)
            {
                ((SimSportsHandbrake)device).SetCalibrationType(calibrationMode);
            }
        }

        public void SetPedalCalibrationModeWithAction(PedalCalibrationModeType mode)
        {
            DAO.AddToQueue(() =>
            {
                SetPedalCalibrationMode(mode);
            });
        }
        /// <summary>
        /// Silently returns if calibration modes are unsupported. For a pedal set, the requested
        /// mode must also map through EnumUtil to a supported feature; a handbrake skips that
        /// second check.
        /// </summary>
        private unsafe void SetPedalCalibrationMode(PedalCalibrationModeType mode)
        {
            if (!IsFeatureSupported(PedalFeatureType.CalibrationModes)) return;

            PedalFeatureType desiredFeature = EnumUtil.PedalCalibrationModeToPedalFeature(mode);
            if (deviceType == SimDeviceType.Pedal && !IsFeatureSupported(desiredFeature))
            {
                ErrorInformer.AddErrorMessage($"The pedal calibration mode is not supported by this pedal \n{device.GetDeviceIdentifier()}.");
                return;
            }

            var outputPacket = new UsbCommandPacketHid() { id = 2, usbCommand = 0x30, subCommand = 0x12 };
            // Same packet shape as the get request, but with usbCommand 0x30; the requested mode
            // goes in data[0].
            outputPacket.data[0] = (byte)mode;
            byte[] package = StructUtil.Serialize(outputPacket);
            byte[] data = DAO.SendDataWithReturn(package, FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Set_Analog_Options, SetAnalogOptions.Set_Calibration_Mode), timeout: 1000);

            if (data == null || !((CommunicationResult)data[0]).Equals(CommunicationResult.Success))
            {
                ErrorInformer.AddErrorMessage("Set Pedal Calibration Mode call failed in device " + device.GetDeviceName() + " with result: " + (CommunicationResult?)data?[0]);
                return;
            }

            UsbCommandPacketHid responseUsbCommand = StructUtil.Deserialize<UsbCommandPacketHid>(data, 1);
            PedalCalibrationModeType calibrationMode = (PedalCalibrationModeType)responseUsbCommand.data[0];

            // The device must echo the requested mode. On a mismatch the error is logged and the
            // locally stored calibration type is left unchanged.
            if (calibrationMode != mode)
            {
                ErrorInformer.AddErrorMessage($"Set Pedal Calibration mode failed - returned mode was {calibrationMode} instead of {mode}.");
                return;
            }

            // Local state changes only after the device has confirmed the mode.
            if (deviceType == SimDeviceType.Pedal)
            {
                ((SimSportsPedal)device).SetCalibrationType(mode);
            }
            else if (deviceType == SimDeviceType.Handbrake)
            {
                ((SimSportsHandbrake)device).SetCalibrationType(mode);
            }
        }

        public void SetPedalCalibrationInProgressWithAction(bool isInProgress)
        {
            DAO.AddToQueue(() =>
            {
                SetPedalCalibrationInProgress(isInProgress);
            });
        }

        /// <summary>
        /// Sends the in-progress flag as 0 or 1 and updates local state only when the device echoes
        /// the same value. Unlike the calibration-mode packets, this one is serialized with a size
        /// of 4.
        /// </summary>
        private unsafe void SetPedalCalibrationInProgress(bool isInProgress)
        {
            if (!IsFeatureSupported(PedalFeatureType.CalibrationInProgressState)) return;

            var outputPacket = new UsbCommandPacketHid() { id = 2, usbCommand = 0x30, subCommand = 0x13 };
            outputPacket.data[0] = Convert.ToByte(isInProgress);
            byte[] package = StructUtil.Serialize(outputPacket, 4);
            byte[] data = DAO.SendDataWithReturn(package, FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, PedalSubFunctions.Set_Analog_Options, SetAnalogOptions.Set_Calibration_In_Progress), timeout: 1000);

            if (data == null || !((CommunicationResult)data[0]).Equals(CommunicationResult.Success))
            {
                ErrorInformer.AddErrorMessage("Set Pedal Calibration in progress call failed in device " + device.GetDeviceName() + " with result: " + (CommunicationResult?)data?[0]);
                return;
            }

            UsbCommandPacketHid responseUsbCommand = StructUtil.Deserialize<UsbCommandPacketHid>(data, 1);
            bool resultCalibrationInProgressState = Convert.ToBoolean(responseUsbCommand.data[0]);

            if (resultCalibrationInProgressState != isInProgress)
            {
                ErrorInformer.AddErrorMessage($"Set Pedal Calibration in progress failed - returned mode was {resultCalibrationInProgressState} instead of {isInProgress}.");
                return;
            }

            // Any device type other than a pedal set takes the handbrake branch here.
            if (deviceType == SimDeviceType.Pedal)
            {
                ((SimSportsPedal)device).SetCalibrationInProgress(isInProgress);
            }
            else
            {
                ((SimSportsHandbrake)device).SetCalibrationInProgress(isInProgress);
            }
        }
    }
}
