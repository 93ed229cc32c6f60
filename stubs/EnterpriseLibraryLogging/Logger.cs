// Stand-in for the Enterprise Library logging block, which no package registry serves here: it
// writes each entry, with its severity, to System.Diagnostics.Trace. Only the members that the
// program calls are here.
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry()
        {
            Severity = TraceEventType.Information;
        }

        public string Message { get; set; }

        public TraceEventType Severity { get; set; }
    }

    public static class Logger
    {
        public static void Write(object message)
        {
            Write(new LogEntry { Message = message == null ? null : message.ToString() });
        }

        public static void Write(LogEntry log)
        {
            Trace.WriteLine(string.Format("{0}: {1}", log.Severity, log.Message));
        }
    }
}
