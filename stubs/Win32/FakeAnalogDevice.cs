// Stand-in for the analog devices (pedals, handbrake, shifter): what they share, written from the
// commands the project sends.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A device of VID 0x2433, interface 2, behind Win32Native, with two HID collections: col01
    /// hands out gamepad reports, one every 10 ms; col02 takes the commands (report 0x02) and keeps
    /// what they set. Each reply is report 0x02 laid out as the program's reader takes it; commands
    /// sent without a read, and unknown ones, get none. A command read that gets no report within
    /// 100 ms ends empty, as with a read timeout, so the reader threads can stop.
    /// The commands all of them answer: firmware version (0x02), serial number and save (0x00
    /// 0x10/0x20), profile GUID (0x31/0x30 0x11), input mode (0x21), calibration mode (0x12) and
    /// calibration in progress (0x30 0x13), each pin's calibration, deadzones and curve, the
    /// extended analog inputs (0x31 0x10 0x04), RGB colour (0x40) and LED colours (0x41); a set of
    /// the input mode, calibration mode or in-progress state echoes [0x02][command][sub][value].
    /// Values the code leaves open: firmware 2.1.0 (the program takes the reply's report id as the
    /// major number) with bootloader 1.0; a set whose reply the program only checks for presence
    /// (profile GUID, curve point) is echoed; a pin starts calibrated 0..65535 with no deadzones
    /// and an inactive linear curve; the colour starts as the devices' default (255, 123, 0); the
    /// extended analog inputs give each pin's Input for every stage and the sensor range 0..65535.
    /// </summary>
    public abstract class FakeAnalogDevice
    {
        protected const byte General = 0x02;
        protected const byte Set = 0x30;
        protected const byte Get = 0x31;
        private const int ReportSize = 64;

        private readonly object _lock = new object();
        private readonly ushort _productId;
        private readonly PinSettings[] _pins;
        private readonly BlockingCollection<byte[]> _replies = new BlockingCollection<byte[]>();
        private readonly CommandEndpoint _command;
        private readonly GamepadEndpoint _gamepad;
        private Color _rgb = Color.FromArgb(255, 123, 0);
        private Color[] _leds = new Color[0];

        protected FakeAnalogDevice(string serialNumber, ushort productId, int pinCount)
        {
            SerialNumber = serialNumber;
            _productId = productId;
            _pins = Enumerable.Range(0, pinCount).Select(_ => new PinSettings()).ToArray();
            _command = new CommandEndpoint(this);
            _gamepad = new GamepadEndpoint(this);
        }

        /// <summary>Ten ASCII characters, as the program reads them.</summary>
        public string SerialNumber { get; }

        /// <summary>The firmware version the device reports; its major number is always 2 as the program reads it.</summary>
        public Version FirmwareVersion { get; set; } = new Version(2, 1, 0);
        public Version BootloaderVersion { get; } = new Version(1, 0);

        public Guid ProfileGuid { get; set; }

        /// <summary>The input mode as the device stores it (handbrake: 0 analog, 1 button; shifter: 0 H-pattern, 1 sequential).</summary>
        public byte InputMode { get; set; }

        /// <summary>The calibration mode as the device stores it: 0 manual, 1 automatic.</summary>
        public byte CalibrationMode { get; set; }

        public bool CalibrationInProgress { get; set; }

        public Color Rgb
        {
            get => _rgb;
            set => _rgb = Color.FromArgb(value.R, value.G, value.B);
        }

        /// <summary>The LED colours of the frames sent so far, by LED index.</summary>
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

        /// <summary>One analog pin: its input and its settings as the device stores them.</summary>
        public PinSettings Pin(int number) => _pins[number];

        /// <summary>Whether the device keeps calibrations, deadzones and curves and answers for them.</summary>
        protected virtual bool HasCalibration => true;

        /// <summary>The gamepad report of the current inputs, report id first.</summary>
        protected abstract byte[] GamepadReport();

        /// <summary>Makes both collections present under their interface paths, the command collection last.</summary>
        public void Plug()
        {
            while (_replies.TryTake(out _))
            {
            }
            Win32Native.Devices[Path(1)] = _gamepad;
            Win32Native.Devices[Path(2)] = _command;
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
            $@"\\?\hid#vid_2433&pid_{_productId:x4}&mi_02&col{collection:00}#8&{SerialNumber.ToLowerInvariant()}&0&{collection - 1:0000}#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";

        private bool IsPlugged(IFakeHidDevice endpoint) => Win32Native.Devices.TryGetValue(Path(endpoint == _command ? 2 : 1), out var present) && present == endpoint;

        /// <summary>Fills buffer from offset 1 with as much of the report as count and the buffer allow.</summary>
        private static uint Fill(byte[] report, byte[] buffer, uint count)
        {
            int length = (int)Math.Min(Math.Min(count, (uint)report.Length), (uint)(buffer.Length - 1));
            Array.Copy(report, 0, buffer, 1, length);
            return (uint)length;
        }

        protected static byte[] Reply(params byte[] payload)
        {
            var report = new byte[ReportSize];
            report[0] = General;
            Array.Copy(payload, 0, report, 1, Math.Min(payload.Length, ReportSize - 1));
            return report;
        }

        /// <summary>The values as the program reads them: two bytes each, high byte first.</summary>
        protected static byte[] BigEndian(params ushort[] values) => values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();

        private static ushort Read16(byte[] packet, int offset) => (ushort)(packet[offset] << 8 | packet[offset + 1]);

        /// <summary>The reply to one command of report 0x02, or null when it has none; called under the device's lock.</summary>
        protected virtual byte[] Answer(byte[] packet)
        {
            switch (packet[1])
            {
                case 0x00:
                    return AnswerGeneral(packet);
                case 0x02: // firmware version
                    return Reply((byte)FirmwareVersion.Minor, (byte)FirmwareVersion.Build,
                        (byte)BootloaderVersion.Major, (byte)BootloaderVersion.Minor);
                case 0x41: // sequential LED colours
                    SetLeds(packet);
                    return null;
                case Set:
                    return AnswerSet(packet);
                case Get:
                    return AnswerGet(packet);
                default:
                    return null;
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
                default:
                    return null;
            }
        }

        /// <summary>A get of the analog options (0x31), the sub-command and pin after it.</summary>
        private byte[] AnswerGet(byte[] packet)
        {
            PinSettings pin = HasCalibration && packet[3] < _pins.Length ? _pins[packet[3]] : null;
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
                case 0x10 when packet[3] == 0x04: // extended analog inputs: raw, linear, filtered, calibrated, deadzone, mapped, sensor max and min per pin, little-endian
                    return Reply(_pins.SelectMany(p => Enumerable.Repeat(p.Input, 6).Concat(new ushort[] { ushort.MaxValue, 0 }))
                        .SelectMany(BitConverter.GetBytes).ToArray());
                case 0x11: // profile GUID
                    return Reply(ProfileGuid.ToByteArray());
                case 0x12 when HasCalibration: // calibration mode
                    return Reply(Get, 0x12, CalibrationMode);
                case 0x21: // input mode
                    return Reply(Get, 0x21, InputMode);
                case 0x40: // RGB colour
                    return Reply(Rgb.R, Rgb.G, Rgb.B);
                default:
                    return null;
            }
        }

        /// <summary>A set of the analog options (0x30), the sub-command and its arguments after it.</summary>
        private byte[] AnswerSet(byte[] packet)
        {
            PinSettings pin = HasCalibration && packet[3] < _pins.Length ? _pins[packet[3]] : null;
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
                case 0x12 when HasCalibration: // calibration mode
                    CalibrationMode = packet[3];
                    return Reply(Set, 0x12, CalibrationMode);
                case 0x13 when HasCalibration: // calibration in progress
                    CalibrationInProgress = packet[3] != 0;
                    return Reply(Set, 0x13, Convert.ToByte(CalibrationInProgress));
                case 0x21: // input mode
                    InputMode = packet[3];
                    return Reply(Set, 0x21, InputMode);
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
            /// <summary>The pin's input, 0..65535: its gamepad axis and its analog value.</summary>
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
            private readonly FakeAnalogDevice _owner;

            public CommandEndpoint(FakeAnalogDevice owner)
            {
                _owner = owner;
            }

            public bool Write(byte[] buffer, uint count)
            {
                var packet = new byte[ReportSize];
                Array.Copy(buffer, packet, Math.Min(Math.Min((int)count, buffer.Length), ReportSize));
                if (packet[0] != General)
                    return true;
                byte[] reply;
                lock (_owner._lock)
                {
                    reply = _owner.Answer(packet);
                }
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
            private readonly FakeAnalogDevice _owner;

            public GamepadEndpoint(FakeAnalogDevice owner)
            {
                _owner = owner;
            }

            public bool Write(byte[] buffer, uint count) => false;

            public bool Read(byte[] buffer, uint count, out uint bytesRead)
            {
                Thread.Sleep(10);
                bytesRead = Fill(_owner.GamepadReport(), buffer, count);
                return _owner.IsPlugged(this);
            }
        }
    }
}
