/*
 * Runs the manager's jobs end to end: clouds are written as .pts grids, loaded, selected through
 * the static XStreamEngine, and cut by clips or slices. They are also exported. Results are read
 * back from the engine's selection, the Rhino document or the bytes of the written file. Picks are
 * queued beforehand with GetPoint.QueuePick, so the commands run without a user. Selection spans
 * all enabled clouds, so the tests select everything and then count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ArenaCommon.api;
using ArenaCommon.sdk;
using ArenaRhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// The manager's point cloud, slice, clip and export jobs, on the engine and Rhino stand-ins.
    /// </summary>
    public class ManagerJobTests : TestScene
    {
        [Fact]
        public void OpeningAPtsFileGivesItsCountExtentsAndNameAndAMissingFileGivesNull()
        {
            // grid(5) is a 3 × 3 grid with x and y at −10, 0 and 10 and every z at 5, which gives
            // 9 points and these extents, minima first.
            PointCloudObject cloud = manager.loadPointCloud(writeCloud("grid.pts", grid(5)));

            Assert.Equal(9, cloud.getPointCount());
            Assert.Equal(new double[] { -10, -10, 5, 10, 10, 5 }, cloud.getExtents());
            // The name is the file name without its extension.
            Assert.Equal("grid", cloud.getName());
            Assert.Equal(17, cloud.getHeader().VERSION);
            Assert.True(cloud.isEnabled());

            // A missing file yields null and leaves the list of clouds unchanged.
            Assert.Null(manager.loadPointCloud(Path.Combine(folder, "missing.pts")));
            Assert.Equal(new[] { cloud }, manager.getPointCloudsObjects());
        }

        [Fact]
        public void CloudsAndSlicesChangeWhileTheConduitsLoadingThreadReadsThem()
        {
            // A read that meets a change throws on the loading thread, which ends the process.
            string file = writeCloud("a.pts", grid(0));
            // No assertion: the test passes if 1.5 seconds of adding and removing slices, then
            // loading and closing clouds, do not bring the process down.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 500)
            {
                manager.addSlice(false);
                manager.removeAllSlices();
            }
            while (watch.ElapsedMilliseconds < 1500)
            {
                manager.loadPointCloud(file);
                manager.closeAllPointClouds();
            }
        }

        [Fact]
        public void ClosedAndDisabledCloudsLeaveTheSelection()
        {
            PointCloudObject first = manager.loadPointCloud(writeCloud("a.pts", grid(0)));
            PointCloudObject second = manager.loadPointCloud(writeCloud("b.pts", grid(1)));

            // With the second cloud disabled, selecting all picks only the first cloud's 9 of the
            // 18 points.
            second.setEnabled(false);
            XStreamEngine.selectAllPoints();
            Assert.Equal(9, XStreamEngine.getSelectedPointsCount(false));

            second.setEnabled(true);
            // Closing the first cloud drops its points, so the re-enabled second cloud supplies
            // the 9.
            manager.closePointCloud(first);
            Assert.Equal(new[] { second }, manager.getPointCloudsObjects());
            XStreamEngine.selectAllPoints();
            Assert.Equal(9, XStreamEngine.getSelectedPointsCount(false));

            manager.closeAllPointClouds();
            Assert.Empty(manager.getPointCloudsObjects());
            XStreamEngine.selectAllPoints();
            Assert.Equal(0, XStreamEngine.getSelectedPointsCount(false));
        }

        [Fact]
        public void PickingASlicePositionMovesItsPlaneAndViewAndAWidthPickSetsTwiceItsDistance()
        {
            Slice slice = manager.addSlice(false);
            // Attaching the construction plane makes the pick move the top view's construction
            // plane as well.
            slice.setAttachConstructionPlane(true);

            GetPoint.QueuePick(new Point3d(1, 2, 3));
            // One queued pick moves the slice origin, the construction plane origin and the camera
            // target to (1, 2, 3).
            script.PositionSlice(false);

            Assert.Equal(new double[] { 1, 2, 3 }, slice.getOrigin());
            Assert.Equal(new Point3d(1, 2, 3).ToString(), top.ActiveViewport.ConstructionPlane().Origin.ToString());
            Assert.Equal(1, Math.Abs(top.ActiveViewport.ConstructionPlane().Normal.Z), 9);
            Assert.Equal(new Point3d(1, 2, 3).ToString(), top.ActiveViewport.CameraTarget.ToString());

            GetPoint.QueuePick(new Point3d(0, 0, 0));
            GetPoint.QueuePick(new Point3d(5, 5, 2));
            // With true two picks are taken: the first becomes the origin and the second sets the
            // width.
            script.PositionSlice(true);

            // The picks are 2 apart along Z and 5, 5 apart in the plane, so the width 4 is twice
            // the 2 along the normal and the in-plane offset adds nothing.
            Assert.Equal(4, slice.getWidth(), 9);
            Assert.Equal(new double[] { 0, 0, 0 }, slice.getOrigin());
        }

        /// <summary>
        /// Builds a clip in the top view from that view's view and projection matrices and size.
        /// Its outline is the screen positions of the four corners of a world rectangle at z = 0,
        /// taken in order round its edge.
        /// </summary>
        private Clip clipAround(double minX, double minY, double maxX, double maxY, bool select, bool invert)
        {
            double[] viewMatrix = new double[16];
            double[] projectionMatrix = new double[16];
            Utils.getViewMatrix(top, viewMatrix, projectionMatrix, false);

            Clip clip = new Clip(select);
            clip.setInvert(invert);
            clip.setViewMatrix(viewMatrix);
            clip.setProjectionMatrix(projectionMatrix);
            clip.setScreenWidth(top.ActiveViewport.Size.Width);
            clip.setScreenheight(top.ActiveViewport.Size.Height);
            clip.getScreenPoints().Add(toScreen(top, minX, minY, 0));
            clip.getScreenPoints().Add(toScreen(top, maxX, minY, 0));
            clip.getScreenPoints().Add(toScreen(top, maxX, maxY, 0));
            clip.getScreenPoints().Add(toScreen(top, minX, maxY, 0));
            return clip;
        }

        [Fact]
        public void ProcessingClipsSelectsInsideUnselectsAndInvertsToTheOutside()
        {
            manager.loadPointCloud(writeCloud("grid.pts", grid(0)));

            // The rectangle x −5..15, y −5..5 holds the grid points (0, 0) and (10, 0); reading 2
            // points from index 0 fills the 6 doubles with their xyz.
            manager.processClips(new List<Clip> { clipAround(-5, -5, 15, 5, true, false) });
            double[] positions = new double[6];
            XStreamEngine.getSelectedPoints(positions, new byte[10], 0, 2);
            Assert.Equal(2, XStreamEngine.getSelectedPointsCount(false));
            Assert.Equal(new double[] { 0, 0, 0, 10, 0, 0 }, positions);

            XStreamEngine.clearSelectedPoints();
            // Inverted, the same rectangle selects the other 9 − 2 = 7.
            manager.processClips(new List<Clip> { clipAround(-5, -5, 15, 5, true, true) });
            Assert.Equal(7, XStreamEngine.getSelectedPointsCount(false));

            XStreamEngine.selectAllPoints();
            manager.processClips(new List<Clip> { clipAround(-15, -15, 5, 5, false, false) });
            // An unselecting clip over −15..5 covers the four points with x and y in {−10, 0},
            // leaving 9 − 4 = 5 selected.
            Assert.Equal(5, XStreamEngine.getSelectedPointsCount(false));
        }

        [Fact]
        public void ExportToLasWritesTheHeaderAndRecordsOfTheGivenCloudsOnly()
        {
            PointCloudObject exported = manager.loadPointCloud(writeCloud("a.pts", grid(0)));
            // b.pts is loaded and selected but left out of the export list, and it is still
            // enabled afterwards.
            PointCloudObject leftOut = manager.loadPointCloud(writeCloud("b.pts", grid(100)));
            XStreamEngine.selectAllPoints();
            string file = Path.Combine(folder, "out.las");

            manager.exportPointCloud(new List<PointCloudObject> { exported }, file);

            Assert.True(leftOut.isEnabled());
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                Assert.Equal("LASF", new string(reader.ReadChars(4)));
                reader.BaseStream.Position = 24;
                Assert.Equal(new byte[] { 1, 2 }, reader.ReadBytes(2));
                reader.BaseStream.Position = 90;
                Assert.Equal(new[] { DateTime.Today.DayOfYear, DateTime.Today.Year }, new int[] { reader.ReadInt16(), reader.ReadInt16() });
                Assert.Equal(227, reader.ReadInt16());
                Assert.Equal(227, reader.ReadInt32());
                reader.BaseStream.Position = 104;
                Assert.Equal(2, reader.ReadByte());
                Assert.Equal(26, reader.ReadInt16());
                Assert.Equal(9, reader.ReadInt32());
                reader.BaseStream.Position = 131;
                Assert.Equal(0.0001, reader.ReadDouble(), 12);
                reader.BaseStream.Position = 155;
                Assert.Equal(new double[] { -10, -10, 0 }, new[] { reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble() });
                // Bounds are stored as max then min for each of x, y and z.
                Assert.Equal(new double[] { 10, -10, 10, -10, 0, 0 }, Enumerable.Range(0, 6).Select(i => reader.ReadDouble()).ToArray());
                // 227 + 9 × 26 = 461 bytes, so no variable-length records sit between the header
                // and the points.
                Assert.Equal(227 + 9 * 26, reader.BaseStream.Length);

                // The second record is the point (0, −10, 0): X = (0 − (−10)) / 0.0001 = 100000,
                // and Y and Z are 0 against offsets −10 and 0.
                reader.BaseStream.Position = 227 + 26;
                Assert.Equal(new[] { 100000, 0, 0 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
                Assert.Equal(2, reader.ReadInt16());
                // After the 2-byte intensity, the 6 bytes of return flags, classification, scan
                // angle, user data and point source id are skipped to reach format 2's RGB shorts.
                reader.BaseStream.Position += 6;
                Assert.Equal(new short[] { 10, 20, 25 }, new[] { reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16() });
            }
        }

        [Fact]
        public void ExportToPtsWritesTheCountAndOneLinePerPointWithTheIntensityMapped()
        {
            // Takes only the first two grid points and moves the first to x = −10.5, so its line
            // needs a decimal separator.
            List<KPoint> points = grid(0).Take(2).ToList();
            points[0].x = -10.5;
            manager.loadPointCloud(writeCloud("a.pts", points));
            XStreamEngine.selectAllPoints();
            string file = Path.Combine(folder, "out.pts");

            // A decimal comma in the user's culture does not reach the file.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                manager.exportPointCloud(manager.getPointCloudsObjects(), file);
            }
            finally
            {
                // Restoring in finally keeps de-DE from reaching later code on this thread even if
                // the export throws.
                CultureInfo.CurrentCulture = culture;
            }

            // The first line is the point count; each point line is x, y, z, an intensity and r,
            // g, b.
            Assert.Equal(new[] { "2", "-10.5 -10 0 -2032 0 0 0", "0 -10 0 -2016 10 20 25" }, File.ReadAllLines(file));
        }

        [Fact]
        public void ExportToTheModelAddsOnePointCloudObjectWithTheColours()
        {
            manager.loadPointCloud(writeCloud("a.pts", grid(0)));
            XStreamEngine.selectAllPoints();

            // A null file name exports into the Rhino document as one PointCloud object instead of
            // writing a file.
            manager.exportPointCloud(manager.getPointCloudsObjects(), null);

            PointCloud cloud = (PointCloud)doc.Objects.Single().Geometry;
            Assert.Equal(9, cloud.Count);
            // Index 8 is the last grid point, (10, 10, 0).
            Assert.Equal(new Point3d(10, 10, 0).ToString(), cloud.GetPoints()[8].ToString());
            Assert.Equal(System.Drawing.Color.FromArgb(80, 160, 200).ToArgb(), cloud.GetColors()[8].ToArgb());
        }

        [Fact]
        public void PointfuseWritesTheNextFreeFileOfTheChosenType()
        {
            manager.loadPointCloud(writeCloud("a.pts", grid(0)));
            XStreamEngine.selectAllPoints();

            // The same arguments are passed twice: the second call finds pointfuse_0.obj taken and
            // writes pointfuse_1.obj.
            string first = manager.pointfuse(folder, 0.25, 1, true);
            string second = manager.pointfuse(folder, 0.25, 1, true);

            // The returned path joins the folder with a forward slash.
            Assert.Equal(folder + "/pointfuse_0.obj", first);
            Assert.Equal(folder + "/pointfuse_1.obj", second);
            Assert.True(File.Exists(second));
        }
    }
}
