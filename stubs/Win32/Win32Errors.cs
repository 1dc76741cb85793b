// Stand-in for Windows' system error codes (GetLastError), written from the calls the project makes.
namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// Names of the GetLastError codes the device calls set or react to.
    /// </summary>
    public enum Win32Errors : uint
    {
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_INVALID_HANDLE = 6,
        ERROR_NO_MORE_ITEMS = 259,
        ERROR_NO_SUCH_DEVICE = 433,
        ERROR_OPERATION_ABORTED = 995,
        ERROR_DEVICE_NOT_CONNECTED = 1167
    }
}
