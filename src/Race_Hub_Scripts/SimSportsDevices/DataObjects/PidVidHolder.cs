using System;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// A USB vendor and product id pair that a device class answers to, with the longest time in
    /// milliseconds to wait on the device.
    /// </summary>
    [Serializable]
    public record PidVidHolder
    {
        public int Vid { get; set; }
        public int Pid { get; set; }
        public uint MaxWaitTimeMs { get; set; }

        public PidVidHolder()
        {
        }

        public PidVidHolder(int vid, int pid, uint writeInterval)
        {
            Vid = vid;
            Pid = pid;
            MaxWaitTimeMs = writeInterval;
        }
    }
}
