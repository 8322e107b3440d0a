using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace RangeProtocol.Tests
{
    public class PipeTests
    {
        [Fact]
        public void EachClientsMessageArrivesInOrderButEmptyOnesDoNot()
        {
            var name = Path.GetRandomFileName();
            var messages = new List<string>();
            var server = new PipeServer();
            server.PipeMessage += message =>
            {
                lock (messages) messages.Add(message);
                // A handler that throws must not end the listening.
                if (message == "play")
                    throw new InvalidDataException(message);
            };
            server.Listen(name);

            // Mono's pipe queues a client that comes while the one server instance is busy, and
            // drops it when that instance closes, so each client waits for the next instance.
            new PipeClient().Send("play", name);
            Temp.WaitUntil(() => messages.Count == 1);
            Thread.Sleep(1000);
            new PipeClient().Send("", name);
            Thread.Sleep(1000);
            new PipeClient().Send("stop", name);
            Temp.WaitUntil(() => messages.Count == 2);
            lock (messages) Assert.Equal(new[] {"play", "stop"}, messages);
        }

        [Fact]
        public void SendWithNoServerIsDroppedWithinItsTimeout()
        {
            var watch = Stopwatch.StartNew();
            new PipeClient().Send("play", Path.GetRandomFileName(), 300);
            Assert.True(watch.ElapsedMilliseconds < 2000);
        }
    }
}
