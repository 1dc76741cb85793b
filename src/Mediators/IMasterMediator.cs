using UnityEngine;

namespace Mediators
{
    /// <summary>
    /// A device page's master mediator: told by its content panel when the page and its sub-panels
    /// are shown or hidden.
    /// </summary>
    public interface IMasterMediator
    {
        void OnPanelEnable();
        void OnPanelDisable();
        void OnSubPanelEnable(GameObject subPanel);
        void OnSubPanelDisable(GameObject subPanel);
    }
}
