using Unity.Collections;
using UnityEngine;

/// <summary>
/// The pixels read back from one render camera, in two arrays used in turn, so a frame handed to
/// the readers stays whole while the next one is read back.
/// </summary>
public class CameraRendererCameraBuffer
{
    private readonly NativeArray<Color32>[] _nativeArrays;

    public CameraRendererCameraBuffer(int pixelCount)
    {
        _nativeArrays = new[]
        {
            new NativeArray<Color32>(pixelCount, Allocator.Persistent),
            new NativeArray<Color32>(pixelCount, Allocator.Persistent)
        };
    }

    public int PixelCount => _nativeArrays[0].Length;

    public int Count => _nativeArrays.Length;

    public NativeArray<Color32> GetNativeArray(int index)
    {
        return _nativeArrays[index];
    }
}
