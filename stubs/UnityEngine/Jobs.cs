// Stand-ins for Unity.Collections, Unity.Jobs and Unity.Burst (Unity engine packages): a
// NativeArray over a managed array, and IJobParallelFor jobs run for every index on a worker.
using System;
using System.Threading.Tasks;

namespace Unity.Collections
{
    public enum Allocator { Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] array;

        public NativeArray(int length, Allocator allocator) { array = new T[length]; }

        public T this[int index] { get { return array[index]; } set { array[index] = value; } }

        public T[] ToArray() { return (T[])array.Clone(); }

        public void Dispose() { array = null; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
}

namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        internal Task task;

        public bool IsCompleted { get { return task == null || task.IsCompleted; } }

        public void Complete() { task?.Wait(); }
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>Runs Execute for every index in 0..arrayLength-1 on worker threads.</summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            return new JobHandle { task = Task.Run(() => Parallel.For(0, arrayLength, i => jobData.Execute(i))) };
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}
