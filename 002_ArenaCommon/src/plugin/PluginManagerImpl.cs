using System;
using System.Collections.Generic;
using System.IO;
using ArenaCommon.api;
using ArenaCommon.file;
using ArenaCommon.sdk;

namespace ArenaCommon.plugin
{
    /// <summary>
    /// The host-independent part of the manager: the point clouds, slices, clips, clip groups,
    /// viewpoints and plane shader, and the work on them that needs no host. The host's manager
    /// fills in the views, the document and the mouse. The point cloud and slice lists are locked
    /// while they change, since the display conduit's loading thread reads them.
    /// </summary>
    public abstract class PluginManagerImpl : PluginManagerInterface
    {
        /// <summary>
        /// Set by the panel to its refresh; until then a refresh does nothing, so script calls
        /// made before the panel exists don't fail.
        /// </summary>
        public Action<bool> refreshCurrentUIValues = tables => { };

        private readonly List<PointCloudObject> pointClouds = new List<PointCloudObject>();
        private readonly List<Slice> slices = new List<Slice>();
        private readonly List<Clip> clips = new List<Clip>();
        private readonly List<ClipGroup> clipGroups = new List<ClipGroup>();
        private readonly List<Viewpoint> viewpoints = new List<Viewpoint>();
        private readonly PlaneShader planeShader = new PlaneShader();
        private Slice selectedSlice;
        private bool pointCloudsVisible = true;
        private int lightingMode = 0;

        public abstract void focusPointCloud(PointCloudObject pointCloud);
        public abstract void setSnap(bool snap);
        public abstract void configurePlaneShader();
        public abstract void enablePlaneShader(bool enable, bool allViews);
        public abstract Slice addSlice(bool loading);
        public abstract void positionSlice(bool doWidth);
        public abstract void doTwoPointSlice();
        public abstract void alignViewToCurve();
        public abstract void sliceFollowCurve(bool forward);
        public abstract void alignConstructionPlaneToSlice(Slice slice);
        public abstract void alignViewToSlice(Slice slice);
        public abstract Clip addClip(bool loading);
        public abstract Viewpoint addViewpoint();
        public abstract void processViewpoint(Viewpoint viewpoint);
        public abstract void redraw(bool all);
        public abstract String getCurrentViewID();
        public abstract System.Windows.Forms.IWin32Window getApplicationWindow();
        public abstract void returnFocus();
        public abstract String getVersion();

        /// <summary>
        /// Puts the engine's selected points into the host's model.
        /// </summary>
        protected abstract void exportToModel();

        #region Point clouds
        public List<PointCloudObject> getPointCloudsObjects()
        {
            return pointClouds;
        }

        /// <summary>
        /// An http address is streamed from a point server; anything else is a file. Returns null
        /// when the engine refuses it.
        /// </summary>
        public PointCloudObject loadPointCloud(String path)
        {
            int id = XStreamEngine.loadPointCloud(path, path.StartsWith("http://"));
            if (id < 0)
            {
                return null;
            }

            PointCloudObject pointCloud = new PointCloudObject(id, path);
            pointCloud.setEnabled(true);
            lock (pointClouds) pointClouds.Add(pointCloud);
            return pointCloud;
        }

        public void closePointCloud(PointCloudObject pointCloud)
        {
            XStreamEngine.closePointCloud(pointCloud.getID());
            lock (pointClouds) pointClouds.Remove(pointCloud);
        }

        public void closeAllPointClouds()
        {
            foreach (PointCloudObject pointCloud in pointClouds)
            {
                XStreamEngine.closePointCloud(pointCloud.getID());
            }
            lock (pointClouds) pointClouds.Clear();
        }

        public bool getPointCloudsVisible()
        {
            return pointCloudsVisible;
        }

        public void setPointCloudsVisible(bool visible)
        {
            pointCloudsVisible = visible;
            redraw(true);
        }

        public int getLightingMode()
        {
            return lightingMode;
        }

        public void setLightingMode(int mode)
        {
            lightingMode = mode;
            redraw(true);
        }

        public PlaneShader getPlaneShader()
        {
            return planeShader;
        }
        #endregion

        #region Slices
        public List<Slice> getSlices()
        {
            return slices;
        }

        public Slice getSelectedSlice()
        {
            return selectedSlice;
        }

        public void setSelectedSlice(Slice slice)
        {
            selectedSlice = slice;
        }

        /// <summary>
        /// Removing the selected slice selects the last one left, or none when none are left.
        /// </summary>
        public void removeSlice(Slice slice)
        {
            lock (slices) slices.Remove(slice);
            if (selectedSlice == slice)
            {
                selectedSlice = slices.Count > 0 ? slices[slices.Count - 1] : null;
            }
        }

        public void removeAllSlices()
        {
            lock (slices) slices.Clear();
            selectedSlice = null;
        }

        /// <summary>
        /// Moves the selected slice to the origin, takes the construction plane along when the
        /// slice is attached, and aligns its view.
        /// </summary>
        public void positionSlice(double[] origin)
        {
            Slice slice = getSelectedSlice();
            if (slice != null)
            {
                slice.setOrigin(origin);
                if (slice.getAttachConstructionPlane())
                {
                    alignConstructionPlaneToSlice(slice);
                }
                alignViewToSlice(slice);
                redraw(true);
            }
        }

        /// <summary>
        /// As positionSlice(origin), and the width point sets the width: the width is centred on
        /// the plane, so it is twice the point's distance from the plane.
        /// </summary>
        public void positionSlice(double[] origin, double[] widthPoint)
        {
            Slice slice = getSelectedSlice();
            if (slice != null)
            {
                double[] n = slice.getNormal();
                double length = Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
                double distance = ((widthPoint[0] - origin[0]) * n[0] + (widthPoint[1] - origin[1]) * n[1] + (widthPoint[2] - origin[2]) * n[2]) / length;
                slice.setWidth(2 * Math.Abs(distance));
                positionSlice(origin);
            }
        }
        #endregion

        #region Clips
        public List<Clip> getClips()
        {
            return clips;
        }

        /// <summary>
        /// A removed clip also leaves every clip group.
        /// </summary>
        public void removeClip(Clip clip)
        {
            clips.Remove(clip);
            foreach (ClipGroup clipGroup in clipGroups)
            {
                clipGroup.getClips().Remove(clip);
            }
        }

        public void removeAllClips()
        {
            clips.Clear();
            foreach (ClipGroup clipGroup in clipGroups)
            {
                clipGroup.getClips().Clear();
            }
        }

        /// <summary>
        /// Selects, or unselects, the points inside each clip's screen polygon as seen from the
        /// view the clip was drawn in; an inverted clip takes the points outside.
        /// </summary>
        public void processClips(List<Clip> clipList)
        {
            foreach (Clip clip in clipList)
            {
                List<System.Drawing.Point> points = clip.getScreenPoints();
                int[] screenPoints = new int[points.Count * 2];
                for (int i = 0; i < points.Count; i++)
                {
                    screenPoints[i * 2] = points[i].X;
                    screenPoints[i * 2 + 1] = points[i].Y;
                }

                XStreamEngine.selectPointsByScreen(clip.getViewMatrix(), clip.getProjectionMatrix(),
                    new int[] { 0, 0, clip.getScreenWidth(), clip.getScreenHeight() },
                    screenPoints, points.Count, !clip.getSelect(), clip.getInvert());
            }
            redraw(true);
        }

        public List<ClipGroup> getClipGroups()
        {
            return clipGroups;
        }

        public ClipGroup addClipGroup()
        {
            ClipGroup clipGroup = new ClipGroup();
            clipGroups.Add(clipGroup);
            return clipGroup;
        }

        public void removeClipGroup(ClipGroup clipGroup)
        {
            clipGroups.Remove(clipGroup);
        }

        public void removeAllClipGroups()
        {
            clipGroups.Clear();
        }
        #endregion

        #region Viewpoints
        public List<Viewpoint> getViewpoints()
        {
            return viewpoints;
        }

        public void removeViewpoint(Viewpoint viewpoint)
        {
            viewpoints.Remove(viewpoint);
        }

        public void removeAllViewpoints()
        {
            viewpoints.Clear();
        }
        #endregion

        #region Export
        /// <summary>
        /// Exports the engine's selected points of the given clouds: to the file when a name is
        /// given, by its extension, else into the host's model. Enabled clouds that are not given
        /// are disabled while it runs.
        /// </summary>
        public void exportPointCloud(List<PointCloudObject> exportClouds, String fileName)
        {
            List<PointCloudObject> leftOut = new List<PointCloudObject>();
            foreach (PointCloudObject pointCloud in pointClouds)
            {
                if (pointCloud.isEnabled() && !exportClouds.Contains(pointCloud))
                {
                    pointCloud.setEnabled(false);
                    leftOut.Add(pointCloud);
                }
            }

            if (fileName == null)
            {
                exportToModel();
            }
            else
            {
                WriterInterface writer;
                switch (Path.GetExtension(fileName).ToLowerInvariant())
                {
                    case ".e57":
                        writer = new E57Writer();
                        break;
                    case ".las":
                        writer = new LASWriter();
                        break;
                    default:
                        writer = new PTSWriter();
                        break;
                }

                writer.setOutputFile(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite), XStreamEngine.getSelectedPointsCount(false));
                readSelectedPoints(writer.writePoints);
                writer.close();
            }

            foreach (PointCloudObject pointCloud in leftOut)
            {
                pointCloud.setEnabled(true);
            }
        }

        /// <summary>
        /// Reads the engine's selected points in blocks of a million and hands each block on.
        /// </summary>
        protected void readSelectedPoints(Action<List<KPoint>> block)
        {
            int BLOCK = 1000000;
            double[] coordsArray = new double[BLOCK * 3];
            byte[] colourArray = new byte[BLOCK * 5];

            long count = XStreamEngine.getSelectedPointsCount(false);
            int thisCount = BLOCK;

            for (long i = 0; i < count; i += BLOCK)
            {
                if (i + thisCount > count)
                {
                    thisCount = (int)(count - i);
                }

                XStreamEngine.getSelectedPoints(coordsArray, colourArray, i, thisCount);

                List<KPoint> points = new List<KPoint>(thisCount);
                for (int j = 0; j < thisCount; j++)
                {
                    KPoint point = new KPoint(coordsArray[j * 3], coordsArray[j * 3 + 1], coordsArray[j * 3 + 2]);
                    point.r = colourArray[j * 5];
                    point.g = colourArray[j * 5 + 1];
                    point.b = colourArray[j * 5 + 2];
                    point.intensity = colourArray[j * 5 + 3];
                    point.classification = colourArray[j * 5 + 4];
                    points.Add(point);
                }
                block(points);
            }
        }

        public String pointfuse(String outputFolder, double resolution, int type, bool colour)
        {
            return new Pointfuse().pointfuse(outputFolder, resolution, type, colour);
        }
        #endregion
    }
}
