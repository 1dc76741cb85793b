using System;
using System.Collections.Generic;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Renders the device LED and display cameras and hands each camera's read-back pixels to the
/// actions registered for it. Every frame is a tick; every sync count-th frame (the device
/// rendering director's sync count) is a sync frame, on which the cameras render. Tick actions run
/// after every frame, sync actions after every sync frame.
/// </summary>
public class CameraRenderer : SingletonMonoBehaviour<CameraRenderer>
{
    [SerializeField] private List<CameraRendererCamera> cameras = new List<CameraRendererCamera>();

    private readonly Dictionary<CameraRendererCameraIdentifier, List<Action<CameraRendererCamera, int>>> _asyncRenderActions =
        new Dictionary<CameraRendererCameraIdentifier, List<Action<CameraRendererCamera, int>>>();
    private readonly List<Action> _renderDoneActionsTick = new List<Action>();
    private readonly List<Action> _renderDoneActionsSync = new List<Action>();

    private int _syncCount = 1;
    private int _framesSinceSync;

    private void LateUpdate()
    {
        _framesSinceSync++;
        var syncFrame = _framesSinceSync >= _syncCount;
        if (syncFrame)
        {
            _framesSinceSync = 0;
            foreach (var cam in cameras)
            {
                RenderIfDue(cam);
            }
        }

        ActionUtil.RunActionList(_renderDoneActionsTick);
        if (syncFrame)
        {
            ActionUtil.RunActionList(_renderDoneActionsSync);
        }
    }

    private void RenderIfDue(CameraRendererCamera cam)
    {
        if (!cam.RenderAllowed || cam.renderTexture == null)
        {
            return;
        }

        cam.syncFramesSinceRender++;
        if (cam.syncFramesSinceRender < Math.Max(1, cam.SyncSkip))
        {
            return;
        }
        cam.syncFramesSinceRender = 0;

        // A skipped frame is rendered but not handed on, so readers never see a frame drawn
        // before the scene settled.
        var skip = cam.framesToSkip > 0;
        if (skip)
        {
            cam.framesToSkip--;
        }

        var pixelCount = cam.renderTexture.width * cam.renderTexture.height;
        if (cam.buffer == null || cam.buffer.PixelCount != pixelCount)
        {
            cam.buffer = new CameraRendererCameraBuffer(pixelCount);
        }

        var index = cam.bufferIndex;
        cam.bufferIndex = (cam.bufferIndex + 1) % cam.buffer.Count;
        var target = cam.buffer.GetNativeArray(index);
        AsyncGPUReadback.RequestIntoNativeArray(ref target, cam.renderTexture, 0, request =>
        {
            if (request.hasError || skip || !_asyncRenderActions.TryGetValue(cam.identifier, out var actions))
            {
                return;
            }
            foreach (var action in actions)
            {
                action(cam, index);
            }
        });
    }

    public static void AddAsyncRenderAction(Action<CameraRendererCamera, int> action, CameraRendererCameraIdentifier identifier)
    {
        if (!Instance._asyncRenderActions.TryGetValue(identifier, out var actions))
        {
            actions = new List<Action<CameraRendererCamera, int>>();
            Instance._asyncRenderActions[identifier] = actions;
        }
        actions.Add(action);
    }

    public static void AddRenderDoneActionTick(Action action)
    {
        Instance._renderDoneActionsTick.Add(action);
    }

    public static void AddRenderDoneActionSync(Action action)
    {
        Instance._renderDoneActionsSync.Add(action);
    }

    public static CameraRendererCamera GetCameraRendererCamera(CameraRendererCameraIdentifier identifier)
    {
        return Instance.cameras.Find(cam => cam.identifier == identifier);
    }

    public static void SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier identifier, bool state)
    {
        var cam = GetCameraRendererCamera(identifier);
        if (cam == null)
        {
            return;
        }
        cam.RenderAllowed = state;
        if (cam.camera != null)
        {
            cam.camera.enabled = state;
        }
    }

    public static void SetRenderAllowedStateForCameras(List<CameraRendererCameraIdentifier> identifiers, bool state)
    {
        foreach (var identifier in identifiers)
        {
            SetRenderAllowedStateForCamera(identifier, state);
        }
    }

    /// <summary>The camera's next frameCount renders are not handed to its actions.</summary>
    public static void SkipFrameForCamera(CameraRendererCameraIdentifier identifier, int frameCount)
    {
        var cam = GetCameraRendererCamera(identifier);
        if (cam != null)
        {
            cam.framesToSkip = Math.Max(cam.framesToSkip, frameCount);
        }
    }

    /// <summary>Takes the sync count from the device rendering director after it changed.</summary>
    public static void UpdateRenderingCamSetup()
    {
        Instance._syncCount = DeviceRenderingDirector.GetSyncCount();
        Instance._framesSinceSync = 0;
    }
}
