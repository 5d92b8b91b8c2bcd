/*
 * Calls the script object's methods directly and checks the manager's state after each call. The
 * constructor hooks refreshCurrentUIValues so that every UI refresh appends its bool argument to
 * refreshes. Tests can then assert how many refreshes happened and with which flag. Cloud, slice,
 * point-snap, viewpoint and selected-point calls are covered, each on the fresh scene TestScene
 * provides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ArenaCommon.api;
using ArenaCommon.sdk;
using Rhino.UI;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// The script object's methods.
    /// </summary>
    public class ScriptTests : TestScene
    {
        private readonly List<bool> refreshes = new List<bool>();

        public ScriptTests()
        {
            // Each test instance records refreshes into its own list.
            manager.refreshCurrentUIValues = tables => refreshes.Add(tables);
        }

        [Fact]
        public void OpenListAndRemoveCloudsIgnoringAStaleIndex()
        {
            string path = writeCloud("grid.pts", grid(0));

            // The asserts read the arguments as point size 3, quality 0.5 and colour mode 0.
            script.OpenPointCloud(path, 3, 0.5f, 0);
            PointCloudObject cloud = manager.getPointCloudsObjects().Single();
            Assert.Equal(new object[] { path }, (object[])script.ListPointClouds());
            Assert.Equal(3, cloud.getPointSize());
            Assert.Equal(0.5f, cloud.getQuality());
            Assert.Equal(0, cloud.getColourMode());

            // Index 1 does not exist with one cloud open; the call is ignored and the cloud stays.
            script.RemovePointCloud(1);
            Assert.Single(manager.getPointCloudsObjects());

            script.RemovePointCloud(0);
            Assert.Empty((object[])script.ListPointClouds());
            // Over the open and both removals, exactly two refreshes are recorded, each with true.
            Assert.Equal(new[] { true, true }, refreshes);

            script.SetPointCloudsVisible(false);
            Assert.False(manager.getPointCloudsVisible());
        }

        [Fact]
        public void AddMovePositionEnableAndPickASlice()
        {
            // Made in the active Top view, so the normal is (0, 0, -1). MoveSlice below shows a
            // step of 2.
            script.AddSlice(0, 255, 0, 2, 4, true, false, false);
            Slice slice = manager.getSelectedSlice();
            Assert.Equal(System.Drawing.Color.FromArgb(0, 255, 0), slice.getColour());
            Assert.Equal("Top", slice.getView());
            Assert.Equal(new double[] { 0, 0, -1 }, slice.getNormal().Select(v => Math.Round(v, 9)));

            // MoveSlice(true) takes the origin from z = 0 to z = 2, and MoveSlice(false) brings it
            // back.
            script.MoveSlice(true);
            Assert.Equal(new double[] { 0, 0, 2 }, slice.getOrigin().Select(v => Math.Round(v, 9)));
            script.MoveSlice(false);
            Assert.Equal(new double[] { 0, 0, 0 }, slice.getOrigin().Select(v => Math.Round(v, 9)));

            // The point comes as an object[] of mixed int and double values.
            script.PositionSlicePoint(new object[] { 1, 2.5, 3 });
            Assert.Equal(new double[] { 1, 2.5, 3 }, slice.getOrigin());
            // The two points are 3 apart, and the resulting width is 6.
            script.PositionSliceWidth(new object[] { new object[] { 0, 0, 0 }, new object[] { 0, 0, 3 } });
            Assert.Equal(6, slice.getWidth(), 9);

            script.EnableSelectedSlice(false);
            script.MoveSlice(true);
            // With the slice disabled, MoveSlice(true) is expected to leave the origin at (0, 0,
            // 0); while enabled, the same call added 2 to z.
            Assert.Equal(new double[] { 0, 0, 0 }, slice.getOrigin());

            script.EnableSelectedSlice(true);
            doc.Views.ActiveView = doc.Views.Find("Front", true);
            // A new slice takes the name of whichever view is active, here Front, and becomes the
            // selected slice.
            script.AddSlice(255, 0, 0, 1, 1, false, false, false);
            Assert.Equal("Front", manager.getSelectedSlice().getView());

            doc.Views.ActiveView = top;
            // Selects the slice whose view is the active one, which brings back the first slice.
            script.SetActiveSliceByView();
            Assert.Same(slice, manager.getSelectedSlice());

            // Index 1 is the Front slice, added second.
            Slice front = manager.getSlices()[1];
            // Removing the selected slice selects the remaining one; removing the last leaves no
            // selection.
            manager.removeSlice(slice);
            Assert.Same(front, manager.getSelectedSlice());
            manager.removeSlice(front);
            Assert.Null(manager.getSelectedSlice());
        }

        [Fact]
        public void WithPointSnapOnAMouseMoveInTheActiveViewRedrawsIt()
        {
            // With the clouds hidden, the conduit's threads draw nothing.
            script.SetPointCloudsVisible(false);
            Thread.Sleep(500);
            // The cursor is placed at the same pixel the move event carries.
            Cursor.Position = new System.Drawing.Point(100, 100);
            MouseCallbackEventArgs move = new MouseCallbackEventArgs(top, MouseButtons.None, new System.Drawing.Point(100, 100));

            // With snap on, one move redraws Top exactly once; with snap off, it does not redraw
            // at all.
            script.SetPointSnap(true);
            int redraws = top.RedrawCount;
            MouseCallback.SendMouseMove(move);
            Assert.Equal(redraws + 1, top.RedrawCount);

            script.SetPointSnap(false);
            redraws = top.RedrawCount;
            MouseCallback.SendMouseMove(move);
            Assert.Equal(redraws, top.RedrawCount);
            // Two refreshes, each with false, are recorded over this test's calls.
            Assert.Equal(new[] { false, false }, refreshes);
        }

        [Fact]
        public void AddAViewpointAndGetTheSelectedPoints()
        {
            // The first viewpoint is named "Viewpoint 1".
            script.AddViewpoint();
            Assert.Equal("Viewpoint 1", manager.getViewpoints().Single().Name);

            // Only the first two grid points at z = 7 are written: (-10, -10, 7) and (0, -10, 7).
            script.OpenPointCloud(writeCloud("grid.pts", grid(7).Take(2).ToList()), 1, 1, 1);
            XStreamEngine.selectAllPoints();

            // The selection comes back flattened as x, y, z per point, boxed as doubles in an
            // object[].
            Assert.Equal(new object[] { -10.0, -10.0, 7.0, 0.0, -10.0, 7.0 }, (object[])script.GetSelectedPoints());
        }
    }
}
