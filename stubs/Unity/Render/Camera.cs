// Stand-in for the engine's Camera (UnityEngine), written from the calls the project makes.
namespace UnityEngine
{
    /// <summary>
    /// Renders nothing. No projection is modelled: a screen point is the same point in the world,
    /// as for a canvas drawn over the screen.
    /// </summary>
    public class Camera : Behaviour
    {
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }
}
