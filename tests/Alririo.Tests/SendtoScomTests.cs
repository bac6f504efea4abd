/*
 * Exercises SendtoScom.Insert and GetAlertID against alert state built with ScomState, then reads
 * the events and resolution states back from that state to check them; the last test points
 * SCOM_STATE at a file no code here writes, to reach the failure path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using InsertEvent;
using Xunit;

namespace Alririo.Tests
{
    public class SendtoScomTests
    {
        [Fact]
        public void AssertionCarriesTheHighestOpenSeverityToBothObjects()
        {
            // An Error alert is already open on Temperature, so the Warning inserted below is not
            // the most severe alert open.
            string state = ScomState.New(ScomState.Alert("7_65793", "Temperature", "Error"));
            // The flag true makes this an assertion; the alert ID expected below joins the id
            // argument 12 and the code 65799 with an underscore.
            Assert.True(new SendtoScom().Insert("Threshold", "Upper Non-critical - going high", "Temperature", "Warning", "65799", 12, "127.0.0.2", true, "1"));
            foreach (string component in new[] { "Temperature", "PRO.MonitoredHost" })
            {
                XElement inserted = Assert.Single(ScomState.Events(state, component));
                Assert.Equal("Alririo.Server.OOB", (string)inserted.Attribute("Publisher"));
                Assert.Equal("2", (string)inserted.Attribute("Number"));
                Assert.Contains("<AlertID>12_65799</AlertID>", (string)inserted.Element("Data"));
                Assert.Contains("<BMCIP>127.0.0.2</BMCIP>", (string)inserted.Element("Data"));
            }
            // A component other than the two checked above gets no event.
            Assert.Empty(ScomState.Events(state, "Cooling"));
        }

        [Fact]
        public void DeassertionClosesOnlyItsOwnAlert()
        {
            string state = ScomState.New(ScomState.Alert("12_65801", "Temperature", "Error"), ScomState.Alert("13_65799", "Temperature", "Warning"));
            var scom = new SendtoScom();
            // The flag false makes this a deassertion of 12_65801, which matches only the first of
            // the two seeded alerts.
            Assert.True(scom.Insert("Threshold", "Upper Critical - going high", "Temperature", "Critical", "65801", 12, "127.0.0.2", false, "1"));
            Assert.Equal("255", ScomState.ResolutionState(state, "12_65801"));
            Assert.Equal("0", ScomState.ResolutionState(state, "13_65799"));
            Assert.Equal("1", (string)Assert.Single(ScomState.Events(state, "Temperature")).Attribute("Number"));
            // In this state GetAlertID gives 1 for the closed alert and 0 for the one still open.
            Assert.Equal(1, scom.GetAlertID("12_65801", "127.0.0.2", true));
            Assert.Equal(0, scom.GetAlertID("13_65799", "127.0.0.2", true));
            // Each call closes the connection of the call before.
            Assert.Equal(1, ScomState.Sessions(state));
        }

        [Fact]
        public void MissingStateIsAConnectionFailure()
        {
            ScomState.New();
            Environment.SetEnvironmentVariable("SCOM_STATE", Path.Combine(TestEnv.NewDir(), "none.xml"));
            var scom = new SendtoScom();
            // With no state to reach, Insert returns false, GetAlertID returns -1 and a warning is
            // written to the event log.
            Assert.False(scom.Insert("Threshold", "Upper Critical - going high", "Temperature", "Critical", "65801", 12, "127.0.0.2", true, "1"));
            Assert.Equal(-1, scom.GetAlertID("12_65801", "127.0.0.2", true));
            Assert.True(TestEnv.Logged("Alririo Integration Manager", "SDK is not running", EventLogEntryType.Warning));
        }
    }
}
