// Stand-in for the Windows window API (user32.dll) that the program's window handler binds. This
// machine has no Windows desktop: the calls act on one window whose state a test can read.
using System;
using UnityEngine;

namespace WindowsNative
{
    public static class User32
    {
        public const int GWL_STYLE = -16;
        public const int WS_BORDER = 0x00800000;
        public const int WS_DLGFRAME = 0x00400000;
        public const int WS_CAPTION = WS_BORDER | WS_DLGFRAME;
        public const int WS_THICKFRAME = 0x00040000;
        public const int WS_VISIBLE = 0x10000000;
        public const int SW_HIDE = 0;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_MINIMIZE = 6;
        public const int SW_SHOW = 5;
        public const int SW_RESTORE = 9;
        public const uint SWP_SHOWWINDOW = 0x0040;

        /// <summary>The program's one window.</summary>
        public static readonly WindowState Window = new WindowState();

        private static readonly IntPtr WindowHandle = new IntPtr(0x10010);

        static User32()
        {
            Screen.resized += (w, h) =>
            {
                Window.Width = w;
                Window.Height = h;
            };
        }

        [Serializable]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public sealed class WindowState
        {
            public int X = 100;
            public int Y = 100;
            public int Width = Screen.width;
            public int Height = Screen.height;
            public int Style = WS_CAPTION | WS_THICKFRAME | WS_VISIBLE;
            public bool Minimized;
            public bool Foreground = true;

            public bool Visible => (Style & WS_VISIBLE) != 0;

            public bool HasBorders => (Style & WS_CAPTION) != 0;
        }

        public static IntPtr GetActiveWindow()
        {
            return WindowHandle;
        }

        public static IntPtr GetForegroundWindow()
        {
            return Window.Foreground ? WindowHandle : IntPtr.Zero;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            if (hWnd != WindowHandle)
            {
                return false;
            }
            Window.Foreground = true;
            return true;
        }

        public static bool IsIconic(IntPtr hWnd)
        {
            return hWnd == WindowHandle && Window.Minimized;
        }

        public static bool IsWindowVisible(IntPtr hWnd)
        {
            return hWnd == WindowHandle && Window.Visible;
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags)
        {
            if (hWnd != WindowHandle)
            {
                return false;
            }
            // Position and size are always taken, unlike Windows, where SWP_NOMOVE and SWP_NOSIZE
            // keep them; of the flags only SWP_SHOWWINDOW is read.
            Window.X = x;
            Window.Y = y;
            Window.Width = cx;
            Window.Height = cy;
            if ((uFlags & SWP_SHOWWINDOW) != 0)
            {
                Window.Style |= WS_VISIBLE;
            }
            return true;
        }

        public static bool GetWindowRect(IntPtr hWnd, out RECT rect)
        {
            rect = new RECT { Left = Window.X, Top = Window.Y, Right = Window.X + Window.Width, Bottom = Window.Y + Window.Height };
            return hWnd == WindowHandle;
        }

        public static int GetWindowLong(IntPtr hWnd, int nIndex)
        {
            // Every index but GWL_STYLE gives 0, unlike Windows, which returns the extended style
            // for GWL_EXSTYLE.
            return hWnd == WindowHandle && nIndex == GWL_STYLE ? Window.Style : 0;
        }

        public static int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong)
        {
            int previous = GetWindowLong(hWnd, nIndex);
            if (hWnd == WindowHandle && nIndex == GWL_STYLE)
            {
                Window.Style = dwNewLong;
            }
            return previous;
        }

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            if (hWnd != WindowHandle)
            {
                return false;
            }
            bool wasVisible = Window.Visible;
            switch (nCmdShow)
            {
                case SW_HIDE:
                    Window.Style &= ~WS_VISIBLE;
                    break;
                case SW_MINIMIZE:
                    Window.Minimized = true;
                    Window.Foreground = false;
                    break;
                case SW_RESTORE:
                case SW_SHOWNORMAL:
                    Window.Minimized = false;
                    Window.Style |= WS_VISIBLE;
                    break;
                case SW_SHOW:
                    Window.Style |= WS_VISIBLE;
                    break;
            }
            return wasVisible;
        }
    }
}
