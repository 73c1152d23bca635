/*
 * Exercises the two logging singletons in-process against one local event log store in a temporary
 * folder, then reads entries back through System.Diagnostics.EventLog (the alias picks it over the
 * AC_EventLog class) to check source, type, instance id and category. The store path is static, so
 * every test shares it and entries from earlier tests remain; lookups therefore go by unique
 * message text, and counts are taken as differences.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AC_EventLog;
using Xunit;
using EventLog = System.Diagnostics.EventLog;

namespace VesuviusEventLogCreator.Tests
{
    /// <summary>
    /// Drives the two singletons in this process, as another program does, on one store for the
    /// whole run.
    /// </summary>
    public class ManagedLogTests
    {
        /// <summary>
        /// Static, so it is computed once per run and reused by every instance xUnit creates.
        /// </summary>
        private static readonly string Store = Path.Combine(Path.GetTempPath(), "vesuvius-" + Guid.NewGuid().ToString("N"));

        public ManagedLogTests()
        {
            // xUnit makes a new instance per test, so this reruns before each test, setting the
            // same store each time.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Store);
        }

        private static EventLogEntry Find(string log, string message)
        {
            // SingleOrDefault returns null when no entry has the message and throws when two do,
            // so messages must not repeat within a log of the shared store.
            return new EventLog(log).Entries.Cast<EventLogEntry>().SingleOrDefault(e => e.Message == message);
        }

        private static void AssertEntry(string log, string message, string source, EventLogEntryType type, short category)
        {
            EventLogEntry entry = Find(log, message);
            Assert.NotNull(entry);
            Assert.Equal(source, entry.Source);
            Assert.Equal(type, entry.EntryType);
            Assert.Equal(100, entry.InstanceId);
            Assert.Equal(category, entry.CategoryNumber);
        }

        [Fact]
        public void EventLogWritersWriteToVesuviusAndSkipBadArguments()
        {
            IManagedEventLog log = ManagedEventLog.GetInstance();
            // Taken before writing so the final count check holds despite entries left by earlier
            // tests.
            int before = new EventLog("Vesuvius").Entries.Count;

            log.WriteInfoToCajaNueva("caja info");
            log.WriteErrorToDebug("debug error");
            log.WriteInfoFromSource(ManagedEventLog.LogSources.SOURCE_HAM, "ham info");
            // With arguments 5, 2, 3 the GPIB writer is expected to log from VesuviusDC as a
            // Warning with category 3.
            log.WriteToCajaNuevaGPIB(Encoding.ASCII.GetBytes("gpib warning"), 5, 2, 3);
            // Source value 6 here, the GPIB argument 6 and a null byte buffer below are all
            // expected to write nothing.
            log.WriteInfoFromSource((ManagedEventLog.LogSources)6, "source 6");
            log.WriteToCajaNuevaGPIB(Encoding.ASCII.GetBytes("gpib source 6"), 6, 2, 3);
            log.WriteToCajaNuevaGPIB(null, 5, 2, 3);

            AssertEntry("Vesuvius", "caja info", "VesuviusLog", EventLogEntryType.Information, 6);
            AssertEntry("Vesuvius", "debug error", "VesuviusDebug", EventLogEntryType.Error, 7);
            AssertEntry("Vesuvius", "ham info", "VesuviusHam", EventLogEntryType.Information, 6);
            AssertEntry("Vesuvius", "gpib warning", "VesuviusDC", EventLogEntryType.Warning, 3);
            Assert.Null(Find("Vesuvius", "source 6"));
            Assert.Null(Find("Vesuvius", "gpib source 6"));
            // Seven calls, four entries: the rejected calls added nothing, even under another
            // message.
            Assert.Equal(before + 4, new EventLog("Vesuvius").Entries.Count);
        }

        [Fact]
        public void ServiceLogWritersWriteToNivnaAndRaiseTheEventAfterErrorsAndGpib()
        {
            IManagedServiceLog log = ManagedServiceLog.GetInstance();
            int raised = 0;
            EventHandler count = (sender, e) => raised++;
            // The singleton outlives the test, so the handler is removed in finally to stop later
            // tests counting into it.
            log.NewServiceLogEntryEvent += count;
            try
            {
                log.WriteInfoToCajaNueva("service caja info");
                log.WriteInfoToDebug("service debug info");
                log.WriteInfoFromSource(ManagedServiceLog.LogSources.SOURCE_MIDDLETIER, "service controller info");
                // Information writes raise no event, each error raises one, and the GPIB write
                // raises one even as Information, giving 0, 3, then 4.
                Assert.Equal(0, raised);
                log.WriteErrorToCajaNueva("service caja error");
                log.WriteErrorToDebug("service debug error");
                log.WriteErrorFromSource(ManagedServiceLog.LogSources.SOURCE_HAM, "service ham error");
                Assert.Equal(3, raised);
                log.WriteToCajaNuevaGPIB(Encoding.ASCII.GetBytes("service gpib info"), 5, 4, 3);
                Assert.Equal(4, raised);
            }
            finally
            {
                log.NewServiceLogEntryEvent -= count;
            }

            AssertEntry("NIVNA", "service caja info", "NIVNALog", EventLogEntryType.Information, 6);
            AssertEntry("NIVNA", "service debug info", "NIDebug", EventLogEntryType.Information, 7);
            AssertEntry("NIVNA", "service controller info", "NIVNAController", EventLogEntryType.Information, 6);
            AssertEntry("NIVNA", "service caja error", "NIVNALog", EventLogEntryType.Error, 6);
            AssertEntry("NIVNA", "service debug error", "NIDebug", EventLogEntryType.Error, 7);
            AssertEntry("NIVNA", "service ham error", "NIHam", EventLogEntryType.Error, 6);
            AssertEntry("NIVNA", "service gpib info", "NIDC", EventLogEntryType.Information, 3);
        }

        [Fact]
        public void OrderThenClearEmptiesTheLogAndRegistersAnUnknownSource()
        {
            IManagedEventLog events = ManagedEventLog.GetInstance();
            IManagedServiceLog service = ManagedServiceLog.GetInstance();
            events.WriteInfoToCajaNueva("to be cleared");
            service.WriteInfoToCajaNueva("to be cleared");

            // Ordering registers the name as a new source on the log, still present after the
            // clear, as the checks below show.
            events.OrderManagedEventLog("VesuviusOrdered");
            events.CajaClearLog();
            service.OrderManagedServiceLog("NIVNAOrdered");
            service.CajaClearLog();

            Assert.Equal("Vesuvius", EventLog.LogNameFromSourceName("VesuviusOrdered", "."));
            Assert.Equal("NIVNA", EventLog.LogNameFromSourceName("NIVNAOrdered", "."));
            Assert.Empty(new EventLog("Vesuvius").Entries);
            Assert.Empty(new EventLog("NIVNA").Entries);
        }

        [Fact]
        public void WritesWhileSuspendedAreDroppedAndWritesAfterRestoreKept()
        {
            ManagedEventLog events = ManagedEventLog.GetInstance();
            IManagedServiceLog service = ManagedServiceLog.GetInstance();
            int raised = 0;
            EventHandler count = (sender, e) => raised++;
            service.NewServiceLogEntryEvent += count;
            try
            {
                events.SuspendLog();
                service.SuspendLog();
                events.WriteErrorToCajaNueva("while suspended");
                service.WriteErrorToCajaNueva("while suspended");
            }
            finally
            {
                // Restored in finally so a failure cannot leave the shared singletons suspended
                // for the next test.
                events.RestoreLog();
                service.RestoreLog();
            }
            events.WriteErrorToCajaNueva("after restore");
            service.WriteErrorToCajaNueva("after restore");
            service.NewServiceLogEntryEvent -= count;

            Assert.Null(Find("Vesuvius", "while suspended"));
            Assert.Null(Find("NIVNA", "while suspended"));
            Assert.NotNull(Find("Vesuvius", "after restore"));
            Assert.NotNull(Find("NIVNA", "after restore"));
            // Only the error written after restore raised the event.
            Assert.Equal(1, raised);
        }
    }
}
