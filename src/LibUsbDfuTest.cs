/*
 * Flashes a firmware image to a USB device in DFU mode when the Inspector toggle doTest is set.
 * Update clears the flag and runs the flash on a worker task, which opens the device, asks for a
 * .bin file, downloads it at a fixed start address, reports progress and then closes the device.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using QuavaVex.Services;
using DeviceProgramming.Memory;
using LibUsbDfu;
using LibUsbDotNet;
using SFB;
using UnityEngine;

public class LibUsbDfuTest : MonoBehaviour {
    public bool doTest;

    public string defaultPath = ""; 

    private const ulong StartAddressWheelbase = 0x90000000;

    private void Update() {
        if (doTest) {
            // Clearing the flag first means one toggle starts exactly one run.
            doTest = false;
            Task.Run(DfuTest);
        }
    }

    private void DfuTest() {
        Device device;
        try {
            // If opening fails, the method returns before the later try block, so there is no
            // device to close.
            device = Device.OpenFirst(UsbDevice.AllDevices, 0x2433, 0xB300);
        }
        catch (Exception e) {
            ErrorInformer.AddErrorMessage("Didn't find wheelbase in dfu mode");
            ErrorInformer.AddException(e);
            return;
        }

        try {
            var paths = StandaloneFileBrowser.OpenFilePanel("Select FW", defaultPath, "bin", false);
            // A cancelled dialog returns nothing, and the device opened above is then closed below.
            if (paths == null || paths.Length == 0) {
                return;
            }

            var sourceBytes = File.ReadAllBytes(paths[0]);

            // The whole file becomes one segment starting at StartAddressWheelbase.
            Segment segment = new Segment(StartAddressWheelbase, sourceBytes);

            RawMemory rawMemory = new RawMemory();
            rawMemory.TryAddSegment(segment);
            device.DownloadProgressChanged += OnDownloadFileProgress;
            device.DownloadFirmware(rawMemory);
            // Manifest follows the completed download; an exception from either goes to the catch
            // below.
            device.Manifest();
        }
        catch (Exception e) {
            ErrorInformer.AddException(e);
        }
        finally {
            device.Close();
            device.Dispose();
        }
    }

    public void OnDownloadFileProgress(object sender, ProgressChangedEventArgs eventArgs) {
        ErrorInformer.AddErrorMessage($"Download Progress: {eventArgs.ProgressPercentage}");
    }
}
