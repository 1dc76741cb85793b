using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Owner of the background video. It plays while nothing covers it and pauses when the window
/// loses focus or a content panel opens over it.
/// </summary>
public class VideoPlayerUtil : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    private static VideoPlayerUtil _instance;
    public static VideoPlayerUtil instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// The first instance wins; later copies destroy their whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    /// <summary>
    /// Shows the video again if it was hidden and plays it from where it paused.
    /// </summary>
    public void VideoPlay()
    {
        videoPlayer.gameObject.SetActive(true);
        videoPlayer.Play();
    }

    /// <summary>
    /// Pauses the video; with hide it is also hidden, as a content panel covers it.
    /// </summary>
    public void VideoPause(bool hide)
    {
        videoPlayer.Pause();
        if (hide)
        {
            videoPlayer.gameObject.SetActive(false);
        }
    }
}
