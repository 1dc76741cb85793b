using System;
using UnityEngine;

namespace Mediators
{
    /// <summary>
    /// A sub-panel of a master mediator: a serialized plain class the master initialises and
    /// tells when its panel is shown or hidden.
    /// </summary>
    [Serializable]
    public abstract class SubPanelMediatorBase
    {
        public GameObject subPanel;

        public abstract void Init();

        public virtual void OnSubPanelEnable() { }

        public abstract void OnSubPanelDisable();

        public abstract void GetSavedSettings();
    }
}
