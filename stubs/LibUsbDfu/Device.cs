// Stand-in for LibUsbDfu's DFU session, written from the calls the project makes.
using System;
using System.ComponentModel;
using System.Linq;
using DeviceProgramming.Memory;
using LibUsbDotNet;

namespace LibUsbDfu
{
    /// <summary>
    /// An open DFU session with one device of the list.
    /// </summary>
    public class Device : IDisposable
    {
        private IDfuTarget _target;

        public event ProgressChangedEventHandler DownloadProgressChanged;

        private Device(IDfuTarget target)
        {
            _target = target;
        }

        /// <summary>
        /// Opens the first device of the list with this VID and PID; throws when there is none.
        /// </summary>
        public static Device OpenFirst(UsbRegDeviceList devices, int vid, int pid)
        {
            var registry = devices.FirstOrDefault(x => x.Vid == vid && x.Pid == pid)
                           ?? throw new InvalidOperationException($"No DFU device {vid:X4}:{pid:X4} found");
            return new Device(registry.Target);
        }

        public void DownloadFirmware(RawMemory memory)
        {
            var segments = memory.Segments.ToList();
            for (int i = 0; i < segments.Count; i++)
            {
                Target.Download(segments[i].StartAddress, segments[i].Data);
                DownloadProgressChanged?.Invoke(this, new ProgressChangedEventArgs((i + 1) * 100 / segments.Count, null));
            }
        }

        public void Manifest()
        {
            Target.Manifest();
        }

        public void Close()
        {
            _target = null;
        }

        public void Dispose()
        {
            Close();
        }

        private IDfuTarget Target => _target ?? throw new ObjectDisposedException(nameof(Device));
    }
}
