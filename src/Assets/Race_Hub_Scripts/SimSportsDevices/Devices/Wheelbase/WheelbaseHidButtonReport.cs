using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Body of the input_report, after its report id: the gamepad axis, 32768 at the centre.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseHidButtonReport
    {
        public ushort X;
    }
}
