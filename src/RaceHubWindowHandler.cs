using System;
using System.IO;
using UnityEngine;
using WindowsNative;

/// <summary>
/// Places, sizes, minimizes and restores the program's window and shows or hides its borders,
/// through the Windows window API. The main scene's handler (the one given a tray icon file) also
/// keeps the tray icon: with HideWhenMinimized on, a minimized window leaves the task bar for the
/// tray, and the icon's click or menu shows it again.
/// </summary>
public class RaceHubWindowHandler : MonoBehaviour
{
    private static IntPtr windowHandle;

    /// <summary>The tray icon's file in the streaming assets; empty for no tray icon.</summary>
    [SerializeField] private string trayIconFile;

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

    private void Start()
    {
        if (string.IsNullOrEmpty(trayIconFile))
        {
            return;
        }
        NotifyIconWrapper.SetNotifyIconIcon(Path.Combine(Application.streamingAssetsPath, trayIconFile));
        NotifyIconWrapper.SetNotifyIconTooltip(Application.productName);
        NotifyIconWrapper.SetWindowPointer(windowHandle);
        NotifyIconWrapper.AddNotifyClickEventAction(ShowWindow);
        NotifyIconWrapper.AddContextMenuExitAction(Application.Quit);
        NotifyIconWrapper.EnableContextMenuStrip();
    }

    private void Update()
    {
        if (!string.IsNullOrEmpty(trayIconFile) && User32.IsIconic(windowHandle) && User32.IsWindowVisible(windowHandle) &&
            SettingsManager.GetBoolSetting(RaceHubSettingsBool.HideWhenMinimized))
        {
            User32.ShowWindow(windowHandle, User32.SW_HIDE);
            NotifyIconWrapper.SetNotifyIconVisible(true);
        }
    }

    private void OnApplicationQuit()
    {
        if (!string.IsNullOrEmpty(trayIconFile))
        {
            NotifyIconWrapper.DisposeNotifyIcon();
        }
    }

    /// <summary>
    /// Shows the window where it was, in front, and takes the icon out of the tray.
    /// </summary>
    public static void ShowWindow()
    {
        User32.ShowWindow(windowHandle, User32.SW_RESTORE);
        User32.SetForegroundWindow(windowHandle);
        NotifyIconWrapper.SetNotifyIconVisible(false);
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
        ShowWindow();
        User32.GetWindowRect(windowHandle, out User32.RECT rect);
        int width = rect.Right - rect.Left;
        int height = rect.Bottom - rect.Top;
        User32.SetWindowPos(windowHandle, IntPtr.Zero, Screen.currentResolution.width / 2 - width / 2, Screen.currentResolution.height / 2 - height / 2, width, height, User32.SWP_SHOWWINDOW);
        User32.SetForegroundWindow(windowHandle);
    }
}
