using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RangeProtocol.Tests
{
    static class Temp
    {
        public static string Folder()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Returns once done is true, or after 5 s.
        /// </summary>
        public static void WaitUntil(Func<bool> done)
        {
            for (var i = 0; i < 50 && !done(); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// The lines that the Windows stand-ins in stubs/ write while the action runs, once there
        /// are at least that many, or after 5 s.
        /// </summary>
        public static string[] Logged(Action action, int lines)
        {
            var log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("STUBS_LOG", log);
            try
            {
                action();
                WaitUntil(() => File.ReadAllLines(log).Length >= lines);
                return File.ReadAllLines(log);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUBS_LOG", null);
                File.Delete(log);
            }
        }
    }
}
