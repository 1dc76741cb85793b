// Stand-in for Forte pedals (a device), written from the commands the project sends.
using System;
using System.Linq;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A Forte pedal set (VID 0x2433, PID 0xF101, interface 2): three pins (throttle, brake,
    /// clutch), whose gamepad report is id 1, then the three inputs little-endian. Besides the
    /// commands of FakeAnalogDevice it answers the hardware id (0x00 0x31), the mechanical
    /// overrides (set 0x33: the property id, its value, then 1 for the ABS flag's "overridden";
    /// get 0x34) and layout (0x35), a reboot (0x00 0xFF: it replugs), the profile GUID (0x38), the clutch connection (0x42)
    /// and the analog inputs (0x31 0x10 0x03); a reboot into the bootloader (0x04) unplugs
    /// them and plugs in their DFU bootloader (0x2433:0xB100), whose manifest replugs them at
    /// FlashedFirmwareVersion.
    /// Values the code leaves open: hardware id Forte (1); no mechanical overrides; a detected
    /// layout of joined pedals, brake type undefined, brake variant default, full LEDs and no ABS;
    /// the clutch connected; the analog-inputs reply gives each pin's Input for every stage.
    /// </summary>
    public class FakePedals : FakeAnalogDevice
    {
        private const byte HardwareIdForte = 1;

        /// <summary>The detected layout: singles, brake type, brake variant, throttle, clutch, LED layout (2 full), ABS.</summary>
        private static readonly byte[] MechLayout = { 0, 0, 1, 0, 0, 2, 0 };

        public FakePedals(string serialNumber) : base(serialNumber, 0xF101, 3)
        {
        }

        /// <summary>Whether the clutch pedal is plugged into the set.</summary>
        public bool ClutchConnected { get; set; } = true;

        /// <summary>The overrides the set reports, as the device stores them: device type, brake variant, ABS overridden, ABS, brake type, LED layout.</summary>
        public byte[] MechOverrides { get; set; } = { 0, 0, 0, 0, 0, 0 };

        /// <summary>The firmware version the pedals come back at after a flash over DFU.</summary>
        public Version FlashedFirmwareVersion { get; set; } = new Version(2, 2, 0);

        /// <summary>The bootloader the pedals rebooted into last, with what was written to it; null before.</summary>
        public FakeDfuBootloader Bootloader { get; private set; }

        protected override byte[] GamepadReport() =>
            new byte[] { 1 }.Concat(Enumerable.Range(0, 3).SelectMany(i => BitConverter.GetBytes(Pin(i).Input))).ToArray();

        protected override byte[] Answer(byte[] packet)
        {
            switch (packet[1])
            {
                case 0x04: // reboot into the bootloader, which replugs the pedals after the flash
                    Unplug();
                    Bootloader = new FakeDfuBootloader(0x2433, 0xB100, "Pedals - DFU", "Calvelin SimSports", SerialNumber, () =>
                    {
                        FirmwareVersion = FlashedFirmwareVersion;
                        Plug();
                    });
                    Bootloader.Plug();
                    return null;
                case 0x00 when packet[2] == 0xFF: // reboot
                    Unplug();
                    Plug();
                    return null;
                case 0x33 when packet[2] >= 1 && packet[2] <= 5: // set a mech override: device type, brake variant, ABS (with its flag), brake type, LED layout
                    MechOverrides[packet[2] < 3 ? packet[2] - 1 : packet[2]] = packet[3];
                    if (packet[2] == 3)
                        MechOverrides[2] = packet[4];
                    return Reply(packet.Skip(1).Take(4).ToArray());
                case 0x00 when packet[2] == 0x31: // hardware id
                    return Reply(HardwareIdForte);
                case 0x34: // mech overrides
                    return Reply(MechOverrides.Prepend((byte)0x34).ToArray());
                case 0x35: // mech layout
                    return Reply(MechLayout.Prepend((byte)0x35).ToArray());
                case 0x38: // game profile GUID
                    return Reply(ProfileGuid.ToByteArray());
                case 0x42: // peripheral (clutch) connection
                    return Reply(Convert.ToByte(ClutchConnected));
                case Get when packet[2] == 0x10 && packet[3] == 0x03: // analog inputs: raw, calibrated, deadzone, curve, linearized, each per pin
                    ushort[] inputs = Enumerable.Range(0, 3).Select(i => Pin(i).Input).ToArray();
                    return Reply(BigEndian(Enumerable.Repeat(inputs, 5).SelectMany(x => x).ToArray()));
                default:
                    return base.Answer(packet);
            }
        }
    }
}
