using System.Collections.Generic;
using System.IO;
using System.Web;
using RangeHttpServer.Resources;

namespace RangeHttpServer.Modules
{
    /// <summary>
    /// Answers a GET with the file that one of its resources maps the path to.
    /// </summary>
    public class FileModule
    {
        private readonly List<FileResources> _resources = new List<FileResources>();

        public List<FileResources> Resources
        {
            get { return _resources; }
        }

        /// <summary>
        /// False when no file answers the request, so that the server can send 404.
        /// </summary>
        internal bool Process(string method, string path, Stream stream)
        {
            if (method != "GET")
                return false;

            foreach (var resources in _resources)
            {
                var file = resources.Find(path);
                if (file == null)
                    continue;

                using (var content = File.OpenRead(file))
                {
                    HttpServer.WriteHead(stream, "200 OK", MimeMapping.GetMimeMapping(file), content.Length);
                    content.CopyTo(stream);
                }
                return true;
            }
            return false;
        }
    }
}
