// Tests of print-job status, printer capabilities, quantities and copies, counters.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BarTender.Managed.ConditionalPrinting;
using BarTender.Managed.Serialization;
using Maestro.Interface;
using Microsoft.Win32.SafeHandles;
using Xunit;
using static Native;

/// <summary>
/// xUnit calls Dispose after each test. It restores the host strings, the job monitor, the return
/// data, the printer settings, the pending quantities and the counter setup that the tests change.
/// </summary>
public unsafe class PrintingTests : IDisposable
{
    /// <summary>
    /// Every job uses the same printer name, so raised events match the monitor.
    /// </summary>
    private static void Start(uint job) => Module1.InitializeJobMonitor(Chars("Desk Printer"), job);

    /// <summary>
    /// The returned count is 0 once monitoring has ended, as the tests check.
    /// </summary>
    private static int Raise(uint job, JobEventType type, JobEventInfo info) => EventMonitor.RaiseJobEvent("Desk Printer", job, type, info);

    private static (string, string) Status()
    {
        // Fresh native strings receive the status and description on each call.
        ATL.MfcString* status = Str(""), description = Str("");
        Module1.CopyJobStatusToNative(status, description);
        return (Text(status), Text(description));
    }

    // Whether the event behind the native handle the host waits on is signaled.
    private static bool Signaled()
    {
        // The wrapper does not own the handle (ownsHandle false), so the host's event is never
        // closed. WaitOne(0) checks the state without blocking.
        var wait = new EventWaitHandle(false, EventResetMode.ManualReset);
        wait.SafeWaitHandle = new SafeWaitHandle((IntPtr)Module1.GetJobCompletedEventHandle(), false);
        return wait.WaitOne(0);
    }

    public void Dispose()
    {
        // Clears every host string id these tests set.
        for (uint id = 34149U; id <= 34161U; id++)
            HostStrings.Set(id, null);
        Module1.ResetJobMonitor();
        *Module1.GetReturnPrintDataInstance() = default;
        // Empty paths drop the printer settings that a test loaded.
        Module1.InitializeBartenderData(Chars(""), Chars(""));
        Module1.PendingFirstQuantity = Module1.PendingSecondQuantity = 0;
        Module1.PendingQuantityChanged = false;
        Module1.PerformanceCategoryName = Module1.PerformanceCategoryHelp = null;
        Module1.PerformanceCounterNames.Clear();
    }

    [Fact]
    public void JobCompletesWithPageCountThroughTheSpooler()
    {
        HostStrings.Set(34157U, "Job queued");
        XMLReturnPrintDataSingleton* returnData = Module1.GetReturnPrintDataInstance();
        // Only active return data records the page count on completion.
        returnData->Active = true;
        Start(41U);
        Assert.True(Module1.IsJobMonitorInitialized());
        // A spooled job reports status Queued, with the host's text as the description.
        Raise(41U, JobEventType.Spooled, new JobEventInfo());
        Assert.Equal(("Queued", "Job queued"), Status());

        Raise(41U, JobEventType.Printed, new JobEventInfo());
        // Completion with 7 pages sets the verified status, ends monitoring, records the pages and
        // signals the event.
        Raise(41U, JobEventType.Completed, new JobEventInfo { PagesPrinted = 7 });
        Assert.Equal("Sent (Printing Verified)", Status().Item1);
        Assert.True(Module1.IsJobMonitorCompleted());
        Assert.False(Module1.IsJobMonitorInitialized());
        Assert.Equal(7, returnData->PagesPrinted[0]);
        Assert.True(Signaled());
        // Monitoring ended: the spooler's later events reach nobody.
        Assert.Equal(0, Raise(41U, JobEventType.Sent, new JobEventInfo()));

        // The message data services session reaches the host's services.
        Assert.False(Module1.IsMessageDataServicesEnabled());
        HostSettings.Set("MessageDataServices", "True");
        Assert.True(Module1.IsMessageDataServicesEnabled());
        // Only the job id 77 and the printer name are checked, as they appear in the logged
        // arguments.
        Module1.StartJobMonitorSession(77, default, Chars("Desk Printer"), null, null, null, null, null, 41, default, null, 5U, null, false, null, true);
        Assert.Contains(HostCalls.Log, e => e.Name == "StartPrintJobMonitor" && e.Args.StartsWith("77|") && e.Args.Contains("|Desk Printer|"));
        HostSettings.Set("MessageDataServices", null);
    }

    [Fact]
    public void JobMonitor_CancelEndsWithoutCompleting_InactiveReturnDataKeepsNoPages()
    {
        HostStrings.Set(34151U, "Job cancelled");
        XMLReturnPrintDataSingleton* data = Module1.GetReturnPrintDataInstance();
        data->Active = true;
        Start(5U);
        // Cancelling ends monitoring without completing, but it still signals and records the 2
        // pages.
        Raise(5U, JobEventType.Cancelled, new JobEventInfo { PagesPrinted = 2 });
        Assert.Equal(("Cancelled", "Job cancelled"), Status());
        Assert.False(Module1.IsJobMonitorCompleted() || Module1.IsJobMonitorInitialized());
        Assert.True(Module1.WasJobMonitorInitialized() && Signaled());
        Assert.Equal(2, data->PagesPrinted[0]);

        // With the return data inactive, starting job 6 resets the event. Completion then signals
        // it, but the recorded pages stay 2.
        data->Active = false;
        Start(6U);
        Assert.False(Signaled());
        Raise(6U, JobEventType.Completed, new JobEventInfo { PagesPrinted = 9 });
        Assert.True(Module1.IsJobMonitorCompleted() && Signaled());
        Assert.Equal(2, data->PagesPrinted[0]);

        // Disposing a monitor stops the shared subscription but leaves the flag as it was.
        Start(7U);
        // Disposing any new monitor stops the shared subscription, so events reach nobody, yet the
        // initialized flag stays true.
        new JobEventsMonitor().Dispose();
        Assert.Equal(0, Raise(7U, JobEventType.Sent, new JobEventInfo()));
        Assert.True(Module1.IsJobMonitorInitialized());

        // The reset clears the was-initialized flag, the completed flag and the event.
        Module1.ResetJobMonitor();
        Assert.False(Module1.WasJobMonitorInitialized() || Module1.IsJobMonitorCompleted() || Signaled());
    }

    [Fact]
    public void JobMonitor_EachMonitoringErrorEndsWithItsText_JobErrorKeepsMonitoring()
    {
        // Maps each monitoring error to the host text id it reports.
        var ids = new Dictionary<ErrorType, uint>
        {
            { ErrorType.EventMonitoringDisabled, 34158U }, { ErrorType.SpoolFileReadFailed, 34161U },
            { ErrorType.SpoolFileWriteFailed, 34160U }, { ErrorType.PrinterDeleted, 34159U }, { ErrorType.SpoolDriverFailure, 34149U },
        };
        foreach (KeyValuePair<ErrorType, uint> error in ids)
        {
            HostStrings.Set(error.Value, "error " + error.Value);
            Start(10U);
            // Each error reaches one receiver and ends monitoring with status Unknown and that
            // error's text. After the loop, a further error reaches nobody.
            Assert.Equal(1, EventMonitor.RaiseError(error.Key));
            Assert.Equal(("Unknown", "error " + error.Value), Status());
        }
        Assert.False(Module1.IsJobMonitorInitialized() || Module1.IsJobMonitorCompleted());
        Assert.True(Signaled());
        Assert.Equal(0, EventMonitor.RaiseError(ErrorType.PrinterDeleted));

        Start(20U);
        // A job error keeps monitoring running and reports the printer's status text.
        Raise(20U, JobEventType.Error, new JobEventInfo { PrinterStatus = "Out of labels" });
        Assert.Equal(("Error", "Out of labels"), Status());
        Assert.True(Module1.IsJobMonitorInitialized());
    }

    [Fact]
    public void PrinterFeaturesComeFromTheSettingsFiles()
    {
        // Lines map a name to its features; the printers file also has a # comment line.
        string models = TempFile("Disc 100 = CD, EPDI, ForceLeadTools\n"), printers = TempFile("# printers\nShipping = Thermal, Roll, NewDeviceContext\n");
        Module1.InitializeBartenderData(Chars(models), Chars(printers));
        // The printer name matches regardless of case, and "Thermal" comes from the printer's line
        // whatever the model.
        Assert.True(Module1.IsThermalPrinter(Chars("shipping"), Chars("Other")));
        // CD comes from the model's features, so another model is not a CD printer.
        Assert.True(Module1.IsCdPrinter(Chars("Shipping"), Chars("Disc 100")));
        Assert.False(Module1.IsCdPrinter(Chars("Shipping"), Chars("Other")));
        Assert.False(Module1.IsPagePrinter(Chars("Shipping"), Chars("Disc 100")));
        Assert.True(Module1.IsEpdiPrinterModel(Chars("Disc 100")));

        // Only a change of setting 7 reloads the printer settings.
        System.IO.File.WriteAllText(printers, "Shipping = Page\n");
        // Setting 6 is ignored, so the old printer features remain.
        Module1.OnLocationSettingChanged(null, 6);
        Assert.False(Module1.IsPagePrinter(Chars("Shipping"), Chars("")));
        Module1.OnLocationSettingChanged(null, 7);
        Assert.True(Module1.IsPagePrinter(Chars("Shipping"), Chars("")));
        System.IO.File.Delete(models);
        System.IO.File.Delete(printers);
    }

    [Fact]
    public void QuantitiesCopiesConditionsAndPublisherReachTheHost()
    {
        // The quantities reach this open form: type 0 sets the first, type 1 the second, and the
        // changed flag is set.
        var form = new SerializationForm();
        Module1.SetPrintQuantity(null, 0, 25);
        Module1.SetPrintQuantity(null, 1, 4);
        form.Close();
        Assert.Equal((25, 4, true), (form.FirstQuantity, form.SecondQuantity, form.QuantityChanged));

        PrintCopiesData source = new PrintCopiesData { Copies = 3 }, target = default;
        // The copy returns the target pointer.
        Assert.True(Module1.CopyCopiesData((CopiesData*)&target, (CopiesData*)&source) == &target);
        Assert.Equal(3, target.Copies);
        source.Copies = 8;
        Module1.CopySerializedCopiesData((SerializedCopiesData*)&target, (SerializedCopiesData*)&source);
        Assert.Equal(8, target.Copies);

        var fields = new List<PrintConditionField> { new PrintConditionField("Old", false) };
        GCHandle handle = GCHandle.Alloc(fields);
        // The list is replaced by the named source, which is not a database field, followed by the
        // qualified database field.
        WithActiveDoc("Sku", () => Module1.SetConditionalPrintFields((void*)GCHandle.ToIntPtr(handle)), "Lot");
        handle.Free();
        Assert.Equal(new[] { "Lot False", "[Orders].[Sku] True" }, fields.Select(f => f.Name + " " + f.IsDatabaseField));

        PerformancePublisher* publisher = Module1.GetPerformancePublisher();
        PerformancePublisher before = *publisher;
        Module1.FlushPerformancePublisher();
        Module1.FlushPerformancePublisher();
        Module1.ResetPerformancePublisher();
        Module1.SetPerformancePublisherSize(512);
        // The combined effect of two flushes, a reset and a size of 512 is Counter +2, Seconds +1
        // and Size +512.
        Assert.Equal((before.Counter + 2, before.Seconds + 1, before.Size + 512), (publisher->Counter, publisher->Seconds, publisher->Size));
        *publisher = before;
    }

    [Fact]
    public void PrintQuantity_TypeAndValueBounds()
    {
        // With no form open, type 0 leaves the changed flag false.
        Module1.SetPrintQuantity(null, 0, 5);
        Assert.False(Module1.PendingQuantityChanged);
        var form = new SerializationForm();
        // Types -1 and 3 and a value of 0 are all ignored by the form.
        Module1.SetPrintQuantity(null, -1, 5);
        Module1.SetPrintQuantity(null, 3, 5);
        Module1.SetPrintQuantity(null, 0, 0);
        Assert.Equal((0, 0, false), (form.FirstQuantity, form.SecondQuantity, form.QuantityChanged));
        Module1.SetPrintQuantity(null, 1, 1);
        Assert.Equal((0, 1, true), (form.FirstQuantity, form.SecondQuantity, form.QuantityChanged));
        // Type 2 stores nothing and keeps the flag, but pushes the pending values.
        Module1.PendingFirstQuantity = 6;
        Module1.PendingQuantityChanged = false;
        // The form now shows the pending values, 6 for the first quantity and a cleared flag.
        Module1.SetPrintQuantity(null, 2, 9);
        form.Close();
        Assert.Equal((6, 1, false), (form.FirstQuantity, form.SecondQuantity, form.QuantityChanged));
    }

    [Fact]
    public void HostCountersAreInstalledCreatedAndRemoved()
    {
        const string category = "Label Jobs (test)";
        Module1.PerformanceCategoryName = category;
        Module1.PerformanceCategoryHelp = "Counters of the test host";
        Module1.PerformanceCounterNames.Add(new KeyValuePair<string, string>("Labels", "Labels printed"));
        Module1.PerformanceCounterNames.Add(new KeyValuePair<string, string>("Jobs", "Jobs sent"));
        // Registering creates the category and its counters, and unregistering removes the whole
        // category.
        Module1.RegisterPerformanceCounters();
        Assert.True(PerformanceCounterCategory.CounterExists("Jobs", category));
        Module1.UnregisterPerformanceCounters();
        Assert.False(PerformanceCounterCategory.Exists(category));

        Module1.RegisterPerformanceCounters();
        Module1.CreatePerformanceCounters();
        // The counters are reached through a handle, and the values read back from new read-only
        // counters are the raw increments, 3 and 5.
        Dictionary<string, PerformanceCounter> counters = Module1.GetCounterDictionaryHandleTarget(Module1.PerformanceCounters);
        counters["Jobs"].IncrementBy(3);
        counters["Labels"].IncrementBy(5);
        Assert.Equal(3L, new PerformanceCounter(category, "Jobs", true).RawValue);
        Assert.Equal(5L, new PerformanceCounter(category, "Labels", true).RawValue);
    }
}
