/*
 * Connects the shared plug-in logic to Rhino: a single manager turns requests from the base
 * manager into work on a Rhino document, its viewports and the display conduit. Each call looks
 * the document up again through getDocument, which prefers the document named by setDocument and
 * otherwise uses the active one. Slices, clips, viewpoints and the plane shader are kept by the
 * base class; this class builds them from viewport state and applies them back to viewports.
 * saveSettings and loadSettings write and read all of that state through a document archive in one
 * fixed order, and the two methods must keep that order identical.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

using ArenaCommon.api;
using ArenaCommon.license;
using ArenaCommon.plugin;
using ArenaCommon.sdk;

namespace ArenaRhino
{
    ////////////////////////////////////////////////////////////////////////
    // <summary>
    // The plug-in's manager in Rhino: the Rhino side of every job, the views, the document and
    // the display conduit that draws the point clouds and takes the mouse.
    // </summary>
    public class RhinoPluginManager : PluginManagerImpl
    {
        /// <summary>
        /// Set once by getInstance and returned by every later call.
        /// </summary>
        private static RhinoPluginManager instance;

        /// <summary>
        /// Created in getInstance right after the manager. The snap, slice, clip and shutdown calls
        /// forward to it, so it must exist before any of them run.
        /// </summary>
        private ArenaDisplayConduit conduit;
        /// <summary>
        /// Runtime serial number of the panel's document. It stays 0 until setDocument is called,
        /// and getDocument falls back to the active document whenever no document matches it.
        /// </summary>
        private uint docSn;

        /// <summary>
        /// Private, so getInstance is the only way to build a manager.
        /// </summary>
        private RhinoPluginManager()
        {
        }

        /// <summary>
        /// The single manager. It is made on the first call, together with the display conduit
        /// that starts the engine and its worker threads.
        /// </summary>
        public static RhinoPluginManager getInstance()
        {
            if (instance == null)
            {
                RhinoPluginManager manager = new RhinoPluginManager();
                // The conduit gets a reference back to the manager. The manager is stored in
                // instance only after the conduit is built and enabled, so instance never holds a
                // manager without a conduit.
                manager.conduit = new ArenaDisplayConduit(manager);
                manager.conduit.Enabled = true;
                instance = manager;
            }
            return instance;
        }

        public void setDocument(uint docSn)
        {
            this.docSn = docSn;
        }

        // The panel's document, or the active one before a panel has named it.
        private RhinoDoc getDocument()
        {
            // FromRuntimeSerialNumber gives null when no open document has this number, and the
            // active document is used instead.
            RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(docSn);
            return doc != null ? doc : RhinoDoc.ActiveDoc;
        }

        private RhinoViewport getActiveViewport()
        {
            // Every active-view operation goes through here, so it follows the same document
            // choice as getDocument.
            return getDocument().Views.ActiveView.ActiveViewport;
        }

        /// <summary>
        /// The viewport a slice was made in, or null when its view is not open.
        /// </summary>
        private RhinoViewport findViewport(Guid viewportID)
        {
            // Only the active viewport of each view is compared. A slice whose viewport is not its
            // view's active one is therefore not found, and the callers do nothing.
            foreach (RhinoView view in getDocument().Views)
            {
                if (view.ActiveViewport.Id.Equals(viewportID))
                {
                    return view.ActiveViewport;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes everything the manager holds, so a newly opened document starts clean.
        /// </summary>
        public void reset()
        {
            // Each kind of object is closed or removed in turn and the shader state is cleared.
            // The engine windows are reset last, after the clouds are closed.
            closeAllPointClouds();
            removeAllSlices();
            removeAllClips();
            removeAllClipGroups();
            removeAllViewpoints();
            getPlaneShader().reset();
            XStreamEngine.resetWindows();
        }

        /// <summary>
        /// Stops the conduit, which joins its threads and shuts the engine down, and gives the
        /// network licences back.
        /// </summary>
        public void shutdown()
        {
            // The conduit is stopped before the licences are returned.
            conduit.shutdown();
            LicenseChecker.returnNetworkLicenses();
        }

        #region Views
        public override void redraw(bool all)
        {
            if (all)
            {
                getDocument().Views.Redraw();
            }
            else
            {
                getDocument().Views.ActiveView.Redraw();
            }
        }

        public override String getCurrentViewID()
        {
            // This id string is the key that enablePlaneShader and the saved shader enable list
            // use for a view.
            return getDocument().Views.ActiveView.ActiveViewportID.ToString();
        }

        public override System.Windows.Forms.IWin32Window getApplicationWindow()
        {
            return RhinoApp.MainWindow();
        }

        public override void returnFocus()
        {
            RhinoApp.SetFocusToMainWindow();
        }

        public override String getVersion()
        {
            return ArenaRhinoPlugIn.MAJOR_VERSION + "." + ArenaRhinoPlugIn.MINOR_VERSION;
        }

        public override void focusPointCloud(PointCloudObject pointCloud)
        {
            // For extents {0,0,0,10,20,5} the box runs from (0,0,0) to (10,20,5), and the active
            // viewport zooms to fit it.
            double[] extents = pointCloud.getExtents();
            getActiveViewport().ZoomBoundingBox(new BoundingBox(new Point3d(extents[0], extents[1], extents[2]), new Point3d(extents[3], extents[4], extents[5])));
        }

        public override void setSnap(bool snap)
        {
            conduit.setSnap(snap);
        }
        #endregion

        #region Plane shader
        /// <summary>
        /// The shader points back at the camera of the active view, so the Top view gives the
        /// default up direction, and is centred on the view's target.
        /// </summary>
        public override void configurePlaneShader()
        {
            RhinoViewport viewport = getActiveViewport();
            // Negated so the direction points from the target back toward the camera. A camera
            // direction of (0,0,-4) becomes (0,0,4), and Unitize turns that into (0,0,1).
            Vector3d direction = -viewport.CameraDirection;
            direction.Unitize();
            getPlaneShader().Direction = new double[] { direction.X, direction.Y, direction.Z };
            // The centre is the point the camera looks at, not the camera location.
            getPlaneShader().Center = new double[] { viewport.CameraTarget.X, viewport.CameraTarget.Y, viewport.CameraTarget.Z };
        }

        public override void enablePlaneShader(bool enable, bool allViews)
        {
            if (allViews)
            {
                // Sets every view's active viewport, using the same id string that
                // getCurrentViewID gives for the single-view case.
                foreach (RhinoView view in getDocument().Views)
                {
                    getPlaneShader().setEnabled(view.ActiveViewportID.ToString(), enable);
                }
            }
            else
            {
                getPlaneShader().setEnabled(getCurrentViewID(), enable);
            }
        }
        #endregion

        #region Slices
        /// <summary>
        /// A new slice through the active view's target, facing along its camera, selected. A
        /// slice loaded from a document takes its values from there.
        /// </summary>
        public override Slice addSlice(bool loading)
        {
            Slice slice = new Slice();
            // A loading slice keeps its defaults here; loadSettings sets every value right after
            // this returns.
            if (!loading)
            {
                RhinoViewport viewport = getActiveViewport();
                slice.setView(viewport.Name);
                slice.setViewID(viewport.Id);
                slice.setOrigin(new double[] { viewport.CameraTarget.X, viewport.CameraTarget.Y, viewport.CameraTarget.Z });
                // The normal is copied from the camera direction without being unitized.
                slice.setNormal(new double[] { viewport.CameraDirection.X, viewport.CameraDirection.Y, viewport.CameraDirection.Z });
            }
            // The shared slice list is changed while holding its own lock, so code that holds the
            // same lock never sees it half-updated.
            lock (getSlices()) getSlices().Add(slice);
            // The new slice is selected even while loading. loadSettings sets the saved selection
            // once all slices are read.
            setSelectedSlice(slice);
            return slice;
        }

        public override void positionSlice(bool doWidth)
        {
            conduit.positionSlice(doWidth);
        }

        public override void doTwoPointSlice()
        {
            conduit.doTwoPointSlice();
        }

        public override void alignViewToCurve()
        {
            conduit.alignToCurve();
        }

        /// <summary>
        /// Moves the selected curve slice one step along its curve and turns it to the curve's
        /// perpendicular frame there. A slice whose curve is not in the document stays put.
        /// </summary>
        public override void sliceFollowCurve(bool forward)
        {
            Slice slice = getSelectedSlice();
            // The curve is looked up by id on each call, so a deleted curve leaves the slice where
            // it is instead of failing.
            if (slice != null && slice.getCurveSlice() && getDocument().Objects.Find(slice.getCurveID()) != null)
            {
                Curve curve = (Curve)getDocument().Objects.Find(slice.getCurveID()).Geometry;
                double t;
                // t becomes the curve parameter nearest to the slice origin; the origin need not
                // lie exactly on the curve.
                curve.ClosestPoint(new Point3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]), out t);

                // Arc length from the curve start to that point, moved by one step. At length 4.2
                // with a step of 1, this gives 5.2 going forward and 3.2 going back.
                double length = curve.GetLength(new Interval(curve.Domain.Min, t)) + (forward ? slice.getStep() : -slice.getStep());
                // Clamped to the range from 0 to the total length before it is turned back into a
                // parameter. On a curve of length 10, a slice at 9.5 stepping forward by 1 stops
                // at 10, and a slice at 0.4 stepping back stops at 0.
                curve.LengthParameter(Math.Max(0, Math.Min(curve.GetLength(), length)), out t);

                Plane frame;
                // The perpendicular frame's normal is the curve tangent at t, so the slice faces
                // along the curve.
                curve.PerpendicularFrameAt(t, out frame);
                slice.setNormal(new double[] { frame.Normal.X, frame.Normal.Y, frame.Normal.Z });
                // The normal is set first; the new origin then goes through the base class's
                // positionSlice.
                positionSlice(new double[] { frame.Origin.X, frame.Origin.Y, frame.Origin.Z });
            }
        }

        /// <summary>
        /// The slice's viewport gets a construction plane through the slice origin, normal to it.
        /// </summary>
        public override void alignConstructionPlaneToSlice(Slice slice)
        {
            RhinoViewport viewport = findViewport(slice.getViewID());
            if (viewport != null)
            {
                // The plane's origin and normal come straight from the slice arrays, and the Plane
                // constructor builds the axes that lie in the plane.
                viewport.SetConstructionPlane(new Plane(new Point3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]), new Vector3d(slice.getNormal()[0], slice.getNormal()[1], slice.getNormal()[2])));
            }
        }

        /// <summary>
        /// The slice's viewport looks along the slice normal at its origin, from the distance it
        /// had.
        /// </summary>
        public override void alignViewToSlice(Slice slice)
        {
            RhinoViewport viewport = findViewport(slice.getViewID());
            if (viewport != null)
            {
                Point3d origin = new Point3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]);
                Vector3d normal = new Vector3d(slice.getNormal()[0], slice.getNormal()[1], slice.getNormal()[2]);
                // Unitized so the camera keeps exactly its old distance. With a distance of 20 and
                // an origin of (0,0,5), a normal of (0,0,2) puts the camera at (0,0,-15).
                normal.Unitize();
                double distance = viewport.CameraLocation.DistanceTo(viewport.CameraTarget);
                // The first point is the target and the second is the camera location. The camera
                // therefore sits behind the origin, on the side the normal points away from, and
                // looks along the normal.
                viewport.SetCameraLocations(origin, origin - normal * distance);
            }
        }
        #endregion

        #region Clips and viewpoints
        /// <summary>
        /// A new selecting clip. Unless it comes from a document, the next clicks in a viewport
        /// draw its polygon.
        /// </summary>
        public override Clip addClip(bool loading)
        {
            Clip clip = new Clip(true);
            // The clip is in the list before the conduit starts drawing it.
            getClips().Add(clip);
            if (!loading)
            {
                // Only clips made interactively are handed to the conduit for drawing their
                // polygon; loaded clips get their screen points from the archive.
                conduit.setRenderClip(clip);
            }
            return clip;
        }

        public override Viewpoint addViewpoint()
        {
            RhinoViewport viewport = getActiveViewport();
            Viewpoint viewpoint = new Viewpoint();
            // Numbered from the count before adding, so with two viewpoints the new one is named
            // "Viewpoint 3". The number comes from the count, not from the names already in use.
            viewpoint.Name = "Viewpoint " + (getViewpoints().Count + 1);
            viewpoint.setLocation(new double[] { viewport.CameraLocation.X, viewport.CameraLocation.Y, viewport.CameraLocation.Z });
            viewpoint.setTarget(new double[] { viewport.CameraTarget.X, viewport.CameraTarget.Y, viewport.CameraTarget.Z });
            viewpoint.setUp(new double[] { viewport.CameraUp.X, viewport.CameraUp.Y, viewport.CameraUp.Z });
            // The projection mode is stored so that processViewpoint can switch the viewport back
            // to it.
            viewpoint.setParallel(viewport.IsParallelProjection);
            getViewpoints().Add(viewpoint);
            return viewpoint;
        }

        public override void processViewpoint(Viewpoint viewpoint)
        {
            RhinoViewport viewport = getActiveViewport();
            // The projection is changed first, and only when it differs, so the camera placed next
            // is in the right mode.
            if (viewpoint.isParallel() && !viewport.IsParallelProjection)
            {
                viewport.ChangeToParallelProjection(true);
            }
            else if (!viewpoint.isParallel() && viewport.IsParallelProjection)
            {
                viewport.ChangeToPerspectiveProjection(true, 50);
            }
            // Target first, then camera location, matching how addViewpoint stored them.
            viewport.SetCameraLocations(new Point3d(viewpoint.getTarget()[0], viewpoint.getTarget()[1], viewpoint.getTarget()[2]), new Point3d(viewpoint.getLocation()[0], viewpoint.getLocation()[1], viewpoint.getLocation()[2]));
            viewport.CameraUp = new Vector3d(viewpoint.getUp()[0], viewpoint.getUp()[1], viewpoint.getUp()[2]);
            // Every view is redrawn, not only the active one.
            redraw(true);
        }
        #endregion

        /// <summary>
        /// The selected points, with their colours, become one point cloud object in the document.
        /// </summary>
        protected override void exportToModel()
        {
            PointCloud cloud = new PointCloud();
            // The points arrive through a callback from the base class. Each one becomes a point
            // of the cloud, with an opaque colour built from its r, g and b.
            readSelectedPoints(points =>
            {
                foreach (KPoint point in points)
                {
                    cloud.Add(new Point3d(point.x, point.y, point.z), Color.FromArgb(point.r, point.g, point.b));
                }
            });
            // The cloud is added to the document only after every selected point has been read.
            getDocument().Objects.AddPointCloud(cloud);
        }

        #region Document settings
        /// <summary>
        /// Writes what the panel shows into the document, in the order loadSettings reads it.
        /// </summary>
        public void saveSettings(BinaryArchiveWriter archive)
        {
            // Each list is preceded by its count so that loadSettings knows how many entries
            // follow. Any field added here must be read at the same place there.
            archive.WriteBool(getPointCloudsVisible());
            archive.WriteInt(getLightingMode());

            PlaneShader shader = getPlaneShader();
            archive.WriteDoubleArray(shader.Direction);
            archive.WriteDoubleArray(shader.Center);
            archive.WriteDouble(shader.Distance);
            archive.WriteDouble(shader.Blend);
            archive.WriteDouble(shader.Offset);
            archive.WriteInt(shader.Repeat);
            archive.WriteInt(shader.Hue);
            archive.WriteColor(shader.Color_1);
            archive.WriteColor(shader.Color_2);
            archive.WriteColor(shader.Color_3);
            archive.WriteInt(shader.getEnableList().Count);
            foreach (KeyValuePair<string, bool> view in shader.getEnableList())
            {
                archive.WriteString(view.Key);
                archive.WriteBool(view.Value);
            }

            archive.WriteInt(getPointCloudsObjects().Count);
            foreach (PointCloudObject pointCloud in getPointCloudsObjects())
            {
                // The file location is stored, not the points; loading opens the cloud again from
                // this path.
                archive.WriteString(pointCloud.getFileLocation());
                archive.WriteBool(pointCloud.isEnabled());
                archive.WriteSingle(pointCloud.getQuality());
                archive.WriteInt(pointCloud.getPointSize());
                archive.WriteInt(pointCloud.getColourMode());
                archive.WriteBool(pointCloud.getSmoothing());
                archive.WriteSingle(pointCloud.getSmoothingRatio());
                archive.WriteSingle(pointCloud.getBrightness());
                archive.WriteSingle(pointCloud.getContrast());
                archive.WriteSingle(pointCloud.getOpacity());
            }

            archive.WriteInt(getSlices().Count);
            foreach (Slice slice in getSlices())
            {
                archive.WriteString(slice.getName());
                archive.WriteString(slice.getView());
                archive.WriteGuid(slice.getViewID());
                archive.WriteDoubleArray(slice.getOrigin());
                archive.WriteDoubleArray(slice.getNormal());
                archive.WriteDouble(slice.getWidth());
                archive.WriteDouble(slice.getStep());
                archive.WriteColor(slice.getColour());
                archive.WriteBool(slice.isEnabled());
                archive.WriteBool(slice.getLock());
                archive.WriteBool(slice.getColourPoints());
                archive.WriteBool(slice.getApplyToClipping());
                archive.WriteBool(slice.getApplyToPerspectiveView());
                archive.WriteBool(slice.getAttachConstructionPlane());
                archive.WriteBool(slice.getCurveSlice());
                archive.WriteGuid(slice.getCurveID());
                archive.WriteBool(slice.isTwoPoint());
                archive.WriteBool(slice.isTwoPointConfigured());
            }
            // IndexOf gives -1 when no slice is selected, and loadSettings turns -1 back into no
            // selection.
            archive.WriteInt(getSlices().IndexOf(getSelectedSlice()));

            archive.WriteInt(getClips().Count);
            foreach (Clip clip in getClips())
            {
                archive.WriteString(clip.getName());
                archive.WriteString(clip.getView());
                archive.WriteGuid(clip.getViewID());
                archive.WriteDoubleArray(clip.getViewMatrix());
                archive.WriteDoubleArray(clip.getProjectionMatrix());
                archive.WriteInt(clip.getScreenWidth());
                archive.WriteInt(clip.getScreenHeight());
                archive.WriteInt(clip.getScreenPoints().Count);
                foreach (System.Drawing.Point point in clip.getScreenPoints())
                {
                    archive.WriteInt(point.X);
                    archive.WriteInt(point.Y);
                }
                archive.WriteBool(clip.getSelect());
                archive.WriteBool(clip.getInvert());
            }

            archive.WriteInt(getClipGroups().Count);
            foreach (ClipGroup clipGroup in getClipGroups())
            {
                archive.WriteString(clipGroup.getName());
                archive.WriteBool(clipGroup.getInvert());
                archive.WriteInt(clipGroup.getClips().Count);
                foreach (Clip clip in clipGroup.getClips())
                {
                    // Groups store their clips as indexes into the clip list written above, so
                    // clips must come before groups both here and in loadSettings.
                    archive.WriteInt(getClips().IndexOf(clip));
                }
            }

            archive.WriteInt(getViewpoints().Count);
            foreach (Viewpoint viewpoint in getViewpoints())
            {
                archive.WriteString(viewpoint.Name);
                archive.WriteDoubleArray(viewpoint.getLocation());
                archive.WriteDoubleArray(viewpoint.getTarget());
                archive.WriteDoubleArray(viewpoint.getUp());
                archive.WriteBool(viewpoint.isParallel());
            }
        }

        /// <summary>
        /// Reads back what saveSettings wrote. Point clouds are opened again from their files; a
        /// cloud whose file can't be opened is left out.
        /// </summary>
        public void loadSettings(BinaryArchiveReader archive)
        {
            setPointCloudsVisible(archive.ReadBool());
            setLightingMode(archive.ReadInt());

            PlaneShader shader = getPlaneShader();
            shader.Direction = archive.ReadDoubleArray();
            shader.Center = archive.ReadDoubleArray();
            shader.Distance = archive.ReadDouble();
            shader.Blend = archive.ReadDouble();
            shader.Offset = archive.ReadDouble();
            shader.Repeat = archive.ReadInt();
            shader.Hue = archive.ReadInt();
            shader.Color_1 = archive.ReadColor();
            shader.Color_2 = archive.ReadColor();
            shader.Color_3 = archive.ReadColor();
            // Each entry is a view id string followed by its enabled flag.
            for (int count = archive.ReadInt(); count > 0; count--)
            {
                shader.setEnabled(archive.ReadString(), archive.ReadBool());
            }

            for (int count = archive.ReadInt(); count > 0; count--)
            {
                // All ten fields are read even when loadPointCloud returns null. This keeps the
                // archive in step for the entries after a missing file.
                PointCloudObject pointCloud = loadPointCloud(archive.ReadString());
                bool enabled = archive.ReadBool();
                float quality = archive.ReadSingle();
                int pointSize = archive.ReadInt();
                int colourMode = archive.ReadInt();
                bool smoothing = archive.ReadBool();
                float smoothingRatio = archive.ReadSingle();
                float brightness = archive.ReadSingle();
                float contrast = archive.ReadSingle();
                float opacity = archive.ReadSingle();
                if (pointCloud != null)
                {
                    pointCloud.setEnabled(enabled);
                    pointCloud.setQuality(quality);
                    pointCloud.setPointSize(pointSize);
                    pointCloud.setColourMode(colourMode);
                    pointCloud.setSmoothing(smoothing);
                    pointCloud.setSmoothingRatio(smoothingRatio);
                    pointCloud.setBrightness(brightness);
                    pointCloud.setContrast(contrast);
                    pointCloud.setOpacity(opacity);
                }
            }

            for (int count = archive.ReadInt(); count > 0; count--)
            {
                // addSlice(true) adds the slice without reading any viewport; its values come from
                // the archive below.
                Slice slice = addSlice(true);
                slice.setName(archive.ReadString());
                slice.setView(archive.ReadString());
                slice.setViewID(archive.ReadGuid());
                slice.setOrigin(archive.ReadDoubleArray());
                slice.setNormal(archive.ReadDoubleArray());
                slice.setWidth(archive.ReadDouble());
                slice.setStep(archive.ReadDouble());
                slice.setColour(archive.ReadColor());
                slice.setEnabled(archive.ReadBool());
                slice.setLock(archive.ReadBool());
                slice.setColourPoints(archive.ReadBool());
                slice.setApplyToClipping(archive.ReadBool());
                slice.setApplyToPerspectiveView(archive.ReadBool());
                slice.setAttachConstructionPlane(archive.ReadBool());
                slice.setCurveSlice(archive.ReadBool());
                slice.setCurveID(archive.ReadGuid());
                // setTwoPoint must run before setTwoPointConfigured because it clears the
                // configured flag. In the other order, a configured slice would load as
                // unconfigured.
                if (archive.ReadBool())
                {
                    slice.setTwoPoint();
                }
                if (archive.ReadBool())
                {
                    slice.setTwoPointConfigured();
                }
            }
            int selected = archive.ReadInt();
            // Replaces the selection that addSlice made for each loaded slice; -1 means no slice
            // is selected.
            setSelectedSlice(selected >= 0 ? getSlices()[selected] : null);

            for (int count = archive.ReadInt(); count > 0; count--)
            {
                // Passing true keeps the conduit from starting to draw a polygon for a loaded
                // clip.
                Clip clip = addClip(true);
                clip.setName(archive.ReadString());
                clip.setView(archive.ReadString());
                clip.setViewID(archive.ReadGuid());
                clip.setViewMatrix(archive.ReadDoubleArray());
                clip.setProjectionMatrix(archive.ReadDoubleArray());
                clip.setScreenWidth(archive.ReadInt());
                clip.setScreenheight(archive.ReadInt());
                for (int points = archive.ReadInt(); points > 0; points--)
                {
                    // C# evaluates arguments left to right, so X is read before Y, in the order
                    // they were written.
                    clip.getScreenPoints().Add(new System.Drawing.Point(archive.ReadInt(), archive.ReadInt()));
                }
                clip.setSelect(archive.ReadBool());
                clip.setInvert(archive.ReadBool());
            }

            for (int count = archive.ReadInt(); count > 0; count--)
            {
                ClipGroup clipGroup = addClipGroup();
                clipGroup.setName(archive.ReadString());
                clipGroup.setInvert(archive.ReadBool());
                for (int clips = archive.ReadInt(); clips > 0; clips--)
                {
                    // Each stored index picks a clip loaded above, so a group holds the same Clip
                    // objects as the clip list.
                    clipGroup.getClips().Add(getClips()[archive.ReadInt()]);
                }
            }

            for (int count = archive.ReadInt(); count > 0; count--)
            {
                // Built directly rather than through addViewpoint, which would read the active
                // camera instead of the archive.
                Viewpoint viewpoint = new Viewpoint();
                viewpoint.Name = archive.ReadString();
                viewpoint.setLocation(archive.ReadDoubleArray());
                viewpoint.setTarget(archive.ReadDoubleArray());
                viewpoint.setUp(archive.ReadDoubleArray());
                viewpoint.setParallel(archive.ReadBool());
                getViewpoints().Add(viewpoint);
            }

            // The panel is refreshed once, after everything has been read.
            refreshCurrentUIValues(true);
        }
        #endregion
    }
}
