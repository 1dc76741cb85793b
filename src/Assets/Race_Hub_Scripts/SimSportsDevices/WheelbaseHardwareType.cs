namespace Assets.Race_Hub_Scripts.SimSportsDevices
{
    /// <summary>
    /// The wheelbase model, with each upgraded ("Plus") model beside its base model.
    /// </summary>
    public enum WheelbaseHardwareType
    {
        None,
        Invicta,
        Forte,
        LaPrima,
        LaPrimaPlus,
        Initium,
        InitiumPlus,
        DorbeNix,
        DorbeNixPlus
    }
}
