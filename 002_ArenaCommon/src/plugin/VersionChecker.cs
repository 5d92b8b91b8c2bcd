using System;
using System.IO;
using System.Net;

namespace ArenaCommon.plugin
{
    /// <summary>
    /// Asks the version server for the newest version of an application. The server's address is
    /// the ARENA4D_VERSION_SERVER setting (an environment variable), e.g. http://127.0.0.1:8080;
    /// the server answers GET {server}/{app} with the version as plain text, e.g. "2.1".
    /// </summary>
    public class VersionChecker
    {
        public const string SERVER_SETTING = "ARENA4D_VERSION_SERVER";

        /// <summary>
        /// True only when the server names a version newer than the manager's; false when it
        /// can't be asked (an unusable address too) or answers nothing usable.
        /// </summary>
        public static bool checkVersion(PluginManagerInterface manager, string app)
        {
            string server = Environment.GetEnvironmentVariable(SERVER_SETTING);
            if (String.IsNullOrEmpty(server))
            {
                return false;
            }

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.TrimEnd('/') + "/" + app);
                request.Timeout = 5000;
                string newest;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    newest = reader.ReadToEnd().Trim();
                }

                Version newestVersion, currentVersion;
                return Version.TryParse(newest, out newestVersion)
                    && Version.TryParse(manager.getVersion(), out currentVersion)
                    && newestVersion > currentVersion;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
