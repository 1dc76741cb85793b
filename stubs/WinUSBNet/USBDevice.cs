// Stand-in for MadWizard.WinUSBNet, written from the calls the project makes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MadWizard.WinUSBNet
{
    /// <summary>
    /// An opened WinUSB device with one interface. The devices present are those plugged in
    /// with Plug, under their device-interface GUID.
    /// </summary>
    public class USBDevice : IDisposable
    {
        private static readonly ConcurrentDictionary<Guid, List<USBDeviceInfo>> PluggedDevices =
            new ConcurrentDictionary<Guid, List<USBDeviceInfo>>();

        private readonly IWinUsbDeviceBehaviour _behaviour;
        private readonly BlockingCollection<byte[]> _replies = new BlockingCollection<byte[]>();
        private volatile bool _disposed;

        public USBDeviceDescriptor Descriptor { get; }
        public USBInterface[] Interfaces { get; }

        public USBDevice(USBDeviceInfo deviceInfo)
        {
            _behaviour = deviceInfo.Behaviour;
            Descriptor = new USBDeviceDescriptor(deviceInfo);
            Interfaces = new[] { new USBInterface(new USBPipe(this, true), new USBPipe(this, false)) };
        }

        public static USBDeviceInfo[] GetDevices(Guid guid)
        {
            if (!PluggedDevices.TryGetValue(guid, out var list))
                return new USBDeviceInfo[0];
            lock (list)
                return list.ToArray();
        }

        /// <summary>
        /// Makes a device present under the given device-interface GUID.
        /// </summary>
        public static void Plug(Guid guid, USBDeviceInfo deviceInfo)
        {
            var list = PluggedDevices.GetOrAdd(guid, _ => new List<USBDeviceInfo>());
            lock (list)
                list.Add(deviceInfo);
        }

        /// <summary>
        /// Takes the device with that path away; it is no longer listed.
        /// </summary>
        public static void Unplug(Guid guid, string devicePath)
        {
            if (PluggedDevices.TryGetValue(guid, out var list))
                lock (list)
                    list.RemoveAll(x => x.DevicePath == devicePath);
        }

        internal void Transfer(byte[] data)
        {
            if (_disposed)
                throw new USBException("The device is closed.");
            var reply = _behaviour.Transfer(data);
            if (reply != null)
                _replies.Add(reply);
        }

        internal byte[] TakeReply()
        {
            while (!_disposed)
            {
                if (_replies.TryTake(out var reply, 50))
                    return reply;
            }
            return null;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
