// A plain stand-in for Unity's engine API (namespace Unity.Collections), so that the project's
// code can run here without Unity. Native memory is a managed array here.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        TempJob,
        Persistent
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            array = new T[length];
        }

        public int Length => Items.Length;

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        /// <summary> The backing array; throws once this array has been disposed. </summary>
        internal T[] Items => array ?? throw new ObjectDisposedException("NativeArray");

        public void Dispose()
        {
            if (array == null)
                throw new ObjectDisposedException("NativeArray");
            array = null;
        }
    }

    public struct NativeSlice<T> where T : struct
    {
        private T[] array;
        private int start;
        private int length;

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            this.array = array.Items;
            this.start = start;
            this.length = length;
        }

        public void CopyFrom(NativeSlice<T> slice)
        {
            Array.Copy(slice.array, slice.start, array, start, length);
        }
    }
}
