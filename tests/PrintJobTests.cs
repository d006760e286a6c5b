using System;
using System.Runtime.InteropServices;
using Maestro.Interface;
using Xunit;

public unsafe class PrintJobTests
{
    [Fact]
    public void J4_JobCompletesWithPageCountThroughTheSpooler()
    {
        HostStrings.Set(34157U, "Job queued");
        HostStrings.Set(34154U, "Printing verified");
        XMLReturnPrintDataSingleton* returnData = Module1.GetReturnPrintDataInstance();
        returnData->Active = true;
        IntPtr printer = Marshal.StringToHGlobalUni("Label Printer");
        Module1.InitializeJobMonitor((char*)printer, 41U);
        Assert.True(Module1.IsJobMonitorInitialized());

        EventMonitor.RaiseJobEvent("Label Printer", 41U, JobEventType.Spooled, new JobEventInfo());
        ATL.MfcString* status = Native.Str(""), description = Native.Str("");
        Module1.CopyJobStatusToNative(status, description);
        Assert.Equal("Queued", Native.Text(status));
        Assert.Equal("Job queued", Native.Text(description));

        EventMonitor.RaiseJobEvent("Label Printer", 41U, JobEventType.Printed, new JobEventInfo());
        EventMonitor.RaiseJobEvent("Label Printer", 41U, JobEventType.Completed, new JobEventInfo { PagesPrinted = 7 });
        Module1.CopyJobStatusToNative(status, description);
        Assert.Equal("Sent (Printing Verified)", Native.Text(status));
        Assert.True(Module1.IsJobMonitorCompleted());
        Assert.False(Module1.IsJobMonitorInitialized());
        Assert.Equal(7, returnData->PagesPrinted[0]);
        Assert.True(JobEventsMonitor.CompletedEvent.WaitOne(0));
        // Monitoring ended: the spooler's later events reach nobody.
        Assert.Equal(0, EventMonitor.RaiseJobEvent("Label Printer", 41U, JobEventType.Sent, new JobEventInfo()));
        returnData->Active = false;
        Module1.ResetJobMonitor();
    }
}
