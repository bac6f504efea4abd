/*
 * Sends PET traps with the snmptrap tool to a PETParser that runs for the whole test class, then
 * reads what it writes into the SCOM state file and the event log. The fixture builds the parser
 * once, and each test starts its own state file. Eventually polls that file, because the parser
 * handles traps while the test goes on.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Alririo.Tests
{
    public sealed class RunningPETParser : IDisposable
    {
        readonly PETParser Parser;

        public RunningPETParser()
        {
            // A state file exists before the parser starts; each test later makes its own with
            // ScomState.New.
            ScomState.New();
            Parser = new PETParser();
            Parser.main();
            // Gives the receiver time to bind the trap port.
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            Parser.Stop();
            Parser.Dispose();
        }
    }

    public class PETParserTests : IClassFixture<RunningPETParser>
    {
        public PETParserTests(RunningPETParser running)
        {
        }

        /// <summary>Sends a trap to this machine's trap port with Debian's snmptrap.</summary>
        static void SnmpTrap(string enterprise, int specificTrap, int sensorNumber)
        {
            // The sensor number goes in as two hex digits (12 gives 0C), and every other field of
            // the PET is the same for each trap.
            string pet = string.Concat(Enumerable.Repeat("00", 16)) + "0001" + "00000000" + "0000" + "20201020" +
                sensorNumber.ToString("X2") + "0701" + "5701FF0000000000" + "19" + "00000000" + "0000";
            var snmptrap = Process.Start(new ProcessStartInfo("snmptrap", "-v 1 -c public 127.0.0.1 " + enterprise +
                " 127.0.0.2 6 " + specificTrap + " 0 " + enterprise + ".1 x " + pet) { UseShellExecute = false });
            snmptrap.WaitForExit();
            Assert.Equal(0, snmptrap.ExitCode);
        }

        /// <summary>Waits for the consumer; a read that meets the state file half written counts as not yet.</summary>
        static void Eventually(Func<bool> condition)
        {
            // Up to 100 tries 100 ms apart, about ten seconds, before the final check.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    if (condition())
                        return;
                }
                catch (System.Xml.XmlException)
                {
                }
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void AssertionBecomesAnEventOnItsComponent()
        {
            string state = ScomState.New();
            // 65801 is 0x010101, read as sensor type 1, event type 1, offset 1, the same way
            // DecodingRules' warning reads the 0x01010F trap.
            SnmpTrap("1.3.6.1.4.1.3183.1.1", 65801, 12);
            Eventually(() => ScomState.Events(state, "Temperature").Length == 1);
            var inserted = ScomState.Events(state, "Temperature")[0];
            Assert.Equal("2", (string)inserted.Attribute("Number"));
            Assert.Equal("Temperature: Upper Critical - going high, Sensor Number: 12", (string)inserted.Element("Message"));
            // The alert ID joins the sensor number and the specific trap with an underscore.
            Assert.Contains("<AlertID>12_65801</AlertID>", (string)inserted.Element("Data"));
        }

        [Fact]
        public void DecodingRules()
        {
            // Two open alerts that differ only in sensor number, so the test can see that the
            // deassertion closes just one.
            string state = ScomState.New(ScomState.Alert("12_65801", "Temperature", "Error"), ScomState.Alert("13_65801", "Temperature", "Error"));
            // Bit 7 set: the deassertion of 65801 closes the alert of sensor 12 alone.
            SnmpTrap("1.3.6.1.4.1.3183.1.1", 65801 | 0x80, 12);
            Eventually(() => ScomState.Events(state, "Temperature").Length == 1);
            // The closed alert goes to 255, while the other stays at 0.
            Assert.Equal("255", ScomState.ResolutionState(state, "12_65801"));
            Assert.Equal("0", ScomState.ResolutionState(state, "13_65801"));
            Assert.StartsWith("Deassertion- Temperature", (string)ScomState.Events(state, "Temperature")[0].Element("Message"));

            // Offset 15 of a temperature threshold has no row; another enterprise isn't a PET; nor is a
            // datagram that isn't SNMP. Each leaves a warning and the consumer goes on.
            SnmpTrap("1.3.6.1.4.1.3183.1.1", 0x01010F, 12);
            SnmpTrap("1.3.6.1.4.1.8072", 65801, 12);
            using (var udp = new UdpClient())
                udp.Send(new byte[] { 0x30, 0x03, 0x02, 0x01 }, 4, "127.0.0.1", 162);
            // This trap's sensor type is 4, not 1. The test waits until PRO.MonitoredHost holds
            // two events before checking the three warnings.
            SnmpTrap("1.3.6.1.4.1.3183.1.1", 0x040102, 48);
            Eventually(() => ScomState.Events(state, "PRO.MonitoredHost").Length == 2);
            const string log = "Alririo Integration Manager";
            Assert.True(TestEnv.Logged(log, "PET not in the table: sensor type 1, event type 1, offset 15", EventLogEntryType.Warning));
            Assert.True(TestEnv.Logged(log, "Not a PET: enterprise 1.3.6.1.4.1.8072", EventLogEntryType.Warning));
            Assert.True(TestEnv.Logged(log, "Unable to read a trap", EventLogEntryType.Warning));
            // None of the rejected traps added to Temperature, so its one event is still the
            // deassertion.
            Assert.Single(ScomState.Events(state, "Temperature"));
        }
    }
}
