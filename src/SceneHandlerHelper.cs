/*
 * Switches between UI panels grouped under content panels. Selecting a panel type activates its
 * panel object and its group's content panel, deactivates every other panel object and other
 * groups' content panels, records the choice statically and notifies registered listeners. The
 * static helpers go through the singleton instance.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using ServicesAndManagers;
using UnityEngine;

public class SceneHandlerHelper : SingletonMonoBehaviour<SceneHandlerHelper>
{
    [SerializeField] private List<SceneHandlerPanelAssociation> PanelAssociations;
    
    List<Action<PanelTypes>> panelChangedActions = new List<Action<PanelTypes>>();
    public static PanelTypes currentPanel;
    
    public GameObject SetPanelStateOn(PanelTypes panelType)
    {
        GameObject retPanel = null;
        ContentPanelType currentContentPanelType = ContentPanelType.NONE;
        
        foreach (var association in PanelAssociations)
        {
            foreach (var panelAssociation in association.associations)
            {
                // Every matching entry is activated, and the last match becomes the return value;
                // with no match, null is returned and all panel objects end up off.
                if (panelAssociation.panelType.Equals(panelType))
                {
                    currentContentPanelType = association.contentPanelType;
                    panelAssociation.panelObject.SetActive(true);
                    if (association.contentPanel != null)
                    {
                        association.contentPanel.SetActive(true);
                    }
                    retPanel = panelAssociation.panelObject;
                    // Skips the deactivation below for the matched panel.
                    continue;
                }
                
                panelAssociation.panelObject.SetActive(false);
            }

            // The comparison uses the type found so far, so groups before the matching one are
            // checked against NONE. For example, if panel B sits in the second group, the first
            // group's content panel turns off unless its type is NONE.
            if (!association.contentPanelType.Equals(currentContentPanelType) && association.contentPanel != null)
            {
                association.contentPanel.SetActive(false);
            }
        }

        currentPanel = panelType;
        // Listeners run after the panel states and currentPanel are set.
        panelChangedActions.TryRunActionListWithT(panelType);

        return retPanel;
    }
    
    public static void ChangePanel(PanelTypes panelTypes)
    {
        Instance.SetPanelStateOn(panelTypes);
    }

    public static void AddPanelChangedAction(Action<PanelTypes> action)
    {
        Instance.panelChangedActions.Add(action);
    }
}

[Serializable]
public class SceneHandlerPanelAssociation
{
    [SerializeField] public ContentPanelType contentPanelType;
    [SerializeField] public GameObject contentPanel;
    [SerializeField] public List<SceneHandlerPanelAssociationType> associations;
}

[Serializable]
public class SceneHandlerPanelAssociationType
{
    [SerializeField] public PanelTypes panelType;
    [SerializeField] public GameObject panelObject;
}
