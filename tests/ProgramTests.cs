/*
 * Runs the built tool as a child mono process with command-line switches and checks the event logs
 * and sources it leaves in a store shared through the MONO_EVENTLOG_TYPE variable. Each test
 * constructor picks a new store folder, so every test starts with no logs. Run requires exit code
 * 0 in every case, including the usage path.
 */
using System;
using System.Diagnostics;
using System.IO;
using AC_EventLog;
using Xunit;
using EventLog = System.Diagnostics.EventLog;

// Both singletons wipe their log on first use and every test points MONO_EVENTLOG_TYPE at its
// store, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VesuviusEventLogCreator.Tests
{
    /// <summary>
    /// Starts the tool as a user does, under mono, each test with its own store folder.
    /// </summary>
    public class ProgramTests
    {
        private static readonly string[] VesuviusSources = { "VesuviusDebug", "VesuviusLog", "VesuviusMiddleTier", "VesuviusHam", "VesuviusGUI", "VesuviusDC" };
        private static readonly string[] NivnaSources = { "NIDebug", "NIVNALog", "NIVNAController", "NIHam", "NIGUI", "NIDC" };

        public ProgramTests()
        {
            // The child process inherits the variable, so it and this process share the store.
            string store = Path.Combine(Path.GetTempPath(), "vesuvius-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
        }

        private static string Run(params string[] args)
        {
            string exe = typeof(ManagedEventLog).Assembly.Location;
            // Arguments are joined with spaces after the quoted path; an empty argument leaves
            // only a trailing space, so the tool gets no arguments.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, since waiting first can block once the
                // redirected pipe fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private static void AssertRegistered(string log, string[] sources)
        {
            Assert.True(EventLog.Exists(log));
            foreach (string source in sources)
            {
                // Each source must map to the expected log on the local machine, written as ".".
                Assert.Equal(log, EventLog.LogNameFromSourceName(source, "."));
            }
        }

        [Fact]
        public void AddCreatesBothLogsWithTheirSourcesAndAgainLeavesThemEmpty()
        {
            Run("-a");
            AssertRegistered("Vesuvius", VesuviusSources);
            AssertRegistered("NIVNA", NivnaSources);

            EventLog.WriteEntry("VesuviusMiddleTier", "before second -a");
            EventLog.WriteEntry("NIVNAController", "before second -a");
            // A second -a must succeed with the logs already present, keep every source and leave
            // both logs empty, dropping the entries written just above.
            Run("-a");

            AssertRegistered("Vesuvius", VesuviusSources);
            AssertRegistered("NIVNA", NivnaSources);
            Assert.Empty(new EventLog("Vesuvius").Entries);
            Assert.Empty(new EventLog("NIVNA").Entries);
        }

        [Fact]
        public void DeleteRemovesBothLogsAndSucceedsWithNone()
        {
            // Deleting when no log exists must still exit with 0.
            Run("-d");
            Run("-a");
            Run("-d");

            Assert.False(EventLog.Exists("Vesuvius"));
            Assert.False(EventLog.Exists("NIVNA"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("-A")]
        public void OtherArgumentsPrintUsageAndCreateNoLog(string arg)
        {
            // "-A" is treated like no argument, so the switch check is case-sensitive.
            string output = Run(arg);

            Assert.Contains("Usage:", output);
            Assert.Contains("VesuviusEventLogCreator -a : Add Logs", output);
            Assert.Contains("VesuviusEventLogCreator -d : Delete Logs", output);
            Assert.False(EventLog.Exists("Vesuvius"));
            Assert.False(EventLog.Exists("NIVNA"));
        }
    }
}
