// Stand-in for the wheel display (a WinUSB device), written from the commands the project sends.
using System;
using System.Linq;
using System.Text;

namespace MadWizard.WinUSBNet
{
    /// <summary>
    /// The display of the Invicta wheel (VID 0x2433, PID 0xF400) on its WinUSB interface, plugged
    /// under the display's device-interface GUID. It answers what SimSportsDisplayCommunicationService
    /// sends: the serial (0x51 0x10: 0x51 and ten ASCII bytes), the frame-skip count (0x04: echo,
    /// a byte, the count), brightness get and set and backlight set (0x05, 0x06, 0x07: echo, then
    /// the brightness, low byte first), touch and status get (0x08, 0x03: echo, then the touch
    /// report a test set) and a whole frame (768188 bytes: 47 packets headed [0x01][last][index
    /// low][index high] with 16380 pixel bytes each, the last one shorter), which it keeps and
    /// answers with IMGNEXT, IMGCOMPLETE, the time since its buffer swap, the buffer shown and the
    /// status. A malformed frame gets no answer. Values the code leaves open: brightness 500,
    /// backlight on, frame-skip count 1.
    /// </summary>
    public class FakeDisplay : IWinUsbDeviceBehaviour
    {
        public static readonly Guid DeviceGuid = new Guid("4a98fe50-36ce-47f7-8428-84c54c72425f");
        public const int FrameBytes = 768000;
        public const int PacketCount = 47;
        private const int PacketSize = 16384;

        private readonly object _lock = new object();
        private readonly byte[] _touch = new byte[10];
        private byte[] _frame = new byte[FrameBytes];
        private bool _plugged;

        public FakeDisplay(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string Manufacturer => "Calvelin";
        public string Product => "Wheel Display";

        /// <summary>Ten ASCII characters, as the program reads them.</summary>
        public string SerialNumber { get; }

        public string DevicePath => $@"\\?\usb#vid_2433&pid_f400&mi_01#8&{SerialNumber.ToLowerInvariant()}&0&0001#{{{DeviceGuid}}}";

        /// <summary>The brightness, 0..1000, as the last set left it.</summary>
        public ushort Brightness { get; private set; } = 500;

        public bool Backlight { get; private set; } = true;

        /// <summary>How many whole frames arrived, and the pixel bytes and last flags of the latest.</summary>
        public int Frames { get; private set; }

        public byte[] LastFrame
        {
            get
            {
                lock (_lock)
                {
                    return (byte[])_frame.Clone();
                }
            }
        }

        public byte[] LastFlags { get; private set; } = new byte[PacketCount];

        /// <summary>
        /// The touch report the display gives from now on: the status byte (bits 0-3 event, 4-6
        /// type, 7 detect) and the position in display pixels.
        /// </summary>
        public void Touch(byte status, ushort x, ushort y)
        {
            lock (_lock)
            {
                _touch[1] = status;
                BitConverter.GetBytes(x).CopyTo(_touch, 2);
                BitConverter.GetBytes(y).CopyTo(_touch, 4);
            }
        }

        public void Plug()
        {
            _plugged = true;
            USBDevice.Plug(DeviceGuid, new USBDeviceInfo(DevicePath, 0x2433, 0xF400, this));
        }

        /// <summary>Takes the device away; its opened pipes get no answers from then on.</summary>
        public void Unplug()
        {
            _plugged = false;
            USBDevice.Unplug(DeviceGuid, DevicePath);
        }

        public byte[] Transfer(byte[] outData)
        {
            if (!_plugged || outData.Length == 0)
                return null;
            lock (_lock)
            {
                if (outData.Length == FrameBytes + PacketCount * 4)
                    return Frame(outData);
                ushort value = outData.Length >= 4 ? BitConverter.ToUInt16(outData, 2) : (ushort)0;
                switch (outData[0])
                {
                    case 0x51 when outData.Length > 1 && outData[1] == 0x10:
                        return new byte[] { 0x51 }.Concat(Encoding.ASCII.GetBytes(SerialNumber)).ToArray();
                    case 0x04:
                        return new byte[] { 0x04, 0, 1 };
                    case 0x05:
                        return Echo(outData[0], BitConverter.GetBytes(Brightness));
                    case 0x06:
                        Brightness = value;
                        return Echo(outData[0], BitConverter.GetBytes(Brightness));
                    case 0x07:
                        Backlight = value != 0;
                        return Echo(outData[0], BitConverter.GetBytes(Brightness));
                    case 0x03:
                    case 0x08:
                        return Echo(outData[0], _touch);
                    default:
                        return null;
                }
            }
        }

        private static byte[] Echo(byte command, byte[] data) => new[] { command }.Concat(data).ToArray();

        /// <summary>Keeps a whole frame whose packets are headed in order; null for a malformed one.</summary>
        private byte[] Frame(byte[] data)
        {
            var frame = new byte[FrameBytes];
            var flags = new byte[PacketCount];
            for (int i = 0; i < PacketCount; i++)
            {
                int start = i * PacketSize;
                if (data[start] != 0x01 || data[start + 2] != (i & 0xff) || data[start + 3] != i >> 8)
                    return null;
                flags[i] = data[start + 1];
                int pixels = i * (PacketSize - 4);
                Array.Copy(data, start + 4, frame, pixels, Math.Min(PacketSize - 4, FrameBytes - pixels));
            }
            _frame = frame;
            LastFlags = flags;
            Frames++;
            return new byte[] { 0x01, 0x02 }.Concat(BitConverter.GetBytes(16u)).Append((byte)(Frames % 2)).Append((byte)0x03).Concat(_touch).ToArray();
        }
    }
}
