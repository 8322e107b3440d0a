/*
 * Wraps a RangeHttpServer instance that serves static files from one folder on the given port on
 * every IPv4 address. It also decodes multipart bodies and routes the root path to /index.html.
 * All setup happens in the constructor, and Start and Stop only run the server.
 */
using System;
using System.IO;
using System.Net;
using RangeHttpServer;
using RangeHttpServer.BodyDecoders;
using RangeHttpServer.Modules;
using RangeHttpServer.Resources;
using RangeHttpServer.Routing;

namespace RangeProtocol
{
	public class HttpProtocol
	{
	    private readonly int _port;
	    private HttpServer _server;

	    public HttpProtocol(int port, string root)
		{
            _port = port;
		    _server = new HttpServer();

            var module = new FileModule();
		    // The folder is created so the file resource always points at an existing directory.
		    if (!Directory.Exists(root))
		    {
		        Directory.CreateDirectory(root);
		    }
		    module.Resources.Add(new FileResources("/", root));

            _server.Add(module);
            _server.Add(new MultiPartDecoder());
            _server.Add(RangeHttpServer.HttpListener.Create(IPAddress.Any, port));

            _server.Add(new SimpleRouter("/", "/index.html"));
		}

        //Start
        public void Start()
        {
            try
            {
                _server.Start(20);
            }
            catch
            {
                // Any start failure is replaced by this message naming the port, and the original
                // exception is not attached.
                throw new Exception(string.Format("Create http server error please check port [{0}] status.", _port));
            }
        }

        //Stop
        public void Stop()
        {
            _server.Stop(true);
        }
	}
}
