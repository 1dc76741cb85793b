// Stand-in for the engine's RaycastResult (UnityEngine.EventSystems), written from the calls the project makes.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public int displayIndex;

        /// <summary>
        /// Checks only gameObject; the engine's isValid also requires a non-null raycaster module.
        /// </summary>
        public bool isValid => gameObject != null;

        public void Clear()
        {
            this = default;
        }

        public override string ToString()
        {
            return "Name: " + gameObject + "\ndistance: " + distance + "\nindex: " + index + "\ndepth: " + depth;
        }
    }
}
