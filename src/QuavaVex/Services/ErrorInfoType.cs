using System;
using System.Windows.Forms;
using Race_Hub_Scripts.Managers;
using Race_Hub_Scripts.SimSportsDevices.CommunicationServices.HID;

namespace QuavaVex.Services
{
    public enum ErrorInfoType
    {
        Message,
        Warning,
        Error,
        Exception
    }
}
