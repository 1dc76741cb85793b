/*
 * Levels of reported error information, from a plain message up to an exception.
 */
using System;
using System.Windows.Forms;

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
