// Stand-in for the print spooler's event service (Maestro.Interface): a device stand-in. Monitors
// subscribe handlers per printer and spooler job id; the host's part raises the spooler's job events
// and monitoring errors through RaiseJobEvent and RaiseError.
using System.Collections.Generic;

namespace Maestro.Interface
{
    public delegate void JobEventHandler(JobEventInfo eventInfo);

    public delegate void ErrorHandler(ErrorInfo errorInfo);

    public enum JobEventType
    {
        Spooled,
        Started,
        Sent,
        Printed,
        Paused,
        Resumed,
        Completed,
        Cancelled,
        Error,
    }

    public enum ErrorType
    {
        EventMonitoringDisabled,
        SpoolFileReadFailed,
        SpoolFileWriteFailed,
        PrinterDeleted,
        SpoolDriverFailure,
    }

    public class ErrorInfo
    {
        public ErrorInfo(ErrorType type)
        {
            Type = type;
        }

        public ErrorType Type { get; }
    }

    /// <summary>What the spooler reports with a job event: pages printed so far and the printer's status text.</summary>
    public class JobEventInfo
    {
        public int PagesPrinted { get; set; }

        public string PrinterStatus { get; set; }
    }

    public class EventMonitor
    {
        private static readonly List<EventMonitor> s_monitors = new List<EventMonitor>();
        private readonly Dictionary<(string, uint), Dictionary<JobEventType, JobEventHandler>> m_jobs =
            new Dictionary<(string, uint), Dictionary<JobEventType, JobEventHandler>>();

        public EventMonitor()
        {
            lock (s_monitors)
                s_monitors.Add(this);
        }

        /// <summary>Receives monitoring errors; null stops them.</summary>
        public ErrorHandler ErrorHandler { get; set; }

        public void SubscribeJobEvent(string printer, uint spoolerId, JobEventType type, JobEventHandler handler)
        {
            lock (s_monitors)
            {
                if (!m_jobs.TryGetValue((printer, spoolerId), out var handlers))
                    m_jobs[(printer, spoolerId)] = handlers = new Dictionary<JobEventType, JobEventHandler>();
                handlers.TryGetValue(type, out JobEventHandler existing);
                handlers[type] = existing + handler;
            }
        }

        public void UnsubscribeJobEvents(string printer, uint spoolerId)
        {
            lock (s_monitors)
                m_jobs.Remove((printer, spoolerId));
        }

        /// <summary>
        /// The spooler reports an event of job spoolerId on printer. Every handler subscribed for it is
        /// called on the caller's thread; returns how many monitors received it.
        /// </summary>
        public static int RaiseJobEvent(string printer, uint spoolerId, JobEventType type, JobEventInfo info)
        {
            var targets = new List<JobEventHandler>();
            lock (s_monitors)
            {
                foreach (EventMonitor monitor in s_monitors)
                {
                    if (monitor.m_jobs.TryGetValue((printer, spoolerId), out var handlers) && handlers.TryGetValue(type, out JobEventHandler handler))
                        targets.Add(handler);
                }
            }
            foreach (JobEventHandler handler in targets)
                handler(info);
            return targets.Count;
        }

        /// <summary>The spooler reports a monitoring error to every monitor with an error handler; returns how many received it.</summary>
        public static int RaiseError(ErrorType type)
        {
            var targets = new List<ErrorHandler>();
            lock (s_monitors)
            {
                foreach (EventMonitor monitor in s_monitors)
                {
                    if (monitor.ErrorHandler != null)
                        targets.Add(monitor.ErrorHandler);
                }
            }
            foreach (ErrorHandler handler in targets)
                handler(new ErrorInfo(type));
            return targets.Count;
        }
    }
}
