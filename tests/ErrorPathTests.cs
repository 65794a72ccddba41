/*
 * Covers how AppServerComBridge fails and recovers: calls made before Set_Appserver, faults raised
 * by the server, and the server process restarting in the middle of a session. Restart kills the
 * process and starts a new one, so the bridge's session is lost. The tests check which calls the
 * bridge repeats after logging in again and which ones it reports with the idle-timeout text.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Kactus.ComBridge.Tests
{
    public class ErrorPathTests : IDisposable
    {
        private readonly Server server = new Server();

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void SetAppserverOpensTheChannelAndCallsBeforeItFail()
        {
            using (var closed = new AppServerComBridge())
            {
                object dataOut;
                string error;
                // With no channel yet, both the login and a provider call throw COMException.
                Assert.Throws<COMException>(() => closed.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
                Assert.Throws<COMException>(() => closed.AS_GetProviderNames());

                closed.Set_Appserver("localhost:" + Server.Port, "KNmMgpno");
                Assert.Equal(0, closed.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            }
        }

        [Fact]
        public void ServerFaultsReachTheClientAsCOMExceptionWithTheirMessage()
        {
            // Open ignores the login's result, so logging in with an empty user leaves the session
            // without a user and every call faults.
            var anonymous = Server.Open("");
            object dataOut, ownerData = null, parameters = 1;
            string error;
            int count;
            var calls = new Action[]
            {
                () => anonymous.AS_ApplyUpdates("P", null, 0, out count, ref ownerData),
                () => anonymous.AS_GetRecords("P", 0, out count, 0, "", ref parameters, ref ownerData),
                () => anonymous.AS_DataRequest("P", DBNull.Value),
                () => anonymous.AS_GetProviderNames(),
                () => anonymous.AS_GetParams("P", ref ownerData),
                () => anonymous.AS_RowRequest("P", 1, 0, ref ownerData),
                () => anonymous.AS_Execute("P", "", ref parameters, ref ownerData),
                () => anonymous.Generic(DBNull.Value, out dataOut),
                () => anonymous.BuscarFechaServidor(),
                () => anonymous.ActualizarSalidas("P"),
                () => anonymous.BuscarPathProgramaArreglo(new object[0], "", "", "", out dataOut),
                () => anonymous.GenerarRMT(new object[0]),
                () => anonymous.AsignaEmpresa(new object[0]),
                () => anonymous.EjecutarSQL(new object[0], out dataOut, out error),
            };
            foreach (var call in calls)
                Assert.Equal("Log in first: this session has no user", Assert.Throws<COMException>(call).Message);
            anonymous.Dispose();
        }

        [Fact]
        public void LostConnectionsRebuildTheChannelAndLogInAgain()
        {
            using (var bridge = Server.Open("ana"))
            {
                // The restart ends the session. This call still succeeds, so the bridge rebuilt
                // the channel, logged in again as ana and resent the call; "[x]" shows the scalar
                // was wrapped.
                server.Restart();
                int recsOut;
                object parameters = "x", ownerData = null;
                Assert.Equal("Empleados: select [x]", bridge.AS_GetRecords("Empleados", 0, out recsOut, 0, "select", ref parameters, ref ownerData));

                // The server may already have run an update or a statement, so after the new
                // login it is reported and not sent again.
                object dataOut;
                string error;
                var notResent = new Action[]
                {
                    () => bridge.AS_ApplyUpdates("Nomina", "delta", 0, out recsOut, ref ownerData),
                    () => bridge.EjecutarSQL(new object[] { "update nomina" }, out dataOut, out error),
                };
                foreach (var call in notResent)
                {
                    // Each call is preceded by its own restart, so both calls meet a dead channel.
                    server.Restart();
                    Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(call).Message);
                }
                // Without a further restart the bridge works again, and the one-item array gives
                // 1.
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
            // Generic is not resent either, and Dispose must still succeed on the broken channel.
            var ex = Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            bridge.Dispose();
        }
    }
}
