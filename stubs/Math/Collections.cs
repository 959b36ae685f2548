// Stand-in for the game engine (not the engine's code): native containers, jobs (run at once) and the Burst attribute.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    // Unmanaged memory; copies of the struct share it. Disposing twice throws.
    public unsafe struct NativeArray<T> : IDisposable where T : struct
    {
        static readonly HashSet<IntPtr> live = new HashSet<IntPtr>();
        void* ptr;
        int length;

        /// <summary>
        /// The allocator is ignored, so Invalid or None still allocates memory here, whereas Unity
        /// rejects those two with an ArgumentException.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            nuint bytes = (nuint)Math.Max(1L, (long)length * Unsafe.SizeOf<T>());
            ptr = options == NativeArrayOptions.ClearMemory ? NativeMemory.AllocZeroed(bytes) : NativeMemory.Alloc(bytes);
            this.length = length;
            lock (live) live.Add((IntPtr)ptr);
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator) { CopyFrom(array); }

        NativeArray(void* ptr, int length) { this.ptr = ptr; this.length = length; }

        public int Length => length;
        public bool IsCreated => ptr != null;

        public T this[int index]
        {
            get => Unsafe.Read<T>(At(index));
            set => Unsafe.Write(At(index), value);
        }

        void* At(int index)
        {
            if (ptr == null) throw new ObjectDisposedException("NativeArray");
            if ((uint)index >= (uint)length) throw new IndexOutOfRangeException($"Index {index} of {length}");
            return (byte*)ptr + (long)index * Unsafe.SizeOf<T>();
        }

        // A view of the same memory as elements of U; not to be disposed itself.
        public NativeArray<U> Reinterpret<U>(int expectedTypeSize) where U : struct =>
            new NativeArray<U>(ptr, (int)((long)length * expectedTypeSize / Unsafe.SizeOf<U>()));

        public void CopyFrom(T[] array)
        {
            if (array.Length != length) throw new ArgumentException("Length mismatch");
            for (int i = 0; i < length; i++) this[i] = array[i];
        }

        public T[] ToArray()
        {
            var a = new T[length];
            for (int i = 0; i < length; i++) a[i] = this[i];
            return a;
        }

        public void Dispose()
        {
            lock (live)
                if (ptr == null || !live.Remove((IntPtr)ptr))
                    throw new InvalidOperationException("NativeArray already disposed, or a view");
            NativeMemory.Free(ptr);
            ptr = null;
            length = 0;
        }
    }

    public struct NativeList<T> : IDisposable where T : struct
    {
        List<T> list;
        public NativeList(Allocator allocator) : this(0, allocator) { }
        public NativeList(int initialCapacity, Allocator allocator) { list = new List<T>(initialCapacity); }
        public bool IsCreated => list != null;
        public int Length => list.Count;
        public T this[int index] { get => list[index]; set => list[index] = value; }
        public void Add(T value) => list.Add(value);
        public void Dispose() => list = null;
    }

    public struct NativeQueue<T> : IDisposable where T : struct
    {
        Queue<T> queue;
        public NativeQueue(Allocator allocator) { queue = new Queue<T>(); }
        public bool IsCreated => queue != null;
        public int Count => queue.Count;
        public void Enqueue(T value) => queue.Enqueue(value);
        public T Dequeue() => queue.Dequeue();
        public void Dispose() => queue = null;
    }

    public struct NativeBitArray : IDisposable
    {
        ulong[] bits;
        int length;
        /// <summary>
        /// The options argument is ignored and the bits always start cleared, even with
        /// UninitializedMemory, which in Unity leaves them unset.
        /// </summary>
        public NativeBitArray(int numBits, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            bits = new ulong[(numBits + 63) / 64];
            length = numBits;
        }
        public bool IsCreated => bits != null;
        public int Length => length;
        public bool IsSet(int pos) => (bits[Check(pos) >> 6] & (1UL << pos)) != 0;
        public void Set(int pos, bool value)
        {
            if (value) bits[Check(pos) >> 6] |= 1UL << pos;
            else bits[Check(pos) >> 6] &= ~(1UL << pos);
        }
        public void SetBits(int pos, bool value, int numBits)
        {
            for (int i = pos; i < pos + numBits; i++) Set(i, value);
        }
        int Check(int pos) => (uint)pos < (uint)length ? pos : throw new IndexOutOfRangeException($"Bit {pos} of {length}");
        public void Dispose() => bits = null;
    }
}

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }

    // Jobs run on the calling thread when scheduled, so a handle is always complete.
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
    }

    public static class IJobExtensions
    {
        /// <summary>
        /// dependsOn is ignored and the job runs at once on the calling thread, whereas Unity
        /// queues it for a worker thread until that dependency completes.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}
