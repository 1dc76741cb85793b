namespace QuavaVex.SimSportsDevices
{
    /// <summary>
    /// The product line of a device. None stays last: the wheel LED code takes every value but the
    /// last as a wheel class.
    /// </summary>
    public enum SimDeviceClass
    {
        Invicta,
        Forte,
        LaPrima,
        Initium,
        None
    }
}
