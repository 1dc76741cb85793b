/*
 * Makes the listed dropdown menus mutually exclusive by closing all the others whenever one opens.
 * It subscribes to each handler's DropDownClicked event on enable and unsubscribes on disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupDropDownMenuHandler : MonoBehaviour
{
    [SerializeField]
    private List<DropDownMenuHandler> dropDownMenuHandlerList;

    private void OnEnable () 
    {
        foreach (var handler in dropDownMenuHandlerList)
        {
            handler.DropDownClicked += DropDownMenuHandlerOnDropDownClicked;
        }
    }
    
    private void OnDisable () 
    {
        foreach (var handler in dropDownMenuHandlerList)
        {
            handler.DropDownClicked -= DropDownMenuHandlerOnDropDownClicked;
        }
    }

    private void DropDownMenuHandlerOnDropDownClicked(bool state, GameObject gameobject)
    {
        if (state)
        {
            foreach (var handler in dropDownMenuHandlerList)
            {
                // Matches on the sender's GameObject from the event. Closing the others raises
                // their DropDownClicked with false, which this method ignores, so the calls don't
                // cascade.
                if (handler.gameObject != gameobject)
                {
                    handler.DropDownSelectorStateSet(false);
                }
            }
        }
    }
}
