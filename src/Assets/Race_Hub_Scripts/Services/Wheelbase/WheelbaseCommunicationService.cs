using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Mediators.LedRendering;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.DAO.DataObjects;
using USBHandler = QuavaVex.Services.USBHandler;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.Wheelbase
{
    public partial class WheelbaseCommunicationService : ICommunicationService, IDisposable
    {
        /// <summary>
        /// Each strip is counted as 26 LEDs when SendLedSequence sizes a frame, whatever the
        /// device's real strip length; for example, 2 strips give ledCountTotal 52.
        /// </summary>
        private const int maxStripLength = 26;
        /// <summary>
        /// In the 8-bit color format, 52 LEDs need ceil(52 / 18) = 3 packets.
        /// </summary>
        private const int ledCountPerPacket = 18;
        /// <summary>
        /// In the 16-bit RGB555 format, 52 LEDs need ceil(52 / 27) = 2 packets.
        /// </summary>
        private const int ledCountPerPacket16Bit = 27;
        /// <summary>
        /// Sets the length of canDeviceInfos and of the span copied out of the CAN reply, and is
        /// also the third byte of getCanDeviceInfosValidationArr.
        /// </summary>
        private const int canDeviceCount = 7;
        
        /// <summary>
        /// Set to null by Dispose. Public wrappers use DAO?. and do nothing after that, but the
        /// private senders dereference DAO directly.
        /// </summary>
        private DeviceUsbCommunicatorHidV2 DAO;
        private SimSportsWheelbase _wheelbase;
        /// <summary>
        /// Read once from the wheelbase in the constructor. Command packets are serialized to this
        /// size, while LED packets use DAO.UBufferSize instead.
        /// </summary>
        private readonly uint bufferSize;
        private readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettingsDict;
        
        /// <summary>
        /// Filled by the read-thread hook and by ReadHidInput. X starts at 32768, the value
        /// ReadHidInput tests on the last published report while the base is not operational.
        /// </summary>
        private WheelbaseHidButtonReport report = new WheelbaseHidButtonReport{X = 32768};
        /// <summary>
        /// Pre-allocated and overwritten in place by each GetConnectedCanDevices call, so readers
        /// see whatever the last successful reply held.
        /// </summary>
        private readonly CanDeviceInfoShort[] canDeviceInfos = new CanDeviceInfoShort[canDeviceCount];
        private int sizeOfCanDeviceInfos;
        
        private System.Drawing.Color[] colors;
        /// <summary>
        /// Resized in SendLedSequence to _wheelbase.Leds.Count the first time the 16-bit path runs
        /// with a different LED count.
        /// </summary>
        private ushort[] colors555 = new ushort[168];
        /// <summary>
        /// This field and the arrays below are indexed by packet number within one frame, so a
        /// frame can use at most ten packets.
        /// </summary>
        private int totalWaitTime = 0;
        private long totalElapsedTransmissionTime;
        private readonly System.Diagnostics.Stopwatch _stopwatchSendLedSequence = new System.Diagnostics.Stopwatch();
        private readonly System.Diagnostics.Stopwatch _stopwatchSendLedSequenceTransmissionTimes = new Stopwatch();
        private int[] waitTimes = new int[10];
        private long[] totalTimesAtEachPacketAfterTransmission = new long[10];
        private long[] transmissionTimesForEachPacket = new long[10];
        private long[] totalTimesForEachPacket = new long[10];
        
        /// <summary>
        /// Starts with an empty LED list and is replaced in SetFrameTimeTargetAndBufferSize with a
        /// buffer built from the wheelbase's LEDs.
        /// </summary>
        private LedColorBuffer _colorBufferForTransmit = new(new List<SimDeviceLed>());
        /// <summary>
        /// Restarted at the start of every LED frame. Its reading just before a restart is the time
        /// since the previous frame began.
        /// </summary>
        private readonly Stopwatch _stopwatchLeds = new Stopwatch();
        private readonly Stopwatch _stopwatchLedsTimeBetweenCalls = new Stopwatch();
        /// <summary>
        /// Struct reused for every 16-bit LED packet. BuildAndSendLedSequencePacket16Bit rewrites
        /// its header fields and LED payload each time.
        /// </summary>
        private WheelbaseSetLedSequencePacket16Bit _packet;

        /// <summary>
        /// Milliseconds per LED frame. The default 16.66 gives a ring of 1000 / 16.66 ≈ 60 entries
        /// once SetFrameTimeTargetAndBufferSize runs.
        /// </summary>
        private float _frameTimeTarget = 16.66f;
        /// <summary>
        /// Ring of recent frame durations in milliseconds. It stays null until
        /// SetFrameTimeTargetAndBufferSize runs, and SendLedLightSequenceByStrip averages it on
        /// every frame.
        /// </summary>
        private long[] _previousTransmissionTimes;
        private double _previousTransmissionTimesAverage;
        /// <summary>
        /// How far the last frame ran over the ring average, clamped at zero. It is added to the
        /// measured elapsed time so that a slow frame shortens the next sleep.
        /// </summary>
        private double _transmissionTimeDifference;
        private int _previousTransmissionTimesIndex;
        private long _ledTransmissionTimeLast;
        /// <summary>
        /// 90% of the frame target, truncated to whole milliseconds. It is the budget
        /// GetWaitTimeUntilNextPacket spreads across the packets of one frame.
        /// </summary>
        private long _safeTotalTransmissionTime;
        private readonly List<UnityEngine.Color> _colorsCompensated = new List<UnityEngine.Color>(156);
        /// <summary>
        /// When true, SendLedLightSequenceByStrip counts frames and logs the count about once per
        /// second.
        /// </summary>
        public bool logFps = false;
        private DateTime timeLastSecondStart;
        private int _countThisSec;

        /// <summary>
        /// Stores the link and device model, reads the buffer size and pre-fills the CAN info
        /// array. The read-thread hook is registered last, after _wheelbase is assigned, because
        /// the hook dereferences it.
        /// </summary>
        public WheelbaseCommunicationService(DeviceUsbCommunicatorHidV2 DAO, SimSportsWheelbase wheelbase, 
            ConcurrentDictionary<WheelbaseHardwareSettings, uint> hardwareSettingsDict)
        {
            this.DAO = DAO;
            this._wheelbase = wheelbase;
            this._hardwareSettingsDict = hardwareSettingsDict;
            this.bufferSize = wheelbase.GetBufferSize();
            // Marshalled byte size of all seven CanDeviceInfoShort entries together.
            this.sizeOfCanDeviceInfos = Marshal.SizeOf(typeof(CanDeviceInfoShort)) * canDeviceCount;

            for (var i = 0; i < canDeviceInfos.Length; i++)
            {
                canDeviceInfos[i] = new CanDeviceInfoShort();
            }
            
            DAO.AddSecondaryValidationFuncToReadThread(HidSecondaryValidationFunc);
        }

        /// <summary>
        /// Byte pattern given to FuncUtil.CreateUsbValidationFunc so that only the matching CAN
        /// device-list reply is accepted.
        /// </summary>
        private readonly byte[] getCanDeviceInfosValidationArr = {(byte)'l', (byte)'3', canDeviceCount};

        /// <summary>
        /// Runs for buffers seen by DAO's read thread. Byte 0 holds the communication result, so
        /// the report ID is at byte 1 and the button report starts at byte 2. Reports are parsed
        /// only while the base is operational.
        /// </summary>
        private void HidSecondaryValidationFunc(CommunicationThread thread)
        {
            if (thread.Buffer[1] != (byte)WheelbaseReportIDs.input_report) return;
            if (_wheelbase.systemStatus != WheelbaseSystemStatus.operational) return;

            StructUtil.Deserialize(thread.Buffer, ref report, 2);
            ParseHidButtonReport();
        }

        /// <summary>
        /// Queues three reads, each with 5 retries: main status, secondary status and profile store
        /// header. It then queues the profile and hardware-settings reads.
        /// </summary>
        public void GetDeviceInfoAndStatus()
        {
            RequestStatusUpdateWithAction(5);
            RequestCalvelinStatusUpdateWithAction(5);
            GetProfileStoreHeaderWithAction(5);
            
            
            //If we have more than 0 profiles, go get them
            if (_wheelbase?.latestPacket.payload.numberofprofiles > 0)
            {
                // The list is cleared here on the caller's thread. GetAllProfiles clears it again
                // inside the queued action before filling it.
                _wheelbase.Profiles.Clear();
                GetAllProfilesWithAction();
            }
            
            GetHardwareSettingsWithAction();
        }

        /// <summary>
        /// A retries value of 0 becomes one attempt. For example, retries 3 sends up to three times
        /// and stops at the first success. The error is logged once, only if every attempt failed.
        /// </summary>
        public void SendUsbCommandWithAction(WheelbaseUsbCommand command, ushort value = 0, ushort value2 = 0, int retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            DAO?.AddToQueue(() =>
            {
                var packet = new WheelbaseCommandPacket
                {
                    reportID = (byte)WheelbaseReportIDs.outgoing,
                    command = (byte)command,
                    value = value,
                    value2 = value2
                };
        
                var success = false;
                for(var i = 0; i < retries; i++)
                {
                    success = DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize));
                    if (success) break;
                }
                
                if (!success)
                {
                    ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SendUsbCommand - Failed to send USB Command");
                }
            });
        }

        /// <summary>
        /// Puts the caller's action on DAO's queue unchanged. It is used for work that must take
        /// its turn with the queued commands.
        /// </summary>
        public void AddDummyCommandToQueue(Action action)
        {
            DAO?.AddToQueue(action);
        }

        public void EnterBootloaderWithAction(bool unlockSerial = false)
        {
            DAO?.AddToQueue(() =>
            {
                EnterBootloader(unlockSerial);
            });
        }

        /// <summary>
        /// Runs on the caller's thread and bypasses the queue, unlike EnterBootloaderWithAction.
        /// </summary>
        public void EnterBootloaderDirectly(bool unlockSerial)
        {
            EnterBootloader(unlockSerial);
        }

        public void EnterBootloaderDirectly()
        {
            EnterBootloader();
        }

        /// <summary>
        /// Sends the bootloader command with no read-back.
        /// </summary>
        private void EnterBootloader(bool unlockSerial = false)
        {
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.enter_bootloader,
                value = 0,
                value2 = 0
            };

            byte[] tempBuffer = StructUtil.Serialize(packet, bufferSize);
            
            // The two bytes are patched into the serialized buffer, so they replace whatever the
            // packet fields placed at offsets 2 and 3.
            if (unlockSerial)
            {
                tempBuffer[2] = 0x63;
                tempBuffer[3] = 0x62;
            }

            if (!DAO.SendDataNoRead(tempBuffer))
            {
                ErrorInformer.AddMessageWithTrace("WheelbaseCommunicationService.EnterBootloader - Failed to send USB Command", Environment.StackTrace);
                return;
            }

            // Reached only after a successful send. A failed send returns above and leaves the
            // connected flag as it was.
            _wheelbase.connected = false;
        }

        /**
         * Create one packet for the specified SMP register value.
         */
        public void ChangeRegisterValueWithAction(WheelbaseSMPRegisters register, int value)
        {
            DAO?.AddToQueue(() =>
            {
                ChangeRegisterValue(register, value);
            });
        }

        /// <summary>
        /// Writes one register. Only slot 0 of addrs and values is filled, and every other slot
        /// keeps its default value.
        /// </summary>
        private unsafe void ChangeRegisterValue(WheelbaseSMPRegisters register, int value)
        {
            var packet = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_user_device_and_operational_settings
            };
            packet.addrs[0] = (ushort)register;
            packet.values[0] = value;

            if (!DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize), 5))
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ChangeRegisterValue - failed");
            }
        }
        
        /// <summary>
        /// The callback runs in both outcomes and receives whether any attempt succeeded. A retries
        /// value of 0 becomes one attempt.
        /// </summary>
        public void RequestSettingsSaveWithAction(Action<bool> callBack, uint retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            DAO?.AddToQueue(() =>
            {
                var packet = new WheelbaseCommandPacket
                {
                    reportID = (byte)WheelbaseReportIDs.outgoing,
                    command = (byte)WheelbaseUsbCommand.save_user_settings,
                    value = 0,
                    value2 = 0
                };
        
                var success = false;
                for(var i = 0; i < retries; i++)
                {
                    success = DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize));
                    if (success) break;
                }
                
                if (!success)
                {
                    ErrorInformer.AddMessageWithTrace("WheelbaseCommunicationService.RequestSettingsSaveWithAction - Failed to send USB Command", Environment.StackTrace);
                }
                
                callBack.Invoke(success);
            });
        }

        /**
         * This function used to require a read queue but no longer does.
         * The status request is now able to run on the normal queue and validated correctly.
         * We do this as the queue can (and does) hang up on heavy usage (LED rendering).
         */
        public void RequestStatusUpdateWithAction(uint retries = 0, bool useReplacementQueue = false, int timeout = 100)
        {
            // With useReplacementQueue, the request goes to DAO's unique replacement queue under
            // the GetStatus key instead of the normal queue.
            if (useReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, () => RequestStatusUpdate(retries, timeout));
                return;
            }

            DAO?.AddToQueue(() => RequestStatusUpdate(retries, timeout));
        }

        /// <summary>
        /// Blocks the calling thread until the request and its retries finish.
        /// </summary>
        public void RequestStatusUpdateSynchronously(uint retries = 0, int timeout = 100)
        {
            RequestStatusUpdate(retries, timeout);
        }

        /// <summary>
        /// Each pass sends request_status and waits for a validated reply. A reply counts only when
        /// byte 0 is 2 and the command byte is 1. It is then deserialized from offset 1 and passed
        /// to the model with a timestamp. The same retries count is also handed to
        /// SendDataWithReturn.
        /// </summary>
        private void RequestStatusUpdate(uint retries = 0, int timeout = 100)
        {
            retries = retries == 0 ? 1 : retries;
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.request_status
            };
            
            for(var i = 0; i < retries; i++)
            {
                var result = DAO.SendDataWithReturn(StructUtil.Serialize(packet, bufferSize),
                    FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.reply_status),
                    retries, timeout);
                
                // A null reply or a failed result byte moves on to the next pass without logging.
                if (result == null || result[0] != 2) continue;
                
                if (result[2] == 1)
                {
                    try
                    {
                        (WheelbaseStatusReplyPacket,DateTime) temp = (
                            StructUtil.Deserialize<WheelbaseStatusReplyPacket>(result, 1),
                            DateTime.Now);
                        _wheelbase.ParseStatusReplyPacket(temp);
                    }
                    catch (Exception e)
                    {
                        // A parse exception is logged, and the request is sent again on the next
                        // pass.
                        ErrorInformer.AddException(e);
                        continue;
                    }

                    // Returning here on success is what keeps the final error below from being
                    // logged.
                    return;
                }
                
                // The device answered with a different command. This is logged, and the loop tries
                // again.
                ErrorInformer.AddMessageWithTrace("Failed to get status reply. Returned command value was " + result[2], Environment.StackTrace);
            }
            
            ErrorInformer.AddErrorWithTrace("Failed to get " + _wheelbase.GetDeviceName() + "status reply after retries");
        }
        
        /**
         * This function used to require a read queue but no longer does.
         * The status request is now able to run on the normal queue and validated correctly.
         * We do this as the queue can (and does) hang up on heavy usage (LED rendering).
         */
        public void RequestCalvelinStatusUpdateWithAction(uint retries = 0)
        {
            DAO?.AddToQueue(() =>
            {
                RequestCalvelinStatusUpdate(retries);
            });
        }
        
        /// <summary>
        /// Same loop as RequestStatusUpdate, but it passes no timeout, stops with break on success
        /// and expects command byte 12.
        /// </summary>
        private void RequestCalvelinStatusUpdate(uint retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            var packet = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.request_status_calvelin
            };
            
            for(var i = 0; i < retries; i++)
            {
                var result = DAO.SendDataWithReturn(StructUtil.Serialize(packet, bufferSize),
                    FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.reply_calvelin_status),
                    retries);
                
                if (result == null || result[0] != 2) continue;
                // 12 is the Calvelin status reply command; unlike RequestStatusUpdate, exhausting
                // the tries here logs nothing further.
                if (result[2] == 12)
                {
                    try
                    {
                        _wheelbase.ParseCalvelinStatusReplyPacket(StructUtil.Deserialize<WheelbaseCalvelin_StatusReplyPacket>(result, 1));
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddException(e);
                        continue;
                    }

                    break;
                }
                
                ErrorInformer.AddMessageWithTrace("Failed to get calvelin status reply. Returned command value was " + result[2], Environment.StackTrace);
            }
        }
        
        /// <summary>
        /// The local function lets both queue variants share one action. The replacement queue is
        /// keyed by GetInput.
        /// </summary>
        public void ReadHidInputWithAction(bool useReplacementQueue = false)
        {
            void Action() => ReadHidInput();
            
            if (useReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, Action);
                return;
            }
            
            DAO?.AddToQueue(Action);
        }

        public void ReadHidInputDirectly()
        {
            ReadHidInput();
        }

        /// <summary>
        /// While the base is not operational, no USB read happens. The held report is published
        /// with a fresh timestamp only while the last published report's X still equals 32768.
        /// Otherwise it reads an input report and parses it when bytes 0 and 1 match.
        /// </summary>
        private void ReadHidInput()
        {
            if (_wheelbase.systemStatus != WheelbaseSystemStatus.operational)
            {
                if (_wheelbase.latestInputReport.Item1.X != 32768) return;
                _wheelbase.latestInputReport = (report, DateTime.Now);
                return;
            }
                
            var tempBytes =
                DAO.ReadDataWithLoopAndRetries(WheelbaseReportIDs.input_report, 0, 0, 15);
            
            // Both the result byte and the report ID must match. Otherwise the previous report is
            // kept and nothing is parsed.
            if (tempBytes[0] != 2 || tempBytes[1] != (byte)WheelbaseReportIDs.input_report) return; 
            
            report = StructUtil.Deserialize<WheelbaseHidButtonReport>(tempBytes, 2);
                ParseHidButtonReport();
        }
        
        /// <summary>
        /// Read, bitfield parse and status refresh share one queued action, so the bitfields are
        /// parsed only after every setting has been read.
        /// </summary>
        public void GetHardwareSettingsWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                GetAllHardwareSettings();
                _wheelbase.ParseHardwareSettingsBitfields();
                RequestStatusUpdate();
            });
        }

        public void SendAllHardwareSettingsWithAction()
        {
            DAO?.AddToQueue(SendAllHardwareSettings);
        }
        
        public void GetAllProfilesWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                GetAllProfiles();
                RequestStatusUpdate();
            });
        }
        
        /// <summary>
        /// Rebuilds _wheelbase.Profiles from the device. The target count is
        /// latestPacket.payload.numberofprofiles, or profileCountOverride when that is 0 or more.
        /// The list must also reach defaultProfilesCount. There are up to three full passes, and
        /// each index gets up to three tries.
        /// </summary>
        private void GetAllProfiles(int profileCountOverride = -1)
        {
            // True while the list is smaller than the target or smaller than the default-profile
            // count. For example, with a target of 5 and 4 profiles fetched, another pass runs.
            bool ProfilesCountTooLow()
            {
                if (profileCountOverride == -1)
                {
                    return _wheelbase.Profiles.Count < _wheelbase.latestPacket.payload.numberofprofiles
                           || _wheelbase.Profiles.Count < _wheelbase.latestPacket.payload.defaultProfilesCount;
                }
                
                return _wheelbase.Profiles.Count < profileCountOverride
                       || _wheelbase.Profiles.Count < _wheelbase.latestPacket.payload.defaultProfilesCount;
            }
            
            // An override of 4 fetches indices 0 to 3. Any negative override uses the device's
            // reported count.
            var profileCount = profileCountOverride < 0
                ? _wheelbase.latestPacket.payload.numberofprofiles
                : (ushort)profileCountOverride;
        
            var count = 0;
            ErrorInformer.AddMessage("Getting all wheelbase profiles");
            _wheelbase.Profiles.Clear(); // Remove all profiles, they will now be retrieved from the device.
            
            while (ProfilesCountTooLow() && count < 3)
            {
                // Each pass starts from an empty list, so profiles are never appended twice.
                _wheelbase.Profiles.Clear();
                for (ushort i = 0; i < profileCount; i++)
                {
                    // Retry a few times if failure.
                    for (var j = 0; j < 3; j++)
                    {
                        var profile = GetProfileData(i);

                        if (profile == null)
                        {
                            // A failed fetch pauses DAO's queue for 0.1 before the same index is
                            // tried again. After three failures the index is skipped, and the
                            // short list triggers another pass.
                            DAO.HaltQueueExecutionForTime(0.1f);
                            continue;
                        }
                        
                        _wheelbase.Profiles.Add(profile);
                        break;
                    }
                    
                }

                // Only a pass that ends short increments count. A complete pass ends the while
                // loop with count below 3.
                if (ProfilesCountTooLow())
                {
                    ErrorInformer.AddErrorWithTrace("Getting wheelbase profiles returned the incorrect amount of profiles | count: " 
                                                    + _wheelbase.Profiles.Count + ", should be " + _wheelbase.latestPacket.payload.numberofprofiles);
                    count++;
                }
            }

            // count is 3 only when all three passes came up short. In that case the wheelbase
            // model is disposed.
            if (count == 3)
            {
                ErrorInformer.AddErrorWithTrace("Getting wheelbase profile count still not correct after retries - disposing");
                _wheelbase.Dispose();
            }

        }
        
        /// <summary>
        /// The profile-changed event fires after SendProfile returns, whatever the send's outcome.
        /// </summary>
        public void SendProfileWithAction(int profileIndex, bool triggerEvent = false)
        {
            DAO?.AddToQueue(() =>
            {
                SendProfile(profileIndex);
                if (triggerEvent)
                {
                    _wheelbase.OnProfileChangedEvent(profileIndex);
                }
            });
        }

        public void SetActiveProfileWithAction(int profileIndex)
        {
            DAO?.AddToQueue(() =>
            {
                SetActiveProfile(profileIndex);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Sends activate_profile with the index cast to ushort and returns whether the send
        /// succeeded, without waiting for a reply.
        /// </summary>
        private bool SetActiveProfile(int profileIndex)
        {
            var packet = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.activate_profile,
                value = (ushort)profileIndex
            };
            
            bool result = DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize));
            if (!result)
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetActiveProfile - Unsuccessful data transmission. byte store was not sent");
            }
            
            return result;
        }

        public void SetNumberOfProfilesWithAction(int numberOfProfiles)
        {
            DAO?.AddToQueue(() =>
            {
                SetNumberOfProfiles(numberOfProfiles);
                RequestStatusUpdate();
            });
        }

        /// <summary>
        /// Values below 1 are raised to 1, so 0 or -3 both send 1. There is no upper bound.
        /// </summary>
        private bool SetNumberOfProfiles(int numberOfProfiles)
        {
            if (numberOfProfiles < 1)
            {
                numberOfProfiles = 1;
            }
            
            var packet = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_num_profile,
                value = (ushort)numberOfProfiles
            };

            bool result = DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize));
            if (result == false)
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetNumberOfProfiles - Unsuccessful data transmission. New number of profiles was not sent");
            }
            
            return result;
        }
        
        public void SetDefaultProfileWithAction(int profileIndex)
        {
            DAO?.AddToQueue(() =>
            {
                SetDefaultProfile(profileIndex);
                RequestStatusUpdate();
            });
        }

        private bool SetDefaultProfile(int profileIndex)
        {
            // The range check uses the local Profiles list. With 5 profiles, an index of 7 or -1
            // becomes 0.
            profileIndex = profileIndex < _wheelbase.Profiles.Count && profileIndex >= 0 ? profileIndex : 0;
            
            var packet = new WheelbaseCommandPacket()
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_default_profile,
                value = (ushort)profileIndex
            };

            bool result = DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize));
            if (result == false)
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetNumberOfProfiles - Unsuccessful data transmission. New number of profiles was not sent");
            }
            
            return result;
        }
        
        /// <summary>
        /// Appends locally, writes the new profile to the last slot, sends the new count and
        /// activates that slot. It optionally re-reads every profile, then refreshes status. For
        /// example, with 4 profiles the new one is index 4 and the count sent is 5.
        /// </summary>
        public void AddProfileWithAction(WheelbaseProfile profileToAdd, bool triggerEvent = true, bool getAllProfiles = true)
        {
            DAO?.AddToQueue(() =>
            {
                _wheelbase.Profiles.Add(profileToAdd);
                
                var newProfileCount = _wheelbase.Profiles.Count;
                SendProfile(newProfileCount - 1); //Send new profile at the expected position.

                SetNumberOfProfiles(newProfileCount); //send new number of profiles to the WB.
                SetActiveProfile(newProfileCount - 1); //Activate newly added profile. 

                if (getAllProfiles)
                {
                    // The override is needed because latestPacket still holds the old profile
                    // count until the status request below runs.
                    GetAllProfiles(newProfileCount);
                }
                
                RequestStatusUpdate(); //verify the readOnlyProfileCount is the same as the response packet.
                
                if (triggerEvent)
                {
                    // The event receives CurrentProfile after the status refresh, rather than the
                    // index that was activated.
                    _wheelbase.OnProfileChangedEvent(_wheelbase.CurrentProfile);
                }
            });
        }
        
        /// <summary>
        /// The status refresh and event run only when DeleteProfile passed its index checks and
        /// returned true.
        /// </summary>
        public void DeleteProfileWithAction(int profileIndex)
        {
            DAO?.AddToQueue(() =>
            {
                if (!DeleteProfile(profileIndex)) return;
                RequestStatusUpdate();
                _wheelbase.OnProfileChangedEvent(_wheelbase.CurrentProfile);
            });
        }

        /// <summary>
        /// Indices at or past the end, and indices inside the read-only default block, are rejected
        /// with false. Otherwise the later profiles are shifted down one slot on the device, the
        /// count is reduced, and the list is re-read.
        /// </summary>
        private bool DeleteProfile(int profileIndex)
        {
            var profileCount = _wheelbase.Profiles.Count;
            //Check if the index is in the correct range. Return if it isn't.
            if (profileIndex >= profileCount)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Index too large. Received index = {profileIndex} | Max index = {profileCount - 1}", Environment.StackTrace);
                return false;
            }

            // Default profiles take the first defaultProfilesCount slots. With 2 defaults, indices
            // 0 and 1 are refused.
            if (profileIndex < _wheelbase.latestPacket.payload.defaultProfilesCount) //Default profiles at the beginning of the array.
            {
                ErrorInformer.AddMessageWithTrace(
                    $"Index points to read-only profile. Received index = {profileIndex} | Read-only profiles are located below index {_wheelbase.latestPacket.payload.defaultProfilesCount}", Environment.StackTrace);
                return false;
            }

            //Marked for deletion is not the last profile in the array.
            if (profileIndex != profileCount - 1)
            {
                //Loop from the profile to be deleted and shift all profiles one index towards the beginning of the array.
                for (var i = profileIndex; i < profileCount - 1; i++)
                {
                    var index = i + 1;
                    //Reorder.
                    SendProfile(index, i);
                    
                    //update default profile.
                    if (_wheelbase.latestPacket.payload.defaultProfileIndex == index)
                    {
                        // A failed default-profile update disposes the model and stops the
                        // shifting. Execution still continues to the count update below.
                        if (!SetDefaultProfile(i))
                        {
                            ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.DeleteProfile - Failed to set default profile. Disposing device");
                            _wheelbase.Dispose();
                            break;
                        }
                    }
                    
                    //Update active profile.
                    if (_wheelbase.CurrentProfile == index)
                    {
                        SetActiveProfile(i);
                    }
                }
            }
            else // If it is the last profile and the active profile is set on index after end of array
            {
                // Deleting the last slot moves the active profile back one slot when it was active.
                if (_wheelbase.CurrentProfile == profileIndex)
                {
                    // For example, with 5 profiles, deleting the active index 4 activates index 3.
                    SetActiveProfile(profileIndex - 1);
                }
            }
            
            // The count is sent before the re-read, and the override matches the new count because
            // latestPacket has not been refreshed yet.
            SetNumberOfProfiles(profileCount - 1); // Update number of profiles
            GetAllProfiles(profileCount - 1); // Update profiles in Sim Hub
            return true;
        }

        public void ActivateHighTorqueWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                ActivateHighTorque();
            });
        }

        /// <summary>
        /// Handshake sequence: a settings write to register 6071 with value2 107, then a
        /// drive-parameter read that carries a challenge in values[0]. The computed answer is
        /// written back to the same register. Success is judged only by the HIGH_TORQUE_MODE_BIT
        /// status bit after status refreshes.
        /// </summary>
        private unsafe void ActivateHighTorque(bool disableStandby = false)
        {
            ErrorInformer.AddMessage("Activating " + _wheelbase.GetDeviceName() + "'s High Force Feedback mode"); 
            
            var challengeRequestPacket = CreateWheelbaseSetSettingsDataPacket(new List<int>{6071});
            challengeRequestPacket.value2 = 107;
            
            var success = DAO.SendDataNoRead(StructUtil.Serialize(challengeRequestPacket, bufferSize), 5);
            // A 10 ms pause comes before the drive-parameter read, and it also applies when the
            // send failed.
            Thread.Sleep(10);
            if (!success)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Sending start_read_drive_params command failed");
                return; //Cannot proceed.
            }
            
            var packet = new WheelbaseCommandPacket();
            packet.reportID = (byte)WheelbaseReportIDs.outgoing;
            packet.command = (byte)WheelbaseUsbCommand.start_read_drive_params;

            var driveParams = new byte[bufferSize + 1]; //Prepare output buffer.

            //Try to ask for the parameters that a Challenge Response can be calculated from.
            for(var i = 0; i < 5; i++)
            {
                driveParams = DAO.SendDataWithReturn(StructUtil.Serialize(packet, bufferSize), WheelbaseReportIDs.incoming, 5);
                // A reply is accepted only if byte 0 is 2 and the command byte is
                // reply_drive_params. Other replies are retried, up to five requests in all.
                if (driveParams != null && driveParams[0] == 2 && driveParams[2] == (byte)WheelbaseUsbCommand.reply_drive_params)
                {
                    //confirm correct reply
                    break;
                }
            }

            // Tested again after the loop because the loop also ends when all five tries are used
            // up.
            if (driveParams == null || driveParams[0] != 2 || driveParams[2] != (byte)WheelbaseUsbCommand.reply_drive_params)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Activate High Force Feedback command failed during read of parameters" +
                $"\nExpected {(byte) WheelbaseUsbCommand.reply_drive_params} but got {driveParams?[2]}"); //Cannot proceed.
                return;
            }
            
            // The reply is deserialized into the same variable, so fields the lines below do not
            // set keep the reply's values.
            challengeRequestPacket = StructUtil.Deserialize<WheelbaseSetSettingsDataPacket>(driveParams, 1);
            var number = CalculateHighTorqueChallengeAnswer((uint)challengeRequestPacket.values[0]);
            
            //Construct Challenge response packet and fill with reply data
            challengeRequestPacket.reportID = (byte)WheelbaseReportIDs.outgoing;
            challengeRequestPacket.command = (byte)WheelbaseUsbCommand.set_user_device_and_operational_settings;
            challengeRequestPacket.value2 = 107;
            challengeRequestPacket.addrs[0] = 6071;
            challengeRequestPacket.values[0] = (int)number;

            //Check if device High Force feedback mode is active, otherwise send the challenge response again, up to five times.
            for (var i = 0; i < 5 && _wheelbase[WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT].Status == false; i++)
            {
                //Send myDataRequest and complete handshake procedure.
                success = DAO.SendDataNoRead(StructUtil.Serialize(challengeRequestPacket, bufferSize), 5);
                // The 100 ms pause comes before the status refresh that the next loop check
                // depends on.
                Thread.Sleep(100);
                RequestStatusUpdate(5);
                if (!success)
                {
                    ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - Sending Challenge response failed");
                }
            }

            if (_wheelbase[WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT].Status == false)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.ActivateHighTorque - High Force Feedback mode is not active after five challenge responses");
            }
        }
        
        public void PlaySoundWithAction(WheelbaseSoundEffectId soundEffectId)
        {
            DAO?.AddToQueue(() =>
            {
                PlaySound(soundEffectId);
            });
        }
        
        /// <summary>
        /// Plain one-register write: the sound id goes into slot 0 for register 6070, with no
        /// read-back.
        /// </summary>
        private unsafe void PlaySound(WheelbaseSoundEffectId soundEffectId)
        {
            var challengeRequestPacket = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_user_device_and_operational_settings
            };
            challengeRequestPacket.addrs[0] = 6070;
            challengeRequestPacket.values[0] = (int)soundEffectId;
            
            var success = DAO.SendDataNoRead(StructUtil.Serialize(challengeRequestPacket, bufferSize), 5);
            if (!success)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.PlaySound - failed");
            }
        }

        public void DisableHighTorqueModeWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                DisableHighTorqueMode();
                RequestStatusUpdate();
            });
        }

        /**Send High Force feedback mode deactivation command*/
        private unsafe void DisableHighTorqueMode()
        {
            ErrorInformer.AddMessage("Deactivating " + _wheelbase.GetDeviceName() + "'s High Force Feedback mode");
            var challengeRequestPacket = new WheelbaseSetSettingsDataPacket();
            challengeRequestPacket.reportID = (byte)WheelbaseReportIDs.outgoing;
            challengeRequestPacket.command = (byte)WheelbaseUsbCommand.set_user_device_and_operational_settings;
            challengeRequestPacket.value2 = 107;
            challengeRequestPacket.addrs[0] = 6071;
            //Send myDataRequest and complete handshake procedure.
            if (!DAO.SendDataNoRead(StructUtil.Serialize(challengeRequestPacket, bufferSize)))
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.DisableHighTorqueMode - Sending disable High Force Feedback command failed");
            }
        }

        /**
         * This method is used to generate the correct answer to the challenge given by the hardware upon requesting high force mode.
         */
        private static uint CalculateHighTorqueChallengeAnswer(uint challenge)
        {
            var number = challenge;
            
            number = ((number ^ 142513622) & 0xFFFFFFFF) ^ ((number *23734) & 0xFFFFFFFF) ^ 
                     (((((number *8564) + 16482) & 0xFFFFFFFF) ^ 19115220) ^ (((number*7) << 14) & 0xFFFFFFFF));
            
            number = (((number ^ 1643329447) & 0xFFFFFFFF) ^ ((number*782) & 0xFFFFFFFF)) ^ 
                     (((((number *11234) + 4427) & 0xFFFFFFFF) ^ 137191278) ^ (((number*8) << 15) & 0xFFFFFFFF));

            if(number == 0)
                number = 1;
            
            number &= 536870911;
            
            return number;
        }

        /// <summary>
        /// SetAllLeds does the sending. The replacement variant is keyed by SetAllLeds.
        /// </summary>
        public void SetLedColorWithAction(UnityEngine.Color color, bool UseReplacementQueue = false)
        {
            if (UseReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetAllLeds, () => SetAllLeds(color));
                return;
            }

            DAO?.AddToQueue(() => SetAllLeds(color));
        }

        public void GetAllLedsWithAction()
        {
            DAO?.AddToQueue(() =>
            {
                GetAllLeds();
            });
        }

        /// <summary>
        /// retries is normalised here and again inside GetProfileStoreHeader, so callers may pass 0
        /// for one attempt.
        /// </summary>
        public void GetProfileStoreHeaderWithAction(uint retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            DAO?.AddToQueue(() =>
            {
                GetProfileStoreHeader(retries);
            });
        }
        
        /// <summary>
        /// The header is replaced only when the communication result is Success and the
        /// deserialized header's own command field matches. Otherwise the previous
        /// ProfileStoreHeader stays in place.
        /// </summary>
        private void GetProfileStoreHeader(uint retries = 0)
        {
            retries = retries == 0 ? 1 : retries;
            //Prepare profileHeader request
            var profileRequest = new WheelbaseSetSettingsDataPacket() //Create wheelbase set wheelbase header packet.
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.requestprofileheaderdata
            };

            var profileResult = DAO.SendDataWithReturn(StructUtil.Serialize(profileRequest, bufferSize), 
                FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.requestprofileheaderdata),
                retries);

            // A null reply gives a null result, which fails the comparison below, and the log
            // shows an empty result.
            var resultCommunication = (USBHandler.CommunicationResult?)profileResult?[0];
            if (resultCommunication != USBHandler.CommunicationResult.Success) //test if the hid write and hid read were successful.
            {
                ErrorInformer.AddErrorWithTrace($"Getting profile store header for wheelbase failed. Com result: {resultCommunication}");
                return;
            }

            var newHeader = StructUtil.Deserialize<WheelbaseProfileStoreHeaderPacket>(profileResult, 1);
            
            if (newHeader.command != (int)WheelbaseUsbCommand.requestprofileheaderdata)
            {
                ErrorInformer.AddErrorWithTrace($"Getting profile store header for wheelbase failed. returned command: {(WheelbaseUsbCommand)newHeader.command}");
                return;
            }
            
            _wheelbase.ProfileStoreHeader = newHeader.profileHeader;
        }

        public void Set360HzStateWithAction(bool state)
        {
            DAO?.AddToQueue(() =>
            {
                Set360HzState(state);
            });
        }

        /// <summary>
        /// Writes value1 as 1 or 0 and then refreshes status synchronously. The user is notified if
        /// COMPATIBLE_360 does not match the requested state afterwards. The refresh and check also
        /// run after a failed send.
        /// </summary>
        private void Set360HzState(bool state)
        {
            var packet = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_360_compatible,
                value1 = Convert.ToByte(state)
            };
            
            if (!DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize)))
            {
                ErrorInformer.AddErrorWithTrace("Unsuccessful in changing 360hz state on wheelbase.");
            }
            
            RequestStatusUpdate();
            
            if (_wheelbase[WheelbaseValravoStatusBits2.COMPATIBLE_360].Status != state)
            {
                MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueError("360hz mode not saved correctly. Please restart wheelbase. Contact support if error persists.");
                ErrorInformer.AddErrorWithTrace("360hz mode not saved correctly.");
            }
        }

        /// <summary>
        /// The replacement variant uses DAO.SendAllLeds rather than the keyed unique replacement
        /// queue.
        /// </summary>
        public void SendAllLedsWithAction(bool useReplacementQueue = false, bool use16BitColors = false)
        {
            if (useReplacementQueue)
            {
                DAO?.SendAllLeds(() => SendLedLightSequenceByStrip(use16BitColors));
                return;
            }
                
            DAO?.AddToQueue(() => SendLedLightSequenceByStrip(use16BitColors));
        }
        
        /// <summary>
        /// Converts the colors for the chosen format and sends them packet by packet. After each
        /// successful packet it sleeps for the wait GetWaitTimeUntilNextPacket computes. The first
        /// failed packet logs an error and abandons the rest of the frame.
        /// </summary>
        private void SendLedSequence(List<UnityEngine.Color> colorsCompensated, bool use16BitColors = false) 
        {
            if (_wheelbase.Leds.Count == 0)
            {
                ErrorInformer.AddErrorMessage("No Leds defined on this wheelbase: " 
                                              + _wheelbase.GetDeviceName() + " | Can't send LED sequence");
                return;
            }
            
            // The packet count comes from the strip count times 26, not from Leds.Count. With 2
            // strips, 52 LEDs go out as 3 packets in 8-bit mode or 2 in 16-bit mode.
            var ledCountTotal = maxStripLength * _wheelbase.LedStripCount;
            var deviceLedIndex = 0;
            var currentStripIndex = 0;
            var deviceStripLength = _wheelbase.LedStripLength;
            var firstWheelbaseLed = (WheelbaseLed) _wheelbase.Leds[0];
            var numLedsPerPacket = use16BitColors ? ledCountPerPacket16Bit : ledCountPerPacket;
            var packagesToBeSent = (int)Math.Ceiling(ledCountTotal / (float)numLedsPerPacket);
            
            if (!use16BitColors)
            {
                // The 8-bit path allocates a new System.Drawing.Color array on every frame.
                colors = colorsCompensated.Select(ConverterUtil.ConvertUnityColorToSystemColor).ToArray();
            }
            else
            {
                if (colors555.Length != _wheelbase.Leds.Count)
                {
                    colors555 = new ushort[_wheelbase.Leds.Count];
                }
                ConverterUtil.ConvertUnityColorArrToRgb555Arr(colorsCompensated, colors555);
            }

            _stopwatchSendLedSequence.Restart();
            for (var i = 0; i < packagesToBeSent; ++i)
            {
                _stopwatchSendLedSequenceTransmissionTimes.Restart();
                bool sendLedSequenceSuccess;
                if (!use16BitColors)
                {
                    // Both ref arguments are passed by position. The callee's deviceLedIndex
                    // parameter receives currentStripIndex, and the callee swaps them back when it
                    // calls SetLedSequencePacket.
                    sendLedSequenceSuccess = BuildAndSendLedSequencePacket(colors, ledCountTotal, 
                        i, firstWheelbaseLed, deviceStripLength, packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
                }
                else
                {
                    sendLedSequenceSuccess = BuildAndSendLedSequencePacket16Bit(colors555, ledCountTotal,
                        i, firstWheelbaseLed, deviceStripLength, packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
                }

                // Time for this packet's send alone. The frame-wide stopwatch keeps running across
                // packets.
                transmissionTimesForEachPacket[i] = _stopwatchSendLedSequenceTransmissionTimes.ElapsedMilliseconds;
                
                if (sendLedSequenceSuccess)
                {
                    var waitTime = GetWaitTimeUntilNextPacket(i, packagesToBeSent, _stopwatchSendLedSequence.ElapsedMilliseconds);
                    waitTimes[i] = waitTime;
                    totalTimesAtEachPacketAfterTransmission[i] = _stopwatchSendLedSequence.ElapsedMilliseconds;

                    if (waitTime > 0)
                    {
                        Thread.Sleep(waitTime);
                    }
                }
                else
                {
                    ErrorInformer.AddErrorMessage($"Wheelbase - Failed to send LED sequence packet {i}");
                    return;
                }
            }
        }
        
        /// <summary>
        /// Turns the cumulative per-packet timestamps into per-packet durations. For example, [3,
        /// 7, 12] becomes [3, 4, 5].
        /// </summary>
        private void CalculateTotalLedTransmissionTimes(int packagesToBeSent)
        {
            totalTimesForEachPacket[0] = totalTimesAtEachPacketAfterTransmission[0];
            
            for (var i = 1; i < packagesToBeSent; i++)
            {
                totalTimesForEachPacket[i] = totalTimesAtEachPacketAfterTransmission[i] - totalTimesAtEachPacketAfterTransmission[i-1];
            }
            
            totalElapsedTransmissionTime = _stopwatchSendLedSequence.ElapsedMilliseconds;
            // Sums all ten waitTimes slots, not only the first packagesToBeSent.
            totalWaitTime = waitTimes.Sum();
        }

        /// <summary>
        /// Returns 0 when the budget is used up exactly. When the frame has overrun it, the
        /// negative quotient is clamped to 0.
        /// </summary>
        private int GetWaitTimeUntilNextPacket(int index, int packagesToBeSent, long timeSpentSoFar)
        {
            //Calculate remaining packages to be sent, THIS doesn't count the most recently sent package
            var remainingPackets = packagesToBeSent - index;
            
            //Calculate remaining time we can spend on transmitting packets and waiting
            var remainingTimeSpace = _safeTotalTransmissionTime - timeSpentSoFar;
            
            //If we are done just return 0
            if (remainingTimeSpace == 0) return 0;
            
            //Calculate the safe time allowed between sending each packet
            //we use Math.Clamp because int doesn't allow larger than int.MaxValue so this is a safety incase of a long overflow, then storing the long result as an int.
            return (int)Math.Clamp((remainingTimeSpace / remainingPackets) - 1, 0, _safeTotalTransmissionTime);
        }

        /// <summary>
        /// This method constructs a LED packet and sends it to the device.
        /// The v1 protocol can only send on strip at a time which introduces a lot of overhead and delay,
        /// as we wait for a response after sending each segment.
        /// </summary>
        /// <param name="colors"></param>
        /// <param name="ledCountTotal"></param>
        /// <param name="i"></param>
        /// <param name="firstWheelbaseLed"></param>
        /// <param name="deviceStripLength"></param>
        /// <param name="packagesToBeSent"></param>
        /// <param name="deviceLedIndex"></param>
        /// <param name="currentStripIndex"></param>
        private bool BuildAndSendLedSequencePacket(IReadOnlyList<System.Drawing.Color> colors, int ledCountTotal, int i,
            WheelbaseLed firstWheelbaseLed, int deviceStripLength, int packagesToBeSent, ref int deviceLedIndex, ref int currentStripIndex)
        {
            // value1 is 2 for this 8-bit format, and BuildAndSendLedSequencePacket16Bit uses 3.
            var packet = new WheelbaseSetLedSequencePacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_all_leds,
                value1 = 2
            };

            packet.ledLightSequence = SetLedSequencePacket(colors, ledCountTotal, i, firstWheelbaseLed,
                deviceStripLength, packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
            
            var outputReport = StructUtil.Serialize(packet, DAO.UBufferSize);

            // refreshLeds, set by SetLedSequencePacket, marks the packet that waits for a
            // set_all_leds reply. Every other packet is sent without reading.
            if (packet.ledLightSequence.refreshLeds == 1)
            {
                var result = (USBHandler.CommunicationResult?)DAO.SendDataWithReturn(outputReport,//sending of primary packet (LEDs to hid device)
                    FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.set_all_leds),
                    5)?[0];
                
                if(result == USBHandler.CommunicationResult.Success)
                    return true;
                
                ErrorInformer.AddErrorMessage($"Wheelbase - Didn't get response after sending last LED packet. Com result: {result}");
                return false;
            }
            
            var success = DAO.SendDataNoRead(outputReport);
            if (success)
            {
                return true;
            }
            
            ErrorInformer.AddErrorMessage($"Wheelbase - Failed to send LED sequence");
            return false;
        }
        
        /// <summary>
        /// This method constructs a LED packet and sends it to the device.
        /// The v2 protocol can send all the strips at once which cuts the overhead and only waits for reply after finishing.
        /// </summary>
        /// <param name="colorsShifted"></param>
        /// <param name="ledCountTotal"></param>
        /// <param name="i"></param>
        /// <param name="firstWheelbaseLed"></param>
        /// <param name="deviceStripLength"></param>
        /// <param name="packagesToBeSent"></param>
        /// <param name="deviceLedIndex"></param>
        /// <param name="currentStripIndex"></param>
        private bool BuildAndSendLedSequencePacket16Bit(ushort[] colorsShifted, int ledCountTotal, int i,
            WheelbaseLed firstWheelbaseLed, int deviceStripLength, int packagesToBeSent, ref int deviceLedIndex, ref int currentStripIndex)
        {
            // Header fields are reassigned on every call because _packet is reused across packets
            // and frames.
            _packet.reportID = (byte)WheelbaseReportIDs.outgoing;
            _packet.command = (byte)WheelbaseUsbCommand.set_all_leds;
            _packet.value1 = 3;

            _packet.ledLightSequence = SetLedSequencePacket16Bit(colorsShifted, ledCountTotal, i, firstWheelbaseLed,
                deviceStripLength, packagesToBeSent, ref currentStripIndex, ref deviceLedIndex);
            
            //Serialize packet
            var outputReport = StructUtil.Serialize(_packet, DAO.UBufferSize);

            //Check if there is led left. (send status request packet with it)
            if (_packet.ledLightSequence.refreshLeds == 1)
            {
                //sending of primary packet (LEDs to hid device)
                var result = DAO.SendDataWithReturn(outputReport, FuncUtil.CreateUsbValidationFunc(
                        WheelbaseReportIDs.incoming, WheelbaseUsbCommand.reply_status),
                    5);

                if (result == null)
                {
                    ErrorInformer.AddErrorMessage($"Wheelbase - Didn't get response after sending last LED packet. Return buffer was null");
                    return false;
                }

                var resultCommunication = (USBHandler.CommunicationResult)result[0];
                var resultCommand = (WheelbaseUsbCommand)result[2];

                if (resultCommunication == USBHandler.CommunicationResult.Success &&
                    resultCommand == WheelbaseUsbCommand.reply_status)
                {
                    // Each 16-bit frame's last reply also refreshes the model's status with a
                    // timestamp.
                    var temp = (StructUtil.Deserialize<WheelbaseStatusReplyPacket>(result, 1), DateTime.Now);
                    _wheelbase.ParseStatusReplyPacket(temp);
                    return true;
                }
                
                ErrorInformer.AddErrorMessage($"Wheelbase - Didn't get response after sending last LED packet. Com result: {resultCommunication}");
                return false;

            }
            
            var success = DAO.SendDataNoRead(outputReport);
            if (success)
            {
                return true;
            }
            
            ErrorInformer.AddErrorMessage($"Wheelbase - Failed to send LED sequence");
            return false;
        }

        /// <summary>
        /// Must run before the LED loop. The ring has 1000 / target slots, each seeded with 13, so
        /// 16.66 gives 60 slots. The target must stay at or below 1000, because Average needs at
        /// least one slot.
        /// </summary>
        public void SetFrameTimeTargetAndBufferSize(float frameTimeTarget)
        {
            _frameTimeTarget = frameTimeTarget;
            _previousTransmissionTimes = Enumerable.Repeat(13L, (int)(1000f / _frameTimeTarget)).ToArray();
            _previousTransmissionTimesAverage = 0.0;
            _transmissionTimeDifference = 0.0;
            _previousTransmissionTimesIndex = 0;
            _ledTransmissionTimeLast = 0;
            // Truncated to whole milliseconds, so a target of 16.66 gives a budget of 14.
            _safeTotalTransmissionTime = (long)(frameTimeTarget * 0.9f); //10% wiggle-room
            // Rebuilt from the wheelbase's LED list, so this should be called again if that list
            // changes.
            _colorBufferForTransmit = new LedColorBuffer(_wheelbase?.Leds);
        }

        /// <summary>
        /// This function's purpose is to build the LED data packet it sends as much as 360 times per second.
        /// This means we should optimize it as much as possible.
        /// </summary>
        /// <param name="use16BitColors">Sending with optimize v2 protocol if true</param>
        private void SendLedLightSequenceByStrip(bool use16BitColors = false)
        {
            // Paces frames toward _frameTimeTarget. It sleeps off any time left since the previous
            // frame, then copies the hub colors, converts them and sends them. Afterwards it
            // records how long that took for the next frame's pacing.
            if (_stopwatchLeds.IsRunning == false)
            {
                _stopwatchLeds.Start();
            }

            _previousTransmissionTimesAverage = _previousTransmissionTimes.Average();
            _transmissionTimeDifference = Math.Clamp(_ledTransmissionTimeLast - _previousTransmissionTimesAverage, 0.0, double.MaxValue);

            // A frame duration is stored only if its slot is still 0 or it exceeds the average by
            // less than 50%. For example, with an average of 13, a duration of 40 (27 over, not
            // below 19.5) is skipped, while 20 is stored.
            if (_previousTransmissionTimes[_previousTransmissionTimesIndex] == 0 ||
                _transmissionTimeDifference < (_previousTransmissionTimesAverage * 1.5))
            {
                _previousTransmissionTimes[_previousTransmissionTimesIndex] = _ledTransmissionTimeLast;
                _previousTransmissionTimesIndex++;

                if (_previousTransmissionTimesIndex >= _previousTransmissionTimes.Length)
                {
                    _previousTransmissionTimesIndex = 0;
                }
            }

            // For example, with a target of 16.66, 4 ms elapsed and a difference of 2, the
            // compensated time is 6. The sleep is then (int)10.66 = 10 ms.
            var elapsedTransmissionTimeCompensated = _stopwatchLeds.ElapsedMilliseconds + _transmissionTimeDifference;

            if (elapsedTransmissionTimeCompensated < _frameTimeTarget)
            {
                var excessWaitTime = Math.Clamp(_frameTimeTarget - elapsedTransmissionTimeCompensated, 0.0, _frameTimeTarget);
                if ((long)excessWaitTime > 0)
                {
                    Thread.Sleep((int)excessWaitTime);
                }
            }

            // Restarted after the sleep, so _ledTransmissionTimeLast covers copying, conversion
            // and sending, but not the pacing sleep.
            _stopwatchLeds.Restart();

            var _colorBufferFromHub = LedMediatorWheelbase.GetBufferForTransmission();
            _colorBufferForTransmit.CopyColorsFromBuffer(_colorBufferFromHub);
                    
            // The flag is cleared only after the copy completes.
            _colorBufferFromHub.isBeingTransmitted = false;
                
            //Apply Sim Hub LED's.
            _colorsCompensated.Clear();
            var ledBuffer = _colorBufferForTransmit.GetBuffer();
            // The loop runs over the transmit buffer's count and writes into _wheelbase.Leds at
            // the same index, so the buffer must not be longer than that list.
            for(var i = 0; i < ledBuffer.Count; i++)
            {
                var ledColor = ledBuffer[i];
                _wheelbase.Leds[i] = ledColor;
                    
                _colorsCompensated.Add(ColorUnityColorToLEDConversionUtil.GetLEDColor(ledColor.Color));
            }
                
            SendLedSequence(_colorsCompensated, use16BitColors);
            _ledTransmissionTimeLast = _stopwatchLeds.ElapsedMilliseconds;

            // Set once, on the first frame, so the first FPS window starts then.
            if (timeLastSecondStart == default)
            {
                timeLastSecondStart = DateTime.Now;
            }

            if (logFps)
            {
                _countThisSec++;
            
                // Until a full second has passed, the frame is only counted. After that, the count
                // is logged, and both the counter and the window reset.
                if ((DateTime.Now - timeLastSecondStart).TotalSeconds < 1) return;
                ErrorInformer.AddMessage($"Wheelbase LED FPS: {_countThisSec}");
                timeLastSecondStart = DateTime.Now;
                _countThisSec = 0;
            }
        }

        /// <summary>
        /// The replacement variant is keyed by GetSmpRegister.
        /// </summary>
        public void GetSmpRegistersWithAction(List<int> registersToReadList, bool useReplacementQueue = false)
        {
            if (useReplacementQueue)
            {
                DAO?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetSmpRegister, () => GetSmpRegisters(registersToReadList));
                return;
            }
            
            DAO?.AddToQueue(() => GetSmpRegisters(registersToReadList));
        }

        /// <summary>
        /// Asks the device to load the listed registers, then polls start_read_drive_params up to
        /// five times, sleeping 5 ms before each poll. A reply ends the polling only when it has
        /// the right result and command bytes and echoes the requested addresses in order. Returns
        /// null on send failure or on a bad final reply.
        /// </summary>
        private unsafe WheelbaseSetSettingsDataPacket? ReadWheelbaseSetSettingsDataPacket(List<int> registersToReadList)
        {
            var challengeRequestPacket = CreateWheelbaseSetSettingsDataPacket(registersToReadList);
            var success = DAO.SendDataNoRead(StructUtil.Serialize(challengeRequestPacket, bufferSize));
            if (!success)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.GetSMPRegisters - Sending start_read_drive_params command failed");
                return null; //Cannot proceed.
            }

            var packet = new WheelbaseCommandPacket();
            packet.reportID = (byte)WheelbaseReportIDs.outgoing;
            packet.command = (byte)WheelbaseUsbCommand.start_read_drive_params;
            
            var driveParams = new byte[bufferSize + 1]; //Prepare output buffer.
            
            //Try to ask for the parameters that a Challenge Response can be calculated from.
            for(var i = 0; i < 5; i++)
            {
                Thread.Sleep(5);
                driveParams = DAO.SendDataWithReturn(StructUtil.Serialize(packet, bufferSize), WheelbaseReportIDs.incoming, 5);
                if (driveParams == null) continue;
                // Deserialized before validation, so the packet returned is always the last one
                // parsed.
                challengeRequestPacket = StructUtil.Deserialize<WheelbaseSetSettingsDataPacket>(driveParams, 1);

                var registersMatch = ValidateReturnedSmpRegisters(registersToReadList, challengeRequestPacket.addrs);
                if (driveParams[0] == 2 
                    && driveParams[2] == (byte)WheelbaseUsbCommand.reply_drive_params
                    && registersMatch)
                {
                    //confirm correct reply
                    break;
                }
            }

            if (driveParams == null || driveParams[0] != 2 || driveParams[2] != (byte)WheelbaseUsbCommand.reply_drive_params)
            {
                ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.GetSMPRegisters - Get SMP Registers command failed during read of parameters" +
                $"\nExpected {(byte) WheelbaseUsbCommand.reply_drive_params} but got {driveParams?[2]}"); //Cannot proceed.
                return null;
            }
            
            return challengeRequestPacket;
        }

        /// <summary>
        /// Compares each requested register with the reply address at the same position and ignores
        /// any extra reply slots. For example, a request of [10, 20] against addrs [10, 20, 0, …]
        /// gives true. The list must not be longer than the addrs buffer.
        /// </summary>
        private unsafe bool ValidateReturnedSmpRegisters(List<int> registersToReadList, ushort* receivedRegisters)
        {
            return !registersToReadList.Where((t, i) => t != receivedRegisters[i]).Any();
        }

        public void GetConnectedCanDevicesWithAction()
        {
            DAO?.AddToQueue(GetConnectedCanDevices);
        }

        public void GetConnectedCanDevicesSynchronously()
        {
            GetConnectedCanDevices();
        }

        /// <summary>
        /// Requests every CAN device entry and copies seven entries out of the reply's payload. It
        /// then rebuilds CanPidVidHolders under its lock. Any failed or mismatched reply returns
        /// silently and leaves the holders unchanged.
        /// </summary>
        private unsafe void GetConnectedCanDevices()
        {
            var canCommunicationPacket = new WheelbaseCanCommandPacket
            {
                reportID = WheelbaseReportIDs.outgoing,
                command = WheelbaseUsbCommand.can_device_comm,
                canCommand = WheelbaseCanCommand.CAN_HID_CMD_GET_ALL_DEV
            };
            canCommunicationPacket.payload[0] = 0;

            var infos = DAO.SendDataWithReturn(StructUtil.Serialize(canCommunicationPacket, bufferSize), //Request can device info
                FuncUtil.CreateUsbValidationFunc(getCanDeviceInfosValidationArr), 5);

            if (infos == null)
            {
                return;
            }
                            
            if (infos[0] != 2) //Did not get the response we expected
            {
                return;
            }

            var returnedCanCommunicationPacket = StructUtil.Deserialize<WheelbaseCanCommandPacket>(infos, 1);
            if(returnedCanCommunicationPacket.command != WheelbaseUsbCommand.can_device_comm_reply) //Did not get the response we expected
            {
                return;
            }
            
            if (returnedCanCommunicationPacket.canCommand != WheelbaseCanCommand.CAN_HID_CMD_GET_ALL_DEV)
            {
                return;
            }
            
            // The span views the reply's payload buffer as seven CanDeviceInfoShort entries, and
            // the copy places them in the pre-allocated array.
            var localSpan = 
                new Span<CanDeviceInfoShort>(returnedCanCommunicationPacket.payload, canDeviceCount);
            localSpan.CopyTo(canDeviceInfos);
                            
            lock (_wheelbase.CanPidVidHoldersLock)
            {
                var realIndex = 0;
                // Entries with pid 0 are skipped and the rest are packed from index 0. For
                // example, pids [5, 0, 9, 0, 0, 0, 0] fill holder 0 with 5 and holder 1 with 9.
                foreach (var canDeviceInfo in canDeviceInfos)
                {
                    if (canDeviceInfo.pid == 0) continue;
                    // Holders are created on demand with the Calvelin vendor id.
                    while (realIndex >= _wheelbase.CanPidVidHolders.Count)
                    {
                        var holder = new CanPidVidHolder
                        {
                            Vid = DeviceConstants.UsbVendorIdCalvelin
                        };
                        _wheelbase.CanPidVidHolders.Add(holder);
                    }
                                    
                    _wheelbase.CanPidVidHolders[realIndex].SetData(canDeviceInfo);
                    realIndex++;
                }

                //remove the rest of the holders if the data for some reason have less PIDS than holders
                _wheelbase.CanPidVidHolders.RemoveRange(realIndex, _wheelbase.CanPidVidHolders.Count - realIndex);
            }
        }

        /// <summary>
        /// Only drops the two references and suppresses finalization. Dispose is not called on the
        /// link or the model, and later queued wrappers become no-ops through DAO?..
        /// </summary>
        public void Dispose()
        {
            DAO = null;
            _wheelbase = null;

            GC.SuppressFinalize(this);
        }
    }
}
