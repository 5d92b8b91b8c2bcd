/*
 * Declares managed P/Invoke entry points into the native XStreamEngine library for loading point
 * clouds, setting window cameras, rendering, selecting points, clipping and shading. It also keeps
 * static, process-wide state next to those calls: two flags that the WPF rendering code checks,
 * and a list that maps window GUIDs to integer indices. resetWindows passes those indices as the
 * window argument to unregisterWindow. addWindow hands out the indices, getWindowCount reports how
 * many are registered, and resetWindows unregisters each index natively before it empties the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;

namespace ArenaCommon.sdk
{
    public class XStreamEngine
    {
        [DllImport("XStreamEngine")]
        public static extern int initEngine(string licenseKey);

        [DllImport("XStreamEngine")]
        public static extern bool setActiveEngine(int uid);

        [DllImport("XStreamEngine")]
        public static extern void unregisterWindow(int window);

        [DllImport("XStreamEngine")]
        public static extern bool shutdown();

        //PointClouds
        [DllImport("XStreamEngine")]
        public static extern void setEnabled(int pointCloud, bool enabled);

        /// <summary>
        /// The path is marshaled as a wide UTF-16 string, whereas initEngine's string parameter
        /// uses the C# DllImport default ANSI conversion.
        /// </summary>
        [DllImport("XStreamEngine")]
        public static extern int loadPointCloud([MarshalAs(UnmanagedType.LPWStr)] String pointcloud, bool network);

        [DllImport("XStreamEngine")]
        public static extern void getHeader(int pointCloud, byte[] structure);

        [DllImport("XStreamEngine")]
        public static extern void getBoundingBox(int pointCloud, double[] box);

        [DllImport("XStreamEngine")]
        public static extern void closePointCloud(int pointcloud);

        //Windows
        [DllImport("XStreamEngine")]
        public static extern void setCamera(int window, double[] viewMatrix, double[] projectionMatrix, double fovX, int[] viewport_offscreen, bool waitFor);

        [DllImport("XStreamEngine")]
        public static extern void setRenderCamera(int window, double[] viewMatrix, double[] projectionMatrix, int[] viewport_offscreen, int[] viewport_onscreen, int lightState, float[] lightDirection);

        [DllImport("XStreamEngine")]
        public static extern void render();

        //Settings
        [DllImport("XStreamEngine")]
        public static extern void setPointCloudProperties(int pointCloud, int quality, float size, float ratio, int colour, bool smoothing, float red, float green, float blue, float brightness, float contrast, float opacity);

        //Cleanup
        [DllImport("XStreamEngine")]
        public static extern void reset();

        //Render Config
        [DllImport("XStreamEngine")]
        public static extern long getSelectedPointsCount(bool visible);

        [DllImport("XStreamEngine")]
        public static extern void selectPointsByScreen(double[] viewMatrix, double[] projectionMatrix, int[] viewport, int[] screenPoints, int size, bool unselect, bool invert);

        [DllImport("XStreamEngine")]
        public static extern void activateClipBox(double[] parameters, float[] colour, int type);

        [DllImport("XStreamEngine")]
        public static extern int findClosestPoint(double[] cursorPosition, double[] resultPosition, byte[] resultColour);

        [DllImport("XStreamEngine")]
        public static extern bool getClosestCursorPixel(int x, int y, float[] position, bool search);

        [DllImport("XStreamEngine")]
        public static extern void activateShader(double[] planeNormal, double[] pointOnPlane, float blend, float offset, float distance, int repeat, bool hue, float[] colour1, float[] colour2, float[] colour3);

        [DllImport("XStreamEngine")]
        public static extern int getWindowPointCount(int window);

        [DllImport("XStreamEngine")]
        public static extern void selectAllPoints();

        [DllImport("XStreamEngine")]
        public static extern void clearSelectedPoints();

        [DllImport("XStreamEngine")]
        public static extern void invertSelectedPoints();

        [DllImport("XStreamEngine")]
        public static extern void setHideSelectedPoints(int pointCloud, bool hide);

        /// <summary>
        /// The caller allocates both arrays before the call. from and count are 64-bit, which
        /// matches the long returned by getSelectedPointsCount.
        /// </summary>
        [DllImport("XStreamEngine")]
        public static extern void getSelectedPoints(double[] positions, byte[] colours, long from, long count);

        [DllImport("XStreamEngine")]
        public static extern void getWindowPoints(int window, double[] positions, byte[] colours, long from, long count);

        /// <summary>
        /// Used in WPF rendering to check if we are printing something.
        /// </summary>
        public static bool isPrinting = false;

        //used in WPF rendering to check if a render call is in progress i.e. no need to do another one
        public static bool isRendering = false;

        //keeps track of windows
        private static List<Guid> windowList = new List<Guid>();

        /// <summary>
        /// Returns the GUID's position in windowList, and that position serves as the window index.
        /// A GUID that is already present keeps its first index: adding A, B and then A again
        /// returns 0, 1 and 0. Contains and IndexOf both scan the list, so lookups grow linearly
        /// with the number of windows.
        /// </summary>
        public static int addWindow(Guid guid)
        {
            if (!windowList.Contains(guid))
                windowList.Add(guid);

            return windowList.IndexOf(guid);
        }

        /// <summary>
        /// Unregisters all the windows
        /// </summary>
        public static void resetWindows()
        {
            // The loop passes the indices 0 to Count-1, which are exactly the indices addWindow
            // handed out, so each registered window is unregistered. This loop must run before
            // Clear, because Clear sets Count to zero and the loop would then make no calls.
            for (int i = 0; i < windowList.Count; i++)
                unregisterWindow(i);

            // After the list is cleared, numbering starts again, so the next addWindow call
            // returns 0.
            windowList.Clear();
        }
        /// <summary>
        /// Counts only the windows registered through addWindow since the last reset, without
        /// asking the native library.
        /// </summary>
        public static int getWindowCount()
        {
            return windowList.Count;
        }
    }
}
