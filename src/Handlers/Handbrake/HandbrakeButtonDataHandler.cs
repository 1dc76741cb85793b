using System;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using UnityEngine;

namespace Handlers.Handbrake
{
    /// <summary>
    /// Shows whether the handbrake button is pressed while the handbrake is in button mode.
    /// </summary>
    [Serializable]
    public class HandbrakeButtonDataHandler
    {
        [SerializeField]
        private GameObject pressedIndicator;

        public void SetInputData(HandbrakeInputHolder inputHolder)
        {
            pressedIndicator.SetActive(inputHolder.button != 0);
        }
    }
}
