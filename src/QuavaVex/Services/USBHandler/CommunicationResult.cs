namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// The status written to byte 0 of a returned buffer. An in-progress status is turned into
    /// its timeout counterpart when the wait runs out: 10 into 3, 1 into 4, 7 into 8, anything
    /// else into 5. 6 (written as a number) means the device was disconnected. The legacy DAO
    /// names and the names of the async communicators share the same values.
    /// </summary>
    public enum CommunicationResult : byte
    {
        ErrorUnknown = 0,
        ErrorReceive = 1,
        NO_RESPONSE = 1,
        Success = 2,
        DONE = 2,
        USB_TRANSFER_OK = 2,
        TimeoutSend = 3,
        TASK_ERROR_SENDING = 3,
        TimeoutReceive = 4,
        TASK_ERROR_RECEIVING = 4,
        TimeoutUnknown = 5,
        TASK_ERROR_UNCATEGORISED = 5,
        ErrorException = 7,
        EXCEPTION_ON_SEND = 7,
        TimeoutException = 8,
        TASK_ERROR_EXCEPTION = 8,
        ErrorSend = 10,
        UNDEFINED = 10
    }
}
