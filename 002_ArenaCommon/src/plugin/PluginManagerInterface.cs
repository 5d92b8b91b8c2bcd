/*
 * Declares what the panel, script object, display conduit and mouse callbacks call on the
 * plug-in's manager, grouped by point clouds, plane shader, slices, clips, viewpoints, export and
 * host. PluginManagerImpl implements the members that need no host itself and leaves the view,
 * document and mouse work abstract for the host's manager. In PluginManagerImpl the list getters
 * return the manager's own lists.
 */
using System;
using System.Collections.Generic;
using ArenaCommon.api;

namespace ArenaCommon.plugin
{
    /// <summary>
    /// What the panel, the script object, the display conduit and the mouse callbacks ask of the
    /// plug-in's manager.
    /// </summary>
    public interface PluginManagerInterface
    {
        // Point clouds
        List<PointCloudObject> getPointCloudsObjects();
        /// <summary>
        /// In PluginManagerImpl this gives null when the engine refuses the path.
        /// </summary>
        PointCloudObject loadPointCloud(String path);
        void closePointCloud(PointCloudObject pointCloud);
        void closeAllPointClouds();
        bool getPointCloudsVisible();
        void setPointCloudsVisible(bool visible);
        int getLightingMode();
        void setLightingMode(int mode);
        void focusPointCloud(PointCloudObject pointCloud);
        void setSnap(bool snap);

        // Plane shader
        PlaneShader getPlaneShader();
        void configurePlaneShader();
        void enablePlaneShader(bool enable, bool allViews);

        // Slices
        List<Slice> getSlices();
        Slice getSelectedSlice();
        void setSelectedSlice(Slice slice);
        Slice addSlice(bool loading);
        void removeSlice(Slice slice);
        void removeAllSlices();
        void positionSlice(bool doWidth);
        void positionSlice(double[] origin);
        /// <summary>
        /// In PluginManagerImpl, normal (0,0,2), origin (0,0,0) and width point (5,1,3) give a
        /// distance of 6 / 2 = 3, so the width is 6.
        /// </summary>
        void positionSlice(double[] origin, double[] widthPoint);
        void doTwoPointSlice();
        void alignViewToCurve();
        void sliceFollowCurve(bool forward);
        void alignConstructionPlaneToSlice(Slice slice);
        void alignViewToSlice(Slice slice);

        // Clips
        List<Clip> getClips();
        Clip addClip(bool loading);
        void removeClip(Clip clip);
        void removeAllClips();
        void processClips(List<Clip> clips);
        List<ClipGroup> getClipGroups();
        ClipGroup addClipGroup();
        void removeClipGroup(ClipGroup clipGroup);
        void removeAllClipGroups();

        // Viewpoints
        List<Viewpoint> getViewpoints();
        Viewpoint addViewpoint();
        void processViewpoint(Viewpoint viewpoint);
        void removeViewpoint(Viewpoint viewpoint);
        void removeAllViewpoints();

        // Export
        void exportPointCloud(List<PointCloudObject> pointClouds, String fileName);
        String pointfuse(String outputFolder, double resolution, int type, bool colour);

        // Host
        void redraw(bool all);
        String getCurrentViewID();
        System.Windows.Forms.IWin32Window getApplicationWindow();
        void returnFocus();
        String getVersion();
    }
}
