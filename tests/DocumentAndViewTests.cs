/*
 * Drives the plug-in's manager through the TestScene base, whose document, manager, scratch folder
 * and top view the tests use. The first test sets many kinds of settings and saves with history.
 * It then removes a cloud file from disk, reopens the document and compares what comes back. The
 * other tests each run one view job on the active view and check the camera or the plane shader.
 */
using System;
using System.IO;
using System.Linq;
using ArenaCommon.api;
using Rhino;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// Settings saved with a document and opened again, and the jobs that move the views.
    /// </summary>
    public class DocumentAndViewTests : TestScene
    {
        [Fact]
        public void SettingsSavedWithADocumentComeBackWhenItIsOpened()
        {
            PointCloudObject cloud = manager.loadPointCloud(writeCloud("kept.pts", grid(0)));
            cloud.setPointSize(4);
            cloud.setEnabled(false);
            string gone = writeCloud("gone.pts", grid(1));
            // gone.pts is deleted after the save, so on reopening only kept.pts comes back.
            manager.loadPointCloud(gone);

            Slice slice = manager.addSlice(false);
            slice.setWidth(2.5);
            slice.setTwoPoint();
            slice.setCurveID(Guid.NewGuid());
            Clip clip = new Clip(false);
            clip.getScreenPoints().Add(new System.Drawing.Point(3, 4));
            clip.setViewMatrix(Enumerable.Range(0, 16).Select(i => (double)i).ToArray());
            manager.getClips().Add(clip);
            Clip removed = new Clip(true);
            manager.getClips().Add(removed);
            ClipGroup group = manager.addClipGroup();
            group.getClips().Add(clip);
            group.getClips().Add(removed);
            // The clip is removed after both clips joined the group, yet the reopened group holds
            // only the kept clip, and as the same instance the manager lists.
            manager.removeClip(removed);
            manager.addViewpoint();
            manager.getPlaneShader().Distance = 42;
            manager.enablePlaneShader(true, false);
            manager.setLightingMode(1);

            string file = Path.Combine(folder, "model.3dm");
            Assert.True(doc.WriteFile(file, new FileWriteOptions { IncludeHistory = true }));
            File.Delete(gone);
            RhinoDoc.OpenFile(file);

            PointCloudObject loaded = manager.getPointCloudsObjects().Single();
            Assert.Equal(Path.Combine(folder, "kept.pts"), loaded.getFileLocation());
            Assert.Equal(4, loaded.getPointSize());
            Assert.False(loaded.isEnabled());

            Slice loadedSlice = manager.getSelectedSlice();
            Assert.Equal(slice.getViewID(), loadedSlice.getViewID());
            Assert.Equal(slice.getCurveID(), loadedSlice.getCurveID());
            Assert.Equal(2.5, loadedSlice.getWidth());
            // The two-point flag survives the reload while the configured state does not.
            Assert.True(loadedSlice.isTwoPoint() && !loadedSlice.isTwoPointConfigured());

            Clip loadedClip = manager.getClips().Single();
            // The clip was created with select false and comes back that way; its one screen point
            // and 16-value view matrix are compared element by element.
            Assert.False(loadedClip.getSelect());
            Assert.Equal(new System.Drawing.Point(3, 4), loadedClip.getScreenPoints().Single());
            Assert.Equal(clip.getViewMatrix(), loadedClip.getViewMatrix());
            Assert.Same(loadedClip, manager.getClipGroups().Single().getClips().Single());

            // The first viewpoint added is named Viewpoint 1.
            Assert.Equal("Viewpoint 1", manager.getViewpoints().Single().Name);
            Assert.Equal(42, manager.getPlaneShader().Distance);
            // enablePlaneShader(true, false) enabled just the active top view, and that viewport's
            // id is the key that came back.
            Assert.True(manager.getPlaneShader().isEnabled(top.ActiveViewportID.ToString()));
            Assert.Equal(1, manager.getLightingMode());

            // Without history the settings are not saved, and opening that file keeps them.
            string withoutHistory = Path.Combine(folder, "nohistory.3dm");
            Assert.True(doc.WriteFile(withoutHistory, new FileWriteOptions()));
            RhinoDoc.OpenFile(withoutHistory);
            // Assert.Same shows the open left the manager's existing cloud object in place instead
            // of reading a new one.
            Assert.Same(loaded, manager.getPointCloudsObjects().Single());
        }

        [Fact]
        public void ProcessingAViewpointPutsItsCameraAndProjectionBack()
        {
            RhinoView perspective = doc.Views.Find("Perspective", true);
            doc.Views.ActiveView = perspective;
            // The viewpoint records the perspective view's camera while that view is active.
            Viewpoint viewpoint = manager.addViewpoint();
            Point3d location = perspective.ActiveViewport.CameraLocation;

            doc.Views.ActiveView = top;
            // Processing it with the top view active puts the stored camera on the top view, which
            // switches it to a perspective projection.
            manager.processViewpoint(viewpoint);

            Assert.True(top.ActiveViewport.IsPerspectiveProjection);
            Assert.Equal(location.ToString(), top.ActiveViewport.CameraLocation.ToString());
            Assert.Equal(new Point3d(0, 0, 0).ToString(), top.ActiveViewport.CameraTarget.ToString());
        }

        [Fact]
        public void PlaneShaderTakesTheActiveViewAndIsEnabledPerViewOrInAll()
        {
            manager.configurePlaneShader();
            // With the top view active the direction is the Z axis; rounding to 9 places drops
            // floating-point noise before the exact compare.
            Assert.Equal(new double[] { 0, 0, 1 }, manager.getPlaneShader().Direction.Select(v => Math.Round(v, 9)));

            manager.enablePlaneShader(true, false);
            // With false only the active view is enabled, and it is the first of the four views in
            // doc.Views order.
            Assert.Equal(new[] { true, false, false, false }, doc.Views.Select(view => manager.getPlaneShader().isEnabled(view.ActiveViewportID.ToString())));

            manager.enablePlaneShader(true, true);
            Assert.All(doc.Views, view => Assert.True(manager.getPlaneShader().isEnabled(view.ActiveViewportID.ToString())));
        }

        [Fact]
        public void FocusingACloudCentresTheActiveViewOnItsExtents()
        {
            PointCloudObject cloud = manager.loadPointCloud(writeCloud("high.pts", grid(100)));

            manager.focusPointCloud(cloud);

            // grid(100) lies in the plane z = 100 with x and y from −10 to 10, so the centre of
            // its extents is (0, 0, 100).
            Assert.Equal(new Point3d(0, 0, 100).ToString(), top.ActiveViewport.CameraTarget.ToString());
        }
    }
}
