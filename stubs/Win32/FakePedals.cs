// Stand-in for Forte pedals (a device), written from the commands the project sends.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A Forte pedal set (VID 0x2433, PID 0xF101, interface 2) behind Win32Native, with two HID
    /// collections: col01 hands out gamepad reports (id 1, then the throttle, brake and clutch
    /// inputs little-endian), one every 10 ms; col02 takes the commands (report 0x02) and keeps
    /// what they set. Each reply is report 0x02 laid out as the program's reader takes it; commands
    /// sent without a read, and unknown ones, get none. A command read that gets no report within
    /// 100 ms ends empty, as with a read timeout, so the reader threads can stop.
    /// Values the code leaves open: firmware 2.1.0 (the program takes the reply's report id as the
    /// major number) with bootloader 1.0; hardware id Forte (1); no mechanical overrides; a
    /// detected layout of joined pedals, brake type undefined, brake variant default, full LEDs and
    /// no ABS; the clutch connected; a set whose reply the program only checks for presence
    /// (profile GUID, curve point) is echoed; a pin starts calibrated 0..65535 with no deadzones
    /// and an inactive linear curve; the colour starts as the pedals' default (255, 123, 0); the
    /// analog-inputs reply gives each pin's Input for every stage.
    /// </summary>
    public class FakePedals
    {
        private const byte General = 0x02;
        private const byte Set = 0x30;
        private const byte Get = 0x31;
        private const int ReportSize = 64;
        private const byte HardwareIdForte = 1;

        /// <summary>The overrides as the device stores them: device type, brake variant, ABS overridden, ABS, brake type, LED layout.</summary>
        private static readonly byte[] MechOverrides = { 0, 0, 0, 0, 0, 0 };

        /// <summary>The detected layout: singles, brake type, brake variant, throttle, clutch, LED layout (2 full), ABS.</summary>
        private static readonly byte[] MechLayout = { 0, 0, 1, 0, 0, 2, 0 };

        private readonly object _lock = new object();
        private readonly PinSettings[] _pins = { new PinSettings(), new PinSettings(), new PinSettings() };
        private readonly BlockingCollection<byte[]> _replies = new BlockingCollection<byte[]>();
        private readonly CommandEndpoint _command;
        private readonly GamepadEndpoint _gamepad;
        private Color _rgb = Color.FromArgb(255, 123, 0);
        private Color[] _leds = new Color[0];

        public FakePedals(string serialNumber)
        {
            SerialNumber = serialNumber;
            _command = new CommandEndpoint(this);
            _gamepad = new GamepadEndpoint(this);
        }

        /// <summary>Ten ASCII characters, as the program reads them.</summary>
        public string SerialNumber { get; }

        public Version FirmwareVersion { get; } = new Version(2, 1, 0);
        public Version BootloaderVersion { get; } = new Version(1, 0);

        public Guid ProfileGuid { get; set; }

        /// <summary>Whether the clutch pedal is plugged into the set.</summary>
        public bool ClutchConnected { get; set; } = true;

        public Color Rgb
        {
            get => _rgb;
            set => _rgb = Color.FromArgb(value.R, value.G, value.B);
        }

        /// <summary>The LED colours of the frames sent so far, by LED index (base strip, then clutch strip).</summary>
        public Color[] Leds
        {
            get
            {
                lock (_lock)
                {
                    return (Color[])_leds.Clone();
                }
            }
        }

        /// <summary>How often the program has had the settings saved.</summary>
        public int SaveCount { get; private set; }

        /// <summary>One analog pin (0 throttle, 1 brake, 2 clutch): its input and its settings as the device stores them.</summary>
        public PinSettings Pin(int number) => _pins[number];

        /// <summary>Makes both collections present under their interface paths.</summary>
        public void Plug()
        {
            while (_replies.TryTake(out _))
            {
            }
            Win32Native.Devices[Path(2)] = _command;
            Win32Native.Devices[Path(1)] = _gamepad;
        }

        /// <summary>Takes both collections away; their open handles fail from then on.</summary>
        public void Unplug()
        {
            Win32Native.Devices.TryRemove(Path(2), out _);
            Win32Native.Devices.TryRemove(Path(1), out _);
        }

        /// <summary>
        /// A path as Windows gives a HID collection, the instance part made from the serial number
        /// and ending in the collection's index.
        /// </summary>
        private string Path(int collection) =>
            $@"\\?\hid#vid_2433&pid_f101&mi_02&col{collection:00}#8&{SerialNumber.ToLowerInvariant()}&0&{collection - 1:0000}#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";

        private bool IsPlugged(IFakeHidDevice endpoint) => Win32Native.Devices.TryGetValue(Path(endpoint == _command ? 2 : 1), out var present) && present == endpoint;

        /// <summary>Fills buffer from offset 1 with as much of the report as count and the buffer allow.</summary>
        private static uint Fill(byte[] report, byte[] buffer, uint count)
        {
            int length = (int)Math.Min(Math.Min(count, (uint)report.Length), (uint)(buffer.Length - 1));
            Array.Copy(report, 0, buffer, 1, length);
            return (uint)length;
        }

        private static byte[] Reply(params byte[] payload)
        {
            var report = new byte[ReportSize];
            report[0] = General;
            Array.Copy(payload, 0, report, 1, Math.Min(payload.Length, ReportSize - 1));
            return report;
        }

        /// <summary>The values as the program reads them: two bytes each, high byte first.</summary>
        private static byte[] BigEndian(params ushort[] values) => values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();

        private static ushort Read16(byte[] packet, int offset) => (ushort)(packet[offset] << 8 | packet[offset + 1]);

        /// <summary>The reply to one command, or null when it has none.</summary>
        private byte[] Answer(byte[] packet)
        {
            if (packet[0] != General)
                return null;
            lock (_lock)
            {
                switch (packet[1])
                {
                    case 0x00:
                        return AnswerGeneral(packet);
                    case 0x02: // firmware version
                        return Reply((byte)FirmwareVersion.Minor, (byte)FirmwareVersion.Build,
                            (byte)BootloaderVersion.Major, (byte)BootloaderVersion.Minor);
                    case 0x34: // mech overrides
                        return Reply(MechOverrides.Prepend((byte)0x34).ToArray());
                    case 0x35: // mech layout
                        return Reply(MechLayout.Prepend((byte)0x35).ToArray());
                    case 0x38: // game profile GUID
                        return Reply(ProfileGuid.ToByteArray());
                    case 0x41: // sequential LED colours
                        SetLeds(packet);
                        return null;
                    case 0x42: // peripheral (clutch) connection
                        return Reply(Convert.ToByte(ClutchConnected));
                    case Set:
                        return AnswerSet(packet);
                    case Get:
                        return AnswerGet(packet);
                    default:
                        return null;
                }
            }
        }

        /// <summary>A command of the general group (0x00), the sub-command after it.</summary>
        private byte[] AnswerGeneral(byte[] packet)
        {
            switch (packet[2])
            {
                case 0x10: // serial number
                    return Reply(Encoding.ASCII.GetBytes(SerialNumber));
                case 0x20: // save all settings
                    SaveCount++;
                    return null;
                case 0x31: // hardware id
                    return Reply(HardwareIdForte);
                default:
                    return null;
            }
        }

        /// <summary>A get of the analog options (0x31), the sub-command and pin after it.</summary>
        private byte[] AnswerGet(byte[] packet)
        {
            PinSettings pin = packet[3] < _pins.Length ? _pins[packet[3]] : null;
            switch (packet[2])
            {
                case 0x03 when pin != null: // calibration max
                    return Reply(BigEndian(pin.CalibrationMax));
                case 0x04 when pin != null: // calibration min
                    return Reply(BigEndian(pin.CalibrationMin));
                case 0x0B when pin != null: // deadzone max
                    return Reply(BigEndian(pin.DeadzoneMax));
                case 0x0C when pin != null: // deadzone min
                    return Reply(BigEndian(pin.DeadzoneMin));
                case 0x0D when pin != null: // calibrations, deadzones and curve state
                    return Reply(BigEndian(pin.CalibrationMax, pin.CalibrationMin, pin.DeadzoneMax, pin.DeadzoneMin)
                        .Append(Convert.ToByte(pin.ResponseCurveActive)).ToArray());
                case 0x0E when pin != null: // curve active
                    return Reply(Convert.ToByte(pin.ResponseCurveActive));
                case 0x0F when pin != null: // curve points
                    return Reply(pin.ResponseCurve.Skip(packet[4]).Take(packet[5]).ToArray());
                case 0x10 when packet[3] == 0x03: // analog inputs: raw, calibrated, deadzone, curve, linearized, each per pin
                    ushort[] inputs = _pins.Select(p => p.Input).ToArray();
                    return Reply(BigEndian(Enumerable.Repeat(inputs, 5).SelectMany(x => x).ToArray()));
                case 0x40: // RGB colour
                    return Reply(Rgb.R, Rgb.G, Rgb.B);
                default:
                    return null;
            }
        }

        /// <summary>A set of the analog options (0x30), the sub-command and its arguments after it.</summary>
        private byte[] AnswerSet(byte[] packet)
        {
            PinSettings pin = packet[3] < _pins.Length ? _pins[packet[3]] : null;
            switch (packet[2])
            {
                case 0x03 when pin != null: // calibration min
                    pin.CalibrationMin = Read16(packet, 4);
                    return null;
                case 0x04 when pin != null: // calibration max
                    pin.CalibrationMax = Read16(packet, 4);
                    return null;
                case 0x0B when pin != null: // deadzone max
                    pin.DeadzoneMax = Read16(packet, 4);
                    return null;
                case 0x0C when pin != null: // deadzone min
                    pin.DeadzoneMin = Read16(packet, 4);
                    return null;
                case 0x0D when pin != null: // calibrations, deadzones and curve state
                    pin.CalibrationMax = Read16(packet, 4);
                    pin.CalibrationMin = Read16(packet, 6);
                    pin.DeadzoneMax = Read16(packet, 8);
                    pin.DeadzoneMin = Read16(packet, 10);
                    pin.ResponseCurveActive = packet[12] != 0;
                    return null;
                case 0x0E when pin != null: // curve active
                    pin.ResponseCurveActive = packet[4] != 0;
                    return null;
                case 0x0F when pin != null && packet[4] < pin.ResponseCurve.Length: // one curve point
                    pin.ResponseCurve[packet[4]] = packet[5];
                    return Reply(packet.Skip(1).Take(5).ToArray());
                case 0x11: // profile GUID
                    ProfileGuid = new Guid(packet.Skip(3).Take(16).ToArray());
                    return Reply(packet.Skip(1).Take(18).ToArray());
                case 0x40: // RGB colour
                    Rgb = Color.FromArgb(packet[3], packet[4], packet[5]);
                    return Reply(Rgb.R, Rgb.G, Rgb.B);
                default:
                    return null;
            }
        }

        /// <summary>A frame of sequential colours: count, first LED (high, low), then R, G, B per LED.</summary>
        private void SetLeds(byte[] packet)
        {
            int count = Math.Min((int)packet[2], (ReportSize - 5) / 3);
            int first = packet[3] << 8 | packet[4];
            if (_leds.Length < first + count)
                Array.Resize(ref _leds, first + count);
            for (int i = 0; i < count; i++)
                _leds[first + i] = Color.FromArgb(packet[5 + i * 3], packet[6 + i * 3], packet[7 + i * 3]);
        }

        /// <summary>
        /// One analog pin: the input it reads, and its settings: calibration in sensor units,
        /// deadzones in percent of the calibrated range, the curve as output percent at each input
        /// percent 0..100.
        /// </summary>
        public class PinSettings
        {
            /// <summary>The pedal's input, 0..65535: its gamepad axis and its analog value.</summary>
            public ushort Input { get; set; }

            public ushort CalibrationMax { get; set; } = ushort.MaxValue;
            public ushort CalibrationMin { get; set; }
            public ushort DeadzoneMax { get; set; }
            public ushort DeadzoneMin { get; set; }
            public bool ResponseCurveActive { get; set; }
            public byte[] ResponseCurve { get; } = Enumerable.Range(0, 101).Select(i => (byte)i).ToArray();
        }

        /// <summary>The command collection: every write is one command, every read takes one reply.</summary>
        private class CommandEndpoint : IFakeHidDevice
        {
            private readonly FakePedals _owner;

            public CommandEndpoint(FakePedals owner)
            {
                _owner = owner;
            }

            public bool Write(byte[] buffer, uint count)
            {
                var packet = new byte[ReportSize];
                Array.Copy(buffer, packet, Math.Min(Math.Min((int)count, buffer.Length), ReportSize));
                var reply = _owner.Answer(packet);
                if (reply != null)
                    _owner._replies.Add(reply);
                return true;
            }

            public bool Read(byte[] buffer, uint count, out uint bytesRead)
            {
                bytesRead = 0;
                if (_owner._replies.TryTake(out var reply, 100))
                    bytesRead = Fill(reply, buffer, count);
                return _owner.IsPlugged(this);
            }
        }

        /// <summary>The gamepad collection: read-only, a report of the current inputs every 10 ms.</summary>
        private class GamepadEndpoint : IFakeHidDevice
        {
            private readonly FakePedals _owner;

            public GamepadEndpoint(FakePedals owner)
            {
                _owner = owner;
            }

            public bool Write(byte[] buffer, uint count) => false;

            public bool Read(byte[] buffer, uint count, out uint bytesRead)
            {
                Thread.Sleep(10);
                var report = new byte[] { 1 }.Concat(_owner._pins.SelectMany(p => BitConverter.GetBytes(p.Input))).ToArray();
                bytesRead = Fill(report, buffer, count);
                return _owner.IsPlugged(this);
            }
        }
    }
}
