/*
 * Builds dialog-style UI at runtime by instantiating frames and prefabs and configuring their
 * layout components. SpawnMasterFrame must run first: it creates a centered, padded vertical frame
 * and stores its RectTransform in masterTransform, the one piece of shared state. Every sub-frame
 * helper then parents a new frame to that master. The Add methods fill a given frame with buttons,
 * text, images, checkboxes, input fields and scroll views taken from the UIBuilderSerializedVars
 * singleton. Colors come from ColorStyleUtil by style name, and AddImage sizes images against the
 * master's width minus its padding.
 */
using System;
using System.Drawing;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;
using Rect = UnityEngine.Rect;

public class UIBuilder
{
    /// <summary>
    /// Root of the current build, set by SpawnMasterFrame. A later call to SpawnMasterFrame
    /// replaces it, so sub-frames attach to the most recent master.
    /// </summary>
    private RectTransform masterTransform;

    /// <summary>
    /// Creates the root frame at the given anchored position with the given width and zero height.
    /// The content size fitter, set to preferred vertical size, then grows the height to fit the
    /// children while the width stays fixed.
    /// </summary>
    public RectTransform SpawnMasterFrame(Transform parentTransform, int posX, int posY, int width, UIBuilderLayoutGroup layoutType = UIBuilderLayoutGroup.Vertical)
    {
        var frame = UIBuilderUtil.InstantiateNewFrame(parentTransform,layoutType);
        frame.SetPos(posX,posY);
        frame.SetSize(width,0);
        frame.SetContentSizeFitterState(true);
        // Padding of 24 on each side and spacing of 8 are set through a VerticalLayoutGroup cast,
        // so this setup relies on the frame carrying a vertical layout group, which the default
        // layoutType gives.
        var verticalLayoutGroup = frame.GetLayoutGroup() as VerticalLayoutGroup;
        verticalLayoutGroup.padding.left = 24;
        verticalLayoutGroup.padding.right = 24;
        verticalLayoutGroup.padding.top = 24;
        verticalLayoutGroup.padding.bottom = 24;
        verticalLayoutGroup.spacing = 8;
        frame.SetAnchor(UIBuilderAnchorX.Center,UIBuilderAnchorY.Center);
        frame.SetPivot(UIBuilderPivotX.Center,UIBuilderPivotY.Center);
        frame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained,ContentSizeFitter.FitMode.PreferredSize);
        masterTransform = frame.GetComponent<RectTransform>();
        return masterTransform;
    }

    /// <summary>
    /// Sub-frames are parented to masterTransform, so SpawnMasterFrame must have run. Height
    /// follows the preferred size of the content, while width is left unconstrained.
    /// </summary>
    public UIBuilderFrame SpawnSubFrame(UIBuilderLayoutGroup layoutType = UIBuilderLayoutGroup.None,string name = "SubFrame")
    {
        var frame = UIBuilderUtil.InstantiateNewFrame(masterTransform,layoutType);
        frame.gameObject.name = name; 
        frame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained,ContentSizeFitter.FitMode.PreferredSize);
        return frame;
    }

    /// <summary>
    /// Adds a scroll view to the given frame and fixes its height through both preferred and
    /// minimum height, so the parent layout keeps it at that height. It then builds a vertical
    /// frame inside the scroll content. Returns the inner frame for adding items and the ScrollRect
    /// for scroll control.
    /// </summary>
    public (UIBuilderFrame, ScrollRect) AddScrollFrame(UIBuilderFrame frame, int height)
    {
        GameObject scrollObject = frame.AddPrefabToFrame(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.prefabScrollView);
        ScrollRect rect = scrollObject.GetComponent<ScrollRect>();
        LayoutElement layout = scrollObject.GetComponent<LayoutElement>();
        layout.preferredHeight = height;
        layout.minHeight = height;
        UIBuilderFrame scrollFrame = UIBuilderUtil.InstantiateNewFrame(rect.content, UIBuilderLayoutGroup.Vertical);
        // Insets the inner frame by 8 at top, 16 at right, 8 at bottom and 0 at left within the
        // content area.
        scrollFrame.SetStretchOffset(8,16,8,0);
        scrollFrame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained,ContentSizeFitter.FitMode.PreferredSize);
        var layOut = (VerticalLayoutGroup)scrollFrame.GetLayoutGroup();
        layOut.childAlignment = TextAnchor.UpperCenter;
        layOut.spacing = 8;
        return (scrollFrame,rect);
    }

    public Button AddButtonActive(UIBuilderFrame frame, string buttonString)
    {
        return AddButton(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.PrefabButtonActive,frame,buttonString);
    }
    
    public Button AddButtonText(UIBuilderFrame frame, string buttonString)
    {
        return AddButton(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.PrefabButtonText, frame, buttonString); 
    }

    private Button AddButton(GameObject buttonPrefab, UIBuilderFrame frame, string buttonString)
    {
        var obj = frame.AddPrefabToFrame(buttonPrefab);
        // The localization event on the button prefab is switched off, and the caller's string is
        // written straight into the button text.
        obj.GetComponent<ButtonSerializedValues>().buttonLocalizationEvent.enabled = false;
        obj.GetComponent<ButtonSerializedValues>().buttonText.text = buttonString;
        // Forcing an immediate rebuild makes the frame's layout reflect the new button at once
        // instead of at the next layout pass.
        UIBuilderFrameRebuilderUtil.RebuildFrame(frame);
        return obj.GetComponent<Button>();
    }

    /// <summary>
    /// The frame must use a horizontal layout group, because its layout group is cast to
    /// HorizontalLayoutGroup below.
    /// </summary>
    public ToggleButtonHandler AddCheckBox(UIBuilderFrame frame, LocalizedString textOn, LocalizedString textOff, bool textLeft)
    {
        var cheBox = frame.AddPrefabToFrame(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.prefabCheckbox);
        var comp = cheBox.GetComponent<ToggleButtonHandler>();
        // autoInit is turned off, and Init is called explicitly only after the texts, localized
        // strings and side are set below.
        comp.autoInit = false;
        comp.textOn.text = textOn.GetLocalizedString();
        comp.textOnLeft.text = textOn.GetLocalizedString();
        comp.textOff.text = textOn.GetLocalizedString();
        comp.textOffLeft.text = textOn.GetLocalizedString();
        comp.textOnStringLocalized = textOn;
        comp.textOffStringLocalized = textOff;
        comp.textLeftSide = textLeft;
        var rect = comp.gameObject.GetComponent<RectTransform>();

        var layout = (HorizontalLayoutGroup) frame.GetLayoutGroup();
        // With the label on the left, the frame's children align to the upper right; otherwise
        // they align to the upper left.
        if (textLeft)
        {
            layout.childAlignment = TextAnchor.UpperRight;
        }
        else
        {
            layout.childAlignment = TextAnchor.UpperLeft;
        }
        comp.Init();
        // The frame's minimum size is taken from the checkbox rect after Init, rounded to whole
        // pixels, so the frame does not lay out smaller than the checkbox.
        frame.SetMinSize(Mathf.RoundToInt(rect.rect.width),Mathf.RoundToInt(rect.rect.height));
        return comp;
    }

    public TextMeshProUGUI AddText(UIBuilderFrame frame, string textString, TextBaseType textType, ColorStyleNames colorStyle = ColorStyleNames.TEXTNORMAL)
    {
        // The prefab is looked up by textType in UIBuilderSerializedVars and instantiated under
        // the frame, and the text color is resolved from the style name.
        var obj = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.GetTextPrefab(textType), frame.transform).GetComponent<TextMeshProUGUI>();
        obj.text = textString;
        obj.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(colorStyle);
        return obj;
    }

    public TextMeshProUGUI AddTitle(UIBuilderFrame frame, string titleString, TextTitleType titleType,
        ColorStyleNames colorStyle = ColorStyleNames.TEXTNORMAL)
    {
        // Same flow as AddText, with the prefab chosen by title type.
        var obj = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.GetTitlePrefab(titleType), frame.transform).GetComponent<TextMeshProUGUI>();
        obj.text = titleString;
        obj.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(colorStyle);
        return obj;
    }

    public Image AddImage(UIBuilderFrame frame, Sprite sprite, int minWidth = 0, bool ignoreLayout = false)
    {
        GameObject imageObj = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.PrefabImage, frame.transform);
        Image image = imageObj.GetComponent<Image>();
        image.sprite = sprite;
        // A minWidth of zero or less means fit automatically: the width is the sprite texture
        // width, capped at the master frame width minus its left and right padding. Example: a
        // master 600 wide with padding 24 and 24 gives 552, so a 1000-pixel texture is shown 552
        // wide and a 300-pixel one stays 300.
        if (minWidth <= 0)
        {
            int maxSize = (int) masterTransform.sizeDelta.x;
            maxSize -= masterTransform.GetComponent<LayoutGroup>().padding.left;
            maxSize -= masterTransform.GetComponent<LayoutGroup>().padding.right;
            if (sprite.texture.width > maxSize)
            {
                minWidth = maxSize;
            }
            else
            {
                minWidth = sprite.texture.width;
            }
        }

        // Height follows the texture aspect ratio and is truncated to an integer. A 1000 by 500
        // texture at width 552 gives ratio 2 and height 276.
        var ratio = (float)sprite.texture.width / (float)sprite.texture.height;
        var ratioHeight = (int)(minWidth / ratio);
        
        // Minimum and preferred sizes are both set to the computed values, so layout groups hold
        // the image at exactly this size.
        var layout = imageObj.GetComponent<LayoutElement>();
        layout.minHeight = ratioHeight;
        layout.minWidth = minWidth;
        layout.preferredHeight = ratioHeight;
        layout.preferredWidth = minWidth;
        layout.ignoreLayout = ignoreLayout;

        imageObj.GetComponent<RectTransform>().sizeDelta = new Vector2(minWidth, ratioHeight);
        // A content size fitter is added only when the image takes part in layout; an image that
        // ignores layout keeps the sizeDelta set above.
        if (!ignoreLayout)
        {
            var fitter = imageObj.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        return image;
    }

    public TMP_InputField AddInputField(UIBuilderFrame frame, string defaultInput = "")
    {
        var input = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.prefabInputField, frame.transform).GetComponent<TMP_InputField>();
        input.text = defaultInput;
        return input;
    }

    /// <summary>
    /// Builds a frame that stretches over the whole master and ignores its layout, with a sliced
    /// border sprite tinted by the style color.
    /// </summary>
    public UIBuilderFrame AddBorderFrame(ColorStyleNames borderColor = ColorStyleNames.BACKGROUND, Sprite borderSprite = null)
    {
        var border = SpawnSubFrame(UIBuilderLayoutGroup.None, "SubFrame"); 
        border.SetFullStretch();
        var image = border.gameObject.GetComponent<Image>();
        // The frame prefab may already carry an Image, so one is added only when missing.
        if (image == null)
        {
            image = border.gameObject.AddComponent<Image>();
        }
        if (borderSprite == null)
        {
            image.sprite = SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultBorder;  
        }
        else
        {
            image.sprite = borderSprite;    
        }
        image.type = Image.Type.Sliced;
        // A multiplier of 2 draws the sliced border corners at half their size.
        image.pixelsPerUnitMultiplier = 2;
        image.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(borderColor);
        return border;
    }

    public UIBuilderFrame AddShadow(Sprite shadowSprite = null, float transparency = 0.9f)
    {
        var shadow = SpawnSubFrame(UIBuilderLayoutGroup.None, "SubFrame");
        if (shadowSprite == null)
        {
            shadowSprite = SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultShadowSprite;
        }

        // Sprite.border holds left, bottom, right and top, so the shadow reaches past the master
        // on the right and bottom by those border widths. Example: border (10, 12, 14, 16) gives
        // offsetMin (0, -12) and offsetMax (14, 0).
        float offsetRight = shadowSprite.border.z;
        float offsetBottom = -shadowSprite.border.y;
        shadow.SetFullStretch();
        var rectTransform = shadow.gameObject.GetComponent<RectTransform>();
        rectTransform.offsetMin = new Vector2(0,offsetBottom);
        rectTransform.offsetMax = new Vector2(offsetRight, 0);
        
        var image = shadow.gameObject.AddComponent<Image>();
        image.sprite = shadowSprite;
        image.type = Image.Type.Sliced;
        // transparency becomes the alpha of a white tint, so 0.9 leaves the sprite 90 percent
        // opaque.
        image.color = new Color(1f, 1f, 1f, transparency);
        return shadow;
    }

    public UIBuilderFrame AddTitleFrame()
    {
        return SpawnSubFrame(UIBuilderLayoutGroup.Vertical, "SubFrame");
    }

    public UIBuilderFrame AddContentFrame()
    {
        return SpawnSubFrame(UIBuilderLayoutGroup.Vertical, "SubFrame");
    }
    public UIBuilderFrame AddContentFrameHorizontal()
    {
        return SpawnSubFrame(UIBuilderLayoutGroup.Horizontal, "SubFrame");
    }

    /// <summary>
    /// The spacer is created under the master and moved to parentFrame when one is given.
    /// spacingOffset sets both size and minimum size, so 16 gives a 16 by 16 block.
    /// </summary>
    public UIBuilderFrame AddSpacerFrame(int spacingOffset = 0, UIBuilderFrame parentFrame = null)
    {
        UIBuilderFrame spacer = SpawnSubFrame(UIBuilderLayoutGroup.None, "SubFrame");
        if (parentFrame != null)
        {
            spacer.transform.SetParent(parentFrame.transform);    
        }

        spacer.SetSize(spacingOffset, spacingOffset);
        spacer.SetMinSize(spacingOffset, spacingOffset);
        return spacer;
    }

    public UIBuilderFrame AddButtonFrame(TextAnchor alignment = TextAnchor.MiddleRight)
    {
        var buttonFrame = SpawnSubFrame(UIBuilderLayoutGroup.Horizontal, "SubFrame");
        // Minimum height comes from the active button prefab's height, so the row keeps room for
        // one button even when empty.
        int height = (int)SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.PrefabButtonActive.GetComponent<RectTransform>().sizeDelta.y;
        buttonFrame.SetMinSize(0,height);
        var layOut = (HorizontalLayoutGroup)buttonFrame.GetLayoutGroup();
        layOut.childAlignment = alignment;
        layOut.spacing = 16;
        return buttonFrame;
    }
    /// <summary>
    /// Same row setup as AddButtonFrame, differing only in the default left alignment.
    /// </summary>
    public UIBuilderFrame AddButtonLink(TextAnchor alignment = TextAnchor.MiddleLeft)
    {
        var buttonFrame = SpawnSubFrame(UIBuilderLayoutGroup.Horizontal, "SubFrame");
        int height = (int)SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.PrefabButtonActive.GetComponent<RectTransform>().sizeDelta.y;
        buttonFrame.SetMinSize(0,height);
        var layOut = (HorizontalLayoutGroup)buttonFrame.GetLayoutGroup();
        layOut.childAlignment = alignment;
        layOut.spacing = 16;
        return buttonFrame;
    }

    /// <summary>
    /// Creates a 2560 square, centered and outside the master's layout, tinted with the background
    /// fade style; its fitter is unconstrained so the fixed size holds.
    /// </summary>
    public UIBuilderFrame AddBackgroundFrame()
    {
        var frame = SpawnSubFrame(UIBuilderLayoutGroup.None, "SubFrame");
        frame.SetIgnoreLayoutState(true);
        frame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained,ContentSizeFitter.FitMode.Unconstrained);
        frame.SetAnchor(UIBuilderAnchorX.Center,UIBuilderAnchorY.Center);
        frame.SetPivot(UIBuilderPivotX.Center,UIBuilderPivotY.Center);
        frame.SetSize(2560,2560);
        var ima = frame.gameObject.GetComponent<Image>();
        if (ima == null)
        {
            ima = frame.gameObject.AddComponent<Image>();
        }
        ima.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(ColorStyleNames.BACKGROUNDFADE);
        return frame;
    }

    public RectTransform GetCurrentMasterTransform()
    {
        return masterTransform;
    }

    /// <summary>
    /// Reads from masterTransform, so it throws if no master frame has been spawned.
    /// </summary>
    public UIBuilderFrame GetCurrentMasterFrame()
    {
        return masterTransform.GetComponent<UIBuilderFrame>();
    }
}
