using System;
using System.Collections.Generic;
using System.IO;
using ArenaCommon.api;
using ArenaCommon.file;
using ArenaCommon.sdk;
using ArenaRhino;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Xunit;

// The engine keeps one selection for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArenaTests
{
    /// <summary>
    /// Rhino with the plug-in loaded from ArenaRhino.rhp, as Rhino loads it, once for every test
    /// that uses it. Rhino quits when they are done, which stops the conduit's threads.
    /// </summary>
    public class LoadedPlugIn : IDisposable
    {
        public LoadedPlugIn()
        {
            RhinoDoc.Create(null);
            // The tests reference the plug-in's assembly, so Rhino's load finds it already loaded
            // and the tests see the same manager.
            Assert.NotNull(typeof(ArenaRhinoPlugIn).Assembly);
            Guid id;
            Assert.Equal(LoadPlugInResult.Success, PlugIn.LoadPlugIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArenaRhino.rhp"), out id));
            Assert.NotNull(ArenaRhinoPlugIn.Instance);
        }

        public void Dispose()
        {
            RhinoApp.Exit();
        }
    }

    [CollectionDefinition("Rhino")]
    public class RhinoCollection : ICollectionFixture<LoadedPlugIn>
    {
    }

    /// <summary>
    /// A new active Rhino document with the standard views (Top active), the loaded plug-in's
    /// manager and script object, and a folder for point files.
    /// </summary>
    [Collection("Rhino")]
    public abstract class TestScene : IDisposable
    {
        protected readonly RhinoDoc doc;
        protected readonly RhinoView top;
        protected readonly RhinoPluginManager manager = RhinoPluginManager.getInstance();
        protected readonly ArenaScript script = (ArenaScript)ArenaRhinoPlugIn.Instance.GetPlugInObject();
        protected readonly string folder;

        protected TestScene()
        {
            doc = RhinoDoc.Create(null);
            top = doc.Views.Find("Top", true);
            doc.Views.ActiveView = top;
            folder = Path.Combine(Path.GetTempPath(), "arena-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// A 3 x 3 grid at z = 0 from (-10, -10) to (10, 10), each point with its own colour.
        /// </summary>
        protected static List<KPoint> grid(double z)
        {
            List<KPoint> points = new List<KPoint>();
            for (int i = 0; i < 9; i++)
            {
                KPoint point = new KPoint(-10 + 10 * (i % 3), -10 + 10 * (i / 3), z);
                point.r = (byte)(10 * i);
                point.g = (byte)(20 * i);
                point.b = (byte)(25 * i);
                point.intensity = (byte)(i + 1);
                points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// Writes the points as a PTS file with the project's own writer.
        /// </summary>
        protected string writeCloud(string name, List<KPoint> points)
        {
            string path = Path.Combine(folder, name);
            PTSWriter writer = new PTSWriter();
            writer.setOutputFile(new FileStream(path, FileMode.Create), points.Count);
            writer.writePoints(points);
            writer.close();
            return path;
        }

        /// <summary>
        /// Where a world point shows in the view, in viewport pixels.
        /// </summary>
        protected static System.Drawing.Point toScreen(RhinoView view, double x, double y, double z)
        {
            Point3d point = new Point3d(x, y, z);
            point.Transform(view.ActiveViewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen));
            return new System.Drawing.Point((int)Math.Round(point.X), (int)Math.Round(point.Y));
        }

        public virtual void Dispose()
        {
            manager.reset();
            manager.setPointCloudsVisible(true);
            XStreamEngine.clearSelectedPoints();
            Directory.Delete(folder, true);
        }
    }
}
