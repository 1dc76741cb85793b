using System;
using UnityEngine;
using WindowsNative;

/// <summary>
/// Places, sizes, minimizes and restores the program's window and shows or hides its borders,
/// through the Windows window API.
/// </summary>
public class RaceHubWindowHandler : MonoBehaviour
{
    private static IntPtr windowHandle;

    private int windowPosX;
    private int windowPosY;
    private int windowWidth;
    private int windowHeight;

    /// <summary>
    /// Reads the window's position and size; with getActiveWindow the handle of the program's
    /// active window is taken first.
    /// </summary>
    public void UpdateCurrentWindowInformation(bool getActiveWindow)
    {
        if (getActiveWindow)
        {
            windowHandle = User32.GetActiveWindow();
        }

        User32.GetWindowRect(windowHandle, out User32.RECT rect);
        windowPosX = rect.Left;
        windowPosY = rect.Top;
        windowWidth = rect.Right - rect.Left;
        windowHeight = rect.Bottom - rect.Top;
    }

    public void SetNewWindowPos(int posX, int posY, short width, short height)
    {
        User32.SetWindowPos(windowHandle, IntPtr.Zero, posX, posY, width, height, User32.SWP_SHOWWINDOW);
        UpdateCurrentWindowInformation(false);
    }

    /// <summary>
    /// Hiding the borders is the last step of placing the boot window, so the resolution change
    /// ends here.
    /// </summary>
    public void ShowWindowBorders(bool show)
    {
        int style = User32.GetWindowLong(windowHandle, User32.GWL_STYLE);
        style = show ? style | User32.WS_CAPTION | User32.WS_THICKFRAME : style & ~(User32.WS_CAPTION | User32.WS_THICKFRAME);
        User32.SetWindowLong(windowHandle, User32.GWL_STYLE, style);
        User32.SetWindowPos(windowHandle, IntPtr.Zero, windowPosX, windowPosY, windowWidth, windowHeight, User32.SWP_SHOWWINDOW);
        ResolutionChangeUtil.resolutionChangeHappening = false;
    }

    public static void MinimizeWindow()
    {
        User32.ShowWindow(windowHandle, User32.SW_MINIMIZE);
    }

    public static bool CheckIfTopWindow()
    {
        return User32.GetForegroundWindow() == windowHandle;
    }

    /// <summary>
    /// Shows the window again, centred on the screen, and brings it to the front.
    /// </summary>
    public static void ResetWindow()
    {
        User32.ShowWindow(windowHandle, User32.SW_RESTORE);
        User32.GetWindowRect(windowHandle, out User32.RECT rect);
        int width = rect.Right - rect.Left;
        int height = rect.Bottom - rect.Top;
        User32.SetWindowPos(windowHandle, IntPtr.Zero, Screen.currentResolution.width / 2 - width / 2, Screen.currentResolution.height / 2 - height / 2, width, height, User32.SWP_SHOWWINDOW);
        User32.SetForegroundWindow(windowHandle);
    }
}
