// Stand-in for the tray-icon library System.Windows.NotifyIcon, written from the calls the project makes.
// It hands on to WinForms' NotifyIcon (System.Windows.Forms under Mono).
using System;
using System.Drawing;
using Forms = System.Windows.Forms;

namespace System.Windows
{
    /// <summary>A tray icon with a context menu. Click and RightClick are raised for the left and right
    /// mouse button. Stand-in extra for tests and the host: Current is the icon last created, the one
    /// the tray shows.</summary>
    public sealed class NotifyIcon : IDisposable
    {
        private readonly Forms.NotifyIcon icon = new Forms.NotifyIcon();

        /// <summary>The tray library keeps its window off the program's main thread, so WinForms must not
        /// install its synchronization context there (nothing would pump it).</summary>
        static NotifyIcon()
        {
            Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        private NotifyIcon()
        {
            icon.ContextMenuStrip = ContextMenuStrip.Menu;
            icon.MouseClick += (sender, e) => (e.Button == Forms.MouseButtons.Right ? RightClick : Click)?.Invoke(this, e);
        }

        public static NotifyIcon Current { get; private set; }

        public event EventHandler Click;
        public event EventHandler RightClick;

        public ContextMenuStrip ContextMenuStrip { get; } = new ContextMenuStrip();

        public Icon Icon
        {
            get => icon.Icon;
            set => icon.Icon = value;
        }

        public string Text
        {
            get => icon.Text;
            set => icon.Text = value;
        }

        public bool Visible
        {
            get => icon.Visible;
            set => icon.Visible = value;
        }

        public static NotifyIcon Create()
        {
            Current = new NotifyIcon();
            return Current;
        }

        public void Dispose()
        {
            icon.Dispose();
        }
    }
}
