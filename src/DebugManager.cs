using UnityEngine;

/// <summary>
/// Build and run state that services check: editor, debug build, and whether the program is
/// still running.
/// </summary>
public static class DebugManager
{
    public static bool IsEditor => Application.isEditor;

    public static bool IsDebugging => Debug.isDebugBuild;

    public static bool IsPlaying => Application.isPlaying && !ApplicationQuitManager.IsQuitting;
}
