// Does the COM client's part: creates the bridge and calls it only through its COM interfaces.
// Usage: Example.exe SERVER SERVICE USER PASSWORD, with SERVER as host:port of the app server.
using System;
using System.Runtime.InteropServices;
using Kactus.ComBridge;

namespace Example
{
    /// <summary>
    /// Shows a COM client's call sequence: configure the bridge, log in, then make server and
    /// provider calls, printing each answer or the COM error.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The one bridge object implements both interfaces, and every call below goes through
            // one of the two interface variables, as a COM client's would.
            var bridge = new AppServerComBridge();
            IAppServerComBridge client = bridge;
            Midas.IAppServer provider = bridge;
            try
            {
                // This must come first: the tests show that calls made before it fail with
                // COMException.
                client.Set_Appserver(args[0], args[1]);

                object dataOut;
                string error;
                int login = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);

                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());

                int recsOut;
                object parameters = 5, ownerData = null;
                object records = provider.AS_GetRecords("Empleados", -1, out recsOut, 0, "select * from empleados", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + records + " (" + recsOut + " records)");

                int result = client.Generic(new object[] { "Generic", args[2] }, out dataOut);
                Console.WriteLine("Generic: " + result + " " + string.Join(", ", (object[])dataOut));
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                // This also runs after a COMException; the tests show that any later call on the
                // bridge fails.
                bridge.Dispose();
            }
        }
    }
}
