using System;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Reads packet structs straight from received bytes.
    /// </summary>
    public static class ByteCaster
    {
        /// <summary>
        /// Copies the struct's layout from the start of the bytes. Bytes beyond the struct are
        /// ignored; fewer bytes than the struct's size throw ArgumentException, so a short packet
        /// is never read past its end.
        /// </summary>
        public static T GetStructure<T>(this byte[] bytes) where T : struct
        {
            if (bytes.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new ArgumentException($"{bytes.Length} bytes are too few for {typeof(T).Name} ({Marshal.SizeOf(typeof(T))} bytes).");
            }

            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// True when the first count bytes of both buffers are the same.
        /// </summary>
        public static bool BuffersEqual(byte[] a, byte[] b, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
