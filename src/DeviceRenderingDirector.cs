/*
 * Runs registered per-frame callbacks in step with a display sync signal and a divided "always"
 * cycle, once the photosensitivity warning has been accepted. Start reads and clamps the sync
 * count, subscribes to settings changes and hooks the two post-render callbacks into
 * CameraRenderer. Each Update may raise the sync flag, then CheckAndHandleRender runs the render
 * list if the flag is set and advances a phase counter that is passed to the always list.
 * PostRender, called by CameraRenderer, clears the flag, so render actions run once per sync. All
 * static methods go through Instance.
 */
using Race_Hub_Scripts.Events;
using ServicesAndManagers;
using System;
using System.Collections.Generic;
using MyBox;
using UnityEngine;

public class DeviceRenderingDirector : SingletonMonoBehaviour<DeviceRenderingDirector>
{
    /// <summary>
    /// Run only on frames where renderThisFrame was set by OnDisplaySync.
    /// </summary>
    private List<Action> actionsRender = new List<Action>();
    /// <summary>
    /// Run every accepted frame and receive the current phase, from 0 to
    /// renderAlwaysSyncCountActual - 1.
    /// </summary>
    private List<Action<int>> actionsRenderAlways = new List<Action<int>>();
    private List<Action> actionsPostRender = new List<Action>();
    private List<Action> actionsPostRenderAlways = new List<Action>();

    /// <summary>
    /// Configured count of frames per always cycle; Start replaces it with the stored setting.
    /// </summary>
    [SerializeField]
    private int RenderAlwaysSyncCount = 2;
    /// <summary>
    /// RenderAlwaysSyncCount divided by the frame-rate ratio, recomputed every frame in
    /// CheckAndHandleRender.
    /// </summary>
    private int renderAlwaysSyncCountActual;
    private int RenderAlwaysSyncCountCurrent = 0;

    public static int FrameCount { get; private set; }

    private bool renderThisFrame;

    /// <summary>
    /// When set, every Update counts as a display sync, so render actions run each frame.
    /// </summary>
    [SerializeField]
    private bool ignoreSync;

    /// <summary>
    /// Rendering is suppressed until this is true; once true it is never cleared here.
    /// </summary>
    private bool photosensitivityWarningAccepted;

    void Awake()
    {
        renderAlwaysSyncCountActual = RenderAlwaysSyncCount;
    }

    void Start()
    {
        // Stored values outside 0 to 10 are clamped and written back before use.
        var str = SettingsManager.GetIntSetting(RaceHubSettingsInt.DeviceRenderingSyncCount);
        var setting = ValidateSettingsSyncCount(str);

        photosensitivityWarningAccepted = SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted);
        // The handler unsubscribes itself once the warning is accepted.
        SettingsManager.RaceHubSettingChangedEvent += OnRaceHubSettingsChanged;

        RenderAlwaysSyncCount = setting;

        UpdateSyncCountActual();

        CameraRenderer.UpdateRenderingCamSetup();
        // PostRenderAlways runs on every render tick, PostRender only on a sync.
        CameraRenderer.AddRenderDoneActionTick(PostRenderAlways);
        CameraRenderer.AddRenderDoneActionSync(PostRender);
    }

    void Update()
    {
        FrameCount = Time.frameCount;
        
        if (ignoreSync) {
            OnDisplaySync();
        }
        
        CheckAndHandleRender();
    }

    // Attempts to validate the setting value. If any corections are needed, write will also be made.
    // returns original if no validation issues are found. Otherwise it returns a valid value.
    private static int ValidateSettingsSyncCount(int countFromSettings)
    {
        // For example, 15 becomes 10 and -3 becomes 0, and either is saved back.
        var validatedCount = Math.Clamp(countFromSettings, 0, 10);

        if (validatedCount != countFromSettings)
        {
            SettingsManager.SetIntSetting(RaceHubSettingsInt.DeviceRenderingSyncCount, validatedCount);
        }
        return validatedCount;
    }

    private void OnRaceHubSettingsChanged(object sender, RaceHubSettingChangedEventArgs args)
    {
        if (!args.Setting.Equals(RaceHubSettingsBool.PhotosensitivityWarningAccepted))
        {
            return;
        }

        // Only an accepting value counts; a false value leaves the flag and the subscription as
        // they are.
        if ((bool)args.Value)
        {
            photosensitivityWarningAccepted = true;
            SettingsManager.RaceHubSettingChangedEvent -= OnRaceHubSettingsChanged;
        }
    }

    private void CheckAndHandleRender()
    {
        if (!photosensitivityWarningAccepted)
        {
            return; // Skip rendering until accepted
        }

        if (renderThisFrame)
        {
            // The flag stays set until PostRender clears it, so these actions run once per sync.
            ActionUtil.RunActionList(actionsRender);
        }

        UpdateSyncCountActual();

        // A count of 0, from the setting or from the division, is raised to 1 so the phase counter
        // can wrap.
        if (renderAlwaysSyncCountActual < 1)
        {
            renderAlwaysSyncCountActual = 1;
        };

        RenderAlwaysSyncCountCurrent++;

        // With an actual count of 2 the phase goes 1, 0, 1, 0; with 1 it is always 0.
        if (RenderAlwaysSyncCountCurrent >= renderAlwaysSyncCountActual)
        {
            RenderAlwaysSyncCountCurrent = 0;
        }

        ActionUtil.RunActionListWithArguments(actionsRenderAlways, RenderAlwaysSyncCountCurrent);
    }

    private void PostRender()
    {
        ActionUtil.RunActionList(actionsPostRender);
        // Clearing here means render actions wait for the next OnDisplaySync.
        renderThisFrame = false; // Turn off for next frame
    }

    private void PostRenderAlways()
    {
        ActionUtil.RunActionList(actionsPostRenderAlways);
    }

    public static void UpdateSyncCountActual(){
        // Integer ratio of the FPS target to the frame rate, e.g. 120 / 60 = 2; a ratio under 1 is
        // raised to 1.
        int fpsDiv = FPSTarget.Target / Application.targetFrameRate;

        if (fpsDiv < 1) {
            fpsDiv = 1;
        }
        
        // With a count of 3 and a ratio of 2 this gives 1, since integer division truncates.
        Instance.renderAlwaysSyncCountActual = Instance.RenderAlwaysSyncCount / fpsDiv; 
    }

    public static void OnDisplaySync()
    {
        Instance.renderThisFrame = true;
    }
    public static void AddRenderAction(Action action)
    {
        Instance.actionsRender.Add(action);
    }
    public static void AddRenderAlwaysAction(Action<int> action)
    {
        Instance.actionsRenderAlways.Add(action);
    }
    public static void addPostRenderAction(Action action)
    {
        Instance.actionsPostRender.Add(action);
    }
    public static void addPostRenderAlwaysAction(Action action)
    {
        Instance.actionsPostRenderAlways.Add(action);
    }

    public static int GetSyncCount()
    {
        // Same floor of 1 as CheckAndHandleRender, so callers never get a zero divisor.
        int syncCount = Instance.renderAlwaysSyncCountActual;
        if (syncCount < 1)
        {
            syncCount = 1;
        }
        return syncCount;
    }

    public static int GetSyncCurrent()
    {
        return Instance.RenderAlwaysSyncCountCurrent;
    }
}
