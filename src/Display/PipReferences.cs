/*
 * Holds the rotation, position and label references that each spawned pip exposes to
 * PipGuideHandler.
 */
using TMPro;
using UnityEngine;

namespace Display
{
    public class PipReferences : MonoBehaviour
    {
        [SerializeField] public Transform pipRotationOffset;
        [SerializeField] public Transform pipPositionOffset;
        [SerializeField] public TextMeshProUGUI pipTextField;
    }
}
