using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alririo.Tests
{
    static class TestEnv
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Points Mono's local event log at a fresh folder. The two logs share their first eight
        /// characters, which one store does not allow, so each test starts with its own.
        /// </summary>
        public static void NewEventLog()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewDir());
        }

        public static bool Logged(string log, string text, EventLogEntryType type)
        {
            return new EventLog(log).Entries.Cast<EventLogEntry>().Any(e => e.Message.Contains(text) && e.EntryType == type);
        }
    }
}
