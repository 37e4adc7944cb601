/*
 * Runs the launcher's entry point in the test process and captures what it writes to Trace, then
 * checks its log text and what a receiving host prints. Each test that needs a peer publishes a
 * port through a file in the temp folder named from the two names, holding the port number, with
 * the same GUID for both names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace TbtControlCenterToastLauncher.Tests
{
    public class LauncherTests
    {
        static string Run(params string[] args)
        {
            var lines = new StringWriter();
            var listener = new TextWriterTraceListener(lines);
            // Trace listeners are process-wide, so the finally block detaches this one even when
            // the entry point throws; otherwise later tests would keep writing into it.
            Trace.Listeners.Add(listener);
            try
            {
                // Main takes a single string[] parameter, so the arguments array is wrapped as the
                // one element of the invoke array.
                Assembly.Load("TbtControlCenterToastLauncher").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return lines.ToString();
        }

        [Fact]
        public void PairsReachTheService()
        {
            var name = Guid.NewGuid().ToString();
            var host = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServiceHost.exe"), name + " " + name)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The names are followed by key/value pairs; the host prints each pair as key=value in
            // the order it receives them.
            Run(name, name, "first", "1", "second", "2");
            // The host loops forever, so it is killed; its redirected output stays readable
            // afterwards.
            host.Kill();
            Assert.Equal("first=1", host.StandardOutput.ReadLine());
            Assert.Equal("second=2", host.StandardOutput.ReadLine());
        }

        [Fact]
        public void BadArgumentListsAreRefused()
        {
            Assert.Contains("Error The number of parameters should be at least 4", Run("a", "b", "c"));
            Assert.Contains("Error The number of parameters should be even number", Run("a", "b", "c", "d", "e"));
        }

        [Fact]
        public void MissingServiceTimesOut()
        {
            var name = Guid.NewGuid().ToString();
            // Nothing wrote a port file for this fresh name, so the launcher should give up with
            // its timeout error.
            Assert.Contains("Error Failed to send the message, timeouted 10s", Run(name, name, "key", "value"));
        }

        [Fact]
        public void ResetByServiceIsAnError()
        {
            var name = Guid.NewGuid().ToString();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText(Path.Combine(Path.GetTempPath(), name + "." + name), ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            Task.Run(() =>
            {
                var socket = listener.AcceptSocket();
                // Waits for the first byte of the request, then a zero linger timeout makes Close
                // reset the connection instead of closing it gracefully.
                socket.Receive(new byte[1]);
                socket.LingerState = new LingerOption(true, 0);
                socket.Close();
            });
            var log = Run(name, name, "key", "value");
            listener.Stop();
            Assert.Contains("Error The HSA closed connected unexpectedly", log);
            Assert.Contains("Error Failed to send app message", log);
        }
    }
}
