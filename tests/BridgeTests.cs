using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Kactus.ComBridge.Tests
{
    public class BridgeTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in declaration order, so the server is listening before Open
        /// connects and logs in.
        /// </summary>
        private readonly Server server = new Server();
        private readonly AppServerComBridge bridge = Server.Open("ana");

        public void Dispose()
        {
            // The bridge is closed while its server is still running, and only then is the process
            // killed.
            bridge.Dispose();
            server.Dispose();
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswerAndRefusesNonArrays()
        {
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "secreto" }, (object[])dataOut);
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "secreto" }, out dataOut, out error));
            Assert.Equal("The user is missing", error);
            // A string in place of the object array is refused with COMException.
            Assert.Throws<COMException>(() => bridge.ProgramLogin("ana", out dataOut, out error));
        }

        [Fact]
        public void GetRecordsWrapsParamsAndGivesThemBackEmpty()
        {
            int recsOut;
            object parameters = 5, ownerData = null;
            Assert.Equal("Empleados: select [5]", bridge.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);

            parameters = DBNull.Value;
            // DBNull is sent as [""], which Text prints as "[]" with a length of 1. The null
            // CommandText adds nothing between the two spaces.
            Assert.Equal("Empleados:  []", bridge.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);

            parameters = new object[] { 1, "a" };
            Assert.Equal("Empleados: select [1, a]", bridge.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData));
        }

        [Fact]
        public void ApplyUpdatesGivesErrorCountAndDBNullForANullResult()
        {
            int errorCount;
            object ownerData = null;
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Empleados", new byte[] { 1, 2 }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void DataRequestSendsArraysAsTheyAreAndDBNullAsOneEmptyItem()
        {
            Assert.Equal("[1, b]", bridge.AS_DataRequest("Empleados", new object[] { 1, "b" }));
            Assert.Equal("[]", bridge.AS_DataRequest("Empleados", DBNull.Value));
        }

        [Fact]
        public void ProviderCallsReturnTheServersAnswers()
        {
            object ownerData = null;
            Assert.Equal("Params of Cargos", bridge.AS_GetParams("Cargos", ref ownerData));
            Assert.Equal("fila", bridge.AS_RowRequest("Empleados", "fila", 1, ref ownerData));
            Assert.Equal("Cargos,Empleados", bridge.AS_GetProviderNames());
        }

        [Fact]
        public void VoidCallsReachTheServer()
        {
            object parameters = "p", ownerData = null;
            bridge.AS_Execute("Empleados", "delete 9", ref parameters, ref ownerData);
            bridge.ActualizarSalidas("PRG-77");
            bridge.AsignaEmpresa(new object[] { "EMP-42" });

            // Logged polls the server's captured output for up to five seconds. The null ownerData
            // prints as nothing, which explains the trailing ", )".
            Assert.True(Server.Logged("AS_Execute(Empleados, delete 9, p, )"));
            Assert.True(Server.Logged("ActualizarSalidas(PRG-77)"));
            Assert.True(Server.Logged("AsignaEmpresa([EMP-42])"));
        }

        [Fact]
        public void GenericReturnsResultAndOutputAndSendsDBNullAsOneEmptyItem()
        {
            object dataOut;
            Assert.Equal(2, bridge.Generic(new object[] { "metodo", 3 }, out dataOut));
            Assert.Equal(new object[] { "metodo", 3 }, (object[])dataOut);
            // DBNull arrives at the server as one empty item, so the length is 1 and the output is
            // [""].
            Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void ServerCallsReturnTheServersAnswers()
        {
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            object dataOut;
            bridge.BuscarPathProgramaArreglo(new object[] { "PRG1", "PRG2" }, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "PRG1", "PRG2" }, (object[])dataOut);
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLReturnsResultOutputAndErrorText()
        {
            object dataOut;
            string error;
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            bridge.Dispose();
            // The fixture's Dispose disposes the bridge a second time after this, so a repeated
            // Dispose must not throw.
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }
}
