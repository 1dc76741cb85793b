using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
    /// <summary>
    /// Pedals built on the H503 controller; they get PedalGeneralFunctionsServiceH503 as their
    /// function service.
    /// </summary>
    public abstract class SimSportsPedalH503 : SimSportsPedal
    {
        protected SimSportsPedalH503(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize = 64,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
        }
    }
}
