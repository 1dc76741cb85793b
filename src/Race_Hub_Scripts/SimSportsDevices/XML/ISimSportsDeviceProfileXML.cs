using System;

namespace Race_Hub_Scripts.SimSportsDevices.XML
{
    /// <summary>
    /// A device profile saved as XML: the profile managers hold it and XMLImportExportService
    /// writes and reads it.
    /// </summary>
    public interface ISimSportsDeviceProfileXML
    {
        /// <summary>
        /// The file name a save dialog offers.
        /// </summary>
        string DefaultFileName { get; }

        /// <summary>
        /// The concrete profile class, which the XML is written as.
        /// </summary>
        Type ProfileType { get; }
    }
}
