// Stand-in for the Windows event log's size and overflow settings, which Mono's local event log
// store (MONO_EVENTLOG_TYPE=local:DIR) refuses: this class keeps them on the object instead.
// Everything else is Mono's own System.Diagnostics.EventLog. Built only when not on Windows.
using System.Diagnostics;
using System.Linq;

namespace AC_EventLog
{
    public class EventLog : System.Diagnostics.EventLog
    {
        private OverflowAction overflowAction;
        private int retentionDays;

        public EventLog(string logName, string machineName)
            : base(logName, machineName)
        {
        }

        public EventLog(string logName, string machineName, string source)
            : base(logName, machineName, source)
        {
        }

        public new long MaximumKilobytes { get; set; }

        public new void ModifyOverflowPolicy(OverflowAction action, int retentionDays)
        {
            overflowAction = action;
            this.retentionDays = retentionDays;
        }

        public new static EventLog[] GetEventLogs(string machineName)
        {
            return System.Diagnostics.EventLog.GetEventLogs(machineName)
                .Select(log => { using (log) { return new EventLog(log.Log, machineName); } }).ToArray();
        }
    }
}
