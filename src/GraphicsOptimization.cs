/*
 * Reduces rendering work while the app window is not on top and restores it when it returns. Each
 * frame Update polls the top-window check and OnFocus records a desired state. Update applies that
 * state through FocusChange only once FPSTarget allows a graphics mode change. FocusChange sets
 * the graphics mode, plays or pauses video, and starts fade coroutines that toggle the canvas and
 * objectsToDisable. The static disableOptimization flag, persisted in settings and toggled by a
 * keyboard shortcut, makes every path treat the app as focused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Video;
using QuavaVex.Services;

/// <summary>
/// This is an object that handles the behaviour when the game gives its focus away.
/// </summary>
public class GraphicsOptimization : ServicesAndManagers.SingletonMonoBehaviour<GraphicsOptimization>
{
    /// <summary>
    /// Switched off while unfocused and back on when focus returns or during the once-per-second
    /// refresh in UpdateFrameManually.
    /// </summary>
    [SerializeField] private Canvas uiTransform;
    
    public FPSTarget fpsTargetScript;
    public GameObject[] objectsToDisable;

    public VideoPlayer videoPlayer;
    
    public GameObject inactiveFade;

    /// <summary>
    /// Invoked in list order on each focus loss; null entries are skipped.
    /// </summary>
    public List<Action> onFocusLossActions = new();
    
    [SerializeField]
    private int coresToUse = 1;

    [SerializeField] private List<GameObject> optimizationDisabledWarnings = new List<GameObject>();
    /// <summary>
    /// Set while a focus gain is being applied, so InactiveFadeDisable1Frame runs started meanwhile
    /// exit early and the manual refresh pauses; InactiveFadeEnable1Frame clears it at the end of
    /// the frame.
    /// </summary>
    private bool currentlyEnabling = false;
    
    public static bool graphicsUpdateNotNeeded = false;
    
    public static bool forceOffscreenMode = false;

    public bool enableInEditor = true;

    /// <summary>
    /// A focus state that OnFocus requested but Update has not applied yet; newFocus marks it as
    /// pending and focusDesired holds the value.
    /// </summary>
    private bool newFocus = false;
    private bool focusDesired = false;

    public static bool currentFocus = false;

    private List<Action<bool>> focusChangeActions = new List<Action<bool>>();
    
    public static bool disableOptimization = false;

    /// <summary>
    /// Typically called before the 1st frame update of, first time this object is set active.
    /// From this point, you can use coroutines on this object (StartCoroutine())
    /// </summary>
    private void Start()
    {
        // Waits until the end of the first frame, then releases this object's subscription to the
        // RTT 3D cameras.
        StartCoroutine(Initial3DCameraDisableCheckThread());
        inactiveFade.SetActive(false);
        // Passes force so the starting state is applied even when it equals the default
        // focusDesired of false.
        OnFocus(RaceHubWindowHandler.CheckIfTopWindow(), true);//Init focus set
        StartCoroutine(UpdateFrameManually());
        
        disableOptimization = SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableOptimizations);
        foreach (var warning in optimizationDisabledWarnings)
        {
            warning.SetActive(disableOptimization);
        }
        
        List<KeyControl> keys = new List<KeyControl>();
        // The shortcut is R, H and O pressed together.
        keys = new List<KeyControl> { Keyboard.current.rKey, Keyboard.current.hKey, Keyboard.current.oKey };
        KeyboardShortcutManager.RunActionWithKeyCombination(() =>
            {
                // Release builds can only switch optimizations back on with the shortcut; other
                // builds toggle them.
                if(GetSWVersion.Instance.versionType == SWVersionType.RELEASE)
                {
                    disableOptimization = false;
                    ErrorInformer.AddMessage("Enabling optimizations!");
                }
                else
                {
                    disableOptimization = !disableOptimization;
                    ErrorInformer.AddMessage(disableOptimization ? "Disabling optimizations!" : "Enabling optimizations!");
                }

                SettingsManager.SetBoolSetting(RaceHubSettingsBool.DisableOptimizations, disableOptimization);
                foreach (var warning in optimizationDisabledWarnings)
                {
                    if(optimizationDisabledWarnings != null)
                    {
                        warning.SetActive(disableOptimization);
                    }
                    
                }
                
            },
            keys);
    }

    private void Update()
    {
        // Only the latest desired state is applied, so quick focus flips before the mode lock ends
        // collapse into one FocusChange.
        if (newFocus && FPSTarget.Instance.graphicsModeChangeNotAllowedTime <= 0)
        {
            newFocus = false;
            FocusChange(focusDesired);
        }

        OnFocus(RaceHubWindowHandler.CheckIfTopWindow());
    }

    /// <summary>
    /// Called when this element has focus
    /// </summary>
    private void OnFocus(bool hasFocus, bool force = false)
    {
        // Because this runs every frame, an unchanged top-window result returns here; a true
        // result arriving every frame triggers only one change.
        if (hasFocus == focusDesired && !force)
        {
            return;
        }
        if(disableOptimization)
        {
            hasFocus = true;
        }

        newFocus = true;
        focusDesired = hasFocus;
        // Gaining focus cancels any forced offscreen mode, so the branch below selects normal
        // mode.
        if (focusDesired)
        {
            forceOffscreenMode = false;
        }
    }

    /// <summary>
    /// Called when focus changes
    /// </summary>
    private void FocusChange(bool hasFocus)
    {
        // Debug builds treat every change as a focus gain, so the low-impact path runs only in
        // non-debug builds with optimizations on.
        if (Debug.isDebugBuild || disableOptimization)
        {
            hasFocus = true;
        }

        // A public static forceOffscreenMode can still select this branch on focus loss, and it
        // then picks the offscreen graphics mode.
        if (hasFocus || forceOffscreenMode)
        {
            currentlyEnabling = true;
            StopCoroutine(InactiveFadeDisable1Frame());
            if(forceOffscreenMode)
            {
                fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.offscreen);
            }
            else
            {
                fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.normal);
            }
            EnableObjects();
            VideoPlayerUtil.instance.VideoPlay();
            StartCoroutine(InactiveFadeEnable1Frame());
            currentFocus = true;
            focusChangeActions.RunActionListWithArguments(true);
        }
        else
        {
            fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.lowImpact);
            VideoPlayerUtil.instance.VideoPause(false);
            StartCoroutine(InactiveFadeDisable1Frame());
            currentFocus = false;
            focusChangeActions.RunActionListWithArguments(false);

            // Extra actions run only on loss, after the focus-change listeners have received
            // false.
            if(onFocusLossActions.NotNullOrEmpty())
            {
                foreach (var action in onFocusLossActions)
                {
                    action?.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Called when this element has focus nad it has changed
    /// </summary>
    public static void OnFocusExternal(bool hasFocus)
    {
        if(disableOptimization)
        {
            hasFocus = true;
        }

        // In the editor with enableInEditor off, external focus reports are dropped; the check
        // happens after disableOptimization has already forced true.
        if (Application.isEditor && !Instance.enableInEditor) return;
        Instance.OnFocus(hasFocus);
    }

    /// <summary>
    /// Called when this element has focus nad it has changed
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (Application.isEditor && !Instance.enableInEditor) return;
    }
    
    /// <summary>
    /// To prevent the game from going too low in FPS run this update every frame IF the application is not in focus.
    /// </summary>
    private IEnumerator UpdateFrameManually()
    {
        // The player ends the loop at once in the editor; elsewhere it wakes once per second.
        while (true)
        {
            if (Application.isEditor)
            {
                yield break;
            }

            yield return new WaitForSeconds(1);

            // While unfocused, the canvas is enabled at the end of one frame and disabled again
            // after the next, so the UI still renders about once a second. The refresh is skipped
            // while a focus gain is being applied.
            if (!Application.isFocused)
            {
                if (!currentlyEnabling)
                {
                    StartCoroutine(InactiveFadeEnable1Frame());
                    yield return new WaitForEndOfFrame();
                    StartCoroutine(InactiveFadeDisable1Frame());
                }
            }
        }
    }

    private void EnableObjects()
    {
        foreach (var disableObject in objectsToDisable)
        {
            disableObject.SetActive(true);
        }
    }

    private void DisableObjects()
    {
        foreach (var disableObject in objectsToDisable)
        {
            disableObject.SetActive(false);
        }
    }

    private void SetupCPUAffinity()
    {
        if (Application.isEditor)
        {
            return;
        }

        var cores = Environment.ProcessorCount;
        if (cores > 64)
        {
            cores = 64;
        }

        if (cores < coresToUse + 1 || coresToUse < 1)
        {
            return;
        }

        var mask = 0;

        for (var i = 0; i < coresToUse; i++)
        {
            mask += Mathf.RoundToInt(Mathf.Pow(2, cores - i - 1));
        }

        System.Diagnostics.Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)mask;
    }

    /// <summary>
    /// Shows inactiveFade for one frame, then hides it and turns off the canvas and
    /// objectsToDisable.
    /// </summary>
    private IEnumerator InactiveFadeDisable1Frame()
    {
        if(disableOptimization)
            yield break;
        if(currentlyEnabling)
            yield break;
        
        inactiveFade.SetActive(true);
        yield return new WaitForEndOfFrame();
        inactiveFade.SetActive(false);
        uiTransform.enabled = false;
        DisableObjects();
    }

    /// <summary>
    /// Re-enables only the canvas; objectsToDisable come back through EnableObjects in FocusChange.
    /// </summary>
    private IEnumerator InactiveFadeEnable1Frame()
    {
        
        if(disableOptimization)
            yield break;
        yield return new WaitForEndOfFrame();
        inactiveFade.SetActive(false);
        uiTransform.enabled = true;
        currentlyEnabling = false;
    }

    private IEnumerator Initial3DCameraDisableCheckThread()
    {
        yield return new WaitForEndOfFrame();
        RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
    }

    /// <summary>
    /// Listeners receive true when focus is gained and false when it is lost; the singleton
    /// instance must already exist.
    /// </summary>
    public static void AddFocusChangeAction(Action<bool> action)
    {
        Instance.focusChangeActions.Add(action);
    }
}
