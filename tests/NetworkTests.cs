using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ArenaCommon.plugin;
using ArenaRhino;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// The point server listing and the new-version check, against a small HTTP server on this
    /// machine.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string address;
        private string body = "";
        private string requestedPath;

        private static int freePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public NetworkTests()
        {
            address = "127.0.0.1:" + freePort();
            listener.Prefixes.Add("http://" + address + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        requestedPath = context.Request.Url.AbsolutePath;
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            Environment.SetEnvironmentVariable(VersionChecker.SERVER_SETTING, null);
        }

        [Fact]
        public void PointServerGivesTheBodyAndThrowsForAServerThatIsNotThere()
        {
            body = "{\"PointClouds\":{\"/scan1\":{}}}";

            Assert.Equal(body, new PointServer(address).getServerStringData("/clouds"));
            Assert.Equal("/clouds", requestedPath);
            Assert.ThrowsAny<WebException>(() => new PointServer("127.0.0.1:" + freePort()).getServerStringData(""));
        }

        [Fact]
        public void VersionCheckIsTrueOnlyForANewerVersionFromAServerThatAnswers()
        {
            RhinoPluginManager manager = new RhinoPluginManager();
            Environment.SetEnvironmentVariable(VersionChecker.SERVER_SETTING, "http://" + address);

            body = "2.1";
            Assert.True(VersionChecker.checkVersion(manager, "rhino6"));
            Assert.Equal("/rhino6", requestedPath);

            body = "2.0";
            Assert.False(VersionChecker.checkVersion(manager, "rhino6"));
            body = "no version";
            Assert.False(VersionChecker.checkVersion(manager, "rhino6"));

            Environment.SetEnvironmentVariable(VersionChecker.SERVER_SETTING, "http://127.0.0.1:" + freePort());
            Assert.False(VersionChecker.checkVersion(manager, "rhino6"));
        }
    }
}
