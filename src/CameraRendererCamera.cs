using System;
using UnityEngine;

/// <summary>
/// One render camera of the device LEDs or the display: the texture it draws into and the buffer
/// its pixels are read back to. It renders on every SyncSkip-th sync frame while RenderAllowed.
/// </summary>
[Serializable]
public class CameraRendererCamera
{
    public CameraRendererCameraIdentifier identifier;
    public Camera camera;
    public RenderTexture renderTexture;
    public int SyncSkip = 1;
    public bool RenderAllowed;

    [NonSerialized] public CameraRendererCameraBuffer buffer;
    [NonSerialized] public int syncFramesSinceRender;
    [NonSerialized] public int framesToSkip;
    [NonSerialized] public int bufferIndex;
}
