// Stand-in for the engine's VideoPlayer (UnityEngine.Video), written from the calls the project makes.
namespace UnityEngine.Video
{
    /// <summary>
    /// A data holder: no frames are decoded here, Play and Pause only set isPlaying.
    /// </summary>
    public class VideoPlayer : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }
    }
}
