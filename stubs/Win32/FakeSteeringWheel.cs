// Stand-in for a Forte Formula steering wheel and the Invicta wheel with display (devices), written from the commands the project sends.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A Forte Formula steering wheel (VID 0x2433, PID 0xF201) on its own USB ids, or with another
    /// PID the Invicta wheel with display (0xF400, which also answers factory mode 0x73), behind
    /// Win32Native. In three-gamepad mode it has four HID collections: col01 (report 1: button
    /// bits 0-31, the two paddle axes), col02 (commands and replies, report 2), col03 (report 3:
    /// bits 32-63), col04 (report 4: bits 64-95, the hat); in one-gamepad mode col01 (report 1:
    /// buttons, axes, bits 32-63, bits 64-95, hat) and col02. Gamepad reports come every 10 ms.
    /// It answers the commands of SteeringWheelCommunicationService: firmware (0x02), serial
    /// (0x00 0x10), descriptor get (0x72) and set (0x71: re-plugs with the other collection set),
    /// LED state get (0x53) and set (0x52 0x00), rotary mode get (0x51 0x07) and set (0x50 0x00),
    /// push-button mode (0x50 0x05), rocker mode (0x50 0x06), clutch unit (0x50 0x01) and LED
    /// chunks (0x52 0x13: start index &lt;&lt; 1 | last, then R, G, B a LED). A set is echoed.
    /// Values the code leaves open: firmware 2.1.0 (the report id is read as the major number)
    /// with bootloader 1.0; three-gamepad mode; no LED state; every mode 0 (push, incremental,
    /// range); both paddles connected with bite point 75.
    /// </summary>
    public class FakeSteeringWheel
    {
        public const int LedCount = 40;
        private const byte General = 0x02;
        private const int ReportSize = 64;

        private readonly object _lock = new object();
        private readonly bool[] _bits = new bool[96];
        private readonly Color[] _leds = new Color[LedCount];
        private BlockingCollection<byte[]> _replies = new BlockingCollection<byte[]>();
        private Endpoint[] _endpoints = new Endpoint[0];

        private readonly int _pid;

        public FakeSteeringWheel(string serialNumber, int pid = 0xF201)
        {
            SerialNumber = serialNumber;
            _pid = pid;
        }

        /// <summary>Ten ASCII characters, as the program reads them.</summary>
        public string SerialNumber { get; }

        /// <summary>One gamepad collection (true) or three (false, the legacy mode).</summary>
        public bool OneGamepad { get; private set; }

        /// <summary>How often the wheel was re-plugged by a descriptor set.</summary>
        public int Replugs { get; private set; }

        /// <summary>The paddle axes, 0..65535.</summary>
        public ushort[] Paddles { get; } = new ushort[2];

        public byte Hat { get; set; }

        /// <summary>The LED state: 0 none, 1 external control, 2 standalone.</summary>
        public byte LedState { get; private set; }

        public byte[] RotaryModes { get; } = new byte[3];
        public byte[] ButtonModes { get; } = new byte[12];
        public byte[] RockerModes { get; } = new byte[2];

        /// <summary>Per paddle (unit 2 the hand paddles, unit 5 the foot pedal): connection, mode, bite point.</summary>
        public byte[] ClutchConnections { get; } = { 1, 1 };
        public byte[] ClutchModes { get; } = new byte[2];
        public byte[] BitePoints { get; } = { 75, 75 };

        /// <summary>The LED colours of the chunks sent so far, by LED index.</summary>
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

        /// <summary>Presses or releases the button bit (as HIODeviceFactory numbers them).</summary>
        public void Press(int bit, bool pressed = true)
        {
            lock (_lock)
            {
                _bits[bit] = pressed;
            }
        }

        /// <summary>Makes the collections of the current mode present, the command collection last.</summary>
        public void Plug()
        {
            _replies = new BlockingCollection<byte[]>();
            _endpoints = (OneGamepad ? new[] { 1 } : new[] { 1, 3, 4 }).Select(x => new Endpoint(this, x)).Append(new Endpoint(this, 2)).ToArray();
            foreach (var endpoint in _endpoints)
            {
                Win32Native.Devices[Path(endpoint.Collection)] = endpoint;
            }
        }

        /// <summary>Takes the collections away; their open handles fail from then on.</summary>
        public void Unplug()
        {
            foreach (var endpoint in _endpoints)
            {
                Win32Native.Devices.TryRemove(Path(endpoint.Collection), out _);
            }
        }

        private string Path(int collection) =>
            $@"\\?\hid#vid_2433&pid_{_pid:x4}&col{collection:00}#8&{SerialNumber.ToLowerInvariant()}&0&{collection - 1:0000}#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";

        private static byte[] Reply(params byte[] payload)
        {
            var report = new byte[ReportSize];
            report[0] = General;
            Array.Copy(payload, 0, report, 1, Math.Min(payload.Length, ReportSize - 1));
            return report;
        }

        private uint Bits(int first) => (uint)Enumerable.Range(0, 32).Where(i => _bits[first + i]).Sum(i => 1L << i);

        /// <summary>The input report of a gamepad collection, report id first.</summary>
        private byte[] GamepadReport(int collection)
        {
            lock (_lock)
            {
                var axes = BitConverter.GetBytes(Paddles[0]).Concat(BitConverter.GetBytes(Paddles[1]));
                switch (collection)
                {
                    case 1 when OneGamepad:
                        return new byte[] { 1 }.Concat(BitConverter.GetBytes(Bits(0))).Concat(axes).Concat(BitConverter.GetBytes(Bits(32)))
                            .Concat(BitConverter.GetBytes(Bits(64))).Append(Hat).ToArray();
                    case 1:
                        return new byte[] { 1 }.Concat(BitConverter.GetBytes(Bits(0))).Concat(axes).ToArray();
                    case 3:
                        return new byte[] { 3 }.Concat(BitConverter.GetBytes(Bits(32))).ToArray();
                    default:
                        return new byte[] { 4 }.Concat(BitConverter.GetBytes(Bits(64))).Append(Hat).ToArray();
                }
            }
        }

        /// <summary>The reply to one command of report 0x02, or null when it has none; called under the lock.</summary>
        private byte[] Answer(byte[] packet)
        {
            byte[] echo = Reply(packet.Skip(1).Take(7).ToArray());
            switch (packet[1])
            {
                case 0x00 when packet[2] == 0x10: // serial number
                    return Reply(Encoding.ASCII.GetBytes(SerialNumber));
                case 0x02: // firmware version
                    return Reply(1, 0, 1, 0);
                case 0x73: // factory mode: off
                    return Reply(0x73, 0);
                case 0x72: // HID descriptor type
                    return Reply(Convert.ToByte(OneGamepad));
                case 0x71: // HID descriptor set: the wheel reboots with the other collection set
                    ThreadPool.QueueUserWorkItem(_ => Replug(packet[2] == 1));
                    return null;
                case 0x53: // LED state
                    return Reply(0x53, 0x15, LedState);
                case 0x52 when packet[2] == 0x00:
                    LedState = packet[3];
                    return echo;
                case 0x52 when packet[2] == 0x13: // LED chunk
                    int start = packet[3] >> 1;
                    for (int i = 0; start + i < LedCount && 4 + i * 3 + 2 < ReportSize; i++)
                        _leds[start + i] = Color.FromArgb(packet[4 + i * 3], packet[5 + i * 3], packet[6 + i * 3]);
                    return null;
                case 0x51 when packet[2] == 0x07 && packet[3] < 3: // rotary mode
                    return Reply(0x51, 0x07, packet[3], RotaryModes[packet[3]]);
                case 0x50 when packet[2] == 0x00 && packet[3] < 3:
                    RotaryModes[packet[3]] = packet[4];
                    return echo;
                case 0x50 when packet[2] == 0x05 && packet[3] < 12:
                    ButtonModes[packet[3]] = packet[4];
                    return echo;
                case 0x50 when packet[2] == 0x06 && packet[3] < 2:
                    RockerModes[packet[3]] = packet[4];
                    return echo;
                case 0x50 when packet[2] == 0x01 && (packet[3] == 2 || packet[3] == 5): // clutch unit
                    int unit = packet[3] == 2 ? 0 : 1;
                    ClutchConnections[unit] = packet[4];
                    ClutchModes[unit] = packet[5];
                    BitePoints[unit] = packet[6];
                    return echo;
                default:
                    return null;
            }
        }

        private void Replug(bool oneGamepad)
        {
            Thread.Sleep(50);
            Unplug();
            OneGamepad = oneGamepad;
            Replugs++;
            Plug();
        }

        /// <summary>
        /// One collection: the command collection takes a command a write and hands out a reply a
        /// read (ending empty after 100 ms without one); a gamepad collection hands out its report.
        /// </summary>
        private class Endpoint : IFakeHidDevice
        {
            private readonly FakeSteeringWheel _owner;

            public Endpoint(FakeSteeringWheel owner, int collection)
            {
                _owner = owner;
                Collection = collection;
            }

            public int Collection { get; }

            public bool Write(byte[] buffer, uint count)
            {
                if (Collection != 2)
                    return false;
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
                byte[] report = null;
                if (Collection == 2)
                    _owner._replies.TryTake(out report, 100);
                else
                {
                    Thread.Sleep(10);
                    report = _owner.GamepadReport(Collection);
                }
                if (report != null)
                {
                    int length = (int)Math.Min(Math.Min(count, (uint)report.Length), (uint)(buffer.Length - 1));
                    Array.Copy(report, 0, buffer, 1, length);
                    bytesRead = (uint)length;
                }
                return _owner._endpoints.Contains(this);
            }
        }
    }
}
