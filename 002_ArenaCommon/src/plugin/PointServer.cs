using System.Net;

namespace ArenaCommon.plugin
{
    /// <summary>
    /// A point stream server, addressed as the user typed it: host and port, no scheme.
    /// </summary>
    public class PointServer
    {
        private readonly string url;

        public PointServer(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// The body of an HTTP GET of the path on this server. Throws when the server can't be
        /// reached or answers an error.
        /// </summary>
        public string getServerStringData(string path)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString("http://" + url + path);
            }
        }
    }
}
