using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PIM_Client;
using Xunit;

namespace Alririo.Tests
{
    public sealed class RunningPimServer : IDisposable
    {
        public readonly int Port;
        readonly StandIn server;

        public RunningPimServer()
        {
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the server to take.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = new StandIn("PimServer.exe", Port.ToString());
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    public class PIMClientTests : IClassFixture<RunningPimServer>
    {
        readonly int port;
        readonly Common pim;

        public PIMClientTests(RunningPimServer server)
        {
            port = server.Port;
            pim = new Common("admin", "admin", "127.0.0.1", port);
        }

        [Fact]
        public void NodeLifecycle()
        {
            dynamic added = pim.nodes.AddNode("127.0.0.9");
            string id = added.node.id;
            // The read below checks that the describe set by this edit survives the proxy-agent
            // edit that follows.
            pim.nodes.EditNode(id, "rack 3");
            pim.nodes.UpdateNodeProxyAgent(id, "127.0.0.1:9000");
            dynamic read = pim.nodes.GetNode(id);
            Assert.Equal("rack 3", (string)read.node.describe);
            Assert.Equal("127.0.0.1:9000", (string)read.node.proxy_agent);
            pim.nodes.UnmanageNode(id);
            Assert.Equal("false", (string)((dynamic)pim.nodes.GetNode(id)).node.managed);
            pim.nodes.ManageNode(id);
            Assert.Equal("true", (string)((dynamic)pim.nodes.GetNode(id)).node.managed);
            Assert.Equal("0", (string)((dynamic)pim.nodes.DeleteNode(id)).result);
            // After the delete the server finds no node with this id and answers with result -1.
            Assert.Equal("-1", (string)((dynamic)pim.nodes.GetNode(id)).result);
        }

        [Fact]
        public void DiscoveryIntervalAndStatus()
        {
            pim.confs.SetElapse("300");
            Assert.Equal("300", (string)((dynamic)pim.confs.GetElapse()).elapse);
            pim.client.start_manual_dscv();
            Assert.Equal("discovering", (string)((dynamic)pim.client.get_manual_discovering_stauts()).status);
            pim.client.stop_manual_dscv();
            Assert.Equal("stopped", (string)((dynamic)pim.client.get_manual_discovering_stauts()).status);
        }

        [Fact]
        public void ChangedPasswordRefusesTheOldOne()
        {
            dynamic added = pim.confs.AddPimUser("operator", "old");
            Assert.Equal("0", (string)((dynamic)pim.confs.EditPimPwd((string)added.user.id, "operator", "old", "new")).result);
            // The old password no longer matches any user, so the server refuses the request with
            // 401 and result -1.
            Assert.Equal("-1", (string)((dynamic)new Common("operator", "old", "127.0.0.1", port).confs.GetElapse()).result);
            Assert.Equal("0", (string)((dynamic)new Common("operator", "new", "127.0.0.1", port).confs.GetElapse()).result);
        }

        [Fact]
        public void EventIsReadThenDeleted()
        {
            // Event 2 comes from the state file the server loaded, and deleting it here removes it
            // for the rest of the run.
            Assert.Equal("Upper Non-critical - going high", (string)((dynamic)pim.events.GetEvent("2")).@event.describe);
            pim.events.DeleteEvent("2");
            Assert.Equal("-1", (string)((dynamic)pim.events.GetEvent("2")).result);
        }

        [Fact]
        public void BasicAuthWithAWrongPasswordFails()
        {
            // Global is static, so the switch to Basic credentials is undone in finally for the
            // other tests.
            Global.auth_method = "BasicAuth";
            try
            {
                Assert.Equal("-1", (string)((dynamic)new Common("admin", "wrong", "127.0.0.1", port).confs.GetPimIp()).result);
                Assert.Equal("0", (string)((dynamic)pim.confs.GetPimIp()).result);
            }
            finally
            {
                Global.auth_method = "AddHeader";
            }
        }

        [Fact]
        public void LogWritesOnlyAtOrAboveTheLevel()
        {
            Global.log_file = Path.Combine(TestEnv.NewDir(), "pim.log");
            // With WARN as the threshold, INFO falls below it, while WARN and FATAL are written
            // with their level before the text.
            Global.log_level = "WARN";
            try
            {
                BaseClass.Log(BaseClass.log_level.INFO, "below");
                BaseClass.Log(BaseClass.log_level.WARN, "at");
                BaseClass.Log(BaseClass.log_level.FATAL, "above");
                string written = File.ReadAllText(Global.log_file);
                Assert.DoesNotContain("below", written);
                Assert.Contains("WARN - at", written);
                Assert.Contains("FATAL - above", written);
            }
            finally
            {
                Global.log_level = "DEBUG";
            }
        }
    }
}
