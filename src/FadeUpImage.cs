/*
 * Fades one image or a list of images in or out over fadeTime seconds, and can hide a background
 * object when the fade ends. Awake folds the single image into the array, so every later step
 * works on imagesToFade alone. OnEnable sets the starting alpha, and Update advances the fade each
 * frame while fadeActive is set. On completion the component disables itself, so enabling it again
 * runs OnEnable and re-arms the fade.
 */
using UnityEngine;
using UnityEngine.UI;

using MyBox;

public class FadeUpImage : MonoBehaviour
{
    [SerializeField]
    public bool fadeActive = true;
    public float fadeTime;
    private float fadeTimeCurrent;
    private bool fadeFinished;

    [SerializeField]
    private bool useList = false;

    [ConditionalField(nameof(useList), true)]
    public Image imageToFade;

    [ConditionalField(nameof(useList))]
    public CollectionWrapper<Image> imagesToFade;

    public GameObject background;

    public FadeType fadeType;
    public bool destroyOnFinish;

    private void Awake()
    {
        if (!useList)
        {
            // An empty array gets one slot to hold the single image; a longer array keeps its
            // other entries.
            if (imagesToFade.Value.Length == 0)
            {
                imagesToFade.Value = new Image[1];
            }

            imagesToFade.Value[0] = imageToFade;
        }

    }

    // Start is called before the first frame update
    void OnEnable()
    {
        // A finished fade has cleared fadeActive, and only this branch sets it back, so a fade
        // paused with SetFadeState(false) stays paused when the component is enabled again.
        if (fadeFinished)
        {
            fadeActive = true;
            fadeFinished = false;
        }

        if (fadeType == FadeType.FadeOut)
        {
            foreach (Image img in imagesToFade.Value)
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, 1);
                img.enabled = true;
            }
            // A fade out counts fadeTimeCurrent down from fadeTime, while a fade in counts up from
            // whatever value fadeTimeCurrent already holds.
            fadeTimeCurrent = fadeTime;
        }
        else
        {
            foreach (Image img in imagesToFade.Value)
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, 0);
                img.enabled = true;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!fadeActive) return;

        switch (fadeType)
        {
            case FadeType.FadeIn:
                FadeInUpdate();
                break;
            case FadeType.FadeOut:
            // Any fade type other than FadeIn takes the fade-out path.
            default:
                FadeOutUpdate();
                break;
        }
    }

    private void FadeInUpdate()
    {
        // Alpha is the elapsed time divided by fadeTime; with a fadeTime of 2, alpha is 0.25 after
        // 0.5 seconds. A fadeTime of 0 goes straight to the finish branch, so the division never
        // runs with a zero divisor.
        if (fadeTimeCurrent < fadeTime)
        {
            fadeTimeCurrent += Time.deltaTime;
            float newAlpha = fadeTimeCurrent / fadeTime;

            foreach (Image img in imagesToFade.Value)
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, newAlpha);
            }
        }
        else
        {
            foreach (Image img in imagesToFade.Value)
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, 1);
            }

            if (destroyOnFinish)
            {
                foreach (Image img in imagesToFade.Value)
                {
                    img.enabled = false;
                }
            }

            if (background != null)
            {
                background.SetActive(false);
            }

            fadeActive = false;
            fadeFinished = true;
            // Disabling the component stops Update until it is enabled again.
            enabled = false;
        }
    }

    private void FadeOutUpdate()
    {
        // Mirrors the fade in: with a fadeTime of 2 and 1.5 seconds left, alpha is 0.75. Once the
        // time reaches 0 or below, alpha is set to 0 and the images are hidden.
        if (fadeTimeCurrent > 0)
        {
            fadeTimeCurrent -= Time.deltaTime;
            float newAlpha = fadeTimeCurrent / fadeTime;

            foreach (Image img in imagesToFade.Value)
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, newAlpha);
            }
        }
        else
        {
            foreach (Image img in imagesToFade.Value)
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, 0);
                img.enabled = false;
            }

            if (destroyOnFinish)
            {
                foreach (Image img in imagesToFade.Value)
                {
                    img.enabled = false;
                }
            }

            if (background != null)
            {
                background.SetActive(false);
            }

            fadeActive = false;
            fadeFinished = true;
            enabled = false;
        }
    }

    public void SetFadeState(bool state)
    {
        fadeActive = state;
    }
}
