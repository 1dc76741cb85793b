// Stand-in for the engine's SendMessageOptions (UnityEngine), written from the calls the project makes.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
