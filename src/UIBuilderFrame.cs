/*
 * Wraps a UI frame's RectTransform, LayoutElement, ContentSizeFitter and layout group, all
 * serialized references from the prefab, behind setters that UIBuilder calls to position, size and
 * arrange it. The layout group is handed out only when layoutGroupType names a matching kind.
 * Setting a lifetime makes Update count it down and destroy the frame's GameObject when it runs
 * out.
 */
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIBuilderFrame : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private ContentSizeFitter contentSizeFitter;
    [SerializeField] private LayoutGroup layoutGroup;
    [SerializeField] private UIBuilderLayoutGroup layoutGroupType;

    /// <summary>
    /// Seconds left before self-destruction, counted only once lifeTimeEnabled is set by
    /// SetLifetimeSeconds.
    /// </summary>
    private float frameLifetime;
    private bool lifeTimeEnabled;

    void Update()
    {
        if (lifeTimeEnabled)
        {
            frameLifetime -= Time.deltaTime;
            // Frame time is subtracted on each Update, so a lifetime of 1.5 at about 60 frames per
            // second lasts roughly 90 frames. Zero or a negative value destroys the frame on the
            // next Update.
            if (frameLifetime <= 0)
            {
                Destroy(gameObject);
            }            
        }
    }

    public void SetPos(int posX, int posY)
    {
        rectTransform.anchoredPosition = new Vector2(posX, posY);
    }

    public void SetSize(int x, int y)
    {
        rectTransform.sizeDelta = new Vector2(x, y);
    }

    public LayoutGroup GetLayoutGroup()
    {
        // Returns the layout group cast to the type that layoutGroupType names. None yields null,
        // and so does a component of another kind, because of the as cast.
        switch (layoutGroupType)
        {
            case UIBuilderLayoutGroup.Horizontal:
                return layoutGroup as HorizontalLayoutGroup;
            case UIBuilderLayoutGroup.Vertical:
                return layoutGroup as VerticalLayoutGroup;
            case UIBuilderLayoutGroup.Grid:
                return layoutGroup as GridLayoutGroup;
            default:
                return null;
        }
    }

    public void SetAnchor(UIBuilderAnchorX anchorX, UIBuilderAnchorY anchorY)
    {
        // Each helper returns the anchor range for one axis, with min in x and max in y, which is
        // then split across anchorMin and anchorMax.
        var AnchorX = UIBuilderUtil.GetAnchorX(anchorX);
        var AnchorY = UIBuilderUtil.GetAnchorY(anchorY);
        rectTransform.anchorMin = new Vector2(AnchorX.x, AnchorY.x);
        rectTransform.anchorMax = new Vector2(AnchorX.y, AnchorY.y);
    }

    public void SetFullStretch()
    {
        // Unconstrained fitting and ignoring the parent layout leave only the anchors and zero
        // offsets to size the frame, so it covers its parent exactly.
        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        SetIgnoreLayoutState(true);
        SetAnchor(UIBuilderAnchorX.Stretch,UIBuilderAnchorY.Stretch);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
    }

    public void SetStretchOffset(int offsetTop, int offsetRight, int offsetBottom, int offsetLeft)
    {
        SetAnchor(UIBuilderAnchorX.Stretch,UIBuilderAnchorY.Stretch);
        // offsetMax takes right and top, offsetMin takes left and bottom; right and top are negated
        // so positive values inset every edge inward.
        var offsetMax = new Vector2(-offsetRight,-offsetTop);
        // Example: (8, 16, 8, 0) yields offsetMax (-16, -8) and offsetMin (0, 8).
        var offsetMin = new Vector2(offsetLeft,offsetBottom);
        rectTransform.offsetMax = offsetMax;
        rectTransform.offsetMin = offsetMin;
    }

    public void SetPivot(UIBuilderPivotX pivotX, UIBuilderPivotY pivotY)
    {
        var xPivot = UIBuilderUtil.GetPivotX(pivotX);
        var yPivot = UIBuilderUtil.GetPivotY(pivotY);
        rectTransform.pivot = new Vector2(xPivot, yPivot);
    }

    public void SetContentSizeConstraints(ContentSizeFitter.FitMode horizontalFit, ContentSizeFitter.FitMode verticalFit)
    {
        contentSizeFitter.horizontalFit = horizontalFit;
        contentSizeFitter.verticalFit = verticalFit;
    }

    public void SetContentSizeFitterState(bool state)
    {
        contentSizeFitter.enabled = state;
    }
    public void SetMinSize(int minWidth, int minHeight)
    {
        layoutElement.minWidth = minWidth;
        layoutElement.minHeight = minHeight;
    }

    public void SetPreferredWidth(int width)
    {
        layoutElement.preferredWidth = width;
    }

    public void SetPreferredHeight(int height)
    {
        layoutElement.preferredHeight = height;
    }

    public void SetMinWidth(int width)
    {
        layoutElement.minWidth = width;
    }

    public void SetMinHeight(int height)
    {
        layoutElement.minHeight = height;
    }

    public void SetIgnoreLayoutState(bool ignoreLayout)
    {
        layoutElement.ignoreLayout = ignoreLayout;
    }

    public GameObject AddPrefabToFrame(GameObject prefab)
    {
        return Instantiate(prefab,transform);
    }

    public void SetLifetimeSeconds(float lifetime)
    {
        // Calling again restarts the countdown from the new value.
        lifeTimeEnabled = true;
        frameLifetime = lifetime;
    }
}
