using System;
using System.Text;
using RangeProtocol;

namespace Example
{
    /// <summary>
    /// Serves a folder over HTTP, prints each change in it and each datagram that comes to the
    /// same port over UDP, and stops them all on Enter.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example.exe <port> <folder>");
                return;
            }
            var port = int.Parse(args[0]);
            var folder = args[1];

            // HttpProtocol creates the folder when it is missing, so it comes before the monitor.
            var http = new HttpProtocol(port, folder);
            var monitor = new DirectoryMonitor(folder);
            var udp = new UdpProtocol(port);
            monitor.ChangeEvent += (path, type) => Console.WriteLine("{0} {1}", type, path);
            monitor.RenameEvent += (oldName, newName) => Console.WriteLine("Renamed {0} to {1}", oldName, newName);

            http.Start();
            monitor.Start();
            udp.Start(data => Console.WriteLine("UDP {0}", Encoding.UTF8.GetString(data)));
            Console.WriteLine("Serving {0} at http://localhost:{1}/, UDP on port {1}. Enter stops.", folder, port);
            Console.ReadLine();

            udp.Stop();
            monitor.Stop();
            http.Stop();
        }
    }
}
