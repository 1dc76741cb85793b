/*
 * Static wrapper around one system-tray icon. SetNotifyIconIcon creates the icon and must run
 * first, because the other setters and the click registration use notifyIcon directly. Click and
 * right-click handlers are hooked once and run lists of registered actions through ActionUtil. The
 * context menu adds fixed items whose clicks open panels, launch links, reuse the left-click
 * actions or run the exit actions. DisposeNotifyIcon drops the icon but keeps all action lists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using QuavaVex.Services;
using QuavaVex.UI;
using ServicesAndManagers;

public static class NotifyIconWrapper
{

    private static System.Windows.NotifyIcon notifyIcon;
    private static IntPtr windowPointer;
    /// <summary>
    /// Prevents Click and RightClick from being hooked twice. Reset on dispose, so a new icon gets
    /// its handlers on the next registration.
    /// </summary>
    private static bool clickActionsAdded = false;
    private static List<Action> clickActions = new List<Action>();
    private static List<Action> clickActionsRight = new List<Action>();
    private static List<Action> contextMenuExitActions = new List<Action>();
    private static string contextMenuExitString;

    public static void SetNotifyIconIcon(string iconPath)
    {
        // Created lazily and reused; each call only replaces the Icon, loaded from the file at
        // iconPath.
        if (notifyIcon == null)
        {
            notifyIcon = System.Windows.NotifyIcon.Create();
        }
        notifyIcon.Icon = new System.Drawing.Icon(iconPath);
    }

    public static void AddNotifyClickEventAction(Action action)
    {
        // The first registration of either kind hooks both handlers.
        if (!clickActionsAdded)
        {
            notifyIcon.Click += RunClickActions;
            notifyIcon.RightClick += RunRightClickActions;
            clickActionsAdded = true;
        }

        // Duplicates are skipped by delegate equality, so registering the same method twice has no
        // effect.
        if (!clickActions.Contains(action))
        {
            clickActions.Add(action);
        }
    }

    /// <summary>
    /// Stores the action in clickActionsRight, the list right clicks run.
    /// </summary>
    public static void AddNotifyRightClickEventAction(Action action)
    {
        if (!clickActionsAdded)
        {
            notifyIcon.Click += RunClickActions;
            notifyIcon.RightClick += RunRightClickActions;
            clickActionsAdded = true;
        }

        if (!clickActionsRight.Contains(action))
        {
            clickActionsRight.Add(action);
        }
    }

    private static void RunClickActions(object sender, EventArgs e)
    {
        ActionUtil.RunActionList(clickActions);
    }

    private static void RunRightClickActions(object sender, EventArgs e)
    {
        ActionUtil.RunActionList(clickActionsRight);
    }


    public static void AddContextMenuExitAction(Action action)
    {
        // Same duplicate rule as the click lists.
        if (!contextMenuExitActions.Contains(action))
        {
            contextMenuExitActions.Add(action);
        }
    }

    public static void SetNotifyIconTooltip(string tooltip)
    {
        notifyIcon.Text = tooltip;
    }

    public static void SetNotifyIconVisible(bool visible)
    {
        notifyIcon.Visible = visible;
    }

    public static void SetWindowPointer(IntPtr ptr)
    {
        // Stored only for callers of GetWindowPointer.
        windowPointer = ptr;
    }

    public static IntPtr GetWindowPointer()
    {
        return windowPointer;
    }

    public static void SetContextMenuExitString(string text)
    {
        contextMenuExitString = text;
    }

    /// <summary>
    /// Make sure to set the contextmenu exit string before calling this.
    /// </summary>
    public static void EnableContextMenuStrip()
    {
        // Each call appends all six items to the icon's existing strip.
        ContextMenuStrip ctxMnu = notifyIcon.ContextMenuStrip;
  
        ContextMenuStrip.MenuItem mnuItm = new ContextMenuStrip.MenuItem();
        mnuItm.Text = "Show RaceHub";
        mnuItm.Visible = true;
        // Shares the left-click action list.
        mnuItm.Click += RunClickActions;
        ctxMnu.Items.Add(mnuItm);

        ContextMenuStrip.MenuItem mnuItm1 = new ContextMenuStrip.MenuItem();
        mnuItm1.Text = "Center RaceHub (Ctrl+Alt+R)";
        mnuItm1.Visible = true;
        mnuItm1.Click += (obj, e) =>
        {            
            RaceHubWindowHandler.ResetWindow();
        };
        ctxMnu.Items.Add(mnuItm1);

        ContextMenuStrip.MenuItem mnuItm2 = new ContextMenuStrip.MenuItem();
        mnuItm2.Text = "Settings";
        mnuItm2.Visible = true;
        mnuItm2.Click += (obj, e) =>
        {
            SingletonMonoBehaviour<ContentPanelHandler>.Instance.PanelActivateWithEnum(ContentPanelType.SETTINGS);
            // Opens the settings panel, then also runs the left-click actions.
            RunClickActions(obj, e);
        };
        ctxMnu.Items.Add(mnuItm2);

        ContextMenuStrip.MenuItem mnuItm3 = new ContextMenuStrip.MenuItem();
        mnuItm3.Text = "Support";
        mnuItm3.Visible = true;
        mnuItm3.Click += (obj, e) =>
        {
            LaunchURLUtil.LaunchURL(LaunchURLUtil.websiteSupport);
        };
        ctxMnu.Items.Add(mnuItm3);

        ContextMenuStrip.MenuItem mnuItm4 = new ContextMenuStrip.MenuItem();
        mnuItm4.Text = "Store";
        mnuItm4.Visible = true;
        mnuItm4.Click += (obj, e) =>
        {
            LaunchURLUtil.LaunchURL(LaunchURLUtil.websiteStore);
        };
        ctxMnu.Items.Add(mnuItm4);

        ContextMenuStrip.MenuItem mnuItm10 = new ContextMenuStrip.MenuItem();
        mnuItm10.Text = "Exit RaceHub";
        mnuItm10.Visible = true;
        // Runs the actions registered through AddContextMenuExitAction.
        mnuItm10.Click += RunexitActions;
        ctxMnu.Items.Add(mnuItm10);
    }

    public static void DisposeNotifyIcon()
    {
        if (notifyIcon == null)
        {
            return;
        }

        notifyIcon.Dispose();
        notifyIcon = null;
        // Cleared so a recreated icon is hooked again; registered actions stay in their lists.
        clickActionsAdded = false;
    }

    static void RunexitActions(object sender, EventArgs args)
    {
        ActionUtil.RunActionList(contextMenuExitActions);
    }

}
