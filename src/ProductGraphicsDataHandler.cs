/*
 * Holds one editor-configured graphics choice for a device: the class, manufacturer and specific
 * identifier it is meant for, plus the sprites, logos and optional 3D model to show. The panel
 * first passes in the shared image lists and device type through SetImageLists and SetDeviceType.
 * Once a handler wins selection, the panel sets its expansion state and calls
 * UpdateGraphicsToFitHandler, which pushes its sprites into those lists. Every handler of a type
 * writes to the same Image objects, so the display shows the handler updated last.
 */
using System.Collections.Generic;
using QuavaVex;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using UI.ProductGraphics.DeviceIdentifiers;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ProductGraphicsDataHandler<T> where T : ProductGraphicsDeviceIdentifier
{
#region Data

public SimDeviceType                   deviceType;

public SimDeviceClass                  deviceClass;
public SimDeviceManufacturer           deviceManufacturer;

public T                               deviceSpecificIdentifier;

public bool                            Use3DModel;
public bool                            useLogo;

public GameObject                      ModelObject3D;

public Sprite                          sprite;
public Sprite                          spriteWithExpansion;
public Sprite                          LEDSprite;
public Sprite                          LEDSpriteWithExpansion;
public Sprite                          background;
public Sprite                          logo;
public Sprite                          logoBottom;

#endregion

#region Graphics

/// <summary>
/// These stay empty until SetImageLists replaces them with the panel's lists, so an update before
/// setup changes no images.
/// </summary>
private List<Image>                    deviceImages                                    = new List<Image>();
private List<Image>                    deviceLEDImages                                 = new List<Image>();

private List<Image>                    backgroundImages                                = new List<Image>();

private List<Image>                    logoImages                                      = new List<Image>();
private List<Image>                    logoBottomImages                                = new List<Image>();

private bool                           expansionEnabled;

/// <summary>
/// Does nothing while the application is quitting. A pedal set to Use3DModel shows its model, hides
/// the device and LED images, and still fills the background and logos. A pedal without a 3D model
/// has the model hidden and then takes the sprite path. Other types skip straight to that path,
/// which picks sprite or spriteWithExpansion (and the matching LED sprite) from expansionEnabled.
/// </summary>
public void UpdateGraphicsToFitHandler()
{
    if(ApplicationQuitManager.IsQuitting) return;

    if(deviceType == SimDeviceType.Pedal)
    {
        if(ModelObject3D == null && Use3DModel)
        {
            ErrorInformer.AddErrorWithTrace("3D model is null in ProductGraphicsDataHandler while trying to use a 3D Model. This is not allowed.");
            return;
        }

        Set3DModelState(Use3DModel);

        if(Use3DModel)
        {
            DisableImageList(deviceImages);
            DisableImageList(deviceLEDImages);
            SetSpriteInImageList(backgroundImages, background);

            if(useLogo)
            {
                SetSpriteInImageList(logoImages, logo);
                SetSpriteInImageList(logoBottomImages, logoBottom);
            }
            else
            {
                DisableImageList(logoBottomImages);
                DisableImageList(logoImages);
            }
            
            return;
        }
    }

    if(expansionEnabled)
    {
        SetSpriteInImageList(deviceImages, spriteWithExpansion);
        SetSpriteInImageList(deviceLEDImages, LEDSpriteWithExpansion);
    }
    else
    {
        SetSpriteInImageList(deviceImages, sprite);
        SetSpriteInImageList(deviceLEDImages, LEDSprite);
    }

    if(useLogo)
    {
        SetSpriteInImageList(logoImages, logo);
        SetSpriteInImageList(logoBottomImages, logoBottom);
    }
    else
    {
        DisableImageList(logoBottomImages);
        DisableImageList(logoImages);
    }

    SetSpriteInImageList(backgroundImages, background);
}

/// <summary>
/// Null entries are reported and skipped. Every other image is activated and given spr as it is, so
/// a null sprite still leaves an active image with no sprite.
/// </summary>
private void SetSpriteInImageList(List<Image> images, Sprite spr)
{
    foreach(Image image in images)
    {
        if(image == null)
        {
            ErrorInformer.AddErrorWithTrace("Image or sprite is null in ProductGraphicsDataHandler. This is not allowed.");
            continue;
        }

        image.gameObject.SetActive(true);
        image.sprite = spr;
    }
}

private void DisableImageList(List<Image> images)
{
    foreach(Image image in images)
    {
        if(image == null) continue;
        image.gameObject.SetActive(false);
    }
}

/// <summary>
/// A pedal redraw always calls RTT3DCameraUtil.instance.HandleRender1Frame after setting the model
/// state, even when the model is null.
/// </summary>
private void Set3DModelState(bool state)
{
    if(ModelObject3D != null)
    {
        ModelObject3D.SetActive(state);
    }
    
    RTT3DCameraUtil.instance.HandleRender1Frame();
}
#endregion


#region Setup

public void SetImageLists(List<Image> deviceImg, List<Image> deviceImgLED ,List<Image> backgroundImg, List<Image> logoImg, List<Image> logoBottomImg)
{
    deviceImages                                = deviceImg;
    deviceLEDImages                             = deviceImgLED;
    backgroundImages                            = backgroundImg;
    logoImages                                  = logoImg;
    logoBottomImages                            = logoBottomImg;
}

public void SetDeviceType(SimDeviceType type)
{
    deviceType = type;
}

#endregion

/// <summary>
/// With updateGraphics true the handler redraws at once. The panel passes false and triggers the
/// redraw itself afterwards.
/// </summary>
public void SetExpansionState(bool state, bool updateGraphics = true)
{
    expansionEnabled = state;

    if(updateGraphics)
    {
        UpdateGraphicsToFitHandler();
    }
}
}
