namespace ServicesAndManagers
{
    /// <summary>
    /// Order in which queued dialogs are shown; DialogBoxManager shows the lowest value first.
    /// </summary>
    public enum DialogBoxQueuePriority
    {
        PhotosensitivityWarning = 0,
        Default = 1,
        VoucherDialog = 2
    }
}
