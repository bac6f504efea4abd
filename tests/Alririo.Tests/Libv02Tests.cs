using System.Linq;
using Discovery_Lib_V02;
using Xunit;

namespace Alririo.Tests
{
    public class Libv02Tests
    {
        [Fact]
        public void PingFindsTheTwoBmcsOfTheRange()
        {
            using (StandIn.Bmc("127.0.0.2", "Alririo", "R2000"))
            using (StandIn.Bmc("127.0.0.3", "Other", "X100"))
            {
                var go = new Libv02();
                go.RMCP_Ping("127.0.0.1", "127.0.0.4");
                Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, go.tmpIP.ToArray().OrderBy(ip => ip));
            }
        }

        [Fact]
        public void FruNeedsTheRightPasswordAndNamesItsMaker()
        {
            using (StandIn.Bmc("127.0.0.2", "Alririo", "R2000"))
            using (StandIn.Bmc("127.0.0.3", "Other", "X100"))
            {
                var go = new Libv02();
                go.GetFRU("127.0.0.2", "admin", "wrong");
                Assert.Equal("", go.ProductName);
                Assert.False(go.IsOwner("Alririo"));
                go.GetFRU("127.0.0.2", "nobody", "admin");
                Assert.False(go.IsOwner("Alririo"));
                go.GetFRU("127.0.0.2", "admin", "admin");
                Assert.Equal("R2000", go.ProductName);
                Assert.True(go.IsOwner("Alririo"));
                go.Clear_Geted_FRUInfo();
                go.GetFRU("127.0.0.3", "admin", "admin");
                Assert.Equal("X100", go.ProductName);
                Assert.False(go.IsOwner("Alririo"));
            }
        }

        [Fact]
        public void SetPEFPointsTheAlertsAtTheManagementServer()
        {
            using (var bmc = StandIn.Bmc("127.0.0.2", "Alririo", "R2000"))
            {
                var go = new Libv02();
                go.SetPEF("127.0.0.2", "127.0.0.1", "admin", "admin");
                Assert.NotNull(bmc.Printed("Alert destination 1: 127.0.0.1"));
                Assert.NotNull(bmc.Printed("PEF configuration parameter 1: 01"));
                Assert.Equal(1, go.InsertDES_flage_Content.History_entry);
                Assert.Contains("7F-00-00-01", go.InsertDES_flage_Content.History_content);
                Assert.Equal(1, go.InsertAlert_Flage_Content.History_entry);
                Assert.NotNull(bmc.Printed("PEF configuration parameter 9 entry 1: " + go.InsertAlert_Flage_Content.History_content));
                Assert.Equal(1, go.InsertPEF_Flage_Content.History_entry);
                Assert.NotNull(bmc.Printed("PEF configuration parameter 6 entry 1: " + go.InsertPEF_Flage_Content.History_content));
            }
        }
    }
}
