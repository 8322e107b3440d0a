/*
 * Sends datagrams to a UdpProtocol on a free port through Boardcast. It checks that those sent
 * before Stop arrive in order and that one sent after does not.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace RangeProtocol.Tests
{
    public class UdpProtocolTests
    {
        [Fact]
        public void ReceivesEachDatagramUntilStopped()
        {
            int port;
            // Binding port 0 lets the system pick a free port, which is released when the probe is
            // disposed.
            using (var probe = new UdpClient(0))
                port = ((IPEndPoint) probe.Client.LocalEndPoint).Port;
            var received = new List<string>();
            var udp = new UdpProtocol(port);
            udp.Start(data =>
            {
                lock (received) received.Add(Encoding.UTF8.GetString(data));
            });

            UdpProtocol.Boardcast("127.0.0.1", "play", port);
            // Non-ASCII text must come back equal when decoded as UTF-8.
            UdpProtocol.Boardcast("127.0.0.1", "暂停", port);
            Temp.WaitUntil(() => received.Count == 2);
            udp.Stop();
            UdpProtocol.Boardcast("127.0.0.1", "stop", port);
            // This leaves time for the datagram sent after Stop to show up if it were still
            // received.
            Thread.Sleep(500);
            lock (received) Assert.Equal(new[] {"play", "暂停"}, received);
        }
    }
}
