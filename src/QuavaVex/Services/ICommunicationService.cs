/*
 * Contract for a disposable communication service that fetches device information and status and
 * can enter the bootloader.
 */
using System;

namespace QuavaVex.Services
{
    public interface ICommunicationService : IDisposable
    {
        void GetDeviceInfoAndStatus();

        void EnterBootloaderDirectly();
    }
}
