using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays the wheel display's intro video when shown, once per connected display; a new display
/// resets that, so it sees the intro again.
/// </summary>
public class WheelDisplayVideoHandler : MonoBehaviour
{
    [SerializeField] private VideoPlayer introVideoPlayer;
    private static bool introPlayed;

    public static void ResetIntroPlayState()
    {
        introPlayed = false;
    }

    private void OnEnable()
    {
        if (introPlayed || introVideoPlayer == null)
        {
            return;
        }
        introPlayed = true;
        introVideoPlayer.Play();
    }
}
