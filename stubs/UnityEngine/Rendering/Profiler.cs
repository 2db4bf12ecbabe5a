// Engine stand-in: the profiler's memory figures, taken from the .NET garbage collector.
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

        // Bytes the managed heap holds, never less than the bytes in use.
        public static uint GetMonoHeapSize()
        {
            GCMemoryInfo info = GC.GetGCMemoryInfo();
            long used = GC.GetTotalMemory(false);
            return Clamp(Math.Max(used, Math.Max(info.HeapSizeBytes, info.TotalCommittedBytes)));
        }

        private static uint Clamp(long bytes)
        {
            return (uint)Math.Min(Math.Max(bytes, 0L), uint.MaxValue);
        }
    }
}
