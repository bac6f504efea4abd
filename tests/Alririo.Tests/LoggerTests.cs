/*
 * Checks that each of the two logger singletons creates its event source on first use and writes
 * an information entry to its log. Each run goes through a new AppDomain, so no instance is left
 * over from an earlier run. The log name and text cross into that domain by SetData, since the
 * callback takes no arguments.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace Alririo.Tests
{
    public class LoggerTests
    {
        [Theory]
        [InlineData("Alririo Integration Manager")]
        [InlineData("Alririo Smart Cloud Integration Pack")]
        public void FirstCallCreatesTheSourceAndWrites(string log)
        {
            TestEnv.NewEventLog();
            // A fresh domain holds no cached instance, so GetInstance creates the source.
            AppDomain domain = AppDomain.CreateDomain(log, null, AppDomain.CurrentDomain.SetupInformation);
            string text = Guid.NewGuid().ToString();
            domain.SetData("log", log);
            domain.SetData("text", text);
            domain.DoCallBack(WriteThroughGetInstance);
            AppDomain.Unload(domain);
            Assert.True(TestEnv.Logged(log, text, EventLogEntryType.Information));
        }

        static void WriteThroughGetInstance()
        {
            var d = AppDomain.CurrentDomain;
            EventLog log = (string)d.GetData("log") == "Alririo Integration Manager"
                ? Logger.EventLog.GetInstance() : WindowsLogger.EventLog.GetInstance();
            log.WriteEntry((string)d.GetData("text"));
        }
    }
}
