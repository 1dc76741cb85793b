using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.BootloaderDevices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.Utils;

namespace QuavaVex.SimSportsDevices.Manager
{
    /// <summary>
    /// Finds the devices plugged in and keeps them in three tables keyed by hash id: devices being
    /// initialized, connected devices and devices in bootloader mode. A background scan runs once
    /// a second while the program plays; it is started by the first use of this class.
    /// Devices are matched by the static id tables of their classes. HID devices by DeviceIds,
    /// on the VID, PID and, where the ids give one, interface number (mi_XX) in the HID path; such
    /// a device has one path per top-level collection (col_XX): its gamepad reports come on the
    /// class's GamepadCollectionNumbers that are present (a wheel in one-gamepad mode has only the
    /// first), its commands on the other collection (or the only path).
    /// WinUSB displays by PidVidHolders, under their device GUID; bootloaders by BootloaderIds,
    /// among all USB devices.
    /// </summary>
    public static class GlobalDeviceManager
    {
        public static readonly ConcurrentDictionary<int, SimSportsDevice> ConnectedSimSportsDevices = new();
        public static readonly ConcurrentDictionary<int, SimSportsBootloaderDevice> BootloaderDevices = new();
        private static readonly ConcurrentDictionary<int, SimSportsDevice> InitializingSimSportsDevices = new();

        /// <summary>
        /// Each device class with its ids, its name and the HID collections of its gamepad reports.
        /// </summary>
        public static readonly Dictionary<Type, (HidPidVidHolder[] deviceIds, string deviceName, List<int> gamepadCollections)> SimSportsDeviceIdsDict;
        private static readonly Dictionary<Type, PidVidHolder[]> BootloaderIdsDict;

        /// <summary>
        /// A device moved to connected (Added) or taken out of connected (Removed).
        /// </summary>
        public static event EventHandler<DeviceChangedEventArgs> DeviceChangedEvent;
        /// <summary>
        /// A mediator took a device into use (Added) or let it go (Removed).
        /// </summary>
        public static event EventHandler<DeviceChangedEventArgs> MediatorDeviceChangedEvent;
        /// <summary>
        /// A bootloader device was added or removed.
        /// </summary>
        public static event EventHandler<DeviceChangedEventArgs> BootloaderDeviceAddedEvent;

        private static readonly Guid GuidDevinterfaceUsbDevice = new("a5dcbf10-6530-11d2-901f-00c04fb951ed");
        private const uint GenericRead = 0x80000000, GenericWrite = 0x40000000, FileShareReadWrite = 0x3, OpenExisting = 3;
        private static readonly HashSet<string> PathsFailedToOpen = new(StringComparer.OrdinalIgnoreCase);

        static GlobalDeviceManager()
        {
            SimSportsDeviceIdsDict = TypeUtil.GetImplementationsOf<SimSportsDevice>()
                .Select(type => (type, ids: (HidPidVidHolder[])(StaticValue(type, "DeviceIds") ?? StaticValue(type, "PidVidHolders"))))
                .Where(x => x.ids != null)
                .ToDictionary(x => x.type, x => (x.ids, (string)StaticValue(x.type, "Name"), (List<int>)StaticValue(x.type, "GamepadCollectionNumbers") ?? new List<int>()));
            BootloaderIdsDict = TypeUtil.GetImplementationsOf<SimSportsBootloaderDevice>()
                .Where(type => type.GetConstructor(new[] { typeof(USBDeviceInfo), typeof(PidVidHolder) }) != null && StaticValue(type, "BootloaderIds") != null)
                .ToDictionary(type => type, type => (PidVidHolder[])StaticValue(type, "BootloaderIds"));
            new Thread(ScanLoop) { IsBackground = true, Name = nameof(GlobalDeviceManager) }.Start();
        }

        public static List<T> GetAllDevicesOfType<T>(bool includeInitializing = true) where T : SimSportsDevice
        {
            var devices = ConnectedSimSportsDevices.Values.OfType<T>();
            return (includeInitializing ? devices.Concat(InitializingSimSportsDevices.Values.OfType<T>()) : devices).ToList();
        }

        /// <summary>
        /// Also takes devices that never were in the initializing table, such as CAN devices.
        /// </summary>
        public static void MoveFromInitializingToConnected(SimSportsDevice device)
        {
            // A USB device taken out of the tables while it initialized (unplugged) stays out.
            if (!InitializingSimSportsDevices.TryRemove(device.GetDeviceHashId(), out _) && device.UsbConnectionType != SimDeviceUsbConnectionType.HiCan &&
                !ConnectedSimSportsDevices.ContainsKey(device.GetDeviceHashId()))
                return;
            ConnectedSimSportsDevices[device.GetDeviceHashId()] = device;
            DeviceChangedEvent?.Invoke(device, CreateEventArgs(device, DeviceChangedEventType.Added));
        }

        /// <summary>
        /// Takes the device out of the tables; only a connected one raises Removed. The caller
        /// disposes it.
        /// </summary>
        public static bool TryRemoveDevice(int hashId, out SimSportsDevice device)
        {
            if (InitializingSimSportsDevices.TryRemove(hashId, out device))
                return true;
            if (!ConnectedSimSportsDevices.TryRemove(hashId, out device))
                return false;
            DeviceChangedEvent?.Invoke(device, CreateEventArgs(device, DeviceChangedEventType.Removed));
            return true;
        }

        public static void AddBootloaderDevice(SimSportsBootloaderDevice device)
        {
            if (BootloaderDevices.TryAdd(device.GetDeviceHashId(), device))
                BootloaderDeviceAddedEvent?.Invoke(device, CreateEventArgs(device, DeviceChangedEventType.Added));
        }

        public static bool TryRemoveBootloaderDevice(int hashId, out SimSportsBootloaderDevice device)
        {
            if (!BootloaderDevices.TryRemove(hashId, out device))
                return false;
            BootloaderDeviceAddedEvent?.Invoke(device, CreateEventArgs(device, DeviceChangedEventType.Removed));
            return true;
        }

        /// <summary>
        /// Raised by the mediators; a null device (none was in use) raises nothing.
        /// </summary>
        public static void OnMediatorDeviceChangedEvent(SimSportsDevice device, DeviceChangedEventType eventType)
        {
            if (device != null)
                MediatorDeviceChangedEvent?.Invoke(device, CreateEventArgs(device, eventType));
        }

        private static DeviceChangedEventArgs CreateEventArgs(SimSportsDevice device, DeviceChangedEventType eventType) => new()
        {
            eventType = eventType,
            deviceId = device.GetDeviceHashId(),
            deviceIdentifier = device.GetDeviceIdentifier(),
            deviceName = device.GetDeviceName(),
            serialNumber = device.SerialNumber,
            firmwareVersion = device.FirmwareVersion,
            bootloaderVersion = device.BootloaderVersion,
            firmwareIdentifiers = device.GetFirmwareIdentifiers(),
        };

        private static DeviceChangedEventArgs CreateEventArgs(SimSportsBootloaderDevice device, DeviceChangedEventType eventType) => new()
        {
            eventType = eventType,
            deviceId = device.GetDeviceHashId(),
            deviceIdentifier = device.GetDeviceIdentifier(),
            deviceName = device.GetDeviceName(),
            firmwareIdentifiers = device.GetFirmwareIdentifiers(),
        };

        private static void ScanLoop()
        {
            while (true)
            {
                if (DebugManager.IsPlaying)
                {
                    try
                    {
                        Scan();
                    }
                    catch (Exception ex)
                    {
                        ErrorInformer.AddException(ex);
                    }
                }
                Thread.Sleep(1000);
            }
        }

        private static void Scan()
        {
            var hidPaths = ListHidPaths();
            var winUsbDevices = SimSportsDeviceIdsDict.Values.SelectMany(x => x.deviceIds).Select(ids => ids.DeviceGuid).Where(guid => guid != Guid.Empty).Distinct()
                .SelectMany(guid => USBDevice.GetDevices(guid)).ToList();
            var usbDevices = USBDevice.GetDevices(GuidDevinterfaceUsbDevice);
            var presentPaths = new HashSet<string>(hidPaths.Concat(winUsbDevices.Select(x => x.DevicePath)), StringComparer.OrdinalIgnoreCase);

            // Unplugged devices are removed first, so one plugged back in is found again as new.
            foreach (var device in InitializingSimSportsDevices.Values.Concat(ConnectedSimSportsDevices.Values).ToList())
            {
                if (device.UsbConnectionType != SimDeviceUsbConnectionType.HiCan && (!device.connected || !presentPaths.Contains(device.GetDeviceUSBPath())) &&
                    TryRemoveDevice(device.GetDeviceHashId(), out _))
                    Task.Run(device.Dispose);
            }
            foreach (var device in BootloaderDevices.Values.Where(x => !x.IsCanDevice && usbDevices.All(info => info.DevicePath != x.UsbDeviceInfo.DevicePath)).ToList())
            {
                if (TryRemoveBootloaderDevice(device.GetDeviceHashId(), out _))
                    device.Dispose();
            }

            var knownPaths = new HashSet<string>(InitializingSimSportsDevices.Values.Concat(ConnectedSimSportsDevices.Values).Select(x => x.GetDeviceUSBPath())
                .Concat(USBDeviceService.ExistingWinUsbDevices.Keys), StringComparer.OrdinalIgnoreCase);
            foreach (var collections in hidPaths.Select(ParseHidPath).Where(x => x.vid >= 0).GroupBy(x => Regex.Replace(x.path, @"&col[0-9a-f]+|&[0-9a-f]{4}(?=#)", "", RegexOptions.IgnoreCase)))
            {
                var first = collections.First();
                var match = SimSportsDeviceIdsDict.SelectMany(x => x.Value.deviceIds.Select(ids => (type: x.Key, ids, x.Value.gamepadCollections)))
                    .FirstOrDefault(x => x.ids.DeviceGuid == Guid.Empty && x.ids.Vid == first.vid && x.ids.Pid == first.pid && (x.ids.InterfaceNumber < 0 || x.ids.InterfaceNumber == first.mi));
                if (match.type == null)
                    continue;
                var commandPath = collections.FirstOrDefault(x => !match.gamepadCollections.Contains(x.col)).path;
                if (commandPath != null && !knownPaths.Contains(commandPath))
                    OpenHidDevice(match.type, commandPath, match.gamepadCollections.Where(number => collections.Any(x => x.col == number)).ToDictionary(number => number, number => collections.FirstOrDefault(x => x.col == number).path));
            }
            foreach (var info in winUsbDevices.Where(x => !knownPaths.Contains(x.DevicePath)))
            {
                var match = SimSportsDeviceIdsDict.SelectMany(x => x.Value.deviceIds.Select(ids => (type: x.Key, ids))).FirstOrDefault(x => x.ids.Vid == info.VID && x.ids.Pid == info.PID && x.ids.DeviceGuid != Guid.Empty);
                if (match.type != null)
                    AddAndInitialize((SimSportsDevice)Activator.CreateInstance(match.type, new USBDevice(info), match.ids, info.DevicePath), true);
            }
            foreach (var info in usbDevices.Where(info => BootloaderDevices.Values.All(x => x.IsCanDevice || x.UsbDeviceInfo.DevicePath != info.DevicePath)))
            {
                var match = BootloaderIdsDict.SelectMany(x => x.Value.Select(ids => (type: x.Key, ids))).FirstOrDefault(x => x.ids.Vid == info.VID && x.ids.Pid == info.PID);
                if (match.type != null)
                    ((SimSportsBootloaderDevice)Activator.CreateInstance(match.type, info, match.ids)).Initialize();
            }
        }

        /// <summary>
        /// Opens the command collection for writing and reading and each gamepad collection for
        /// reading, then constructs the device class on the handles. The device owns the handles.
        /// </summary>
        private static void OpenHidDevice(Type type, string commandPath, Dictionary<int, string> gamepadPaths)
        {
            var constructor = type.GetConstructors().FirstOrDefault(x => x.GetParameters().Take(3).Select(p => p.ParameterType).SequenceEqual(new[] { typeof(string), typeof(SafeFileHandle), typeof(SafeFileHandle) }) &&
                                                                         x.GetParameters().Skip(3).All(p => p.HasDefaultValue || p.ParameterType == typeof(Dictionary<int, SafeFileHandle>)));
            var writeHandle = Open(commandPath, GenericWrite);
            var readHandle = Open(commandPath, GenericRead);
            var gamepadHandles = gamepadPaths.ToDictionary(x => x.Key, x => Open(x.Value, GenericRead));
            var handles = gamepadHandles.Values.Append(writeHandle).Append(readHandle).ToList();
            if (constructor == null || handles.Any(x => x.IsInvalid))
            {
                if (PathsFailedToOpen.Add(commandPath))
                    ErrorInformer.AddErrorMessage($"Could not open {type.Name} at {commandPath} | Win32 error {Marshal.GetLastWin32Error()}");
                handles.ForEach(x => x.Dispose());
                return;
            }
            PathsFailedToOpen.Remove(commandPath);
            var arguments = constructor.GetParameters().Select((parameter, i) => i switch
            {
                0 => (object)commandPath,
                1 => writeHandle,
                2 => readHandle,
                _ => parameter.ParameterType == typeof(Dictionary<int, SafeFileHandle>) ? gamepadHandles : parameter.DefaultValue
            }).ToArray();
            SimSportsDevice device;
            try
            {
                device = (SimSportsDevice)constructor.Invoke(arguments);
            }
            catch (Exception ex)
            {
                ErrorInformer.AddException(ex);
                handles.ForEach(x => x.Dispose());
                return;
            }
            AddAndInitialize(device, false);
        }

        private static SafeFileHandle Open(string path, uint access)
        {
            return Win32Native.CreateFile(path, access, FileShareReadWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
        }

        private static void AddAndInitialize(SimSportsDevice device, bool winUsb)
        {
            if (winUsb)
                USBDeviceService.ExistingWinUsbDevices[device.GetDeviceUSBPath()] = device;
            InitializingSimSportsDevices[device.GetDeviceHashId()] = device;
            device.Initialize();
        }

        /// <summary>
        /// The paths of the HID interfaces present now, through SetupAPI.
        /// </summary>
        private static List<string> ListHidPaths()
        {
            var paths = new List<string>();
            Win32Native.HidD_GetHidGuid(out var hidGuid);
            var deviceInfoSet = Win32Native.SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero, Win32Native.DIGCF_PRESENT | Win32Native.DIGCF_DEVICEINTERFACE);
            var interfaceData = new Win32Native.SP_DEVICE_INTERFACE_DATA { cbSize = Marshal.SizeOf<Win32Native.SP_DEVICE_INTERFACE_DATA>() };
            for (uint i = 0; Win32Native.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref hidGuid, i, ref interfaceData); i++)
            {
                var detail = new Win32Native.SP_DEVICE_INTERFACE_DETAIL_DATA { cbSize = IntPtr.Size == 8 ? 8 : 6 };
                if (Win32Native.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, ref detail, (uint)Marshal.SizeOf<Win32Native.SP_DEVICE_INTERFACE_DETAIL_DATA>(), out _, IntPtr.Zero))
                    paths.Add(detail.DevicePath);
            }
            Win32Native.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            return paths;
        }

        /// <summary>
        /// Reads VID, PID, interface (mi) and collection (col) from a HID path such as
        /// \\?\hid#vid_2433&amp;pid_f101&amp;mi_02&amp;col01#...; a missing part is -1.
        /// </summary>
        private static (string path, int vid, int pid, int mi, int col) ParseHidPath(string path)
        {
            var match = Regex.Match(path, @"vid_([0-9a-f]{4})&pid_([0-9a-f]{4})(?:&mi_([0-9a-f]{2}))?(?:&col([0-9a-f]{2}))?", RegexOptions.IgnoreCase);
            int Hex(int group) => match.Groups[group].Success ? Convert.ToInt32(match.Groups[group].Value, 16) : -1;
            return (path, Hex(1), Hex(2), Hex(3), Hex(4));
        }

        /// <summary>
        /// A static property the class or one of its bases declares.
        /// </summary>
        private static object StaticValue(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(null);
            }
            return null;
        }
    }
}
