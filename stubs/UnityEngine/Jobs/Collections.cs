// Stand-in for Unity.Collections: NativeArray over a managed array. Not the real engine.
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

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            // The allocator and options are ignored. The managed array is always zeroed, even for
            // UninitializedMemory.
            array = new T[length];
        }

        public bool IsCreated
        {
            get { return array != null; }
        }

        public int Length
        {
            get { return array.Length; }
        }

        public T this[int index]
        {
            get { return array[index]; }
            set { array[index] = value; }
        }

        public void Dispose()
        {
            array = null;
        }
    }
}
