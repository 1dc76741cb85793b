/*
 * Holds one device type's displayed images, shared with every graphics handler of that type.
 * ClearAllGraphics hides the product, LED and both logo lists but leaves the backgrounds active.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;

[Serializable]
public class ProductGraphicsImageTargets
{
    public List<Image>   productImages;
    public List<Image>   ProductLEDImages;
    public List<Image>   productBackgroundImages;
    public List<Image>   productLogoImages;
    public List<Image>   productLogoBottomImages;

    public void ClearAllGraphics()
    {
        DisableImageList(productImages);
        DisableImageList(this.ProductLEDImages);
        DisableImageList(productLogoImages);
        DisableImageList(productLogoBottomImages);
    }

    /// <summary>
    /// Unlike the handler's version there is no null check here, so every list and every element
    /// must be assigned.
    /// </summary>
    private void DisableImageList(List<Image> images)
    {
        foreach(Image image in images)
        {
            image.gameObject.SetActive(false);
        }
    }
}
