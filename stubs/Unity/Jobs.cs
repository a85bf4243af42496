// Stand-in for Unity's C# Job System (Unity.Jobs), not Unity's code: only the handle type and the worker count that
// the UI Toolkit startup workaround (src/UI/UIToolkitTextJobsDisabler.cs) finds by reflection. No jobs run here.
using System;

namespace Unity.Jobs
{
    public struct JobHandle { }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility
    {
        /// <summary>Worker threads for jobs; Unity's default is one fewer than the logical cores.</summary>
        public static int JobWorkerCount { get; set; } = Math.Max(1, Environment.ProcessorCount - 1);
    }
}
