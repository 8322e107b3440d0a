using System.Net;
using System.Net.Sockets;

namespace RangeHttpServer
{
    /// <summary>
    /// The address and port that an HttpServer accepts connections on.
    /// </summary>
    public class HttpListener
    {
        internal readonly TcpListener Tcp;

        private HttpListener(IPAddress address, int port)
        {
            Tcp = new TcpListener(address, port);
        }

        /// <summary>
        /// IPAddress.Any listens on every IPv4 interface.
        /// </summary>
        public static HttpListener Create(IPAddress address, int port)
        {
            return new HttpListener(address, port);
        }
    }
}
