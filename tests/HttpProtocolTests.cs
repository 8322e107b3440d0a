/*
 * Starts an HttpProtocol on a free port over a temporary folder and checks the files it serves and
 * a 404. It also checks that a second server on the same port fails, and that the port takes no
 * connection once stopped.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace RangeProtocol.Tests
{
    public class HttpProtocolTests
    {
        [Fact]
        public async Task ServesTheRootFolderUntilStopped()
        {
            var root = Temp.Folder();
            File.WriteAllText(Path.Combine(root, "index.html"), "<p>home</p>");
            File.WriteAllBytes(Path.Combine(root, "clip.mp4"), new byte[] {1, 2, 3});
            var port = Temp.FreePort();
            var server = new HttpProtocol(port, root);
            server.Start();
            try
            {
                using (var http = new HttpClient {BaseAddress = new Uri("http://127.0.0.1:" + port)})
                {
                    // The root path is answered with the content of index.html.
                    Assert.Equal("<p>home</p>", await http.GetStringAsync("/"));
                    var clip = await http.GetAsync("/clip.mp4");
                    // The content type follows the file's extension.
                    Assert.Equal("video/mp4", clip.Content.Headers.ContentType.MediaType);
                    Assert.Equal(new byte[] {1, 2, 3}, await clip.Content.ReadAsByteArrayAsync());
                    Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/missing.mp4")).StatusCode);
                }

                // Assert.Throws wants exactly Exception, and its message must name the port in
                // brackets.
                var error = Assert.Throws<Exception>(() => new HttpProtocol(port, root).Start());
                Assert.Contains("[" + port + "]", error.Message);
            }
            finally
            {
                server.Stop();
                Directory.Delete(root, true);
            }
            // This sits outside the try, so it runs after Stop, and a connection is now refused.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        }
    }
}
