using System.Collections.Generic;
using UnityEngine;

namespace Mediators.Handlers.Shifter
{
    /// <summary>
    /// The shifter graphic of one input mode: shows the gear object of the engaged gear (the list
    /// is in ShifterGearLevels order) and hides the others; Neutral shows none.
    /// </summary>
    public class ShifterHandler : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> gearObjects = new List<GameObject>();

        public void SetGearState(ShifterGearLevels gearLevel)
        {
            for (int i = 0; i < gearObjects.Count; i++)
            {
                gearObjects[i].SetActive(i == (int)gearLevel);
            }
        }
    }
}
