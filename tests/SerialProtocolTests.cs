/*
 * Tests SerialProtocol against a socat pseudo-terminal pair. xUnit builds a new instance for each
 * test, so each test gets its own socat process, far-end streams and SerialProtocol on the near
 * end. Dispose kills socat, closes the streams and deletes the folder. FarSends and FarReceives
 * work the far end, while the tests drive the monitor, Send and Read on the near end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RangeProtocol.Tests
{
    /// <summary>
    /// The device is a pair of linked pseudo-terminals from socat: the library opens one end and
    /// the test reads and writes the far end.
    /// </summary>
    public class SerialProtocolTests : IDisposable
    {
        private readonly string _folder = Temp.Folder();
        private readonly Process _socat;
        private readonly FileStream _farIn;
        private readonly FileStream _farOut;
        private readonly SerialProtocol _serial;

        public SerialProtocolTests()
        {
            var near = Path.Combine(_folder, "near");
            var far = Path.Combine(_folder, "far");
            // raw and echo=0 pass bytes through unchanged and keep each end from echoing them
            // back, and link names the two ends inside the temporary folder.
            _socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", near, far));
            // The links exist only once socat is up, which can take a moment after Process.Start.
            Temp.WaitUntil(() => File.Exists(near) && File.Exists(far));
            // Reads and writes of the far end keep apart, so that no buffer is written back.
            _farIn = new FileStream(far, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _farOut = new FileStream(far, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            _serial = new SerialProtocol(near);
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
            _farIn.Dispose();
            _farOut.Dispose();
            Directory.Delete(_folder, true);
        }

        private void FarSends(params byte[] data)
        {
            _farOut.Write(data, 0, data.Length);
            // Flush makes the bytes leave at once rather than wait in the FileStream buffer.
            _farOut.Flush();
        }

        private string FarReceives(int count)
        {
            var buffer = new byte[count];
            var got = 0;
            // Read blocks until data comes, so it runs in a task that the caller waits on for at
            // most 3 s. n starts at 1 to enter the loop, and a Read of 0 ends it with fewer than
            // count bytes.
            var read = Task.Run(() =>
            {
                for (var n = 1; got < count && n > 0; got += n)
                    n = _farIn.Read(buffer, got, count - got);
            });
            Assert.True(read.Wait(3000), "nothing arrived at the far end");
            return Encoding.ASCII.GetString(buffer, 0, got);
        }

        [Fact]
        public void MonitorJoinsAFrameAcrossReadsUntilStopped()
        {
            var frames = new List<byte[]>();
            _serial.Monitor += (sender, frame) => frames.Add(frame);
            _serial.StartMonitor();
            Thread.Sleep(300);
            // While the monitor runs, Read answers "Running".
            Assert.Equal("Running", _serial.Read());

            FarSends(0x7B, 0x01);
            // The frame is split across two writes 700 ms apart, yet exactly one four-byte frame
            // is expected below.
            Thread.Sleep(700);
            FarSends(0x02, 0x7D);
            // Send still reaches the far end while the monitor is running.
            _serial.Send(new byte[] {0x41, 0x42});
            Assert.Equal("AB", FarReceives(2));
            Thread.Sleep(1500);
            Assert.Equal(new[] {new byte[] {0x7B, 0x01, 0x02, 0x7D}}, frames);

            _serial.StopMonitor();
            AssertStoppedWithThePortFree();
        }

        private void AssertStoppedWithThePortFree()
        {
            // After the monitor stops, the port is no longer open, and Send can open it again, so
            // "after" reaches the far end.
            Assert.False(_serial.IsMonitorRunning);
            Assert.False(_serial.IsOpened);
            _serial.Send("after");
            Assert.Equal("after", FarReceives(5));
        }

        [Fact]
        public void MonitorStopsAndClosesThePortOnItsOwnErrors()
        {
            // A device path that does not exist makes the monitor end on its own.
            var missing = new SerialProtocol(Path.Combine(_folder, "missing"));
            missing.StartMonitor();
            Temp.WaitUntil(() => !missing.IsMonitorRunning);
            Assert.False(missing.IsMonitorRunning);

            // A handler that throws ends the monitor in the same way.
            _serial.Monitor += (sender, frame) => { throw new InvalidDataException(); };
            _serial.StartMonitor();
            FarSends(0x7B, 0x7D);
            Temp.WaitUntil(() => !_serial.IsMonitorRunning);
            AssertStoppedWithThePortFree();
        }

        [Fact]
        public void SendAndReadOpenThePortForEachCall()
        {
            _serial.Send("play");
            Assert.Equal("play", FarReceives(4));

            FarSends(Encoding.ASCII.GetBytes("ready"));
            Thread.Sleep(300);
            Assert.Equal("ready", _serial.Read());
            // With nothing waiting, a read with 300 ends with "TimeOut".
            Assert.Equal("TimeOut", _serial.Read(300));
        }

        [Fact]
        public void TransformToBytesReadsHexPairs()
        {
            Assert.Equal(new byte[] {0x7B, 0x01, 0x7D}, SerialProtocol.TransformToBytes("7B 01 7D"));
            // A lone trailing digit is dropped, while a pair that is not hex, as on the next line,
            // makes the whole result null.
            Assert.Equal(new byte[] {0x7B}, SerialProtocol.TransformToBytes("7B0"));
            Assert.Null(SerialProtocol.TransformToBytes("7B ZZ"));
        }
    }
}
