/*
 * Tracks one print job through static state. Handlers for job events set a short status code and a
 * localized description. Completion, cancellation or a monitor error ends tracking: each signals a
 * manual-reset wait handle, unsubscribes the job from the event monitor, clears its error handler
 * and marks the monitor uninitialized. Waiters on CompletedEvent can then read LastStatus and
 * LastStatusDescription. The static constructor creates the monitor and the wait handle once;
 * instances exist so Dispose can unsubscribe a job that is still being tracked.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Maestro.Interface;

internal partial class JobEventsMonitor : IDisposable
{
  /// <summary>
  /// Shared across all jobs; created once in the static constructor.
  /// </summary>
  private static EventMonitor m_eventMonitor;
  /// <summary>
  /// Manual-reset, so once FinalizeJob or ErrorHandler sets it, it stays signaled for every waiter
  /// until it is reset.
  /// </summary>
  private static EventWaitHandle m_completedEvent;
  private static bool m_initialized;
  private static bool m_wasInitialized;
  /// <summary>
  /// Set by OnJobCompleted but not by the cancel or error paths, so IsCompleted separates a
  /// finished job from one that stopped some other way.
  /// </summary>
  private static bool m_completed;
  private static uint m_spoolerId;
  private static string m_printerName;
  private static string m_lastStatus;
  private static string m_lastStatusDescription;
  private static int m_printedPages;

  static unsafe JobEventsMonitor()
  {
    JobEventsMonitor.m_initialized = false;
    JobEventsMonitor.m_wasInitialized = false;
    JobEventsMonitor.m_completed = false;
    JobEventsMonitor.m_spoolerId = 0U;
    JobEventsMonitor.m_eventMonitor = new EventMonitor();
    JobEventsMonitor.m_completedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
    JobEventsMonitor.m_lastStatus = string.Empty;
    // The description starts as a localized resource string, read from native memory as UTF-16;
    // ErrorHandler uses the same resource for spool driver failures.
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34149U))));
  }

  private static unsafe void FinalizeJob(JobEventInfo eventInfo)
  {
    XMLReturnPrintDataSingleton* instance = Module1.GetReturnPrintDataInstance();
    // The pages-printed count goes to the native return-print data only when that singleton exists
    // and is active.
    if (instance != null && Module1.IsReturnPrintDataActive(instance))
      Module1.SetReturnPrintPages(instance, 0, (int) eventInfo.PagesPrinted);
    // Waiters are signaled before unsubscribing; clearing m_initialized afterwards makes a later
    // Dispose skip unsubscribing a second time.
    JobEventsMonitor.m_completedEvent.Set();
    JobEventsMonitor.m_eventMonitor.UnsubscribeJobEvents(JobEventsMonitor.m_printerName, JobEventsMonitor.m_spoolerId);
    JobEventsMonitor.m_eventMonitor.ErrorHandler = (ErrorHandler) null;
    JobEventsMonitor.m_initialized = false;
  }

  public static EventWaitHandle CompletedEvent
  {
    get
    {
      return JobEventsMonitor.m_completedEvent;
    }
  }

  public static string LastStatus
  {
    get
    {
      return JobEventsMonitor.m_lastStatus;
    }
  }

  public static string LastStatusDescription
  {
    get
    {
      return JobEventsMonitor.m_lastStatusDescription;
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public static bool IsInitialized()
  {
    return JobEventsMonitor.m_initialized;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public static bool WasInitialized()
  {
    return JobEventsMonitor.m_wasInitialized;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public static bool IsCompleted()
  {
    return JobEventsMonitor.m_completed;
  }

  public static unsafe void Initialize(char* printerName, uint spoolerId)
  {
    // Converts the native null-terminated UTF-16 printer name to a string and passes it, with the
    // same spooler id, to the string overload.
    JobEventsMonitor.Initialize(Marshal.PtrToStringUni(new IntPtr((void*) printerName)), spoolerId);
  }

  private static void OnJobCompleted(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_completed = true;
    JobEventsMonitor.FinalizeJob(eventInfo);
  }

  private static unsafe void OnJobCancelled(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Cancelled";
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34151U))));
    JobEventsMonitor.FinalizeJob(eventInfo);
  }

  private static unsafe void OnJobStarted(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Sending";
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34152U))));
  }

  private static unsafe void OnJobSent(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Sent";
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34153U))));
  }

  private static unsafe void OnJobPrinted(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Sent (Printing Verified)";
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34154U))));
  }

  private static unsafe void OnJobPaused(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Paused";
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34155U))));
  }

  private static unsafe void OnJobResumed(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Resumed";
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34156U))));
  }

  private static void OnJobError(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Error";
    // Unlike the other handlers, the description comes from the printer status reported with the
    // event, not a resource string, and tracking continues.
    JobEventsMonitor.m_lastStatusDescription = eventInfo.PrinterStatus;
  }

  private static unsafe void OnJobSpooled(JobEventInfo eventInfo)
  {
    JobEventsMonitor.m_lastStatus = "Queued";
    JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34157U))));
  }

  private static unsafe void ErrorHandler(ErrorInfo errorInfo)
  {
    JobEventsMonitor.m_lastStatus = "Unknown";
    // Each known error type maps to its own resource string. An unlisted type only asserts in
    // debug builds, keeps the previous description and still gets status Unknown.
    if (errorInfo.Type == ErrorType.EventMonitoringDisabled)
    {
      JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34158U))));
    }
    else if (errorInfo.Type == ErrorType.SpoolFileReadFailed)
    {
      JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34161U))));
    }
    else if (errorInfo.Type == ErrorType.SpoolFileWriteFailed)
    {
      JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34160U))));
    }
    else if (errorInfo.Type == ErrorType.PrinterDeleted)
    {
      JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34159U))));
    }
    else if (errorInfo.Type == ErrorType.SpoolDriverFailure)
    {
      JobEventsMonitor.m_lastStatusDescription = Marshal.PtrToStringUni(new IntPtr((void*) Module1.GetStringBuffer((ATL.MfcStringData*) Module1.GetString(34149U))));
    }
    else
      Debug.Assert(false);
    // Ends tracking in the same order as FinalizeJob, but reports no printed pages.
    JobEventsMonitor.m_completedEvent.Set();
    JobEventsMonitor.m_eventMonitor.UnsubscribeJobEvents(JobEventsMonitor.m_printerName, JobEventsMonitor.m_spoolerId);
    JobEventsMonitor.m_eventMonitor.ErrorHandler = (ErrorHandler) null;
    JobEventsMonitor.m_initialized = false;
  }

  private static void UnsubscribeEvents()
  {
    JobEventsMonitor.m_eventMonitor.UnsubscribeJobEvents(JobEventsMonitor.m_printerName, JobEventsMonitor.m_spoolerId);
    JobEventsMonitor.m_eventMonitor.ErrorHandler = (ErrorHandler) null;
  }

  [HandleProcessCorruptedStateExceptions]
  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
  {
    if (b)
    {
      if (JobEventsMonitor.m_eventMonitor == null)
        return;
      // Unsubscribes only while a job is tracked; after FinalizeJob or ErrorHandler has run,
      // m_initialized is false and Dispose does nothing.
      if (!JobEventsMonitor.m_initialized)
        return;
      JobEventsMonitor.UnsubscribeEvents();
    }
  }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }
}
