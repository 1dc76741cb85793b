// Stand-in for the tray-icon library's ContextMenuStrip (System.Windows), written from the calls the project makes.
// It hands on to WinForms' ContextMenuStrip and ToolStripMenuItem.
using System.Collections;
using System.Collections.Generic;
using Forms = System.Windows.Forms;

namespace System.Windows
{
    /// <summary>The tray icon's context menu.</summary>
    public sealed class ContextMenuStrip
    {
        internal readonly Forms.ContextMenuStrip Menu = new Forms.ContextMenuStrip();

        static ContextMenuStrip()
        {
            Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        public ContextMenuStrip()
        {
            Items = new MenuItemCollection(Menu);
        }

        public MenuItemCollection Items { get; }

        public sealed class MenuItemCollection : IEnumerable<MenuItem>
        {
            private readonly Forms.ContextMenuStrip menu;
            private readonly List<MenuItem> items = new List<MenuItem>();

            internal MenuItemCollection(Forms.ContextMenuStrip menu)
            {
                this.menu = menu;
            }

            public void Add(MenuItem item)
            {
                items.Add(item);
                menu.Items.Add(item.Item);
            }

            public IEnumerator<MenuItem> GetEnumerator() => items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>A menu entry. Stand-in extra for tests and the host: PerformClick() is a user's
        /// click on it.</summary>
        public sealed class MenuItem
        {
            internal readonly Forms.ToolStripMenuItem Item = new Forms.ToolStripMenuItem();

            public event EventHandler Click
            {
                add => Item.Click += value;
                remove => Item.Click -= value;
            }

            public string Text
            {
                get => Item.Text;
                set => Item.Text = value;
            }

            public bool Visible
            {
                get => Item.Available;
                set => Item.Available = value;
            }

            public void PerformClick()
            {
                Item.PerformClick();
            }
        }
    }
}
