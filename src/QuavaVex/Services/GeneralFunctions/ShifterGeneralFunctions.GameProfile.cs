/*
 * Sends the game profile GUID to the shifter and stores it as the shifter's current profile only
 * when the reply reports Success; a failed or missing reply is logged and leaves it unchanged.
 */
using System;
using QuavaVex.Services.USBHandler;
using QuavaVex.Utils;

namespace QuavaVex.Services.GeneralFunctions
{
    public partial class ShifterGeneralFunctions
    {
        private void SetGameProfileID(Guid profileID)
        {
            var result = deviceUsbCommunicator.SendDataWithReturn(GeneralFunctionsUtilPIC.SetGameProfileID(profileID));
            if (result == null || (CommunicationResult)result[0] != CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage("SetGameProfileID - communication was not successful");
                return;
            }

            shifter.currentProfileGuid = profileID;
        }
    }
}
