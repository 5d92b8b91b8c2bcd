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
using Xunit;

// The engine keeps one selection for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArenaTests
{
    /// <summary>
    /// A Rhino document with the standard views (Top active), the plug-in's manager working on it,
    /// and a folder for point files.
    /// </summary>
    public abstract class TestScene : IDisposable
    {
        protected readonly RhinoDoc doc;
        protected readonly RhinoView top;
        protected readonly RhinoPluginManager manager;
        protected readonly string folder;

        protected TestScene()
        {
            doc = RhinoDoc.Create(null);
            top = doc.Views.Find("Top", true);
            doc.Views.ActiveView = top;
            manager = new RhinoPluginManager();
            manager.setDocument(doc.RuntimeSerialNumber);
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

        public void Dispose()
        {
            manager.reset();
            XStreamEngine.clearSelectedPoints();
            Directory.Delete(folder, true);
        }
    }
}
