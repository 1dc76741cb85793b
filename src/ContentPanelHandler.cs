/*
 * Keeps at most one content panel open at a time. A panel is the set of GameObjects listed for a
 * ContentPanelType in activateableObjects, and it is identified by the enum's int value. Opening a
 * panel closes all others, highlights its left-panel button, enables its objects, clicks its menu
 * button at startIndex and pauses the video. Closing resumes any video and resets currentPanel to
 * -1. SetStartIndex moves a panel's starting menu entry and can jump its pedal sub-panel forward.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// One inspector entry: a panel type, the objects it shows, and the PanelMenuHandler whose button
/// at startIndex is pressed when the panel opens. disableMenuHandler stops EnablePanelObjects from
/// marking that button.
/// </summary>
[System.Serializable]
public class ContentPanelActivatableObjectArray
{
	public bool usePanelMenuHandlerForInitialMenuHandling = false;
	public bool disableMenuHandler;
	public ContentPanelType panelType;
	public PanelMenuHandler panelMenuHandler;
	public GameObject[] ObjectsToActivate;
}

public class ContentPanelHandler : ServicesAndManagers.SingletonMonoBehaviour<ContentPanelHandler>
{
    /// <summary>
    /// Int value of the open ContentPanelType, or -1 while no panel is open.
    /// </summary>
    int currentPanel = -1;

	public ContentPanelActivatableObjectArray[] activateableObjects;

    public LeftPanelHandler leftPanelHandler;

    public int CurrentPanel { get { return currentPanel; } }

    void Awake()
    {
        // Starts with every panel object hidden and currentPanel at -1.
        PanelDeactivateAll();
    }

	public void SetStartIndex(ContentPanelType panelType, int startIndex, bool invokePanelMenuButton = true)
	{
		// Every entry of the given type is updated, not just the first one.
		foreach (var panel in activateableObjects)
		{
			if (panel.panelType == panelType)
			{
				panel.panelMenuHandler.startIndex = startIndex;
				if (invokePanelMenuButton)
				{
					// Needs a non-empty object array whose first object has a
					// ContentPanelPedalsHandler, and it only moves forward. Example: with that
					// handler on sub-panel 0 and startIndex 2, button 2 is clicked; on sub-panel
					// 3, nothing happens.
					if(panel.ObjectsToActivate.First().GetComponent<ContentPanelPedalsHandler>().GetCurrentPanelIndex() < startIndex)
					{
						panel.panelMenuHandler.panelMenuButtons[panel.panelMenuHandler.startIndex].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
					}
				}
			}
		}
	}
    
    ContentPanelActivatableObjectArray FindPanelObjectArray(int panelType)
    {
        foreach (var panel in activateableObjects)
        {
            if ((int) panel.panelType == panelType)
            {
                QuavaVex.Services.ErrorInformer
                    .AddMessage("Enabling panel : " + panel.panelType + " " + (int) panel.panelType);

                return panel;
            }
        }

        return null;
    }

    /// <summary>
    /// Expects a non-null entry. PanelActivate passes its lookup result in unchecked, so the type
    /// needs an entry. Null and already active objects are skipped, and the menu button is marked
    /// once for each object turned on.
    /// </summary>
    void EnablePanelObjects(ContentPanelActivatableObjectArray panelObjects, int panelType)
    {
        foreach (var obj in panelObjects.ObjectsToActivate)
        {
            if (obj == null)
            {
                continue;
            }

            if (obj.activeSelf)
            {
                continue;
            }
            
            obj.SetActive(true);
            if(!panelObjects.disableMenuHandler)
				panelObjects.panelMenuHandler.SetPanelMenuButtonActive(panelObjects.panelMenuHandler.startIndex);
        }
    }

    public void PanelActivate(int panelType)
    {
        QuavaVex.Services.ErrorInformer.AddMessage("Panel activate: " + panelType);

        // Reopening the panel that is already current does nothing.
        if(currentPanel != panelType)
        {
            PanelDeactivateAll();
            leftPanelHandler.ButtonStateToggleSingleButtonWithPanelType((ContentPanelType)panelType);
            var panelObjs = FindPanelObjectArray(panelType);
            EnablePanelObjects(panelObjs, panelType);
            foreach (var panel in activateableObjects)
            {
                if ((int) panel.panelType == panelType)
                {
                    // Clicking the start button runs its onClick listeners as if the user had
                    // picked that menu entry.
                    panel.panelMenuHandler.panelMenuButtons[panel.panelMenuHandler.startIndex]
                        .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                }
            }
            // The pause comes last because PanelDeactivateAll above resumes the video.
            VideoPlayerUtil.instance.VideoPause(true);
            currentPanel = panelType;
        }
    }


	public void PanelActivateWithEnum(ContentPanelType panelType){ PanelActivate((int)panelType);}
	

	public void PanelDeactivate(int panelType)
    {
        foreach (ContentPanelActivatableObjectArray panel in activateableObjects)
        {
            if ((int) panel.panelType == panelType)
            {
                foreach (GameObject obj in panel.ObjectsToActivate)
                {
                    if (obj == null)
                    {
                        continue;
                    }
                    if (obj.activeSelf)
                    {
                        obj.SetActive(false);
                    }
                }
            }
        }
        
        // The video resumes and the current index clears only when the closed panel was the open
        // one.
        if (currentPanel == panelType)
        {
            if (VideoPlayerUtil.instance != null)
            {
                VideoPlayerUtil.instance.VideoPlay();
            }
            currentPanel = -1;
        }
    }
    
	public void PanelDeactivateWithEnum(ContentPanelType panelType){ PanelDeactivate((int)panelType);}

    public void PanelDeactivateAll()
    {
        foreach (ContentPanelActivatableObjectArray panel in activateableObjects)
        {
            foreach (GameObject obj in panel.ObjectsToActivate)
            {
                if (obj == null)
                {
                    continue;
                }
                if (obj.activeSelf)
                {
                    obj.SetActive(false);
                }
            }
        }
        if (VideoPlayerUtil.instance != null)
        {
            VideoPlayerUtil.instance.VideoPlay();
        }
        currentPanel = -1;
    }
    
    /// <summary>
    /// ButtonBox, MotionRig and None have no panel and map to NONE; values outside the listed cases
    /// throw.
    /// </summary>
    public ContentPanelType SimDeviceToContentPanelType(QuavaVex.SimSportsDevices.SimDeviceType type)
    {
        switch (type)
        {
            case QuavaVex.SimSportsDevices.SimDeviceType.Wheelbase:
                return ContentPanelType.DEVICEWHEELBASE;
            case QuavaVex.SimSportsDevices.SimDeviceType.Pedal:
                return ContentPanelType.DEVICEPEDAL;
            case QuavaVex.SimSportsDevices.SimDeviceType.GearShifter:
                return ContentPanelType.GEARSHIFTER;
            case QuavaVex.SimSportsDevices.SimDeviceType.Handbrake:
                return ContentPanelType.HANDBRAKE;
            case QuavaVex.SimSportsDevices.SimDeviceType.SteeringWheel:
                return ContentPanelType.DEVICESTEERINGWHEEL;
            case QuavaVex.SimSportsDevices.SimDeviceType.Display:
                return ContentPanelType.DISPLAY;
            case QuavaVex.SimSportsDevices.SimDeviceType.ButtonBox:
            case QuavaVex.SimSportsDevices.SimDeviceType.MotionRig:
            case QuavaVex.SimSportsDevices.SimDeviceType.None:
                return ContentPanelType.NONE;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }
}
