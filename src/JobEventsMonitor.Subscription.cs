// Own missing code of JobEventsMonitor: starting and resetting the monitoring of one print job.
using System;
using System.Runtime.InteropServices;
using Maestro.Interface;

internal partial class JobEventsMonitor
{
    /// <summary>
    /// Starts tracking job spoolerId on printer: after a Reset (a job still being tracked is
    /// unsubscribed, since the state is shared), the handlers of this class are subscribed to the
    /// event monitor for that job.
    /// </summary>
    public static void Initialize(string printer, uint spoolerId)
    {
        JobEventsMonitor.Reset();
        JobEventsMonitor.m_printerName = printer;
        JobEventsMonitor.m_spoolerId = spoolerId;
        EventMonitor monitor = JobEventsMonitor.m_eventMonitor;
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Spooled, OnJobSpooled);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Started, OnJobStarted);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Sent, OnJobSent);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Printed, OnJobPrinted);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Paused, OnJobPaused);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Resumed, OnJobResumed);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Completed, OnJobCompleted);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Cancelled, OnJobCancelled);
        monitor.SubscribeJobEvent(printer, spoolerId, JobEventType.Error, OnJobError);
        monitor.ErrorHandler = ErrorHandler;
        JobEventsMonitor.m_initialized = true;
        JobEventsMonitor.m_wasInitialized = true;
    }

    /// <summary>
    /// Stops any tracking and returns every flag and the status to their starting values.
    /// </summary>
    public static unsafe void Reset()
    {
        if (JobEventsMonitor.m_initialized)
            JobEventsMonitor.UnsubscribeEvents();
        JobEventsMonitor.m_initialized = false;
        JobEventsMonitor.m_wasInitialized = false;
        JobEventsMonitor.m_completed = false;
        JobEventsMonitor.m_completedEvent.Reset();
        JobEventsMonitor.m_lastStatus = string.Empty;
        JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*)Module1.GetStringBuffer((ATL.MfcStringData*)Module1.GetString(34149U))));
    }
}
