using System;
using Handlers.Pedals;
using Mediators.Handbrake;
using Mediators.Pedals;
using QuavaVex.SimSportsDevices.DataObjects;

namespace Handlers.Handbrake
{
    /// <summary>
    /// The calibration bar of the handbrake: the pedal calibration bar, reading the current
    /// handbrake and its calibration ranges from the handbrake's master mediator.
    /// </summary>
    [Serializable]
    public class HandbrakeCalibrationDataHandler : PedalCalibrationDataHandler
    {
        protected override AnalogSettings CurrentAnalogSettings => MediatorHandbrakeMaster.CurrentHandbrake.AnalogSettings;

        protected override bool CurrentDeviceUsesBar => MediatorHandbrakeMaster.CurrentHandbrake?.UsesBar() ?? false;

        protected override PedalCalibrationRangeInfo GetPinRangeInfo(PedalPin pin) => MediatorHandbrakeMaster.Instance.GetHandbrakePinRangeInfo(pin);

        /// <summary>
        /// Loads the stored pin calibration, as SetPedalCalibrationValues does for pedals.
        /// </summary>
        public void SetHandbrakeCalibrationValues(AnalogPin pin) => SetPedalCalibrationValues(pin);
    }
}
