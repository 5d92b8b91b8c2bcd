/*
 * Drives the plug-in's viewport input through Rhino's mouse callbacks and pick queues, then checks
 * what the manager and its clip or slice recorded. Clicks are placed by converting world
 * coordinates to Top-view pixels and sending a mouse down. Picks are queued on GetPoint or
 * GetObject before the manager command that consumes them. The tests cover a clip polygon built
 * from four clicks, a two-point slice, and a slice carried by a curve and stepped along it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ArenaCommon.api;
using ArenaCommon.sdk;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// Clicks in a viewport, taken by the display conduit's mouse callbacks: a clip polygon, a
    /// two-point slice and a slice along a curve.
    /// </summary>
    public class MouseTests : TestScene
    {
        /// <summary>
        /// Sends a mouse down at world (x, y, 0) in the Top view and requires Cancel to be set,
        /// meaning the plug-in took the click for itself.
        /// </summary>
        private void click(MouseButtons button, double x, double y)
        {
            MouseCallbackEventArgs e = new MouseCallbackEventArgs(top, button, toScreen(top, x, y, 0));
            MouseCallback.SendMouseDown(e);
            Assert.True(e.Cancel);
        }

        [Fact]
        public void ClicksDrawTheScriptsClipPolygonAndTheRightClickSelectsOutsideIt()
        {
            // grid(0) gives nine points at z = 0 with x and y each in {-10, 0, 10}.
            script.OpenPointCloud(writeCloud("grid.pts", grid(0)), 1, 100, 0);
            script.AddClip();
            Clip clip = manager.getClips().Single();

            // The four corners span x from -5 to 15 and y from -5 to 5, so only (0, 0) and (10, 0)
            // of the grid lie inside.
            click(MouseButtons.Left, -5, -5);
            click(MouseButtons.Left, 15, -5);
            click(MouseButtons.Left, 15, 5);
            click(MouseButtons.Right, -5, 5);
            // The right button's release follows its press; after it the clip is expected to be
            // bound to the Top view.
            MouseCallback.SendMouseUp(new MouseCallbackEventArgs(top, MouseButtons.Right, toScreen(top, -5, 5, 0)));

            Assert.Equal("Top", clip.getView());
            Assert.Equal(5, clip.getScreenPoints().Count);
            // The right click selects outside the polygon: 9 grid points minus the 2 inside leaves
            // 7.
            Assert.Equal(7, XStreamEngine.getSelectedPointsCount(false));

            // The clip is processed: a later click is Rhino's again.
            MouseCallbackEventArgs later = new MouseCallbackEventArgs(top, MouseButtons.Left, toScreen(top, 0, 0, 0));
            // Cancel stays false and the screen points stay at 5, so the finished clip takes no
            // more clicks.
            MouseCallback.SendMouseDown(later);
            Assert.False(later.Cancel);
            Assert.Equal(5, clip.getScreenPoints().Count);
        }

        [Fact]
        public void TwoPicksPlaceATwoPointSliceThroughTheirMidpoint()
        {
            Slice slice = manager.addSlice(false);
            slice.setTwoPoint();
            // GetPoint returns queued picks in this order, giving the slice's first and second
            // points.
            GetPoint.QueuePick(new Point3d(0, 0, 0));
            GetPoint.QueuePick(new Point3d(4, 2, 0));

            manager.doTwoPointSlice();

            Assert.True(slice.isTwoPointConfigured());
            // The origin is the midpoint of (0, 0, 0) and (4, 2, 0).
            Assert.Equal(new double[] { 2, 1, 0 }, slice.getOrigin());
            double root = Math.Sqrt(20);
            // The picked direction (4, 2, 0) has length √20, and the normal is that direction
            // turned a quarter turn about z: (-2, 4, 0) / √20. Values are rounded to 9 places and
            // compared within 1e-9.
            Assert.Equal(new[] { -2 / root, 4 / root, 0 }, slice.getNormal().Select(v => Math.Round(v, 9)).ToArray(), new RoundedComparer());
            // The Top view's construction plane is moved to the midpoint; comparing the ToString
            // forms avoids exact floating-point equality.
            Assert.Equal(new Point3d(2, 1, 0).ToString(), top.ActiveViewport.ConstructionPlane().Origin.ToString());
        }

        [Fact]
        public void APickedCurveCarriesTheSliceAndStepsMoveItAlongTheCurve()
        {
            Guid curveID = doc.Objects.AddCurve(new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            Slice slice = manager.addSlice(false);
            // Each follow step moves the slice 2 units along the curve.
            slice.setStep(2);
            // The pick lands on the x-axis line at (3, 0, 0), which becomes the slice origin.
            GetObject.QueuePick(new ObjRef(curveID, new Point3d(3, 0, 0)));

            manager.alignViewToCurve();

            Assert.True(slice.getCurveSlice());
            Assert.Equal(curveID, slice.getCurveID());
            Assert.Equal(new double[] { 3, 0, 0 }, slice.getOrigin());
            // The normal follows the line's x tangent; only its magnitude is checked, so either
            // sign passes.
            Assert.Equal(1, Math.Abs(slice.getNormal()[0]), 9);

            // A forward step takes the origin from x = 3 to 5, and a backward step returns it to
            // 3.
            manager.sliceFollowCurve(true);
            Assert.Equal(new double[] { 5, 0, 0 }, slice.getOrigin().Select(v => Math.Round(v, 9)));
            manager.sliceFollowCurve(false);
            Assert.Equal(new double[] { 3, 0, 0 }, slice.getOrigin().Select(v => Math.Round(v, 9)));

            // Once the curve is deleted, a step leaves the origin where it was.
            doc.Objects.Delete(curveID, true);
            manager.sliceFollowCurve(true);
            Assert.Equal(new double[] { 3, 0, 0 }, slice.getOrigin().Select(v => Math.Round(v, 9)));
        }

        /// <summary>
        /// Treats doubles within 1e-9 as equal. GetHashCode returns 0 for every value, so any
        /// hash-based use falls through to Equals.
        /// </summary>
        private class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-9; }
            public int GetHashCode(double value) { return 0; }
        }
    }
}
