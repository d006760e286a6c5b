// Stand-in for the native host's performance counters: its category and counters (names and help
// texts set by the host's part) are installed through AddCounterCreationData, created as counters
// held by the host's counter handles, and removed again.
using System.Collections.Generic;
using System.Diagnostics;

internal unsafe partial class Module1
{
    /// <summary>The host's counter category and its help text; null until the host's part sets them.</summary>
    internal static string PerformanceCategoryName;
    internal static string PerformanceCategoryHelp;

    /// <summary>The host's counters in order: name and help text of each; empty until the host's part fills it.</summary>
    internal static readonly List<KeyValuePair<string, string>> PerformanceCounterNames = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// The created counters: by name in the dictionary handle, and one handle per counter (in
    /// PerformanceCounterNames order) owning it. Null while none are created.
    /// </summary>
    internal static CounterDictionaryRoot* PerformanceCounters;
    private static PerformanceCounterRoot* s_counterHandles;
    private static int s_counterCount;

    internal static void InstallPerformanceCounterCategory()
    {
        var counters = new CounterCreationDataCollection();
        foreach (KeyValuePair<string, string> counter in PerformanceCounterNames)
        {
            AddCounterCreationData(counters, counter.Key, counter.Value);
        }
        if (!PerformanceCounterCategory.Exists(PerformanceCategoryName))
        {
            PerformanceCounterCategory.Create(PerformanceCategoryName, PerformanceCategoryHelp, PerformanceCounterCategoryType.SingleInstance, counters);
        }
    }

    internal static void CreatePerformanceCounterInstances()
    {
        ReleasePerformanceCounters();
        var counters = new Dictionary<string, PerformanceCounter>();
        s_counterHandles = (PerformanceCounterRoot*)@new((ulong)(PerformanceCounterNames.Count * sizeof(PerformanceCounterRoot)));
        for (; s_counterCount < PerformanceCounterNames.Count; s_counterCount++)
        {
            var counter = new PerformanceCounter(PerformanceCategoryName, PerformanceCounterNames[s_counterCount].Key, false);
            AllocPerformanceCounterHandleWithTarget(s_counterHandles + s_counterCount, counter);
            counters[counter.CounterName] = counter;
        }
        PerformanceCounters = SetCounterDictionaryHandleTarget(AllocCounterDictionaryHandle((CounterDictionaryRoot*)@new(8)), counters);
    }

    /// <summary>The counters are closed and their handles freed before the category is deleted.</summary>
    internal static void RemovePerformanceCounterCategory()
    {
        ReleasePerformanceCounters();
        if (PerformanceCounterCategory.Exists(PerformanceCategoryName))
        {
            PerformanceCounterCategory.Delete(PerformanceCategoryName);
        }
    }

    private static void ReleasePerformanceCounters()
    {
        for (; s_counterCount > 0; s_counterCount--)
        {
            GetPerformanceCounterFromHandle(s_counterHandles + s_counterCount - 1).Dispose();
            FreePerformanceCounterHandle(s_counterHandles + s_counterCount - 1);
        }
        delete(s_counterHandles);
        s_counterHandles = null;
        if (PerformanceCounters != null)
        {
            FreeCounterDictionaryHandle(PerformanceCounters);
            delete(PerformanceCounters);
            PerformanceCounters = null;
        }
    }
}
