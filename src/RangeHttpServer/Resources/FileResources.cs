using System.IO;

namespace RangeHttpServer.Resources
{
    /// <summary>
    /// Maps the request paths under a URI prefix to the files under a root folder.
    /// </summary>
    public class FileResources
    {
        private readonly string _uriPrefix;
        private readonly string _root;

        public FileResources(string uriPrefix, string root)
        {
            _uriPrefix = uriPrefix;
            _root = Path.GetFullPath(root);
        }

        /// <summary>
        /// The file that the path maps to, or null when there is none under the root.
        /// </summary>
        internal string Find(string path)
        {
            if (!path.StartsWith(_uriPrefix))
                return null;

            var file = Path.GetFullPath(Path.Combine(_root, path.Substring(_uriPrefix.Length)));
            return file.StartsWith(_root) && File.Exists(file) ? file : null;
        }
    }
}
