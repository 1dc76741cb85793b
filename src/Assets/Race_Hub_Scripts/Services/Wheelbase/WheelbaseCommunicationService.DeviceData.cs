/*
 * Moves the wheelbase's settings, profiles and LED data between the program and the device as
 * fixed-layout packet structs, which StructUtil serializes to bufferSize bytes and DAO sends with
 * a retry count of 5. Register reads and hardware-setting writes are cut into chunks of
 * RegisterCount addresses, one packet per chunk, and a failing chunk stops the chunks after it.
 * Replies are matched by a validation function on report ID and command, carry a status byte at
 * index 0 and hold the struct from offset 1. Profiles are converted to and from the device's fixed
 * payload layout, and LED frames are spread over several packets, with GetColorIndexOfSlot mapping
 * each packet slot to a colour and only the last packet asking for a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets.PacketPayloads;
using Race_Hub_Scripts.Utils;
using UnityEngine;

namespace Assets.Race_Hub_Scripts.Services.Wheelbase
{
    /// <summary>
    /// The wheelbase's stored data: hardware settings and drive registers (up to nine addresses
    /// per packet), profiles (one slot per packet), the solid LED colour, the packets of an LED
    /// frame and the HID button report.
    /// </summary>
    public partial class WheelbaseCommunicationService
    {
        private void ParseHidButtonReport()
        {
            // The report is kept with the local time it was parsed, so a reader can tell how old
            // the latest input is.
            _wheelbase.latestInputReport = (report, DateTime.Now);
            _wheelbase.InputGamepad = report.X;
        }

        /// <summary>
        /// A read request for the registers, of which only the first nine fit in one packet.
        /// </summary>
        private unsafe WheelbaseSetSettingsDataPacket CreateWheelbaseSetSettingsDataPacket(List<int> registers)
        {
            // A new struct starts zeroed, so address slots past the list's end are sent as 0.
            var packet = new WheelbaseSetSettingsDataPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.start_read_drive_params
            };
            // Addresses after the first RegisterCount are dropped, so callers with longer lists
            // must chunk them, as ReadRegisters does.
            for (var i = 0; i < registers.Count && i < WheelbaseSetSettingsDataPacket.RegisterCount; i++)
            {
                packet.addrs[i] = (ushort)registers[i];
            }
            return packet;
        }

        /// <summary>
        /// Reads the registers, nine at a time, into the wheelbase's register results.
        /// </summary>
        private void GetSmpRegisters(List<int> registersToReadList)
        {
            // Only addresses the device answered for are overwritten; a read that stops early
            // leaves older results in the dictionary unchanged.
            foreach (var (address, value) in ReadRegisters(registersToReadList))
            {
                _wheelbase._smpResultsDict[address] = value;
            }
        }

        private void GetAllHardwareSettings()
        {
            // Each value of the hardware-settings enum is used directly as a device register
            // address.
            var addresses = Enum.GetValues(typeof(WheelbaseHardwareSettings)).Cast<WheelbaseHardwareSettings>()
                .Select(setting => (int)setting).ToList();
            foreach (var (address, value) in ReadRegisters(addresses))
            {
                // The key is the address the device sent back, cast back to the enum, and the
                // signed value is reinterpreted as unsigned.
                _hardwareSettingsDict[(WheelbaseHardwareSettings)address] = (uint)value;
            }
        }

        /// <summary>
        /// The address and value pairs the device returned; a chunk that fails ends the read.
        /// </summary>
        private unsafe List<(int, int)> ReadRegisters(List<int> addresses)
        {
            // Pairs are taken from the reply, so they hold the addresses the device echoed rather
            // than the ones requested.
            var results = new List<(int, int)>();
            // Example: 20 addresses with a RegisterCount of 9 are read in chunks of 9, 9 and 2.
            for (var start = 0; start < addresses.Count; start += WheelbaseSetSettingsDataPacket.RegisterCount)
            {
                var chunk = addresses.Skip(start).Take(WheelbaseSetSettingsDataPacket.RegisterCount).ToList();
                var reply = ReadWheelbaseSetSettingsDataPacket(chunk);
                // A null reply means that chunk failed; the pairs gathered so far are still
                // returned, so the result can be shorter than the request.
                if (reply == null) break;

                var packet = reply.Value;
                // Only chunk.Count entries are taken, because a last partial chunk leaves the rest
                // of the reply's slots unused.
                for (var i = 0; i < chunk.Count; i++)
                {
                    results.Add((packet.addrs[i], packet.values[i]));
                }
            }
            return results;
        }

        private unsafe void SendAllHardwareSettings()
        {
            // The dictionary is copied to an array first, so its entries can be indexed by
            // position when filling each chunk.
            var settings = _hardwareSettingsDict.ToArray();
            for (var start = 0; start < settings.Length; start += WheelbaseSetSettingsDataPacket.RegisterCount)
            {
                var packet = new WheelbaseSetSettingsDataPacket
                {
                    reportID = (byte)WheelbaseReportIDs.outgoing,
                    command = (byte)WheelbaseUsbCommand.set_user_device_and_operational_settings
                };
                // The bound start + i < settings.Length stops the last chunk early; its unused
                // slots stay zero.
                for (var i = 0; i < WheelbaseSetSettingsDataPacket.RegisterCount && start + i < settings.Length; i++)
                {
                    packet.addrs[i] = (ushort)settings[start + i].Key;
                    packet.values[i] = (int)settings[start + i].Value;
                }

                // When a chunk fails, the earlier chunks have already been written and the later
                // ones are not sent.
                if (!DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize), 5))
                {
                    ErrorInformer.AddErrorWithTrace("WheelbaseCommunicationService.SendAllHardwareSettings - failed");
                    return;
                }
            }
        }

        /// <summary>
        /// The profile in the device's slot, or null if the device did not answer for that slot.
        /// </summary>
        private WheelbaseProfile GetProfileData(ushort profileIndex)
        {
            var request = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.get_profile_data,
                value = profileIndex
            };

            // The validator expects the index as two bytes, low byte first: profile 258 gives 2
            // and then 1.
            var result = DAO.SendDataWithReturn(StructUtil.Serialize(request, bufferSize),
                FuncUtil.CreateUsbValidationFunc((byte)WheelbaseReportIDs.incoming, (byte)WheelbaseUsbCommand.get_profile_data,
                    (byte)profileIndex, (byte)(profileIndex >> 8)), 5);

            // result[0] is the communication status; the profile struct starts at offset 1.
            if (result == null || result[0] != (byte)QuavaVex.Services.USBHandler.CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage($"WheelbaseCommunicationService.GetProfileData - no reply for profile {profileIndex}");
                return null;
            }

            var reply = StructUtil.Deserialize<WheelbaseProfilePacket>(result, 1);
            // A reply that names another slot is discarded as well, so null covers both a missing
            // and a mismatched answer.
            return reply.profileIndex == profileIndex ? ProfileFromPayload(reply.profile) : null;
        }

        /// <summary>
        /// Writes the local profile at profileIndex to the device's slot targetIndex, or to the same
        /// slot when no target is given.
        /// </summary>
        private bool SendProfile(int profileIndex, int targetIndex = -1)
        {
            // The index is checked against the local profile list; the target slot is not checked.
            if (profileIndex < 0 || profileIndex >= _wheelbase.Profiles.Count)
            {
                ErrorInformer.AddErrorWithTrace($"WheelbaseCommunicationService.SendProfile - no profile at index {profileIndex}");
                return false;
            }

            var packet = new WheelbaseProfilePacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_profile_data,
                profileIndex = (ushort)(targetIndex < 0 ? profileIndex : targetIndex),
                profile = PayloadFromProfile(_wheelbase.Profiles[profileIndex])
            };

            var success = DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize), 5);
            if (!success)
            {
                ErrorInformer.AddErrorMessage($"WheelbaseCommunicationService.SendProfile - failed to send profile {profileIndex}");
            }
            return success;
        }

        /// <summary>
        /// The payload's fixed arrays are indexed by each enum's integer value, so those values
        /// must match the device's layout.
        /// </summary>
        private static unsafe WheelbaseProfile ProfileFromPayload(WheelbaseProfilePayload payload)
        {
            var nameBytes = new byte[WheelbaseProfilePayload.NameLength];
            for (var i = 0; i < nameBytes.Length; i++)
            {
                nameBytes[i] = payload.name[i];
            }

            var profile = new WheelbaseProfile
            {
                Name = Encoding.UTF8.GetString(nameBytes).TrimEnd('\0'),
                IsSimple = payload.isSimple != 0
            };
            foreach (WheelbaseProfileSettings setting in Enum.GetValues(typeof(WheelbaseProfileSettings)))
            {
                profile.SetSetting(setting, payload.settings[(int)setting]);
            }
            foreach (WheelbaseProfile.SimpleUISetting setting in Enum.GetValues(typeof(WheelbaseProfile.SimpleUISetting)))
            {
                profile.SetSimpleUISetting(setting, payload.simpleUISettings[(int)setting]);
            }
            // SetSetting and SetSimpleUISetting mark the new profile Dirty whenever a value
            // differs from its default of 0, so the flag is cleared because these values come
            // straight from the device.
            profile.Dirty = false;
            return profile;
        }

        /// <summary>
        /// The name is cut to the bytes the device keeps.
        /// </summary>
        private static unsafe WheelbaseProfilePayload PayloadFromProfile(WheelbaseProfile profile)
        {
            var payload = new WheelbaseProfilePayload { isSimple = (byte)(profile.IsSimple ? 1 : 0) };
            // A null name is sent as an empty one, so the name bytes stay all zero.
            var nameBytes = Encoding.UTF8.GetBytes(profile.Name ?? string.Empty);
            for (var i = 0; i < nameBytes.Length && i < WheelbaseProfilePayload.NameLength; i++)
            {
                payload.name[i] = nameBytes[i];
            }
            // Only settings present in the dictionary are written; the constructor fills one entry
            // for every enum value.
            foreach (var setting in profile.Settings)
            {
                payload.settings[(int)setting.Key] = setting.Value;
            }
            foreach (WheelbaseProfile.SimpleUISetting setting in Enum.GetValues(typeof(WheelbaseProfile.SimpleUISetting)))
            {
                payload.simpleUISettings[(int)setting] = profile.GetSimpleUISetting(setting);
            }
            return payload;
        }

        /// <summary>
        /// Sets every LED to one colour, with the wheelbase's LED setting.
        /// </summary>
        private unsafe void SetAllLeds(UnityEngine.Color color)
        {
            // Unity's conversion scales the float channels of Color to bytes from 0 to 255.
            Color32 color32 = color;
            var packet = new WheelbaseSetLedSequencePacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.set_all_leds,
                value1 = 1
            };
            packet.ledLightSequence.refreshLeds = 1;
            // The packetIndex field carries the LED setting here, and GetAllLeds reads it back
            // from the same field.
            packet.ledLightSequence.packetIndex = (byte)_wheelbase.LedSetting;
            // Only the first three colour bytes are filled; a single colour stands for every LED.
            packet.ledLightSequence.colors[0] = color32.r;
            packet.ledLightSequence.colors[1] = color32.g;
            packet.ledLightSequence.colors[2] = color32.b;

            if (!DAO.SendDataNoRead(StructUtil.Serialize(packet, bufferSize), 5))
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.SetAllLeds - failed to send the LED colour");
            }
        }

        /// <summary>
        /// Reads the solid colour and LED setting the device holds into the wheelbase.
        /// </summary>
        private unsafe void GetAllLeds()
        {
            var request = new WheelbaseCommandPacket
            {
                reportID = (byte)WheelbaseReportIDs.outgoing,
                command = (byte)WheelbaseUsbCommand.get_all_leds
            };

            var result = DAO.SendDataWithReturn(StructUtil.Serialize(request, bufferSize),
                FuncUtil.CreateUsbValidationFunc(WheelbaseReportIDs.incoming, WheelbaseUsbCommand.get_all_leds), 5);

            if (result == null || result[0] != (byte)QuavaVex.Services.USBHandler.CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage("WheelbaseCommunicationService.GetAllLeds - no reply");
                return;
            }

            var reply = StructUtil.Deserialize<WheelbaseSetLedSequencePacket>(result, 1);
            // noDeviceUpdate is set because the value has just come from the device.
            _wheelbase.SetLedSetting((WheelbaseLedSettings)reply.ledLightSequence.packetIndex, noDeviceUpdate: true);
            // FromArgb with three arguments gives a fully opaque colour.
            _wheelbase.RGB = System.Drawing.Color.FromArgb(reply.ledLightSequence.colors[0],
                reply.ledLightSequence.colors[1], reply.ledLightSequence.colors[2]);
        }

        /// <summary>
        /// Packet i of a frame: slots run strip by strip, maxStripLength to a strip, and slots past
        /// the device's strip length stay dark. The last packet asks the device to show the frame.
        /// </summary>
        private unsafe WheelbaseLedSequencePayload SetLedSequencePacket(IReadOnlyList<System.Drawing.Color> colors, int ledCountTotal, int i,
            WheelbaseLed firstWheelbaseLed, int deviceStripLength, int packagesToBeSent, ref int deviceLedIndex, ref int currentStripIndex)
        {
            // Only the packet with i equal to packagesToBeSent - 1 sets refreshLeds.
            var payload = new WheelbaseLedSequencePayload
            {
                packetIndex = (byte)i,
                refreshLeds = (byte)(i == packagesToBeSent - 1 ? 1 : 0)
            };
            for (var slot = 0; slot < WheelbaseLedSequencePayload.LedCount; slot++)
            {
                // The frame slot counts across packets: packet i, slot s is frame slot i *
                // LedCount + s.
                var colorIndex = GetColorIndexOfSlot(i * WheelbaseLedSequencePayload.LedCount + slot, ledCountTotal,
                    deviceStripLength, colors.Count, ref deviceLedIndex, ref currentStripIndex);
                // Skipped slots keep the payload's zero bytes, which the device shows as dark.
                if (colorIndex < 0) continue;

                // Each slot takes three bytes, R, G and B, so slot s starts at byte s * 3.
                payload.colors[slot * 3] = colors[colorIndex].R;
                payload.colors[slot * 3 + 1] = colors[colorIndex].G;
                payload.colors[slot * 3 + 2] = colors[colorIndex].B;
            }
            return payload;
        }

        /// <summary>
        /// As SetLedSequencePacket, with the colours in RGB555.
        /// </summary>
        private unsafe WheelbaseLedSequencePayload16Bit SetLedSequencePacket16Bit(ushort[] colorsShifted, int ledCountTotal, int i,
            WheelbaseLed firstWheelbaseLed, int deviceStripLength, int packagesToBeSent, ref int deviceLedIndex, ref int currentStripIndex)
        {
            var payload = new WheelbaseLedSequencePayload16Bit
            {
                packetIndex = (byte)i,
                refreshLeds = (byte)(i == packagesToBeSent - 1 ? 1 : 0)
            };
            for (var slot = 0; slot < WheelbaseLedSequencePayload16Bit.LedCount; slot++)
            {
                // The refs carry the strip and LED position from one call to the next while the
                // frame is built.
                var colorIndex = GetColorIndexOfSlot(i * WheelbaseLedSequencePayload16Bit.LedCount + slot, ledCountTotal,
                    deviceStripLength, colorsShifted.Length, ref deviceLedIndex, ref currentStripIndex);
                if (colorIndex < 0) continue;

                // Each slot takes one 16-bit colour value, so no channel split is needed.
                payload.colors[slot] = colorsShifted[colorIndex];
            }
            return payload;
        }

        /// <summary>
        /// The LED colour index for a frame slot, or -1 for a dark slot. Example: with strips of 21,
        /// slot 26 is the first LED of strip 1, colour 21.
        /// </summary>
        private static int GetColorIndexOfSlot(int frameSlot, int ledCountTotal, int deviceStripLength, int colorCount,
            ref int deviceLedIndex, ref int currentStripIndex)
        {
            // Slots past the frame's total are dark and leave both refs unchanged.
            if (frameSlot >= ledCountTotal) return -1;

            // The frame reserves maxStripLength slots per strip, while the device uses only
            // deviceStripLength of them.
            currentStripIndex = frameSlot / maxStripLength;
            var indexInStrip = frameSlot % maxStripLength;
            // Example: if maxStripLength were 26 and deviceStripLength 21, frame slot 47 is index
            // 21 of strip 1, which is past the device's strip, so it stays dark.
            if (indexInStrip >= deviceStripLength) return -1;

            // Colours are packed strip after strip without gaps: in the same example, frame slot
            // 30 is index 4 of strip 1 and takes colour 21 + 4 = 25.
            var colorIndex = currentStripIndex * deviceStripLength + indexInStrip;
            if (colorIndex >= colorCount) return -1;

            // deviceLedIndex counts colours from one, so after colour 25 it is 26, the number of
            // LEDs covered so far.
            deviceLedIndex = colorIndex + 1;
            return colorIndex;
        }
    }
}
