/*
 * Shows one sub-panel from panels at a time, tracked by _currentPanelIndex, and reports panel and
 * sub-panel enable and disable to an IMasterMediator found on masterMediatorObject. When the
 * object itself is switched back on, it can hide and show configured objects and move the pedal
 * model to its base transform. ItemsToSetActive picks a companion object for each selected index,
 * and ContentPanelHandler reads GetCurrentPanelIndex to decide whether to jump ahead.
 */
using System.Collections.Generic;
using Mediators;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.UI;

public class ContentPanelPedalsHandler : MonoBehaviour
{
    public ModelHandlerPedals modelHandlerPedals;
    public GameObject[] objectsToDisableOnEnable;
    public GameObject[] objectsToEnableOnEnable;
    public bool useDisableOnEnable = true;
    public bool useEnableOnEnable = true;
    public GameObject[] panels;

    public List<SerializableKeyValuePair<List<int>, GameObject>> ItemsToSetActive;

    /// <summary>
    /// Set in OnDisable. It is true when this object itself was switched off, and false when only a
    /// parent was, because activeSelf stays true in that case. OnEnable runs its reset only when it
    /// is true.
    /// </summary>
    private bool enableStateChangedDirectly;
    /// <summary>
    /// Starts at 0, so panels needs at least one entry before OnEnable or OnDisable run with a
    /// mediator.
    /// </summary>
    private int _currentPanelIndex;

    public IMasterMediator masterMediator;
    public GameObject masterMediatorObject;
    public bool isPedals;

    #region Public Methods

    public int GetCurrentPanelIndex() { return _currentPanelIndex; }

    #endregion

    #region Private Methods

    private void OnEnable()
    {
        if (enableStateChangedDirectly)
        {
            if (useDisableOnEnable)
            {
                foreach (var obj in objectsToDisableOnEnable)
                {
                    if (obj != null)
                    {
                        obj.SetActive(false);
                    }
                }
            }

            if (useEnableOnEnable)
            {
                foreach (var obj in objectsToEnableOnEnable)
                {
                    if (obj != null)
                    {
                        obj.SetActive(true);
                    }
                }
            }
            
            if (isPedals)
            {
                modelHandlerPedals.MoveToBaseTransform();
            }
        }

        // The mediator is looked up lazily. If none is found, the calls are skipped and the lookup
        // is retried on the next enable.
        if (masterMediator == null)
            TryGetMediatorInterface();

        if (masterMediator != null)
        {
            // The panel-level notice goes before the sub-panel notice; OnDisable sends them in
            // reverse order.
            masterMediator.OnPanelEnable();
            masterMediator.OnSubPanelEnable(panels[_currentPanelIndex]);
        }
    }

    private bool TryGetMediatorInterface()
    {
        if (masterMediatorObject == null)
            return false;

        Component component = masterMediatorObject.GetComponent(typeof(IMasterMediator));

        if (component != null)
        {
            if (component is IMasterMediator mediator)
            {
                this.masterMediator = mediator;
                return true;
            }
        }

        return false;
    }

    private void OnDisable()
    {
        enableStateChangedDirectly = !gameObject.activeSelf;
        masterMediator?.OnSubPanelDisable(panels[_currentPanelIndex]);
        masterMediator?.OnPanelDisable();
    }

    public void SelectPanel(int index)
    {
        foreach (var panel in panels)
        {
            if (panel == null)
            {
                continue;
            }

            panel.SetActive(false);
        }

        // The old sub-panel is reported as disabled before the new one is enabled, even when both
        // indices match; index must lie within panels.
        masterMediator?.OnSubPanelDisable(panels[_currentPanelIndex]);
        panels[index].SetActive(true);
        masterMediator?.OnSubPanelEnable(panels[index]);

        _currentPanelIndex = index;

        SetRelevantGameobject(index);
    }

    /// <summary>
    /// Shows the object of the first entry listing the index; the objects of all other entries are
    /// switched off.
    /// </summary>
    private void SetRelevantGameobject(int index)
    {
        GameObject selected = null;
        foreach (var item in ItemsToSetActive)
        {
            if (selected == null && item.Key.Contains(index))
            {
                selected = item.Val;
                continue;
            }

            item.Val.SetActive(false);
        }

        // Activated after the loop so that an object also listed in a later entry still ends up
        // on. Example: entries [0,1]→A and [1,2]→B with index 1 show A and hide B.
        if (selected != null)
        {
            selected.SetActive(true);
        }
    }
    
    public void ReenableCurrentPanel()
    {
        // Switching the current sub-panel off and on again reruns its OnDisable and OnEnable. This
        // is skipped when the sub-panel is not active in the hierarchy.
        if (panels[_currentPanelIndex].activeInHierarchy)
        {
            panels[_currentPanelIndex].SetActive(false);
            panels[_currentPanelIndex].SetActive(true);
        }
    }

    public GameObject GetCurrentPanel()
    {
        return panels[_currentPanelIndex];
    }
    #endregion
}
