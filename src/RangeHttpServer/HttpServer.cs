using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RangeHttpServer.BodyDecoders;
using RangeHttpServer.Modules;
using RangeHttpServer.Routing;

namespace RangeHttpServer
{
    /// <summary>
    /// Answers each connection with one response: the path is routed, then handed to the modules
    /// in turn, and 404 goes back when none of them takes it.
    /// </summary>
    public class HttpServer
    {
        private readonly List<FileModule> _modules = new List<FileModule>();
        private readonly List<SimpleRouter> _routers = new List<SimpleRouter>();
        private HttpListener _listener;
        private Thread _acceptThread;

        public void Add(FileModule module)
        {
            _modules.Add(module);
        }

        /// <summary>
        /// No module here reads a posted body, so the decoder is only taken.
        /// </summary>
        public void Add(MultiPartDecoder decoder)
        {
        }

        public void Add(HttpListener listener)
        {
            _listener = listener;
        }

        public void Add(SimpleRouter router)
        {
            _routers.Add(router);
        }

        /// <summary>
        /// Throws when the address and port can't be listened on, such as a port in use.
        /// </summary>
        public void Start(int backLog)
        {
            _listener.Tcp.Start(backLog);
            _acceptThread = new Thread(Accept) {IsBackground = true, Name = "HttpServer"};
            _acceptThread.Start();
        }

        /// <summary>
        /// With wait true, returns once the accepting thread has ended.
        /// </summary>
        public void Stop(bool wait)
        {
            _listener.Tcp.Stop();
            if (wait && _acceptThread != null)
                _acceptThread.Join();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.Tcp.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => Handle(client));
                }
            }
            catch
            {
                // Stop closes the listener, which ends the wait for the next connection.
            }
        }

        private void Handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // Request line "GET /path HTTP/1.1"; the headers are read past and not used.
                    var parts = (reader.ReadLine() ?? string.Empty).Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    if (parts.Length < 2)
                        return;

                    var path = System.Uri.UnescapeDataString(parts[1].Split('?')[0]);
                    foreach (var router in _routers)
                        path = router.Route(path);
                    foreach (var module in _modules)
                    {
                        if (module.Process(parts[0], path, stream))
                            return;
                    }
                    WriteHead(stream, "404 Not Found", "text/plain", 0);
                }
                catch
                {
                    // A client that goes away, or a path that can't be a file, ends only this
                    // connection.
                }
            }
        }

        internal static void WriteHead(Stream stream, string status, string contentType, long length)
        {
            var head = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                status, contentType, length));
            stream.Write(head, 0, head.Length);
        }
    }
}
