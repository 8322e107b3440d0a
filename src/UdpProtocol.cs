/*
 * Listens for UDP datagrams on one port and hands each payload to a callback; it can also send a
 * single UTF-8 message to an address. Start stores the callback and begins one asynchronous
 * receive. Each completion passes the bytes on and then starts the next receive, so datagrams are
 * handled one after another on thread-pool threads. Stop clears the running flag and closes the
 * socket, which ends the chain.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RangeProtocol
{
    /// <summary>
    /// UDP协议工具类
    /// </summary>
    public class UdpProtocol
    {
        private readonly UdpClient _server;

        /// <summary>
        /// 收到UDP数据包后触发该委托
        /// </summary>
        private Action<byte []> _receivedCallback;

        private bool _running;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="port">监听的端口</param>
        public UdpProtocol(int port)
        {
            // The socket binds here, so a port already in use throws from the constructor rather
            // than from Start.
            _server = new UdpClient(port);
        }

        public void Start(Action<byte []> receivedCallback)
        {
            try
            {
                _receivedCallback = receivedCallback;
                _running = true;
                _server.BeginReceive(ServerReceived, _server);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ServerReceived(IAsyncResult ar)
        {
            byte []recvBuffer = null;
            try
            {
                // A completion arriving after Stop returns here without using the closed client.
                if (!_running)
                    return;
                var udpServer = ar.AsyncState as UdpClient;
                var ep = new IPEndPoint(IPAddress.Any, 0);
                if (udpServer == null)
                    return;

                // ep receives the sender's address, but only the payload reaches the callback.
                recvBuffer = udpServer.EndReceive(ar, ref ep);
                if (_receivedCallback != null) 
                    _receivedCallback(recvBuffer);

                // The next receive starts only after the callback returns, so an exception from
                // the callback ends the chain and no more datagrams are received.
                udpServer.BeginReceive(ServerReceived, udpServer);
            }
            catch (Exception)
            {
                // Not rethrown: on this thread-pool thread it would end the process.
            }
        }

        /// <summary>
        /// 停止UDP监听
        /// </summary>
        public void Stop()
        {
            _running = false;

            _server.Close();
        }

        /// <summary>
        /// 广播消息
        /// </summary>
        /// <param name="route">广播IP</param>
        /// <param name="message">广播消息</param>
        /// <param name="port">接收端口</param>
        public static void Boardcast(String route, String message, int port = 16000)
        {
            using (var udpClient = new UdpClient())
            {
                // route must be a literal IP address, such as one from UtilService.GetBoardCastIP;
                // IPAddress.Parse throws on a host name.
                var ip = new IPEndPoint(IPAddress.Parse(route), port);
                var data = Encoding.UTF8.GetBytes(message);
                udpClient.Send(data, data.Length, ip);
            }
        }
    }
}
