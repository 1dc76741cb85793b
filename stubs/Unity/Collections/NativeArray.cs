// Stand-in for the engine's NativeArray and Allocator (Unity.Collections), written from the calls the project makes.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }

    /// <summary>
    /// A managed array in place of native memory; the allocator is not used. A sub-array is a view
    /// on the same elements, as in the engine.
    /// </summary>
    public struct NativeArray<T> where T : struct
    {
        private T[] array;
        private int offset;

        public NativeArray(int length, Allocator allocator)
        {
            array = new T[length];
            offset = 0;
            Length = length;
        }

        public NativeArray(NativeArray<T> source, Allocator allocator) : this(source.Length, allocator)
        {
            CopyFrom(source);
        }

        public int Length { get; private set; }

        public T this[int index]
        {
            get => array[offset + CheckIndex(index)];
            set => array[offset + CheckIndex(index)] = value;
        }

        private int CheckIndex(int index)
        {
            if (index < 0 || index >= Length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{Length}' Length.");
            }
            return index;
        }

        /// <summary>Copies all elements of the source, which must have the same length.</summary>
        public void CopyFrom(NativeArray<T> source)
        {
            if (source.Length != Length)
            {
                throw new ArgumentException("source and destination length must be the same");
            }
            Array.Copy(source.array, source.offset, array, offset, Length);
        }

        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > Length)
            {
                throw new ArgumentOutOfRangeException(nameof(start), $"Sub-array range {start}-{start + length - 1} is outside the range of the native array 0-{Length - 1}");
            }
            return new NativeArray<T> { array = array, offset = offset + start, Length = length };
        }
    }
}
