using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Kactus.ComBridge.Tests
{
    /// <summary>
    /// Runs the stand-in app server from stubs/AppServer as its own process on one loopback port,
    /// shared by every test class through one collection, so the classes never run side by side.
    /// It runs apart from the tests because Mono's net.tcp listener keeps accepting connections
    /// after its host is closed in the same process, which hangs a restart there.
    /// </summary>
    public class Server : IDisposable
    {
        public const int Port = 18731;
        private static readonly StringBuilder log = new StringBuilder();
        private Process process;

        public Server()
        {
            Start();
        }

        /// <summary>
        /// The lines the server has written to its console, one per call.
        /// </summary>
        public static string Log
        {
            get { lock (log) return log.ToString(); }
        }

        private void Start()
        {
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe") + " " + Port + " KNmMgpno")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // The first line says the server listens; each later line is a call.
            process.StandardOutput.ReadLine();
            var output = process.StandardOutput;
            Task.Run(() =>
            {
                string line;
                while ((line = output.ReadLine()) != null)
                    lock (log) log.AppendLine(line);
            });
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        public static AppServerComBridge Open(string user)
        {
            var bridge = new AppServerComBridge();
            bridge.Set_Appserver("localhost:" + Port, "KNmMgpno");
            object dataOut;
            string error;
            bridge.ProgramLogin(new object[] { user, "secreto" }, out dataOut, out error);
            return bridge;
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<Server>
    {
    }
}
