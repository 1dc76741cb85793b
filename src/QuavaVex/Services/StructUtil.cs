using System;
using System.Runtime.InteropServices;

namespace QuavaVex.Services
{
    /// <summary>
    /// Turns sequential-layout structs into bytes and back, for packets to devices and games.
    /// </summary>
    public static class StructUtil
    {
        /// <summary>
        /// The struct's bytes; a length above 0 keeps only that many leading bytes.
        /// </summary>
        public static byte[] Serialize<T>(T value, uint length = 0) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }

            if (length > 0 && length < bytes.Length)
            {
                Array.Resize(ref bytes, (int)length);
            }
            return bytes;
        }

        /// <summary>
        /// Reads the struct from the bytes starting at offset.
        /// </summary>
        public static T Deserialize<T>(byte[] bytes, uint offset = 0) where T : struct
        {
            T value = default;
            Deserialize(bytes, ref value, (int)offset);
            return value;
        }

        /// <summary>
        /// Fills value from the bytes starting at offset; bytes missing at the end of a short
        /// buffer leave the rest of the struct zero.
        /// </summary>
        public static void Deserialize<T>(byte[] bytes, ref T value, int offset) where T : struct
        {
            byte[] raw = new byte[Marshal.SizeOf(typeof(T))];
            Array.Copy(bytes, offset, raw, 0, Math.Max(0, Math.Min(raw.Length, bytes.Length - offset)));
            GCHandle handle = GCHandle.Alloc(raw, GCHandleType.Pinned);
            try
            {
                value = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
