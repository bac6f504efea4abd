using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DiscoveryService_Beta1;
using Xunit;

namespace Alririo.Tests
{
    public class DiscoveryServiceTests
    {
        const string Log = "Alririo Integration Manager";

        static void Configure(string weekMask, string rootManagementServer = "localhost")
        {
            DateTime now = DateTime.Now;
            new XMLLoader.XMLLoader().Save(new List<string> { "root", "admin" }, new List<string> { "admin", "admin" },
                new List<string> { "127.0.0.1" }, new List<string> { "127.0.0.4" }, rootManagementServer,
                new List<string> { "localhost" }, new List<string> { "127.0.0.1" }, weekMask, now.Hour.ToString(), now.Minute.ToString());
        }

        /// <summary>
        /// Returns the display names of the state file's objects of class System.NetworkDevice,
        /// read afresh on each call.
        /// </summary>
        static string[] NetworkDevices(string state)
        {
            return XDocument.Load(state).Root.Elements("Object").Where(o => (string)o.Attribute("Class") == "System.NetworkDevice")
                .Select(o => (string)o.Attribute("DisplayName")).ToArray();
        }

        [Fact]
        public void ScheduledRunRegistersTheAlririoBmcOnce()
        {
            string state = ScomState.New();
            using (var alririo = StandIn.Bmc("127.0.0.2", "Alririo", "R2000"))
            using (StandIn.Bmc("127.0.0.3", "Other", "X100"))
            {
                Configure("FE");
                var service = new working();
                service.dowork();
                // The timer's handler, called at the scheduled minute instead of waiting for it.
                MethodInfo onTimedEvent = typeof(working).GetMethod("OnTimedEvent", BindingFlags.NonPublic | BindingFlags.Instance);
                onTimedEvent.Invoke(service, new object[] { null, null });

                Assert.True(TestEnv.Logged(Log, "Server is discovered. ( BMC IP : 127.0.0.2, Product name : R2000.)", EventLogEntryType.Information));
                Assert.Equal(new[] { "127.0.0.2" }, NetworkDevices(state));
                Assert.NotNull(alririo.Printed("Alert destination 1: 127.0.0.1"));

                // A second run over the same range must find the BMC already registered and add no
                // second object.
                Configure("FE");
                onTimedEvent.Invoke(service, new object[] { null, null });
                Assert.Equal(new[] { "127.0.0.2" }, NetworkDevices(state));
            }
        }

        [Fact]
        public void AnUnreachableRootManagementServerLeavesTheBmcAsItIs()
        {
            string state = ScomState.New();
            using (var alririo = StandIn.Bmc("127.0.0.2", "Alririo", "R2000"))
            {
                // A .invalid host never resolves, so the run cannot reach the root management
                // server. The BMC then gets neither a SCOM object nor an alert destination.
                Configure("FE", "no-such-host.invalid");
                var service = new working();
                service.dowork();
                typeof(working).GetMethod("OnTimedEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { null, null });
                Assert.Empty(NetworkDevices(state));
                Assert.Null(alririo.Printed("Alert destination"));
            }
        }

        [Fact]
        public void StartFailsOnAWeekMaskThatIsNotHexadecimal()
        {
            TestEnv.NewEventLog();
            Configure("every day");
            // A week mask that is not hexadecimal makes dowork throw, and a failure audit is
            // logged.
            Assert.ThrowsAny<Exception>(() => new working().dowork());
            Assert.True(TestEnv.Logged(Log, "Unable to load setting files", EventLogEntryType.FailureAudit));
        }
    }
}
