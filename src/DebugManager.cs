using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Build and run state that services check: editor, debug build, and whether the program is
/// still running.
/// </summary>
public static class DebugManager
{
    public static bool IsEditor => Application.isEditor;

    public static bool IsDebugging => Debug.isDebugBuild;

    /// <summary>True while game time stands still (time scale 0), as when play is paused.</summary>
    public static bool IsPaused => Time.timeScale == 0f;

    public static bool IsPlaying => Application.isPlaying && !ApplicationQuitManager.IsQuitting;

    /// <summary>The actions the first debug button runs, in the order they were added.</summary>
    public static readonly List<Action> DebugButton1Actions = new List<Action>();

    public static void AddDebugButton1Action(Action action)
    {
        lock (DebugButton1Actions)
        {
            DebugButton1Actions.Add(action);
        }
    }
}
