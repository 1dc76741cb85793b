/*
 * Lays out a ring of numbered pip markers between a start and an end angle, rotating a center
 * point to the start angle and spawning one prefab per pip as a child. OnEnable does a full
 * rebuild: it rotates the center point, destroys all children, recomputes the spacing, then
 * spawns. After that, the public spawnPips flag works as a rebuild request. The two setters raise
 * it, Update rebuilds once, and SpawnPips clears it. OnValidate only refreshes the rotation and
 * spacing, so inspector edits take visual effect at the next rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Display
{
    public class PipGuideHandler : MonoBehaviour
    {
        [SerializeField] private GameObject pipGuidePrefab;
        [SerializeField] private List<GameObject> listOfPips;

        [SerializeField] private Transform centerPointRectTransform;

        [SerializeField] private float startAlignmentPoint;
        [SerializeField] private float endAlignmentPoint;

        [SerializeField] private int amountOfPips;

        [SerializeField] private int subPipPerPip;

        public int SubPipPerPip => subPipPerPip;

        [SerializeField] private float pipIndicatorMaxValue;
        [SerializeField] private float pipIndicatorDivisionFactor = 1;
        [FormerlySerializedAs("testSpawnPips")] public bool spawnPips = false;
        public bool flipPipsText = false;
        private float distanceBetweenPips;
        private float pipDistance;

        private void OnEnable()
        {
            // The rotation and spacing are set before spawning because SpawnPips reads
            // distanceBetweenPips.
            OnValueChanged();
            CleanUp();
            CalculatePipPlacement();
            SpawnPips();
        }

        void Update()
        {
            // The flag stays true until SpawnPips resets it at its end, so a request causes
            // exactly one rebuild on the next frame.
            if (spawnPips)
            {
                CleanUp();
                CalculatePipPlacement();
                SpawnPips();
            }
        }

        void OnValidate()
        {
            OnValueChanged();
            CalculatePipPlacement();
        }

        void CleanUp()
        {
            // The loop runs childCount times and always destroys child 0. DestroyImmediate
            // detaches the child at once, so the next child moves to index 0. Every child is
            // removed, including any not tracked in listOfPips.
            for (int i = transform.childCount; i > 0; --i)
                DestroyImmediate(transform.GetChild(0).gameObject);

            listOfPips.Clear();
        }

        void OnValueChanged()
        {
            // Only the z angle is replaced with startAlignmentPoint, and x and y are kept, so the
            // center point turns within its plane.
            centerPointRectTransform.eulerAngles = new Vector3(
                centerPointRectTransform.eulerAngles.x,
                centerPointRectTransform.eulerAngles.y,
                startAlignmentPoint);
        }

        private void SpawnPips()
        {
            // The bound is inclusive, so amountOfPips + 1 pips are spawned and both ends of the
            // span get a marker.
            for (int i = 0; i <= amountOfPips; i++)
            {
                var pip = Instantiate(pipGuidePrefab, transform);
                listOfPips.Add(pip);

                var pipReferences = pip.GetComponent<PipReferences>();

                // When flipped, each pip turns 180° around y and its z angle is negated, which
                // mirrors the layout. Pip i sits at distanceBetweenPips * (amountOfPips - i). For
                // example, with start 120, end -120 and 8 pips, the spacing is 30, pip 0 is at 240
                // and pip 8 is at 0.
                if (flipPipsText)
                {
                    var eulerAngleTemp = pipReferences.pipRotationOffset.eulerAngles;
                    eulerAngleTemp = new Vector3(
                        eulerAngleTemp.x,
                        eulerAngleTemp.y + 180,
                        distanceBetweenPips * (amountOfPips - i) * -1);
                    pipReferences.pipRotationOffset.eulerAngles = eulerAngleTemp;
                }
                else
                {
                    var eulerAngleTemp = pipReferences.pipRotationOffset.eulerAngles;
                    eulerAngleTemp = new Vector3(
                        eulerAngleTemp.x,
                        eulerAngleTemp.y,
                        distanceBetweenPips * (amountOfPips - i));
                    pipReferences.pipRotationOffset.eulerAngles = eulerAngleTemp;
                }

                // The label's world z rotation is reset to 0 after the pip is rotated, so labels
                // stay upright.
                ArrangeTextInCircle(pipReferences.pipTextField.transform);

                if (subPipPerPip != 0)
                {
                    // Only every (subPipPerPip + 1)th pip keeps its label. For example, with
                    // subPipPerPip 1, 8 pips and max 240, pips 0, 2, 4, 6 and 8 show 0, 60, 120,
                    // 180 and 240, and the odd ones hide their text.
                    if (i % (subPipPerPip + 1) == 0)
                    {
                        pipReferences.pipTextField.text = Mathf
                            .Round(pipIndicatorMaxValue / amountOfPips * i / pipIndicatorDivisionFactor).ToString();
                    }
                    else
                    {
                        pipReferences.pipTextField.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Without sub-pips every pip is labelled, and the value is not rounded.
                    pipReferences.pipTextField.text =
                        (pipIndicatorMaxValue / amountOfPips * i / pipIndicatorDivisionFactor).ToString();
                }
            }

            spawnPips = false;
        }

        private void CalculatePipPlacement()
        {
            // The span is start minus end. The spacing is only recomputed when both the span and
            // the count are non-zero, otherwise the previous spacing is kept.
            pipDistance = (startAlignmentPoint - endAlignmentPoint);

            if (pipDistance != 0 && amountOfPips != 0)
            {
                distanceBetweenPips = (float)pipDistance / amountOfPips;
            }
        }

        private void ArrangeTextInCircle(Transform newText)
        {
            newText.eulerAngles = new Vector3(newText.transform.eulerAngles.x, newText.eulerAngles.y, 0);
        }

        private float DegreesToRadians(float degrees)
        {
            return degrees * 0.0174532924F;
        }

        public void SetMinAndMaxPipValue(float max)
        {
            // Only the maximum is stored. The raised flag makes the next Update rebuild all pips
            // with new labels.
            pipIndicatorMaxValue = max;
            spawnPips = true;
        }

        public void SetPipAmount(int pipAmount)
        {
            amountOfPips = pipAmount;
            // The new count takes effect on the next Update, when the spacing is recomputed and
            // the pips are respawned.
            spawnPips = true;
        }
    }
}
