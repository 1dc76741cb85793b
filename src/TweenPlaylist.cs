using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays its tweens together over time, each from its own delay; when the last ends the playlist
/// loops or stops and runs its end playback action.
/// </summary>
public class TweenPlaylist : MonoBehaviour
{
    [SerializeField] private List<TweenSelector> tweens = new List<TweenSelector>();
    [SerializeField] private bool loop;

    private float time;
    private bool playing;
    private Action endPlaybackAction;

    public List<TweenSelector> Tweens => tweens;

    /// <summary>Continues from where the playlist stopped, or from the start once it has ended.</summary>
    public void Play()
    {
        if (time >= GetLength())
        {
            time = 0f;
        }
        playing = true;
    }

    public void PlayFromBeginning()
    {
        time = 0f;
        playing = true;
        ApplyAll();
    }

    public void Stop()
    {
        playing = false;
    }

    public void SetEndPlaybackAction(Action action)
    {
        endPlaybackAction = action;
    }

    protected virtual void OnPlaybackEnded()
    {
        endPlaybackAction?.Invoke();
    }

    protected void ApplyAll()
    {
        foreach (var tween in tweens)
        {
            tween.Apply(time);
        }
    }

    private float GetLength()
    {
        var length = 0f;
        foreach (var tween in tweens)
        {
            length = Mathf.Max(length, tween.EndTime);
        }
        return length;
    }

    private void Update()
    {
        if (!playing)
        {
            return;
        }

        time += Time.deltaTime;
        var length = GetLength();
        var ended = time >= length;
        if (ended)
        {
            time = length;
        }
        ApplyAll();

        if (!ended)
        {
            return;
        }
        if (loop)
        {
            time = 0f;
            return;
        }
        playing = false;
        OnPlaybackEnded();
    }
}
