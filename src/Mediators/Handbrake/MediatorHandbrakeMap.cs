/*
 * Drives the handbrake's response-curve editor, moving curve points between the graph UI, the
 * handbrake's analog settings and the saved handbrake profile. Init connects the map data handler
 * to the Throttle pin slot and to its edit callbacks, and registers with MediatorHandbrakeMaster
 * for panel enable and disable. Live input is subscribed on enable and unsubscribed on disable.
 * GetSavedSettings restores the toggle and the curve from the current profile. Each edit pushes
 * the whole curve to the device, and the end of an edit or a toggle click asks the master to save.
 */
using System.Collections.Generic;
using AwesomeCharts;
using Handlers.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML.Handbrake;
using UnityEngine;

namespace Mediators.Handbrake
{
    [System.Serializable]
    public class MediatorHandbrakeMap : SubPanelMediatorBase
    {
        [SerializeField] private PedalMapDataHandler handbrakeMapDataHandler;
        [SerializeField] private ToggleButtonHandler  toggleButton;
        [SerializeField] private CanvasGroup          canvasGroup;
        [SerializeField] private ButtonColorHandler   buttonColorHandlerGraphEditorPoints;
        public   bool                                 pedalMapsToggleState;

        public override void Init()
        {
            if (handbrakeMapDataHandler != null)
            {
                // The handbrake curve lives in the Throttle pin slot; the same pin is used below
                // for the backend on/off state and for the profile's throttleMapData.
                handbrakeMapDataHandler.Init(PedalPin.Throttle);
                handbrakeMapDataHandler.AddPedalEditedAction(SetResponseCurveInBackend);
                handbrakeMapDataHandler.AddPedalEditedEndAction(OnPedalMapEditEnd);

                // The map starts disabled until GetSavedSettings applies the profile's toggle
                // state.
                handbrakeMapDataHandler.SetPedalMapEnabledState(false);
                handbrakeMapDataHandler.SetButtonColorHandlerInGraphEditor(buttonColorHandlerGraphEditorPoints);
            }

            MediatorHandbrakeMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorHandbrakeMaster.AddPanelDisableAction(OnPanelDisable);
            MediatorHandbrakeMaster.AddDevicePropertyChangedAction(OnNewDeviceArgsEvent);

            toggleButton.AddToToggleButtonDelegate(OnPedalMapsToggleClicked);
        }

        private void OnPanelEnable()
        {
            // Input is only subscribed while the panel is shown, so a hidden panel receives no
            // input updates.
            MediatorHandbrakeMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
        }

        private void OnPanelDisable()
        {
            MediatorHandbrakeMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
        }

        public override void OnSubPanelDisable()
        {
        }

        public override void GetSavedSettings()
        {
            if (!MediatorHandbrakeMaster.HandbrakeFound)
                return;

            var handbrakeProfile = ServicesAndManagers.ProfileManagers.HandbrakeProfileManager.GetProfile(MediatorHandbrakeMaster.CurrentHandbrake.currentProfileGuid);

            // If no profile matches the stored guid, the handbrake's default profile supplies the
            // toggle state.
            if (handbrakeProfile == null)
                handbrakeProfile = ServicesAndManagers.ProfileManagers.HandbrakeProfileManager.GetDefaultProfileForHandbrake(MediatorHandbrakeMaster.CurrentHandbrake);

            toggleButton.SetButtonState(handbrakeProfile.pedalMapToggleState);
            SetPedalMapsEnabledStateInUI(handbrakeProfile.pedalMapToggleState);

            ApplyCurrentPedalProfileToPedalMapGraph();
        }

        private void OnNewPedalInputEvent(Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.PedalInputHolder[] inputHolders)
        {
            // Only the first holder's deadzone and response curve are passed to the graph.
            Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.PedalInputHolder inputHolder = inputHolders[0];
            handbrakeMapDataHandler.SetInputData(inputHolder.deadzone, inputHolder.responseCurve);
        }

        private void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
        }

        private void SetUIClutchState(bool state)
        {
        }

        public void SetResponseCurveInBackend(ushort[] output, PedalPin pedalPin)
        {
            QuavaVex.SimSportsDevices.Devices.Handbrake.SimSportsHandbrake currentHandbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (currentHandbrake == null) return;

            int pinIndex = (int)pedalPin;
            // The analog settings keep the UI points next to the firmware curve; the output array
            // is then sent in full to the analog service for that pin index.
            currentHandbrake.analogSettings.AnalogPins[pinIndex].responseCurveUiData = GetLineChartEntries(pedalPin);
            currentHandbrake.analogService.SetFullResponseCurveWithAction(pinIndex, output);
        }

        private void OnPedalMapEditEnd(PedalPin pedalPin)
        {
            if (!MediatorHandbrakeMaster.HandbrakeFound)
            {
                return;
            }

            // Called with no delay, so the device save waits for the master's default delay.
            // Further edits in that time push the countdown back instead of saving again.
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrake();
        }

        public List<LineEntry> GetLineChartEntries(PedalPin pedalPin)
        {
            return handbrakeMapDataHandler.GetLineChartEntries();
        }

        public void SetLineChartEntries(PedalPin pedalPin, List<LineEntry> entries)
        {
            handbrakeMapDataHandler.SetLineChartEntries(entries);
            handbrakeMapDataHandler.ValidateGraphEditorValues();
        }

        private void ApplyCurrentPedalProfileToPedalMapGraph()
        {
            var handbrakeProfile = ServicesAndManagers.ProfileManagers.HandbrakeProfileManager.GetProfile(MediatorHandbrakeMaster.CurrentHandbrake.currentProfileGuid);

            // Unlike GetSavedSettings, there is no fallback to the default profile here, so with
            // no profile for the guid the graph keeps its current points.
            if (handbrakeProfile == null) return;

            SetLineCharEntriesFromXmlData(PedalPin.Throttle, handbrakeProfile.throttleMapData);
        }

        private void SetLineCharEntriesFromXmlData(PedalPin pin, Race_Hub_Scripts.SimSportsDevices.XML.Pedals.PedalMapDataXML axisXMLData)
        {
            List<LineEntry> lineEntries = axisXMLData.GetLineEntries();

            SetLineChartEntries(pin, lineEntries);
        }

        public ushort[] GetPedalMapDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
        {
            return handbrakeMapDataHandler.GetFirmwareDataFromUiData(lineEntries, pedalMapDataCount);
        }

        private void OnPedalMapsToggleClicked(bool state)
        {
            if (!MediatorHandbrakeMaster.HandbrakeFound)
            {
                //OC-3234 fix:Clicking on Pedalmap on the wrong device crashes the application
                return;
            }

            // The UI changes first, then the device flag. The save is queued behind a dummy
            // command, so it only starts once the device has handled the state change.
            SetPedalMapsEnabledStateInUI(state);
            SetPedalMapsEnabledStateInBackend(state);

            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
        }

        private void SetPedalMapsEnabledStateInBackend(bool state)
        {
            MediatorHandbrakeMaster.CurrentHandbrake.analogService.SetResponseCurveActiveState((int)PedalPin.Throttle, state);
        }

        private void SetPedalMapsEnabledStateInUI(bool state)
        {
            handbrakeMapDataHandler.SetPedalMapEnabledState(state);
            // The canvas group is active only while the map is off, so its settings apply to the
            // disabled editor and stop applying when the map is on.
            canvasGroup.enabled = state == false;
        }

        public bool GetPedalMapsToggleState()
        {
            // Reads the button's state rather than pedalMapsToggleState, which this class never
            // writes.
            return toggleButton.GetButtonState();
        }
    }
}
