/*
 * Serializable record for a CAN device's identity: vid, pid and wait time from the base, plus a
 * node id and a four-byte CAN serial. SetData fills pid and serial from a device info struct.
 * CanDeviceEquals then matches two holders by content.
 */
using System;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    [Serializable]
    public record CanPidVidHolder : PidVidHolder
    {
        public int nodeId;
        public byte[] canSerial = new byte[4];


        public CanPidVidHolder()
        {
        }

        public CanPidVidHolder(int vid, int pid, int nodeId, uint maxWaitTimeMs) : base(vid, pid, maxWaitTimeMs)
        {
            Vid = vid;
            Pid = pid;
            this.nodeId = nodeId;
            MaxWaitTimeMs = maxWaitTimeMs;
        }

        /// <summary>
        /// Compares the serial byte by byte, then Pid, then Vid; nodeId and MaxWaitTimeMs are not
        /// compared. The argument must be non-null, and its serial must be at least as long as this
        /// one.
        /// </summary>
        public bool CanDeviceEquals(CanPidVidHolder device)
        {
            for (int i = 0; i < canSerial.Length; i++)
            {
                if (canSerial[i] != device.canSerial[i])
                {
                    return false;
                }
            }

            if (Pid != device.Pid)
            {
                return false;
            }

            if (Vid != device.Vid)
            {
                return false;
            }

            return true;
        }

        public unsafe void SetData(CanDeviceInfoShort deviceInfo)
        {
            Pid = deviceInfo.pid;
            // Copies exactly canSerial.Length bytes from the struct's serial buffer; Vid is left
            // unchanged.
            new Span<byte>(deviceInfo.canSerial, canSerial.Length).CopyTo(canSerial);
        }

        public override string ToString()
        {
            return $"Vid: {Vid:X} | Pid: {Pid:X} | Max wait ms: {MaxWaitTimeMs}";
        }
    }
}
