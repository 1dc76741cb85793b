/*
 * Links the per-pin pedal map graph handlers to the current pedal's backend. Graph edits record
 * the UI points on the pin's analog settings and push the full response curve through the analog
 * service, and finishing an edit saves the pedal settings. The maps toggle switches the graphs and
 * every pin's response curve on or off together, then saves. Loading settings restores the toggle
 * state and the graph points from the pedal's profile. Live input data reaches the graphs only
 * while the pedals panel is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using AwesomeCharts;
using Handlers.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;

namespace Mediators.Pedals
{
    [Serializable]
    public class MediatorPedalMaps : SubPanelMediatorBase
    {
        /// <summary>
        /// Indexed by (int)PedalPin in several places, so the list order must match the PedalPin
        /// values. A Clutch entry must exist, because SetUIClutchState uses First, which throws
        /// when nothing matches.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<PedalPin, PedalMapDataHandler>> listPedalMaps;
        [SerializeField] private ToggleButtonHandler toggleButton;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private ButtonColorHandler buttonColorHandlerGraphEditorPoints;
        public bool pedalMapsToggleState;

        public override void Init()
        {
            foreach (var element in listPedalMaps)
            {
                var map = element.Val;

                if (map == null)
                    continue;

                map.Init(element.Key);
                map.AddPedalEditedAction(SetResponseCurveInBackend);
                map.AddPedalEditedEndAction(OnPedalMapEditEnd);
                map.SetPedalMapEnabledState(false);
                map.SetButtonColorHandlerInGraphEditor(buttonColorHandlerGraphEditorPoints);
            }

            MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
            MediatorPedalsMaster.AddDeviceArgsChangedAction(OnNewDeviceArgsEvent);

            toggleButton.AddToToggleButtonDelegate(OnPedalMapsToggleClicked);
        }

        private void OnPanelEnable()
        {
            // Subscribed only while the pedals panel is enabled and removed again on disable, so
            // input updates stop reaching hidden graphs.
            MediatorPedalsMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
        }
        
        private void OnPanelDisable()
        {
            MediatorPedalsMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
        }
        
        public override void OnSubPanelDisable()
        {
            if (!MediatorPedalsMaster.pedalFound)
                return;
        }

        public override void GetSavedSettings()
        {
            // The clutch graph is shown only when the pedal reports a connected clutch.
            SetUIClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);

            if (!MediatorPedalsMaster.pedalFound)
                return;

            // The GUID lookup falls back to the pedal's default profile, so the toggle state
            // always has a source.
            var savedProfile = PedalProfileManager.GetProfile(MediatorPedalsMaster.CurrentPedal.currentProfileGuid) ?? PedalProfileManager.GetDefaultProfileForPedal(MediatorPedalsMaster.CurrentPedal);
            
            toggleButton.SetButtonState(savedProfile.pedalMapToggleState, true);
            SetPedalMapsEnabledStateInUI(savedProfile.pedalMapToggleState);

            // Graph points are restored only from a profile found by GUID. With the default
            // fallback the graphs keep their current points.
            ApplyCurrentPedalProfileToPedalMapGraph();
        }

        private void OnNewPedalInputEvent(PedalInputHolder[] inputHolders)
        {
            for (var i = 0; i < inputHolders.Length; i++)
            {
                var handler = inputHolders[i];
                // Input holders are matched to graphs by index, so the array must not be longer
                // than the list and must follow the same pin order.
                listPedalMaps[i].Val.SetInputData(handler.deadzone, handler.responseCurve);
            }
        }

        private void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
            if (MediatorPedalsMaster.CurrentPedal == null)
                return;

            if (args.property == DevicePropertyEventType.ClutchConnection)
                SetUIClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
        }

        private void SetUIClutchState(bool state)
        {
            listPedalMaps.First(x => x.Key == PedalPin.Clutch).Val.gameObject.SetActive(state);
        }

        public void SetResponseCurveInBackend(ushort[] output, PedalPin pedalPin)
        {
            var currentPedal = MediatorPedalsMaster.CurrentPedal;
            if (currentPedal == null) return;
            
            var pinAsInt = (int)pedalPin;
            // Stores the graph's current points on the pin's analog settings before sending the
            // curve, so the settings carry both the UI points and the curve values.
            currentPedal.analogSettings.AnalogPins[pinAsInt].responseCurveUiData = GetLineChartEntries(pedalPin);
            
            currentPedal.analogService.SetFullResponseCurveWithAction(pinAsInt, output, true);
        }
        
        private void OnPedalMapEditEnd(PedalPin pedalPin)
        {
            if (!MediatorPedalsMaster.pedalFound)
                return;
            
            // Saving happens once per finished edit rather than on every intermediate curve
            // update.
            MediatorPedalsMaster.SaveSettingsToCurrentPedal(-1f);
        }
        
        public List<LineEntry> GetLineChartEntries(PedalPin pedalPin)
        {
            return listPedalMaps[(int)pedalPin].Val.GetLineChartEntries();
        }

        public void SetLineChartEntries(PedalPin pedalPin, List<LineEntry> entries)
        {
            var handler = listPedalMaps[(int)pedalPin].Val;
            handler.SetLineChartEntries(entries);
            
            // Hack to set correct values according to the points
            handler.ValidateGraphEditorValues();
        }

        private void ApplyCurrentPedalProfileToPedalMapGraph()
        {
            var profile = PedalProfileManager.GetProfile(MediatorPedalsMaster.CurrentPedal.currentProfileGuid);

            if (profile == null)
                return;
            
            SetLineCharEntriesFromXmlData(PedalPin.Throttle, profile.throttleMapData);
            SetLineCharEntriesFromXmlData(PedalPin.Brake   , profile.brakeMapData);
            SetLineCharEntriesFromXmlData(PedalPin.Clutch  , profile.clutchMapData);
        }

        private void SetLineCharEntriesFromXmlData(PedalPin pin, PedalMapDataXML axisXMLData)
        {
            var list = axisXMLData.GetLineEntries();
            SetLineChartEntries(pin, list);
        }

        public ushort[] GetPedalMapDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
        {
            // Always delegates the conversion to the first handler, whichever pin the entries
            // belong to.
            return listPedalMaps[0].Val.GetFirmwareDataFromUiData(lineEntries, pedalMapDataCount);
        }

        private void OnPedalMapsToggleClicked(bool state)
        {
            // Without a found pedal the click changes neither the UI nor the backend.
            if (!MediatorPedalsMaster.pedalFound)
                return;

            SetPedalMapsEnabledStateInUI(state);
            SetPedalMapsEnabledStateInBackend(state);
            
            MediatorPedalsMaster.SaveSettingsToCurrentPedalAfterDummyCommand();
        }

        private void SetPedalMapsEnabledStateInBackend(bool state)
        {
            // Covers every PedalPin value, not only the pins that have a graph in the list.
            foreach (PedalPin val in Enum.GetValues(typeof(PedalPin)))
            {
                MediatorPedalsMaster.CurrentPedal.analogService.SetResponseCurveActiveState((int)val, state);
            }
        }

        private void SetPedalMapsEnabledStateInUI(bool state)
        {
            foreach (var element in listPedalMaps)
            {
                var map = element.Val;

                if (map == null)
                    continue;
                
                map.SetPedalMapEnabledState(state);
            }

            // While the maps are enabled the CanvasGroup component is switched off, so its
            // settings stop applying to the graphs. Disabling the maps turns it back on.
            canvasGroup.enabled = !state;
        }

        public bool GetPedalMapsToggleState()
        {
            // Reads the button's current state rather than the public pedalMapsToggleState field.
            return toggleButton.GetButtonState();
        }
    }
}
