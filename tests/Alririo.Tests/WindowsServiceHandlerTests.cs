/*
 * Drives WindowsServiceHandler through start, stop and restart against services registered as
 * files in the directory named by SERVICE_CONTROL_DIR, and checks the warning left when a service
 * has no such file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Alririo.Tests
{
    public class WindowsServiceHandlerTests
    {
        [Fact]
        public void StartStopAndRestartARegisteredService()
        {
            string services = TestEnv.NewDir();
            Environment.SetEnvironmentVariable("SERVICE_CONTROL_DIR", services);
            // A file named after the service registers it, and the test expects the service to
            // stay RUNNING between its start and stop calls.
            File.WriteAllText(Path.Combine(services, "sleeper"), "sleep 600");
            TestEnv.NewEventLog();
            var handler = new WindowsServiceHandler.WindowsServiceHandler("sleeper");
            Assert.Equal("STOPPED", handler.GetPIMStatus());
            handler.StartPIMService();
            Assert.Equal("RUNNING", handler.GetPIMStatus());
            handler.StopPIMService();
            Assert.Equal("STOPPED", handler.GetPIMStatus());
            handler.RestartPIMService();
            Assert.Equal("RUNNING", handler.GetPIMStatus());
            // Stopping at the end leaves no service running after the test.
            handler.StopPIMService();
        }

        [Fact]
        public void AServiceThatIsNotRegisteredLeavesAWarning()
        {
            Environment.SetEnvironmentVariable("SERVICE_CONTROL_DIR", TestEnv.NewDir());
            TestEnv.NewEventLog();
            Assert.Equal(-1, new WindowsServiceHandler.WindowsServiceHandler("missing").StartPIMService());
            Assert.True(TestEnv.Logged("Alririo Smart Cloud Integration Pack", "Service:missing can't be started", EventLogEntryType.Warning));
        }
    }
}
