/*
 * On every enable, the panel hides each active sub-menu in subMenus and then shows defaultSubMenu,
 * so the default stays visible even if it is also listed.
 */
using UnityEngine;

public class DevicePanelHandler : MonoBehaviour
{
    public GameObject defaultSubMenu;
    public GameObject[] subMenus;

    void OnEnable()
    {
        DeactivateAllSubMenus();
        ActivateDefaultSubMenu();
    }
    
    public void ActivateDefaultSubMenu()
    {
        defaultSubMenu.SetActive(true);
    }
    
    public void DeactivateAllSubMenus()
    {
        foreach (GameObject panel in subMenus)
        {
            if (panel.activeSelf)
            {
                panel.SetActive(false);
            }
        }
    }
}
