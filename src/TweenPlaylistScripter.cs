using System;

/// <summary>
/// A playlist for one state of a display notification: Setup puts its elements in their start
/// pose, and its end and alternative end actions run when it ends, unless
/// playEndPlaybackActions is cleared (as for a demo).
/// </summary>
public class TweenPlaylistScripter : TweenPlaylist
{
    public bool playEndPlaybackActions = true;
    private Action altEndPlaybackAction;

    public void Setup()
    {
        Stop();
        ApplyAll();
    }

    public void SetAltEndPlayBackAction(Action action)
    {
        altEndPlaybackAction = action;
    }

    protected override void OnPlaybackEnded()
    {
        if (!playEndPlaybackActions)
        {
            return;
        }
        base.OnPlaybackEnded();
        altEndPlaybackAction?.Invoke();
    }
}
