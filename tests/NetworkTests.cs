/*
 * Each test instance runs an HttpListener on a free loopback port. It serves canned bodies keyed
 * by request path and records the last path it was asked for. Against this server the tests check
 * PointServer, the script's opening of clouds from a URL, and VersionChecker, which finds the
 * server through an environment variable. Dispose closes the listener and clears that variable
 * before TestScene's own cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ArenaCommon.api;
using ArenaCommon.plugin;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// Point streams and the new-version check, against a small HTTP server on this machine.
    /// </summary>
    public class NetworkTests : TestScene
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string address;
        /// <summary>
        /// Filled by the test before each request and read by the server thread.
        /// </summary>
        private readonly Dictionary<string, string> bodies = new Dictionary<string, string>();
        /// <summary>
        /// Written by the server thread on each request so a test can check which path a client
        /// asked for.
        /// </summary>
        private string requestedPath;

        /// <summary>
        /// Binding to port 0 makes the OS choose a free port. Stopping the probe frees it again,
        /// either for the listener or as an address where nothing answers.
        /// </summary>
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
            // A background thread, so it does not keep the process alive. Once Dispose closes the
            // listener, the blocked GetContext throws and the catch ends the loop.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        requestedPath = context.Request.Url.AbsolutePath;
                        string body;
                        // An unknown path leaves body null, so the reply is an empty body with the
                        // listener's default status, 200.
                        bodies.TryGetValue(requestedPath, out body);
                        byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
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

        public override void Dispose()
        {
            listener.Close();
            // Clears the override so later tests see no local server setting.
            Environment.SetEnvironmentVariable(VersionChecker.SERVER_SETTING, null);
            base.Dispose();
        }

        [Fact]
        public void APointServerListsItsCloudsAndTheScriptOpensOneFromItsAddress()
        {
            // The index lists one cloud, at path /scan1.
            bodies["/"] = "{\"PointClouds\":{\"/scan1\":{}}}";
            bodies["/scan1"] = File.ReadAllText(writeCloud("scan1.pts", grid(3)));

            Assert.Equal(bodies["/"], new PointServer(address).getServerStringData(""));
            script.OpenPointCloud("http://" + address + "/scan1", 2, 100, 0);

            PointCloudObject cloud = manager.getPointCloudsObjects().Single();
            // The nine grid points at z = 3 give extents from (-10, -10, 3) to (10, 10, 3),
            // minimum first.
            Assert.Equal(9, cloud.getPointCount());
            Assert.Equal(new double[] { -10, -10, 3, 10, 10, 3 }, cloud.getExtents());

            // A freshly freed port has no listener, so the connection is refused and a
            // WebException follows.
            string dead = "127.0.0.1:" + freePort();
            Assert.ThrowsAny<WebException>(() => new PointServer(dead).getServerStringData(""));
            script.OpenPointCloud("http://" + dead + "/scan1", 2, 100, 0);
            script.OpenPointCloud("http://" + address + "/missing", 2, 100, 0);
            // Neither the dead server nor the empty reply for /missing adds a cloud; only the
            // first one remains.
            Assert.Single(manager.getPointCloudsObjects());
        }

        [Fact]
        public void VersionCheckIsTrueOnlyForANewerVersionFromAServerThatAnswers()
        {
            Environment.SetEnvironmentVariable(VersionChecker.SERVER_SETTING, "http://" + address);

            // The asserts expect "2.1" to count as newer than the running version and "2.0" not
            // to. The check asks for the path named by its second argument.
            bodies["/rhino6"] = "2.1";
            Assert.True(VersionChecker.checkVersion(manager, "rhino6"));
            Assert.Equal("/rhino6", requestedPath);

            bodies["/rhino6"] = "2.0";
            Assert.False(VersionChecker.checkVersion(manager, "rhino6"));
            // An unparsable body gives false.
            bodies["/rhino6"] = "no version";
            Assert.False(VersionChecker.checkVersion(manager, "rhino6"));

            // A port with no listener, an address without a scheme and an ftp URL each make the
            // check return false rather than throw.
            foreach (string server in new[] { "http://127.0.0.1:" + freePort(), address, "ftp://" + address })
            {
                Environment.SetEnvironmentVariable(VersionChecker.SERVER_SETTING, server);
                Assert.False(VersionChecker.checkVersion(manager, "rhino6"));
            }
        }
    }
}
