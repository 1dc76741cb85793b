namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.StatusHolders
{
    /// <summary>
    /// One status flag of a device's bit field.
    /// </summary>
    public class StatusHolderBool
    {
        public bool Status;

        public StatusHolderBool()
        {
        }

        public StatusHolderBool(bool status)
        {
            Status = status;
        }
    }
}
