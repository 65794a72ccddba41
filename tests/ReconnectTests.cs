using System.Runtime.InteropServices;
using Xunit;

namespace Kactus.ComBridge.Tests
{
    [Collection("server")]
    public class ReconnectTests
    {
        private readonly Server server;

        public ReconnectTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void RetriedCallsRebuildTheChannelAndLogInAgain()
        {
            using (var bridge = Server.Open("ana"))
            {
                server.Restart();
                int recsOut;
                object parameters = "x", ownerData = null;
                Assert.Equal("Empleados: select [x]", bridge.AS_GetRecords("Empleados", 0, out recsOut, 0, "select", ref parameters, ref ownerData));

                server.Restart();
                object dataOut;
                string error;
                Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            }
        }

        [Fact]
        public void AFailedLoginAfterReconnectRaisesTheServersText()
        {
            using (var bridge = Server.Open(""))
            {
                server.Restart();
                int recsOut;
                object parameters = "x", ownerData = null;
                var ex = Assert.Throws<COMException>(() => bridge.AS_GetRecords("Empleados", 0, out recsOut, 0, "select", ref parameters, ref ownerData));
                Assert.Equal("The user is missing", ex.Message);
            }
        }

        [Fact]
        public void CallsThatAreNotRetriedReportTheLostConnectionAndDisposeStillSucceeds()
        {
            var bridge = Server.Open("ana");
            server.Restart();
            object dataOut;
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out dataOut));
            bridge.Dispose();
        }
    }
}
