// Stand-in for a shifter (a device), written from the commands the project sends.
namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A gear shifter (VID 0x2433, PID 0xF601, interface 2; the code names no shifter id, the
    /// program's stand-in model SimSportsShifterStandIn takes these): the handbrake's report and
    /// commands less the calibration, deadzones and curves; its buttons carry a bit per gear, in
    /// either input mode.
    /// </summary>
    public class FakeShifter : FakeHandbrake
    {
        public FakeShifter(string serialNumber) : base(serialNumber, 0xF601)
        {
        }

        /// <summary>The engaged gear as the index of its bit (0..7), -1 for neutral (no bit).</summary>
        public int Gear
        {
            get
            {
                for (int i = 0; i < 8; i++)
                {
                    if ((Buttons >> i & 1) == 1)
                        return i;
                }
                return -1;
            }
            set => Buttons = value < 0 ? (byte)0 : (byte)(1 << value);
        }

        protected override bool HasCalibration => false;
    }
}
