// Stand-in for a wheelbase (a device: a Forte, or by its product id a La Prima or Initium), written from the commands the project sends.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A Forte wheelbase (VID 0x2433, PID 0xF301; with PID 0xF303 a La Prima, with 0xF304 an
    /// Initium, as the code's classes name them) behind Win32Native: one HID path, no gamepad
    /// collections, 61-byte reports. Commands come in report 107 (command byte, then its values,
    /// little-endian, packed), replies go out in report 108; a command read that gets no reply
    /// within 100 ms ends empty, as with a read timeout. It answers the status (0, reply 1), the
    /// firmware/serial reply (11, reply 12), the profile store header (4), get/set profile (5/6),
    /// activate (7), profile count (8), default (9), save (10), register read (14: the addresses,
    /// then an empty read, reply 15) and write (13: 6001-6006 the hardware settings, 6070 the
    /// sound, 6071 the high-torque challenge answer or 0 to turn it off), 360 Hz (16), set centre
    /// here (17), reload from flash (18), test mode (19: system status 2), restart the drive (20:
    /// it is gone for half a second and returns operational, its max motor current at the peak
    /// torque limit written to register 1031, if one was) and the LEDs (2: solid, 8-bit frames echoed on the last
    /// packet, 16-bit frames answered with a status reply on the last packet; 3: get). Entering
    /// the bootloader (21) unplugs it and plugs in its DFU bootloader (0x2433:0xB300), whose
    /// manifest replugs it at FlashedFirmwareVersion with the profile store's minor struct version
    /// raised, only its two presets and the factory settings.
    /// A change to a profile, the count, the default or a hardware setting sets the unsaved bit;
    /// save stores them and clears it, reload puts the stored ones back.
    /// Values the code leaves open: firmware 1.4.2, bootloader 1.1.0; two read-only profiles
    /// ("Comfort", "Race") and one user profile ("My preset", active and default), each 900
    /// degrees, gain 50 %, slew rate 6700, no end-stop offset; max motor current 23000 mA (a La
    /// Prima 15000, below its upgrade's 16000; an Initium 6000, below its upgrade's 9000),
    /// hands-off level 2, audible notifications on, centring 50, safe mode 30; LEDs dark.
    /// </summary>
    public class FakeWheelbase : IFakeHidDevice
    {
        public const int LedCount = 84;
        public const uint HighTorqueBit = 1 << 0;
        public const uint UnsavedBit = 1 << 1;
        public const uint StandbyBit = 1 << 2;

        private const int ReportSize = 61;
        private const byte Outgoing = 107;
        private const byte Incoming = 108;
        private const int MaxProfiles = 25;
        private const int ReadOnlyProfiles = 2;
        private const int StripLength = 21;
        private const int FrameStripLength = 26;

        private readonly object _lock = new object();
        private readonly BlockingCollection<byte[]> _replies = new BlockingCollection<byte[]>();
        private readonly Random _random = new Random();
        private List<Profile> _profiles;
        private static readonly Dictionary<int, int> MaxMotorCurrent = new Dictionary<int, int> { { 0xF301, 23000 }, { 0xF303, 15000 }, { 0xF304, 6000 } };
        private readonly int _pid;
        private readonly Dictionary<int, int> _factoryRegisters;
        private Dictionary<int, int> _registers;
        private byte _structVersionMinor;
        private (List<Profile> profiles, int count, int defaultProfile, Dictionary<int, int> registers) _flash;
        private int[] _pendingRead = new int[0];
        private uint _challenge;

        public FakeWheelbase(string serialNumber, int pid = 0xF301)
        {
            SerialNumber = serialNumber;
            _pid = pid;
            _factoryRegisters = new Dictionary<int, int> { { 6001, MaxMotorCurrent[pid] }, { 6002, 2 }, { 6003, 0 }, { 6004, 1 }, { 6005, 50 }, { 6006, 30 } };
            _registers = new Dictionary<int, int>(_factoryRegisters);
            _profiles = Enumerable.Range(0, MaxProfiles).Select(i => new Profile()).ToList();
            _profiles[0].Name = "Comfort";
            _profiles[1].Name = "Race";
            _profiles[2].Name = "My preset";
            ProfileCount = 3;
            ActiveProfile = DefaultProfile = 2;
            Store();
        }

        /// <summary>Ten ASCII characters, as the program reads them.</summary>
        public string SerialNumber { get; }

        public Version FirmwareVersion { get; set; } = new Version(1, 4, 2);

        /// <summary>The firmware version the base comes back at after a flash over DFU.</summary>
        public Version FlashedFirmwareVersion { get; set; } = new Version(1, 4, 2);

        /// <summary>The bootloader the base rebooted into last, with what was written to it; null before.</summary>
        public FakeDfuBootloader Bootloader { get; private set; }

        public byte SystemStatus { get; set; } = 1;
        public uint StatusBits { get; set; }
        public uint StatusBits2 { get; set; }
        public uint MotorFaults { get; set; }
        public uint DriveStatus { get; set; }

        /// <summary>The wheel's angle in degrees from the centre.</summary>
        public short Angle { get; set; }

        public int Torque { get; set; }
        public int ActiveProfile { get; private set; }
        public int DefaultProfile { get; private set; }
        public int ProfileCount { get; private set; }

        /// <summary>The profiles in use (the first two read-only).</summary>
        public List<Profile> Profiles
        {
            get
            {
                lock (_lock)
                {
                    return _profiles.Take(ProfileCount).ToList();
                }
            }
        }

        /// <summary>The registers as last written (the hardware settings 6001-6006 among them).</summary>
        public Dictionary<int, int> Registers
        {
            get
            {
                lock (_lock)
                {
                    return new Dictionary<int, int>(_registers);
                }
            }
        }

        /// <summary>Sets a register as stored on the device (e.g. a hardware setting before it is plugged in).</summary>
        public void SetRegister(int address, int value)
        {
            lock (_lock)
            {
                _registers[address] = value;
                Store();
            }
        }

        /// <summary>The sounds played, in order.</summary>
        public List<int> Sounds { get; } = new List<int>();

        public byte LedSetting { get; private set; }

        /// <summary>The LED colours, strip after strip (four strips of 21).</summary>
        public Color[] Leds { get; } = Enumerable.Repeat(Color.Black, LedCount).ToArray();

        public bool HighTorque => (StatusBits & HighTorqueBit) != 0;

        private string Path => $@"\\?\hid#vid_2433&pid_{_pid:x4}#8&{SerialNumber.ToLowerInvariant()}&0&0000#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";

        public void Plug()
        {
            while (_replies.TryTake(out _))
            {
            }
            Win32Native.Devices[Path] = this;
        }

        public void Unplug()
        {
            Win32Native.Devices.TryRemove(Path, out _);
        }

        public bool Write(byte[] buffer, uint count)
        {
            var packet = new byte[ReportSize];
            Array.Copy(buffer, packet, Math.Min(Math.Min((int)count, buffer.Length), ReportSize));
            if (packet[0] != Outgoing)
                return true;
            byte[] reply;
            lock (_lock)
            {
                reply = Answer(packet);
            }
            if (reply != null)
                _replies.Add(reply);
            return true;
        }

        public bool Read(byte[] buffer, uint count, out uint bytesRead)
        {
            bytesRead = 0;
            if (_replies.TryTake(out var reply, 100))
            {
                bytesRead = (uint)Math.Min(Math.Min(count, (uint)reply.Length), (uint)(buffer.Length - 1));
                Array.Copy(reply, 0, buffer, 1, bytesRead);
            }
            return Win32Native.Devices.TryGetValue(Path, out var present) && present == this;
        }

        /// <summary>The reply to one command, or null when it has none; called under the lock.</summary>
        private byte[] Answer(byte[] packet)
        {
            switch (packet[1])
            {
                case 0: // status
                    return StatusReply();
                case 2: // LEDs
                    return SetLeds(packet);
                case 3: // get LEDs: the solid colour of the first LED and the setting
                    return Reply(3, 1, 1, LedSetting, Leds[0].R, Leds[0].G, Leds[0].B);
                case 4: // profile store header 1.0, its minor version raised by each flash
                    return Reply(4, 1, _structVersionMinor);
                case 5: // get profile
                    int index = U16(packet, 2);
                    return index < ProfileCount ? Reply(new byte[] { 5 }.Concat(BitConverter.GetBytes((ushort)index)).Concat(_profiles[index].ToBytes()).ToArray()) : null;
                case 6: // set profile
                    index = U16(packet, 2);
                    if (index >= ReadOnlyProfiles && index < MaxProfiles)
                    {
                        _profiles[index] = Profile.FromBytes(packet, 4);
                        StatusBits |= UnsavedBit;
                    }
                    return null;
                case 7: // activate profile
                    if (U16(packet, 2) < ProfileCount)
                        ActiveProfile = U16(packet, 2);
                    return null;
                case 8: // profile count
                    ProfileCount = Math.Max(ReadOnlyProfiles, Math.Min(MaxProfiles, (int)U16(packet, 2)));
                    ActiveProfile = Math.Min(ActiveProfile, ProfileCount - 1);
                    StatusBits |= UnsavedBit;
                    return null;
                case 9: // default profile
                    DefaultProfile = U16(packet, 2);
                    StatusBits |= UnsavedBit;
                    return null;
                case 10: // save
                    Store();
                    StatusBits &= ~UnsavedBit;
                    return null;
                case 11: // firmware, bootloader, serial number
                    return Reply(new byte[] { 12, (byte)FirmwareVersion.Major, (byte)FirmwareVersion.Minor, (byte)FirmwareVersion.Build, 1, 1, 0 }.Concat(Encoding.ASCII.GetBytes(SerialNumber)).ToArray());
                case 13: // register write
                    WriteRegisters(packet);
                    return null;
                case 14: // register read: the addresses first, then an empty read for their values
                    return ReadRegisters(packet);
                case 16: // 360 Hz
                    StatusBits2 = packet[2] != 0 ? StatusBits2 | 1 : StatusBits2 & ~1u;
                    return null;
                case 17: // set centre here
                    Angle = 0;
                    return null;
                case 18: // reload from flash
                    _profiles = _flash.profiles.Select(p => p.Copy()).ToList();
                    ProfileCount = _flash.count;
                    DefaultProfile = _flash.defaultProfile;
                    _registers = new Dictionary<int, int>(_flash.registers);
                    ActiveProfile = Math.Min(ActiveProfile, ProfileCount - 1);
                    StatusBits &= ~UnsavedBit;
                    return null;
                case 19: // test mode
                    SystemStatus = 2;
                    return null;
                case 20: // restart the drive: gone until it has started again
                    Unplug();
                    SystemStatus = 1;
                    if (_registers.TryGetValue(1031, out int peak))
                        _flash.registers[6001] = _registers[6001] = peak;
                    System.Threading.Tasks.Task.Delay(500).ContinueWith(_ => Plug());
                    return null;
                case 21: // enter the bootloader, which replugs the base after the flash
                    Unplug();
                    Bootloader = new FakeDfuBootloader(0x2433, 0xB300, "Wheelbase - DFU", "Calvelin SimSports", SerialNumber, Flashed);
                    Bootloader.Plug();
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>The new firmware starts: a newer profile store holding only the presets, and the factory settings.</summary>
        private void Flashed()
        {
            lock (_lock)
            {
                FirmwareVersion = FlashedFirmwareVersion;
                _structVersionMinor++;
                _profiles = _profiles.Take(ReadOnlyProfiles).Concat(Enumerable.Range(ReadOnlyProfiles, MaxProfiles - ReadOnlyProfiles).Select(i => new Profile())).ToList();
                ProfileCount = ReadOnlyProfiles;
                ActiveProfile = DefaultProfile = 0;
                _registers = new Dictionary<int, int>(_factoryRegisters);
                StatusBits &= ~UnsavedBit;
                Store();
            }
            Plug();
        }

        private void Store()
        {
            _flash = (_profiles.Select(p => p.Copy()).ToList(), ProfileCount, DefaultProfile, new Dictionary<int, int>(_registers));
        }

        /// <summary>Up to nine addresses (two bytes each from byte 4), each with a value (four bytes each from byte 22); address 0 ends the list.</summary>
        private static IEnumerable<(int address, int value)> Addresses(byte[] packet) =>
            Enumerable.Range(0, 9).Select(i => (address: (int)U16(packet, 4 + i * 2), value: BitConverter.ToInt32(packet, 22 + i * 4))).TakeWhile(x => x.address != 0);

        private void WriteRegisters(byte[] packet)
        {
            foreach (var (address, value) in Addresses(packet))
            {
                if (address == 6070)
                {
                    Sounds.Add(value);
                }
                else if (address == 6071 && packet[3] == 107)
                {
                    if (value == 0)
                        StatusBits &= ~HighTorqueBit;
                    else if ((uint)value == ChallengeAnswer(_challenge))
                        StatusBits |= HighTorqueBit;
                }
                else
                {
                    if (address >= 6001 && address <= 6006 && (!_registers.TryGetValue(address, out int old) || old != value))
                        StatusBits |= UnsavedBit;
                    _registers[address] = value;
                }
            }
        }

        private byte[] ReadRegisters(byte[] packet)
        {
            var addresses = Addresses(packet).Select(x => x.address).ToArray();
            if (addresses.Length > 0)
            {
                _pendingRead = addresses;
                if (addresses[0] == 6071 && packet[3] == 107)
                    _challenge = (uint)_random.Next(1, int.MaxValue);
                return null;
            }
            var reply = new byte[57];
            reply[0] = 15;
            reply[2] = packet[3];
            for (int i = 0; i < _pendingRead.Length && i < 9; i++)
            {
                int value = _pendingRead[i] == 6071 ? (int)_challenge : _registers.TryGetValue(_pendingRead[i], out int v) ? v : 0;
                BitConverter.GetBytes((ushort)_pendingRead[i]).CopyTo(reply, 3 + i * 2);
                BitConverter.GetBytes(value).CopyTo(reply, 21 + i * 4);
            }
            return Reply(reply);
        }

        /// <summary>The answer the device expects to its high-torque challenge.</summary>
        private static uint ChallengeAnswer(uint number)
        {
            number = (number ^ 142513622) ^ (number * 23734) ^ (((number * 8564 + 16482) ^ 19115220) ^ ((number * 7) << 14));
            number = (number ^ 1643329447) ^ (number * 782) ^ (((number * 11234 + 4427) ^ 137191278) ^ ((number * 8) << 15));
            return (number == 0 ? 1 : number) & 536870911;
        }

        /// <summary>
        /// A solid colour (value 1: the setting, then R, G, B), or a packet of a frame in 8-bit
        /// (value 2: 18 slots of R, G, B) or 16-bit colour (value 3: 27 slots of RGB555); a frame's
        /// slots run 26 to a strip, of which the first 21 are LEDs.
        /// </summary>
        private byte[] SetLeds(byte[] packet)
        {
            byte mode = packet[2];
            bool last = packet[3] == 1;
            if (mode == 1)
            {
                LedSetting = packet[4];
                for (int i = 0; i < LedCount; i++)
                    Leds[i] = Color.FromArgb(packet[5], packet[6], packet[7]);
                return null;
            }
            int slots = mode == 3 ? 27 : 18;
            for (int slot = 0; slot < slots; slot++)
            {
                int frameSlot = packet[4] * slots + slot;
                int led = frameSlot / FrameStripLength * StripLength + frameSlot % FrameStripLength;
                if (frameSlot % FrameStripLength >= StripLength || led >= LedCount)
                    continue;
                if (mode == 3)
                {
                    int c = U16(packet, 5 + slot * 2);
                    Leds[led] = Color.FromArgb((c >> 10 & 31) << 3, (c >> 5 & 31) << 3, (c & 31) << 3);
                }
                else
                {
                    Leds[led] = Color.FromArgb(packet[5 + slot * 3], packet[6 + slot * 3], packet[7 + slot * 3]);
                }
            }
            if (!last)
                return null;
            return mode == 3 ? StatusReply() : Reply(2);
        }

        private byte[] StatusReply()
        {
            ushort gamepad = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, (Angle / (double)Math.Max(1, _profiles[ActiveProfile].Settings[0]) + 0.5) * ushort.MaxValue));
            return Reply(new byte[] { 1, SystemStatus }
                .Concat(new[] { StatusBits, StatusBits2, MotorFaults, 0u, DriveStatus, 0u, 0u }.SelectMany(BitConverter.GetBytes))
                .Concat(BitConverter.GetBytes(Angle)).Concat(BitConverter.GetBytes(gamepad)).Concat(BitConverter.GetBytes(Torque))
                .Append((byte)ActiveProfile).Concat(BitConverter.GetBytes((ushort)DefaultProfile)).Append((byte)ReadOnlyProfiles)
                .Concat(BitConverter.GetBytes((ushort)ProfileCount)).ToArray());
        }

        private static ushort U16(byte[] packet, int offset) => BitConverter.ToUInt16(packet, offset);

        private static byte[] Reply(params byte[] payload)
        {
            var report = new byte[ReportSize];
            report[0] = Incoming;
            Array.Copy(payload, 0, report, 1, Math.Min(payload.Length, ReportSize - 1));
            return report;
        }

        /// <summary>
        /// One profile as the device stores it: the name (20 bytes of ASCII), the simple-mode flag,
        /// six settings (max angle, gain, slew rate, end-stop offset, two unused) and two simple-mode
        /// values.
        /// </summary>
        public class Profile
        {
            public string Name { get; set; } = string.Empty;
            public bool IsSimple { get; set; }
            public int[] Settings { get; private set; } = { 900, 50, 6700, 0, 0, 0 };
            public int[] SimpleSettings { get; private set; } = new int[2];

            public int MaxAngle => Settings[0];

            public Profile Copy() => new Profile { Name = Name, IsSimple = IsSimple, Settings = (int[])Settings.Clone(), SimpleSettings = (int[])SimpleSettings.Clone() };

            public byte[] ToBytes() => Encoding.ASCII.GetBytes(Name.PadRight(20, '\0').Substring(0, 20)).Append((byte)(IsSimple ? 1 : 0))
                .Concat(Settings.Concat(SimpleSettings).SelectMany(BitConverter.GetBytes)).ToArray();

            public static Profile FromBytes(byte[] packet, int offset) => new Profile
            {
                Name = Encoding.ASCII.GetString(packet, offset, 20).TrimEnd('\0'),
                IsSimple = packet[offset + 20] != 0,
                Settings = Enumerable.Range(0, 6).Select(i => BitConverter.ToInt32(packet, offset + 21 + i * 4)).ToArray(),
                SimpleSettings = Enumerable.Range(0, 2).Select(i => BitConverter.ToInt32(packet, offset + 45 + i * 4)).ToArray()
            };
        }
    }
}
