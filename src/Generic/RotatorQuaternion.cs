/*
 * Spins the object by adding a fixed Euler rotation each physics step.
 */
using UnityEngine;

namespace Generic
{
    public class RotatorQuaternion : MonoBehaviour
    {
        public Vector3 rotation;
        private Vector3 rotationNew;

        void Start()
        {
            rotationNew = transform.rotation.eulerAngles;
        }

        void FixedUpdate()
        {
            // The total is accumulated in rotationNew instead of being read back from the
            // transform. For example, (0, 1, 0) at a 0.02 s fixed step turns the object 50° per
            // second.
            rotationNew += rotation;
            transform.rotation = Quaternion.Euler(rotationNew);
        }
    }
}
