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
                var discovery = new Libv02();
                discovery.RMCP_Ping("127.0.0.1", "127.0.0.4");
                Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, discovery.tmpIP.ToArray().OrderBy(ip => ip));
            }
        }

        [Fact]
        public void FruNeedsTheRightPasswordAndNamesItsMaker()
        {
            using (StandIn.Bmc("127.0.0.2", "Alririo", "R2000"))
            using (StandIn.Bmc("127.0.0.3", "Other", "X100"))
            {
                var discovery = new Libv02();
                // A wrong password, and below it a wrong user name, leave ProductName empty and
                // the maker unmatched.
                discovery.GetFRU("127.0.0.2", "admin", "wrong");
                Assert.Equal("", discovery.ProductName);
                Assert.False(discovery.IsOwner("Alririo"));
                discovery.GetFRU("127.0.0.2", "nobody", "admin");
                Assert.False(discovery.IsOwner("Alririo"));
                discovery.GetFRU("127.0.0.2", "admin", "admin");
                Assert.Equal("R2000", discovery.ProductName);
                Assert.True(discovery.IsOwner("Alririo"));
                discovery.Clear_Geted_FRUInfo();
                discovery.GetFRU("127.0.0.3", "admin", "admin");
                Assert.Equal("X100", discovery.ProductName);
                Assert.False(discovery.IsOwner("Alririo"));
            }
        }

        [Fact]
        public void SetPEFPointsTheAlertsAtTheManagementServer()
        {
            using (var bmc = StandIn.Bmc("127.0.0.2", "Alririo", "R2000"))
            {
                var discovery = new Libv02();
                discovery.SetPEF("127.0.0.2", "127.0.0.1", "admin", "admin");
                Assert.NotNull(bmc.Printed("Alert destination 1: 127.0.0.1"));
                Assert.NotNull(bmc.Printed("PEF configuration parameter 1: 01"));
                Assert.Equal(1, discovery.InsertDES_flage_Content.History_entry);
                Assert.Contains("7F-00-00-01", discovery.InsertDES_flage_Content.History_content);
                Assert.Equal(1, discovery.InsertAlert_Flage_Content.History_entry);
                Assert.NotNull(bmc.Printed("PEF configuration parameter 9 entry 1: " + discovery.InsertAlert_Flage_Content.History_content));
                Assert.Equal(1, discovery.InsertPEF_Flage_Content.History_entry);
                Assert.NotNull(bmc.Printed("PEF configuration parameter 6 entry 1: " + discovery.InsertPEF_Flage_Content.History_content));
            }
        }
    }
}
