// Engine stand-in: the profiler's memory figures, taken from the .NET garbage collector and the process.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        // Bytes in use on the managed heap.
        public static uint GetMonoUsedSize()
        {
            return Clamp(GC.GetTotalMemory(false));
        }

        // Bytes the process holds in memory, the managed heap's bytes in use among them.
        public static uint GetMonoHeapSize()
        {
            return Clamp(Environment.WorkingSet);
        }

        private static uint Clamp(long bytes)
        {
            return (uint)Math.Min(Math.Max(bytes, 0L), uint.MaxValue);
        }
    }
}
