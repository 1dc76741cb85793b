/*
 * Slides an object repeatedly from its starting local position to a target local position, then
 * snaps it back to the start.
 */
using UnityEngine;

namespace Generic
{
    public class PositionMoverAndRepeater : MonoBehaviour
    {
        [SerializeField] private Vector3 localPositionStart;
        [SerializeField] private Vector3 localPositionEnd;
        [SerializeField] private float speed;

        private void Start()
        {
            // The serialized start is replaced by the actual local position at Start.
            localPositionStart = this.transform.localPosition;
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime equals the fixed step. For example, speed 2 with
            // a 0.02 s step moves 0.04 units per step. MoveTowards lands exactly on the target,
            // which allows the equality check.
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, localPositionEnd, speed * Time.deltaTime);
            if(transform.localPosition == localPositionEnd)
                transform.localPosition = localPositionStart;
        }
    }
}
