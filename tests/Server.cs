using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kactus.ComBridge.Tests
{
    /// <summary>
    /// Runs the stand-in app server from stubs/AppServer as its own process on one loopback port,
    /// a new one for each test, so the tests never run side by side. Under Mono a net.tcp listener
    /// can stop accepting clients once sessions have overlapped, so no server outlives its test.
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
        /// Waits up to five seconds for the server to write, in its line for a call, the text given.
        /// </summary>
        public static bool Logged(string text)
        {
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
                lock (log)
                    if (log.ToString().Contains(text))
                        return true;
            return false;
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
}
