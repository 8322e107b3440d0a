namespace RangeHttpServer.Routing
{
    /// <summary>
    /// Serves a request for one path as a request for another.
    /// </summary>
    public class SimpleRouter
    {
        private readonly string _from;
        private readonly string _to;

        public SimpleRouter(string from, string to)
        {
            _from = from;
            _to = to;
        }

        internal string Route(string path)
        {
            return path == _from ? _to : path;
        }
    }
}
