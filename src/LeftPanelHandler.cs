/*
 * Keeps the side-panel buttons' activated state in step with connected devices and manages which
 * button is selected. Start deactivates every button, turns the always-active panel types back on,
 * and adds the test set in debug builds or the editor. It then subscribes to device changes and
 * activates buttons for devices already connected. Change events are queued and handled in Update.
 * Removal does not look at which device left; it rechecks every button against the full list of
 * connected devices.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.Services;

public class LeftPanelHandler : MonoBehaviour
{
    public LeftPanelButton[] leftPanelButtons;
    /// <summary>
    /// Panel types whose buttons ActivateAlwaysActiveButtons turns on at start, regardless of
    /// devices.
    /// </summary>
    [SerializeField] private List<ContentPanelType> alwaysActiveButtons;
    /// <summary>
    /// When true, release builds outside the editor skip the always-active buttons.
    /// </summary>
    public bool alwaysActiveButtonsOnlyInDevAndEditor = false;
    public bool testAllDevices = false;
    public SimDeviceType testDevice = SimDeviceType.None;
    /// <summary>
    /// Thread-safe queue between the device event handler and Update.
    /// </summary>
    private readonly ConcurrentQueue<DeviceChangedEventArgs> deviceChanges = new ConcurrentQueue<DeviceChangedEventArgs>();

    void Start()
    {
        // Everything is switched off first, so only the steps below turn buttons on.
        DeviceDeactivateAll();
        ActivateAlwaysActiveButtons();
        if (Debug.isDebugBuild || Application.isEditor)
        {
            DeviceTest();
        }
        // A device added between subscribing and reading the connected list may be activated
        // twice. Activating a button twice just sets its flags again and repaints it.
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
        foreach (var device in GlobalDeviceManager.ConnectedSimSportsDevices.Values)
        {
            DeviceActivate(device.GetDeviceIdentifier().DeviceType);
        }
    }

    private void OnDestroy()
    {
        GlobalDeviceManager.DeviceChangedEvent -= OnDeviceChangedEvent;
    }

    /// <summary>
    /// Device events come from the device threads, so the buttons change in Update.
    /// </summary>
    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs args)
    {
        deviceChanges.Enqueue(args);
    }

    void Update()
    {
        // Drains every queued change each frame. Any event type other than Added is treated as a
        // removal.
        while (deviceChanges.TryDequeue(out var args))
        {
            if (args.eventType == DeviceChangedEventType.Added)
            {
                DeviceActivate(args.deviceIdentifier.DeviceType);
            }
            else
            {
                DeviceDeactivate(args.deviceIdentifier.DeviceType);
            }
        }
    }


    private void ActivateAlwaysActiveButtons()
    {
        bool devOrEditor = Application.isEditor || Debug.isDebugBuild;

        if (alwaysActiveButtonsOnlyInDevAndEditor && !devOrEditor)
        {
            return;
        }
        foreach (LeftPanelButton lfb in leftPanelButtons)
        {
            if (alwaysActiveButtons.Contains(lfb.panelType))
            {
                lfb.ButtonActivate();
            }
        }
    } 

    public void DeviceActivate(SimDeviceType type = SimDeviceType.None, ContentPanelType contentType = ContentPanelType.NONE)
    {

        ErrorInformer.AddMessage("Attempting to activate device with type " + type.ToString());
        foreach (LeftPanelButton lfb in leftPanelButtons)
        {            
            foreach (SimDeviceType sdt in lfb.deviceType)
            {                
                // A button is activated when any of its device types equals type, or when its
                // panelType equals contentType. The panelType test sits inside the device loop, so
                // a button with an empty deviceType list is never reached by it.
                if (sdt == type || lfb.panelType == contentType)
                {                    
                    lfb.ButtonActivate();
                }
            }
        }
    }

    public void DeviceDeactivate(SimDeviceType type = SimDeviceType.None, ContentPanelType contentType = ContentPanelType.NONE)
    {

        // Lazy query, enumerated again for each device type of each button, so it reflects
        // ConnectedSimSportsDevices at that moment.
        IEnumerable<SimDeviceType> connectedDevices = GlobalDeviceManager.ConnectedSimSportsDevices.Values.Select(x => x.GetDeviceIdentifier().DeviceType).Distinct();
        foreach (LeftPanelButton lfb in leftPanelButtons)
        {
            bool deactivate = true;
            // Buttons listing None are skipped here. Always-active panel types get no other
            // exemption.
            if (!lfb.deviceType.Contains(SimDeviceType.None))
            {
                foreach (SimDeviceType sdt in lfb.deviceType)
                {
                    foreach (SimDeviceType cd in connectedDevices)
                    {
                        // A button stays on if any of its device types is still connected. For
                        // example, a button for two device types stays active when one is removed
                        // and the other remains. With no devices connected, every button without
                        // None is deactivated.
                        if (sdt == cd || lfb.panelType == contentType)
                        {
                            deactivate = false;
                        }
                    }
                }
                if (deactivate)
                {
                    lfb.ButtonDeactivate();
                }
            }

        }
    }

    public void DeviceDeactivateAll()
    {
        foreach (LeftPanelButton lfb in leftPanelButtons)
        {
            lfb.ButtonDeactivate();
        }
    }

    public void ButtonStateAllOff()
    {
        foreach (LeftPanelButton lfb in leftPanelButtons)
        {
            lfb.ButtonSetToggleState(false);
        }
    }

    public void ButtonStateToggleSingleButtonWithPanelType(ContentPanelType contentType = ContentPanelType.NONE)
    {
        // Selects every button of the given panel type and unselects the rest, and every button
        // loses its hover state.
        foreach (LeftPanelButton lfb in leftPanelButtons)
        {
            if (lfb.panelType == contentType)
            {                
                lfb.ButtonSetToggleState(true);
            }
            else
            {
                lfb.ButtonSetToggleState(false);
            }
        }
    }

    public void DeviceTest()
    {
        foreach (LeftPanelButton lfb in leftPanelButtons)
        {
            foreach (SimDeviceType sdt in lfb.deviceType)
            {
                // With testAllDevices, every button that lists at least one device type is
                // activated.
                if (sdt == testDevice || testAllDevices)
                {
                    lfb.ButtonActivate();
                }
            }

        }
        // The last button is always activated, so the array must not be empty.
        leftPanelButtons[leftPanelButtons.Length - 1].ButtonActivate();
    }
}
