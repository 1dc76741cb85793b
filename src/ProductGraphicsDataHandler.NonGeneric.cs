/*
 * Holds device attributes and sprites set in the inspector and applies them to the Image lists
 * handed over by SetImageLists. UpdateGraphicsToFitHandler takes one of two paths. A pedal with
 * Use3DModel shows ModelObject3D, hides the device and LED images, and sets only the background
 * and logos. Every other case sets the device and LED sprites according to the expansion state,
 * then the logos and background. The lists start empty, so nothing visible changes until
 * SetImageLists has run.
 */
using System.Collections.Generic;
using QuavaVex.SimSportsDevices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple class designed to consolidate all of the objects the images etc in a single set of code 
/// that can be edited and iterated fairly easily
/// </summary>
[System.Serializable]
public class ProductGraphicsDataHandler {
    public SimDeviceType deviceType;
    public SimDeviceClass deviceClass;
    public SimDeviceManufacturer deviceManufacturer;
    public SimDeviceWheelType deviceWheelType;
    public bool deviceVariant;
    public bool Use3DModel;
    public bool useLogo;
    public GameObject ModelObject3D;
    public Sprite sprite, spriteWithExpansion;

    public Sprite LEDSprite, LEDSpriteWithExpansion;
    public Sprite background;
    public Sprite logo;
    public Sprite logoBottom;

    /// <summary>
    /// Empty defaults mean an update before SetImageLists does nothing instead of throwing.
    /// </summary>
    private List<Image> deviceImages = new List<Image>();
    private List<Image> deviceLEDImages = new List<Image>();
    private List<Image> backgroundImages = new List<Image>();
    private List<Image> logoImages = new List<Image>();
    private List<Image> logoBottomImages = new List<Image>();
    /// <summary>
    /// Chooses between the plain and the WithExpansion sprite variants; it is only set through
    /// SetExpansionState.
    /// </summary>
    private bool expansionEnabled;

    public void UpdateGraphicsToFitHandler() {

        // Skips all image and model changes while the application is shutting down.
        if (ApplicationQuitManager.IsQuitting) {
            return;
        }
        
        if (deviceType == SimDeviceType.Pedal) {

            // A 3D request without a model logs an error and leaves every image and the model
            // untouched.
            if (ModelObject3D == null && Use3DModel) {
                Debug.LogError(
                    "3D model is null in ProductGraphicsDataHandler while trying to use a 3D Model. This is not allowed.");
                return;
            }

            // For pedals, model visibility follows Use3DModel. A pedal without it hides the model
            // and then continues into the 2D path below. Other device types never touch the model.
            Set3DModelState(Use3DModel);

            if (Use3DModel) {

                //disable what we don't need for 3D page
                DisableImageList(deviceImages);
                DisableImageList(deviceLEDImages);
                
                // activate the background
                SetSpriteInImageList(backgroundImages, background);

                if (useLogo) {
                    SetSpriteInImageList(logoImages, logo); 
                    SetSpriteInImageList(logoBottomImages, logoBottom);
                }
                else {
                    DisableImageList(logoBottomImages);
                    DisableImageList(logoImages);
                }
                
                
                return;
            }
        }
        
        //Step 1 : Update individual sprites
        if (expansionEnabled) {
            SetSpriteInImageList(deviceImages, spriteWithExpansion);
            SetSpriteInImageList(deviceLEDImages, LEDSpriteWithExpansion);
        }
        else {
            SetSpriteInImageList(deviceImages, sprite);
            SetSpriteInImageList(deviceLEDImages, LEDSprite);
        }
        

        // With useLogo false, both logo lists are hidden rather than cleared.
        if (useLogo) {
            SetSpriteInImageList(logoImages, logo);
            SetSpriteInImageList(logoBottomImages, logoBottom);
        }
        else {
            DisableImageList(logoBottomImages);
            DisableImageList(logoImages);
        }
        SetSpriteInImageList(backgroundImages, background);
    }

    /// <summary>
    /// Each non-null image is activated and given spr, even when spr is null. Null entries are
    /// logged and skipped.
    /// </summary>
    private void SetSpriteInImageList(List<Image> images, Sprite spr) {
        foreach (Image image in images) {
            if (image == null) {
                Debug.LogError("Image or sprite is null in ProductGraphicsDataHandler. This is not allowed.");
            }
            else {
                image.gameObject.SetActive(true);
                image.sprite = spr;
            }
        }
        
    }
    
    /// <summary>
    /// Null entries are skipped here without logging.
    /// </summary>
    private void DisableImageList(List<Image> images) {
        foreach (Image image in images) {
            if (image != null)
                image.gameObject.SetActive(false);
        }
    }
    private void Set3DModelState(bool state) {
        if(ModelObject3D != null)
            ModelObject3D.SetActive(state);
        RTT3DCameraUtil.instance.HandleRender1Frame();
    }

    /// <summary>
    /// The lists are kept by reference, so later changes the caller makes to them are seen by the
    /// next update.
    /// </summary>
    public void SetImageLists(List<Image> deviceImg, List<Image> deviceImgLED, List<Image> backgroundImg,
        List<Image> logoImg, List<Image> logoBottomImg) {
        deviceImages = deviceImg;
        deviceLEDImages = deviceImgLED;
        backgroundImages = backgroundImg;
        logoImages = logoImg;
        logoBottomImages = logoBottomImg;
    }

    /// <summary>
    /// Doesn't refresh the images; call UpdateGraphicsToFitHandler afterwards.
    /// </summary>
    public void SetDeviceType(SimDeviceType type) {
        deviceType = type;
    }

    /// <summary>
    /// Passing updateGraphics false lets a caller change several settings and update only once.
    /// </summary>
    public void SetExpansionState(bool state, bool updateGraphics = true) {
        expansionEnabled = state;
        if(updateGraphics)
            UpdateGraphicsToFitHandler();
    }
}
