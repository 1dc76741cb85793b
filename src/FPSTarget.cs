/*
 * Sets the application frame rate and vSync for the current graphics mode, and watches whether
 * frames keep up with it. Each Update first runs the mode logic and then samples frame times. The
 * mode logic has three steps: an inspector override, a startup hold-off that also applies a queued
 * mode once it expires, and an automatic drop to the lowest-impact mode while no sim runs, the
 * window is not on top, and the LEDs and display are idle. Forced requests apply at once, while
 * others are stored in desiredGraphicsMode and applied on a later frame. Every applied mode
 * rebuilds the frame-time buffer and its limits, because both derive from
 * Application.targetFrameRate.
 */
using System.Collections.Generic;
using UnityEngine;
using Mediators.Display;
using Mediators.LedRendering;
using System.Linq;
using Race_Hub_Scripts.Events;
using QuavaVex.SimSportsDevices.Manager;
using Assets.Race_Hub_Scripts.Services.SimData;
using QuavaVex.Services;
using ServicesAndManagers;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Assets.Race_Hub_Scripts.SimSportsDevices;

public class FPSTarget : SingletonMonoBehaviour<FPSTarget>
{
    public bool enableInEditor;
    
    //For debug
    [SerializeField] bool overrideMode;
    /// <summary>
    /// Previous overrideMode value, so CheckEditorOverride acts only on the frame the inspector
    /// toggle changes.
    /// </summary>
    bool overrideModeLast;
    [SerializeField] GraphicsMode modeToOverrideWith;

    [SerializeField] GraphicsMode desiredGraphicsMode;
    /// <summary>
    /// Last mode applied while frame-rate changes are enabled. A forced mode such as lowestImpact
    /// is recorded here but leaves desiredGraphicsMode untouched, which is what lets the earlier
    /// mode be queued again.
    /// </summary>
    [SerializeField] GraphicsMode graphicsMode;

    //WaitTime between changing graphicMode. To minimize possibilities for bad connection problems.
    bool graphicsModeChanged;

    /// <summary>
    /// True only while lowestImpact is applied, because ApplyGraphicsMode clears it before every
    /// switch.
    /// </summary>
    bool lowestImpactModeActive;

    [SerializeField] GameObject debugMenu;

    /// <summary>
    /// Frame-rate caps used by ApplyGraphicsMode: target for normal, targetLow for lowImpact,
    /// targetLowest for lowestImpact and targetOffscreen for offscreen.
    /// </summary>
    [SerializeField] int target = 60;
    [SerializeField] int targetLow = 30;
    [SerializeField] int targetLowest = 5;
    [SerializeField] int targetOffscreen = 30;

    /// <summary>
    /// Startup hold-off in seconds, counted down by deltaTime in
    /// CheckGraphicsModeChangeAllowedState. While it is above zero, no queued mode is applied, no
    /// lowest-impact check runs and no frame time is sampled.
    /// </summary>
    [SerializeField] public float graphicsModeChangeNotAllowedTime = 5;

    /// <summary>
    /// Last whole multiple of the extreme limit that was reported. The value -1 means the average
    /// is not past the extreme limit, so the next crossing is always reported.
    /// </summary>
    private int countFrameTimeOutsideExtremeLimit = -1;

    /// <summary>
    /// Ring buffer of the last framesPerFrameTimeCheck deltaTime values, written at
    /// frameTimesIndex.
    /// </summary>
    float[] frameTimes;
    int frameTimesIndex;
    float frameTimeCheckTime;
    float frameTimeBackWithinLimitsTime;
    float targetFrameTime;

    [SerializeField] int frameTimeCheckTimeFrameSec = 2;
    /// <summary>
    /// Multipliers on the target frame time. At 60 fps (16.67 ms) the limit is 20.83 ms and the
    /// extreme limit is 33.33 ms.
    /// </summary>
    [SerializeField] float targetFrameTimeLimitScaler = 1.25f;
    [SerializeField] float targetFrameTimeLimitExtremeScaler = 2.0f;
    float targetFrameTimeLimit;
    float targetFrameTimeLimitExtreme;

    bool frameTimeOutsideLimit;
    bool frameTimeOutsideExtremeLimit;
    /// <summary>
    /// Set when an average first falls back under the limit. Recovery is announced only after the
    /// average stays under for more than frameTimeCheckTimeFrameSec.
    /// </summary>
    bool checkingFrameTimeStability;

    int framesPerFrameTimeCheck;

    /// <summary>
    /// These static getters read through Instance, so they need the singleton to exist.
    /// </summary>
    public static int Target
    {
        get
        {
            return Instance.target;
        }
    }

    public static int TargetLow
    {
        get
        {
            return Instance.targetLow;
        }
    }

    public static int TargetOffscreen
    {
        get
        {
            return Instance.targetOffscreen;
        }
    }    

    void Start()
    {
        // With frame-rate control disabled in the editor, a fixed 60 fps is set here.
        // ApplyGraphicsMode will not touch targetFrameRate in that case, and ResetFrameTimeArray
        // below sizes its buffer from it.
        if (!enableInEditor && Application.isEditor)
        {            
            Application.targetFrameRate = 60;
        }

        // Forced, so normal mode is applied at once, even in the editor, instead of waiting for
        // the hold-off.
        UpdateDesiredGraphicsMode(GraphicsMode.normal, true);

        // Left Ctrl, left Alt and C pressed together toggle the debug menu.
        List<KeyControl> keys = new List<KeyControl>() { Keyboard.current.leftCtrlKey, Keyboard.current.leftAltKey, Keyboard.current.cKey };
        KeyboardShortcutManager.RunActionWithKeyCombination(EnableDebugMenu, keys);

        debugMenu.SetActive(false);

        // Any mediator device change re-applies desiredGraphicsMode once the hold-off has run out.
        GlobalDeviceManager.MediatorDeviceChangedEvent += OnMediatorDeviceChangedEvent;

        ResetFrameTimeArray();
    }

    private void OnMediatorDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
    {
        graphicsModeChanged = true;
    }

    void Update()
    {
        // Mode logic runs first, so the hold-off countdown is already updated when CheckFrameTime
        // tests it.
        CheckAndUpdateGraphicsMode();
        CheckFrameTime();
    }

    void CheckAndUpdateGraphicsMode()
    {
        if (CheckEditorOverride())
        {
            return;
        }
        
        // Returns true both while the hold-off counts down and on the frame a queued mode is
        // applied. In either case the lowest-impact check waits at least one more frame.
        if (CheckGraphicsModeChangeAllowedState())
        {
            return;
        }     

        CheckAndApplyLowestImpactModeIfNeeded();
    }

    void CheckFrameTime()
    {
        if (Application.isEditor && !enableInEditor)
        {
            return;
        }

        if (graphicsModeChangeNotAllowedTime > 0)
        {
            return;
        }

        // Each frame overwrites the oldest slot. With 120 slots, the average covers the last 120
        // frames.
        frameTimes[frameTimesIndex] = Time.deltaTime;
        frameTimesIndex++;

        if (frameTimesIndex >= framesPerFrameTimeCheck)
        {
            frameTimesIndex = 0;
        }

        // Samples are stored every frame, but the average is evaluated only once every
        // frameTimeCheckTimeFrameSec seconds.
        if (Time.time - frameTimeCheckTime < frameTimeCheckTimeFrameSec)
        {
            return;
        }

        frameTimeCheckTime = Time.time;

        // Worked example at 60 fps: an average of 25 ms is above the 20.83 ms limit, so the else
        // branch reports it once and sets frameTimeOutsideLimit. An average of 70 ms is also past
        // 33.33 ms, which gives an extreme count of 2.
        float frameTimeAvg = frameTimes.Average();
        float ms = frameTimeAvg * 1000;

        // Back under the limit: nothing happens if the average was never out. Otherwise the first
        // such check starts the stability timer, and a later check clears the state.
        if (frameTimeAvg < targetFrameTimeLimit)
        {
            if (!frameTimeOutsideLimit)
            {
                return;
            }

            if (!checkingFrameTimeStability)
            {
                checkingFrameTimeStability = true;
                frameTimeBackWithinLimitsTime = Time.time;
                return;
            }

            // Any check over the limit in between clears checkingFrameTimeStability, so the timer
            // restarts on the next good check.
            if (!(Time.time - frameTimeBackWithinLimitsTime > frameTimeCheckTimeFrameSec))
            {
                return;
            }

            frameTimeOutsideLimit = false;
            checkingFrameTimeStability = false;
            countFrameTimeOutsideExtremeLimit = -1;
            ErrorInformer.AddMessage("Frame time within limit");
        }
        else
        {
            // Only the transition into the over-limit state is reported, not every check while it
            // stays there. The expression 1000/ms converts the average to frames per second.
            if (!frameTimeOutsideLimit)
            {
                ErrorInformer.AddMessage(string.Format("Frame time outside limit of {0:F2}ms | {1:F2}ms - {2:F0}fps", (targetFrameTimeLimit * 1000), ms, 1000/ms));
            }
            frameTimeOutsideLimit = true;
            checkingFrameTimeStability = false;
        }

        if (frameTimeAvg > targetFrameTimeLimitExtreme)
        {
            // Truncated count of how many extreme limits fit in the average; for example, 70 /
            // 33.33 gives 2. A message is logged only when this count changes, so a steady
            // overload is reported once and a worsening one is reported again.
            int outsideExtCount = (int)(frameTimeAvg / targetFrameTimeLimitExtreme);
            if (outsideExtCount != countFrameTimeOutsideExtremeLimit)
            {
                countFrameTimeOutsideExtremeLimit = outsideExtCount;
                ErrorInformer.AddMessage(string.Format("Frame time outside extreme limit of {0:F2}ms | {1:F2}ms - {2:F0}fps", (targetFrameTimeLimitExtreme * 1000), ms, 1000/ms));
            }            
        }
        else
        {
            countFrameTimeOutsideExtremeLimit = -1;
        }
    }

    void ResetFrameTimeArray()
    {
        // Needs a positive Application.targetFrameRate. At 60 fps over 2 seconds the buffer holds
        // 120 samples; at lowestImpact's 5 fps it holds only 10. The new buffer starts zeroed and
        // is filled again from index 0.
        framesPerFrameTimeCheck = Application.targetFrameRate * frameTimeCheckTimeFrameSec;
        frameTimes = new float[framesPerFrameTimeCheck];
        frameTimesIndex = 0;
        targetFrameTime = 1f / Application.targetFrameRate;
        targetFrameTimeLimit = targetFrameTime * targetFrameTimeLimitScaler;
        targetFrameTimeLimitExtreme = targetFrameTime * targetFrameTimeLimitExtremeScaler;
    }

    bool CheckEditorOverride()
    {
        // Reacts only to a change of the inspector toggle. Switching it on forces
        // modeToOverrideWith and skips the rest of this frame; switching it off just records the
        // change, and the normal checks resume.
        if (overrideMode != overrideModeLast)
        {
            overrideModeLast = overrideMode;            
            if (overrideMode)
            {
                UpdateDesiredGraphicsMode(modeToOverrideWith, true);
                return true;  
            }
        }
        return false;
    }

    bool CheckGraphicsModeChangeAllowedState()
    {
        if (graphicsModeChangeNotAllowedTime > 0)
        {
            graphicsModeChangeNotAllowedTime -= Time.deltaTime;
            return true;          
        }
        else
        {
            // Once the hold-off is over, a pending request from UpdateDesiredGraphicsMode or a
            // device change is applied once, and the flag is cleared.
            if (graphicsModeChanged && graphicsModeChangeNotAllowedTime <= 0)
            {
                graphicsModeChanged = false;
                ApplyGraphicsMode(desiredGraphicsMode);
                return true;
            }
        }        
        return false;        
    }   

    void CheckAndApplyLowestImpactModeIfNeeded()
    {
        // Lowest impact is considered only when normal or offscreen is the desired mode.
        bool graphicsModeToCheck = desiredGraphicsMode == GraphicsMode.normal || desiredGraphicsMode == GraphicsMode.offscreen;
        if (!lowestImpactModeActive && graphicsModeToCheck &&        //Check that lifx, leds and display are off AND we are in normal mode
            !GlobalData.IsASimRunning &&                             //Dont do this if there is a sim running
        LedMediatorMaster.GetCurrentIdleEffect() == DeviceIdleModeEffect.SideColors
        && !LedMediatorMaster.RenderIdleMode
        && !RaceHubWindowHandler.CheckIfTopWindow())
        {            
            // A missing display counts the same as one with its backlight off.
            if (MediatorDisplayMaster.SimSportsDisplay == null || !MediatorDisplayMaster.SimSportsDisplay.BacklightState)            //Check that the display backlight or counters are not on.
            {                
                if (!Application.isEditor)
                {                    
                    // Skipped in the editor. The request is forced, so desiredGraphicsMode keeps
                    // the mode to return to.
                    UpdateDesiredGraphicsMode(GraphicsMode.lowestImpact, true);
                }
            }
        }
        else if (GlobalData.IsASimRunning && lowestImpactModeActive)
        {
            // When a sim starts, the stored desired mode is queued again without force.
            // CheckGraphicsModeChangeAllowedState applies it on a later frame, and
            // ApplyGraphicsMode then clears lowestImpactModeActive.
            UpdateDesiredGraphicsMode(desiredGraphicsMode, false);
        }
    }

    void EnableDebugMenu()
    {
        ErrorInformer.AddMessage("Credits Time!");
        debugMenu.SetActive(!debugMenu.activeSelf);
    }

    //Will not work in editor.
    public void UpdateDesiredGraphicsMode(GraphicsMode mode, bool force = false)
    {
        // Queued requests are dropped in the editor; forced ones still go through.
        if(Application.isEditor && !force)
        {
            return;
        }

        if(force)
        {
             // A forced mode bypasses desiredGraphicsMode and graphicsModeChanged, so it does not
             // replace the mode to return to.
             ApplyGraphicsMode(mode);
        }
        else
        {
            graphicsModeChanged = true;
            desiredGraphicsMode = mode;
        }
    }

    void ApplyGraphicsMode(GraphicsMode mode)
    {
        // This global switch turns every request into normal mode.
        if (GraphicsOptimization.disableOptimization)
        {
            mode = GraphicsMode.normal;
        }

        // Cleared before the switch, so only the lowestImpact case leaves it set.
        lowestImpactModeActive = false;

        if (!Application.isEditor || enableInEditor)
        {           
            ErrorInformer.AddMessage("Changing graphics mode to " + mode.ToString());
            switch (mode)
            {
                case GraphicsMode.lowImpact:
                    Application.targetFrameRate = targetLow;
                    // vSync is turned off in every mode, so targetFrameRate alone caps the rate.
                    QualitySettings.vSyncCount = 0;
                    // graphicsUpdateNotNeeded is true in every mode except normal.
                    GraphicsOptimization.graphicsUpdateNotNeeded = true;
                    break;

                case GraphicsMode.normal:
                    int syncCount = 0;                    
                    Application.targetFrameRate = target;
                    QualitySettings.vSyncCount = syncCount;
                    GraphicsOptimization.graphicsUpdateNotNeeded = false;
                    break;

                case GraphicsMode.offscreen:
                    Application.targetFrameRate = targetOffscreen;
                    QualitySettings.vSyncCount = 0;
                    GraphicsOptimization.graphicsUpdateNotNeeded = true;
                    break;

                case GraphicsMode.lowestImpact:
                    lowestImpactModeActive = true;
                    Application.targetFrameRate = targetLowest;
                    QualitySettings.vSyncCount = 0;
                    GraphicsOptimization.graphicsUpdateNotNeeded = true;
                    break;
            }
            graphicsMode = mode;
            // Rebuilt because the buffer size and both limits derive from the frame rate just set.
            ResetFrameTimeArray();
        }

        // These run even when frame-rate changes are disabled in the editor.
        DeviceRenderingDirector.UpdateSyncCountActual();
        CameraRenderer.UpdateRenderingCamSetup();

        // Skipped while quitting. Otherwise the current wheelbase, if there is one, has its LED
        // setup run again.
        if (ApplicationQuitManager.IsQuitting)
        {
            return;
        }

        SimSportsWheelbase currentWheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase();
        if (currentWheelbase != null)
        {
            LedMediatorWheelbase.SetUpForNewWheelbase(currentWheelbase);
        }
    }
}
