/*
 * Sends a game profile GUID to the pedals and records it locally only once the device's reply
 * reports success.
 */
using System;
using QuavaVex.Services;
using QuavaVex.Services.USBHandler;
using QuavaVex.Utils;

public partial class PedalGeneralFunctionsService
{
    private void SetGameProfileID(Guid profileID)
    {
        var result = deviceUsbCommunicator.SendDataWithReturn(GeneralFunctionsUtilPIC.SetGameProfileID(profileID));
        if (result == null || result[0] != (byte)CommunicationResult.Success)
        {
            ErrorInformer.AddErrorWithTrace("SetGameProfileID - communication was not successful");
            return;
        }

        // Failed or missing replies return earlier, so the recorded GUID keeps matching the
        // device.
        pedal.currentProfileGuid = profileID;
    }
}
