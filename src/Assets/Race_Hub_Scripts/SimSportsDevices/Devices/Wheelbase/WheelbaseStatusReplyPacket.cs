using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Reply to request_status (command reply_status). The bit fields hold one bit per member of
    /// WheelbaseValravoStatusBits(2), WheelbaseMotorFaultBits, WheelbaseSMPFaults and FfbUsbEffect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseStatusReplyPacket
    {
        public byte reportID;
        public byte command;
        public byte ValraVoStatus;
        public uint valravoStatusBits;
        public uint valravoStatusBits2;
        public uint motorfaults;
        public uint motorFaultLocationID;
        public uint driveStatus;
        public uint ffbEffectsInUse;
        public uint ffbEffectsInActiveUse;
        public short actualAngle;
        public ushort gamepadAngle;
        public int torqueActual;
        public byte activeProfileIndex;
        public ushort defaultProfileIndex;
        public byte defaultProfilesCount;
        public ushort numberofprofiles;
    }
}
