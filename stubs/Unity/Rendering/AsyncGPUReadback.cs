// Stand-in for the engine's GPU readback (UnityEngine.Rendering), written from the calls the project makes.
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    /// <summary>A finished readback of a texture.</summary>
    public struct AsyncGPUReadbackRequest
    {
        public bool hasError { get; internal set; }
    }

    /// <summary>
    /// Nothing is drawn here, so a readback gives blank pixels of the texture's size. It finishes at
    /// once and calls its callback before returning.
    /// </summary>
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null) where T : struct
        {
            int size = src.width * src.height;
            var request = new AsyncGPUReadbackRequest { hasError = output.Length < size };
            if (!request.hasError)
            {
                for (int i = 0; i < size; i++)
                {
                    output[i] = default;
                }
            }
            callback?.Invoke(request);
            return request;
        }
    }
}
