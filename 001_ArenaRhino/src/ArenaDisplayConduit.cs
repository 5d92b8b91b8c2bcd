/*
 * Draws point clouds held by the plugin manager into Rhino viewports through XStreamEngine, and
 * overlays clip outlines, slice guides and a snap cursor on them. The constructor starts the
 * engine and creates an OpenGL context on Rhino's main window. It then enables three mouse
 * callbacks and starts two worker threads. pointCloudLoading sends each changed view's camera
 * matrices to the engine, and pointWindowCheck asks for a redraw when a window's point count is
 * still changing. PostDrawObjects runs on Rhino's draw thread: it activates slice clip boxes and
 * the plane shader, renders, then draws overlays and a temporary locked snap point object whose id
 * it shares with MouseDragCallback. The runThreads flag stops both threads, and shutdown waits for
 * them before it shuts the engine down.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.ApplicationSettings;
using Rhino.UI;

using OpenTK.Graphics;
using OpenTK.Platform;
using ArenaCommon.sdk;
using ArenaCommon.api;

using Thread = System.Threading.Thread;
using ArenaCommon.license;
using ArenaCommon.plugin;

namespace ArenaRhino
{
    // a class for drawing point clouds into the viewport background (such "background pointclouds")
    public class ArenaDisplayConduit : DisplayConduit
    {
        /// <summary>
        /// Source of point clouds, slices, clip and shader settings, lighting mode and redraw
        /// requests. The same instance is handed to all three mouse callbacks.
        /// </summary>
        private readonly PluginManagerInterface manager;

        /// <summary>
        /// Kept in fields so the context and its window info live as long as the conduit. After the
        /// constructor, nothing in this class reads them.
        /// </summary>
        private readonly IGraphicsContext context;
        private readonly IWindowInfo wi;

        /// <summary>
        /// Id of the temporary point object added to the document for snapping, or Guid.Empty when
        /// none exists. PostDrawObjects sets it and deleteSnapPoint clears it.
        /// </summary>
        private Guid pointGuid;
        private KPoint cursorPoint = new KPoint();

        readonly double[] frustumPlanes = new double[24];
        /// <summary>
        /// Loop condition of both worker threads, cleared by shutdown. It also gates drawing and
        /// snap-point deletion, so neither runs once shutdown has begun.
        /// </summary>
        bool runThreads = true;

        /// <summary>
        /// mc positions slices, cc builds screen clips and dc tracks mouse buttons for the snap
        /// point. All three are enabled in the constructor.
        /// </summary>
        readonly SliceMouseCallback mc;
        readonly ClipMouseCallback cc;
        readonly MouseDragCallback dc;

        /// <summary>
        /// arenaSnap is the user toggle set through setSnap. snapToPoint is recomputed on every
        /// draw as arenaSnap combined with Rhino's Point object snap.
        /// </summary>
        private bool arenaSnap;
        private bool snapToPoint;

        private bool beforeWindow;

        /// <summary>
        /// getClosestCursorPixel fills cursorPos with screen x, y and a third coordinate; x and y
        /// also centre the crosshair.
        /// </summary>
        readonly float[] cursorPos = new float[3];
        /// <summary>
        /// findClosestPoint fills these bytes. Entries 0 to 2 colour the crosshair, and entry 3
        /// replaces all three for clouds in colour mode 0 or 2.
        /// </summary>
        readonly byte[] cursorColour = new byte[5];
        readonly double[] cursorWorldPos = new double[3];
        /// <summary>
        /// 4x4 view and projection matrices that Utils.getViewMatrix fills on each draw and passes
        /// to the engine.
        /// </summary>
        readonly double[] viewMatrixView = new double[16];
        readonly double[] projectionMatrixView = new double[16];

        /// <summary>
        /// Holds each cloud's quality while a print temporarily overrides it, so it can be restored
        /// by index.
        /// </summary>
        private readonly List<float> qualityList = new List<float>();

        /// <summary>
        /// One CameraMonitor per viewport id. checkView creates it the first time it sees a
        /// viewport, and only the loading thread touches it.
        /// </summary>
        private Dictionary<Guid, CameraMonitor> viewMap = new Dictionary<Guid, CameraMonitor>();
        private Thread loadingThread;
        private Thread windowThread;
        private System.Threading.AutoResetEvent visibilityCheckEvent = new System.Threading.AutoResetEvent(false);
        private System.Threading.AutoResetEvent redrawCheckEvent = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// The order matters: the engine and the mouse callbacks are ready before the two threads
        /// start, because both threads call XStreamEngine from their first pass.
        /// </summary>
        public ArenaDisplayConduit(PluginManagerInterface manager)
        {
            this.manager = manager;
            XStreamEngine.initEngine("7500E2DC-66D1-4B77-823D-07649D368466");
            /** The below code is based on information from https://github.com/opentk/OpenTK/issues/203 */
            // Allow our context to exist on our own native window.
            wi = Utilities.CreateWindowsWindowInfo(Rhino.RhinoApp.MainWindowHandle());
            // Create a graphics mode for our context.
            GraphicsMode gM = GraphicsMode.Default;
            // Create our actual graphics context OFF the Rhino viewport for visibility testing (other contexts exist in viewport rendering instances)
            context = new GraphicsContext(gM, wi);
            // Binds the context to the constructor's thread, then loads the OpenGL entry points
            // for it.
            context.MakeCurrent(wi);
            context.LoadAll();

            mc = new SliceMouseCallback(manager);
            cc = new ClipMouseCallback(manager);
            dc = new MouseDragCallback(manager);

            // Hooked so the worker threads stop and the engine shuts down when Rhino exits.
            Rhino.RhinoApp.Closing += RhinoApp_Closing;

            mc.Enabled = true;
            cc.Enabled = true;
            dc.Enabled = true;

            // Both are foreground threads, so they keep running until shutdown clears runThreads.
            loadingThread = new System.Threading.Thread(pointCloudLoading);
            windowThread = new System.Threading.Thread(pointWindowCheck);
            loadingThread.Start();
            windowThread.Start();
        }

        private void RhinoApp_Closing(object sender, EventArgs e)
        {
            shutdown();
        }

        /// <summary>
        /// Clears the flag and polls every 100 ms until both threads have left their loops. Only
        /// then does it shut the engine down, so no thread is inside an engine call when that
        /// happens.
        /// </summary>
        public void shutdown()
        {
            runThreads = false;
            while (loadingThread.IsAlive || windowThread.IsAlive)
            {
                Thread.Sleep(100);
            }
            XStreamEngine.shutdown();
        }

        /// <summary>
        /// Returns true the first time a viewport id is seen, when a new CameraMonitor is stored.
        /// After that it returns whatever the monitor's hasChanged reports for the current view.
        /// For example, the first call for viewport A returns true, and later calls depend on A's
        /// camera. The window handle from addWindow is passed to the monitor on every call.
        /// </summary>
        bool checkView(RhinoView view)
        {
            //make sure a viewport exists
            bool somethingChanged = true;
            
            CameraMonitor cm;

            int xwindow = XStreamEngine.addWindow(view.ActiveViewportID);
            if (!viewMap.TryGetValue(view.ActiveViewportID, out cm))
            {
                cm = new CameraMonitor(view, xwindow);
                viewMap.Add(view.ActiveViewportID, cm);
            }
            else 
            {
                somethingChanged = cm.hasChanged(view, xwindow);
            }

            return somethingChanged;
            
        }

        /// <summary>
        /// Check all windows to make sure they are processing correctly
        /// Prevents leaks when windows are destroyed/other load issues
        /// </summary>
        void pointWindowCheck()
        {
            // Each pass samples a view's point count twice, 100 ms apart. The first view whose
            // count differs stops the scan and triggers one redraw, then the thread sleeps 250 ms.
            // With four unchanged views, a pass takes about 4×100 + 250 = 650 ms.
            while (runThreads)
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                bool somethingChanged = false;
                bool isPrintView = false;
                if (doc != null && doc.Views != null)
                {
                    foreach (RhinoView view in doc.Views)
                    {
                        // Rechecked for every view because the flag, the print state and cloud
                        // visibility can change during the 100 ms sleeps.
                        if (runThreads && !XStreamEngine.isPrinting && manager.getPointCloudsVisible() && doc != null && doc.Views.ActiveView != null)
                        {
                            Guid activeView = doc.Views.ActiveView.ActiveViewportID;
                            int w = XStreamEngine.addWindow(view.ActiveViewportID);
                            int windowPointCount = XStreamEngine.getWindowPointCount(w);
                            Thread.Sleep(100); // if point is constantly changing, this lag time is required
                            if (windowPointCount != XStreamEngine.getWindowPointCount(w))
                            {
                                somethingChanged = true;  // window point count has changed, needs a redraw.
                                // True when the changing view is not the active one, and that is
                                // passed on to manager.redraw.
                                isPrintView = (view.ActiveViewportID != activeView);
                                break;
                            }
                        }
                    }
                }
                if (somethingChanged)
                {
                    manager.redraw(isPrintView);
                }
                Thread.Sleep(250);
            }
        }
        /// <summary>
        /// The matrix buffers are reused on every pass. prevPointClouds keeps the enabled-cloud
        /// count from the previous pass.
        /// </summary>
        void pointCloudLoading()
        {
            double[] rhinoProj = new double[16];
            double[] rhinoMod = new double[16];
            double rhinoModOnly;
            int prevPointClouds = 0;
            while(runThreads)
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (!XStreamEngine.isPrinting && manager.getPointCloudsVisible() && doc != null && doc.Views.ActiveView != null)
                {
                    bool somethingLoaded = false;

                    int pointClouds = 0;
                    // The lists are changed on Rhino's thread, which locks them while it does.
                    lock (manager.getPointCloudsObjects())
                    foreach (PointCloudObject pc in manager.getPointCloudsObjects())
                    {
                        if (pc.isEnabled())
                            pointClouds++;
                    }
                    // When the number of enabled clouds changes, or any slice is being dragged,
                    // every view's camera is resent even if checkView reports no change. For
                    // example, 2 enabled clouds last pass and 3 now sends all views.
                    bool somethingTiling = pointClouds != prevPointClouds;
                    lock (manager.getSlices())
                    foreach (Slice s in manager.getSlices())
                    {
                        if (s.isDragging())
                        {
                            somethingTiling = true;
                            break;
                        }
                    }

                    prevPointClouds = pointClouds;

                    // addWindow is called before checkView, so the engine has a window for the
                    // viewport whichever branch is taken.
                    foreach (RhinoView view in doc.Views)
                    {
                        int xwindow = XStreamEngine.addWindow(view.ActiveViewport.Id);
                        if (checkView(view) || somethingTiling)
                        {
                            int width = view.ActiveViewport.Size.Width;
                            int height = view.ActiveViewport.Size.Height;
                            // A detail viewport is sized by its page's main viewport when on
                            // screen. When printing, its bounds are added to its own size. For
                            // example, width 400 with Left 50 and Right 450 gives 900.
                            if (view.ActiveViewport.ViewportType.Equals(ViewportType.DetailViewport))
                            {
                                if (!view.DisplayPipeline.IsPrinting)
                                {
                                    width = view.ActiveViewport.ParentView.MainViewport.Size.Width;
                                    height = view.ActiveViewport.ParentView.MainViewport.Size.Height;
                                }
                                else
                                {
                                    width += view.ActiveViewport.Bounds.Left + view.ActiveViewport.Bounds.Right;
                                    height += view.ActiveViewport.Bounds.Top + view.ActiveViewport.Bounds.Bottom;
                                }
                                
                            }
                            // Fills rhinoMod and rhinoProj and returns a separate value, which is
                            // passed to setCamera as rhinoModOnly.
                            rhinoModOnly = Utils.getViewMatrix(view, rhinoMod, rhinoProj, false);
                            // Checked again because printing or the active view may have changed
                            // since the top of the pass.
                            if (!XStreamEngine.isPrinting && runThreads && doc != null && doc.Views.ActiveView != null)
                            {
                                // Only the active view activates a slice. It takes the first
                                // enabled slice that belongs to this viewport, or that applies to
                                // perspective views when this one is perspective. A two-point
                                // slice must also be configured. That slice is activated in mode
                                // 3.
                                if (view.ActiveViewportID == RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID)
                                {
                                    lock (manager.getSlices())
                                    foreach (Slice s in manager.getSlices())
                                    {
                                        if (s.isEnabled() && (s.getViewID().Equals(view.ActiveViewportID) || (!view.ActiveViewport.IsParallelProjection && s.getApplyToPerspectiveView())))
                                        {
                                            if (!s.isTwoPoint() || s.isTwoPointConfigured())
                                            {
                                                Utils.activateClipBox(s, 3, false);
                                                //feed slice into live activation structure
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The viewport rectangle always starts at 0,0 with the size chosen
                                // above. The redraw flag is true when this view is not the active
                                // one.
                                XStreamEngine.setCamera(xwindow, rhinoMod, rhinoProj, rhinoModOnly, new int[] { 0, 0, width, height }, true);
                                somethingLoaded = true;
                                manager.redraw(view.ActiveViewportID != RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewportID);
                            }
                        }
                    }
                    // The thread only pauses when no camera was sent, so views that keep changing
                    // are updated back to back.
                    if (!somethingLoaded)
                    {
                        Thread.Sleep(10);
                    }
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }



        /// <summary>
        /// Puts the slicer in a state of adjusting the width of the slice volume
        /// </summary>
        /// <param name="doWidth"></param>
        public void positionSlice(bool doWidth)
        {
            mc.positionSlice(doWidth);
        }

        /// <summary>
        /// Puts the slicer in a state of clicking a two-point slice, and immediately executes
        /// the clicking operation.
        /// </summary>
        public void doTwoPointSlice()
        {
            mc.doTwoPointSlice();
        }
        /// <summary>
        /// Sets the clip context to do the click for which pixels to draw,
        /// then initializes the clickings
        /// </summary>
        /// <param name="clip"></param>
        public void setRenderClip(Clip clip)
        {
            cc.setClip(clip);
        }

        public void alignToCurve()
        {
            mc.alignToCurve();
        }
        

        /// <summary>
        /// Adds the extents of each enabled cloud so Zoom Extents frames the clouds. The extents
        /// array is read as min x, y, z followed by max x, y, z.
        /// </summary>
        protected override void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e)
        {
            List<PointCloudObject> pots = manager.getPointCloudsObjects();

            for (int i = 0; i < pots.Count; i++)
            {
                if (pots[i].isEnabled())
                {
                    Point3d minPoint = new Point3d(pots[i].getExtents()[0], pots[i].getExtents()[1], pots[i].getExtents()[2]);
                    Point3d maxPoint = new Point3d(pots[i].getExtents()[3], pots[i].getExtents()[4], pots[i].getExtents()[5]);

                    e.IncludeBoundingBox(new BoundingBox(minPoint, maxPoint));
                }
            }
        }
        

        /// <summary>
        /// Uses the same extents so that the bounds Rhino computes for the view include the enabled
        /// clouds.
        /// </summary>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            List<PointCloudObject> pots = manager.getPointCloudsObjects();

            for(int i = 0; i < pots.Count; i++)
            {
                if(pots[i].isEnabled())
                {
                    Point3d minPoint = new Point3d(pots[i].getExtents()[0], pots[i].getExtents()[1], pots[i].getExtents()[2]);
                    Point3d maxPoint = new Point3d(pots[i].getExtents()[3], pots[i].getExtents()[4], pots[i].getExtents()[5]);

                    e.IncludeBoundingBox(new BoundingBox(minPoint, maxPoint));
                }
              
            }
        }

        // precess the displaying of all point clouds in the view that was just drawn by rhino
        protected override void PostDrawObjects(DrawEventArgs e)
        {
            //check license
            if (runThreads && LicenseChecker.licenseState())
            {
                // The print flag is published here. Both worker threads read it and skip their
                // work while a print is in progress.
                base.PostDrawObjects(e);
                XStreamEngine.isPrinting = e.Display.IsPrinting;

                // When printing, a page view's own viewport draws nothing and returns at once.
                // Only its details go on to render clouds.
                if (e.Display.IsPrinting)
                {

                    foreach (RhinoPageView pageView in e.RhinoDoc.Views.GetPageViews())
                    {

                        if (pageView.ActiveViewportID.Equals(e.Viewport.Id))
                        {
                            
                            return;
                        }
                    }

                }
                // Drawing needs an OpenGL pipeline, a parent view for this viewport and one for
                // the active viewport.
                if (e.Viewport.ParentView != null && e.Display.IsOpenGL && e.RhinoDoc.Views.ActiveView.ActiveViewport.ParentView != null)
                {
                    
                    //make sure we don't render pointclouds into a pagespace viewport
                    if (!e.Viewport.ViewportType.Equals(ViewportType.PageViewMainViewport))
                    {
                        RhinoView av = e.RhinoDoc.Views.ActiveView;

                        av.ScreenToClient(new Point2d(Cursor.Position.X, Cursor.Position.Y));
                        // The snap point and crosshair are only handled in the active viewport.
                        bool activeViewPort = e.Viewport.Id.Equals(e.RhinoDoc.Views.ActiveView.ActiveViewport.Id);

                        // Requires Rhino's Point object snap mode bit and the plug-in toggle. With
                        // Point snap on but arenaSnap false, snapToPoint is false and the snap
                        // point is deleted further down.
                        snapToPoint = (Rhino.ApplicationSettings.ModelAidSettings.OsnapModes & Rhino.ApplicationSettings.OsnapModes.Point) == Rhino.ApplicationSettings.OsnapModes.Point && arenaSnap;


                        // Chosen by the same rule as in pointCloudLoading, but without locking the
                        // slice list.
                        Slice renderSlice = null;
                        Slice colourSlice = null;
                        foreach (Slice s in manager.getSlices())
                        {
                            if (s.isEnabled() && (s.getViewID().Equals(e.Viewport.Id) || (!e.Viewport.IsParallelProjection && s.getApplyToPerspectiveView())))
                            {

                                if (!s.isTwoPoint() || s.isTwoPointConfigured())
                                {
                                    renderSlice = s;
                                    break;
                                }
                            }
                        }


                        // Only when no slice clips this viewport is a colouring slice looked for.
                        // That is the first enabled slice that colours points or is being dragged,
                        // in any viewport.
                        if (renderSlice == null)
                        {
                       
                            foreach (Slice s in manager.getSlices())
                            {
                                if (s.isEnabled() && (s.getColourPoints() || s.isDragging()))
                                {
                                    colourSlice = s;
                                    break;
                                }
                            }
                        }

                        //construct sight direction

                        float[] sightDirection = new float[] {(float)e.Viewport.CameraDirection.X,
                                                             (float)e.Viewport.CameraDirection.Y,
                                                             (float)e.Viewport.CameraDirection.Z};
                        //construct sight location
                        double[] sightLocation = new double[] { e.Viewport.CameraLocation.X,
                                                                e.Viewport.CameraLocation.Y,
                                                                e.Viewport.CameraLocation.Z};


                        // Same detail-viewport sizing rule as in pointCloudLoading.
                        int width = e.Viewport.Size.Width;
                        int height = e.Viewport.Size.Height;
                        if (e.Viewport.ViewportType.Equals(ViewportType.DetailViewport))
                        {
                            if (!e.Display.IsPrinting)
                            {
                                width = e.Viewport.ParentView.MainViewport.Size.Width;
                                height = e.Viewport.ParentView.MainViewport.Size.Height;
                            }
                            else
                            {
                                width += e.Viewport.Bounds.Left + e.Viewport.Bounds.Right;
                                height += e.Viewport.Bounds.Top + e.Viewport.Bounds.Bottom;
                            }
                        }

                         // draw the point clouds
                        if (manager.getPointCloudsVisible())
                        {
                            
                            // Matrices come from the viewport's parent view and are written into
                            // the shared fields.
                            double rhinoModOnly = Utils.getViewMatrix(e.Viewport.ParentView, viewMatrixView, projectionMatrixView, false);

                            int xwindow = XStreamEngine.addWindow(e.Viewport.Id);
                            int lightMode = manager.getLightingMode();

                            

                            // A clipping slice is activated in mode 1 and a colour-only slice in
                            // mode 2. The last argument is true when the slice is dragging or
                            // colouring points.
                            if (renderSlice != null)
                            {
                                Utils.activateClipBox(renderSlice, 1, renderSlice.isDragging() || renderSlice.getColourPoints());
                                //feed slice into live activation structure
                            }
                            else if(colourSlice != null)
                            {
                                Utils.activateClipBox(colourSlice, 2, true);
                            }

                            PlaneShader ps = manager.getPlaneShader();
                            // The shader is enabled per viewport id string. Blend is a percentage
                            // turned into a factor, so Blend 25 gives 1 - 0.25 = 0.75. Colour
                            // bytes are scaled into 0–1, and Hue 1 becomes true.
                            if(ps.isEnabled(e.Viewport.Id.ToString()))
                            {
                                XStreamEngine.activateShader(ps.Direction, ps.Center, 1f - (float)ps.Blend / 100f, (float)ps.Offset, (float)ps.Distance, ps.Repeat, ps.Hue == 1,
                                                             new float[]{ps.Color_1.R / 255f, ps.Color_1.G / 255f, ps.Color_1.B / 255f},
                                                             new float[]{ps.Color_2.R / 255f, ps.Color_2.G / 255f, ps.Color_2.B / 255f},
                                                              new float[]{ps.Color_3.R / 255f, ps.Color_3.G / 255f, ps.Color_3.B / 255f});
                            }
                            // For printing, each cloud's quality is saved and set to 110 while the
                            // camera is sent, then restored by index. For example, qualities 50
                            // and 80 both become 110 and then return to 50 and 80.
                            if (e.Display.IsPrinting)
                            {
                                qualityList.Clear();
                                for (int i = 0; i < manager.getPointCloudsObjects().Count; ++i )
                                {
                                    qualityList.Add(manager.getPointCloudsObjects()[i].getQuality());
                                    manager.getPointCloudsObjects()[i].setQuality(110);
                                }
                                XStreamEngine.setCamera(xwindow, viewMatrixView, projectionMatrixView, rhinoModOnly, new int[] { 0, 0, width, height }, true);
                                for (int i = 0; i < manager.getPointCloudsObjects().Count; ++i)
                                {
                                    manager.getPointCloudsObjects()[i].setQuality(qualityList[i]);
                                }
                            }

                            // After the camera is set for rendering, one render call draws the
                            // clouds for this window.
                            XStreamEngine.setRenderCamera(xwindow, viewMatrixView, projectionMatrixView, new int[] { 0, 0, width, height }, new int[] { 0, 0, width, height }, lightMode, sightDirection);


                           
                            XStreamEngine.render();

                           
                        } // end drawing of point cloud
                        // The clip outline and slice guides are skipped in detail viewports.
                        if (!e.Viewport.ViewportType.Equals(ViewportType.DetailViewport))
                        {



                            // determine which clippings are in the current viewport and display it
                            if (cc.getClip() != null)
                            {
                                // A clip is only outlined in the viewport it was made in.
                                if (cc.getClip().getViewID().Equals(e.Viewport.Id))
                                {

                                    // Maps screen coordinates to world coordinates. Each stored
                                    // screen point is placed at depth 0.05 and converted.
                                    Transform worldToCameraProjection = e.Viewport.GetTransform(CoordinateSystem.Screen, CoordinateSystem.World);
                                    Clip clip = cc.getClip();
                                    List<System.Drawing.Point> clipSPoints = clip.getScreenPoints();
                                    List<Point3d> clipWPoints = new List<Point3d>();

                                    foreach (System.Drawing.Point p in clipSPoints)
                                    {
                                        Point3d adder = new Point3d(p.X, p.Y, .05);
                                        adder.Transform(worldToCameraProjection);
                                        clipWPoints.Add(adder);
                                    }
                                    // A mouse point X of -999 is skipped. Otherwise the mouse
                                    // position follows the stored points.
                                    if (cc.getClip().getMousePoint().X != -999)
                                    {
                                        Point3d adder = new Point3d(cc.getClip().getMousePoint().X, cc.getClip().getMousePoint().Y, .05);
                                        adder.Transform(worldToCameraProjection);
                                        clipWPoints.Add(adder);
                                    }

                                    // The first point is appended again to close the outline. For
                                    // example, 3 stored points plus the mouse point give 5
                                    // vertices.
                                    if (clipSPoints.Count > 0)
                                    {
                                        Point3d adder = new Point3d(clipSPoints[0].X, clipSPoints[0].Y, .05);
                                        adder.Transform(worldToCameraProjection);
                                        clipWPoints.Add(adder);
                                    }

                                    // Depth writing and testing are off so the outline draws over
                                    // the cloud, and each push is matched by a pop to restore
                                    // state. The outline is green when the clip is selected and
                                    // orange otherwise.
                                    e.Display.PushDepthWriting(false);
                                    e.Display.PushDepthTesting(false);
                                    if (clip.getSelect())
                                    {
                                        e.Display.DrawPolyline(clipWPoints, Color.FromArgb(0, 255, 0), 1);
                                    }
                                    else
                                    {
                                        e.Display.DrawPolyline(clipWPoints, Color.Orange, 1);
                                    }
                                    e.Display.PopDepthTesting();
                                    e.Display.PopDepthWriting();
                                }
                            }


                            // draw the different slice planes
                            if (e.Viewport.IsParallelProjection )
                            {
                                foreach (Slice s in manager.getSlices())
                                {
                                    if (s.isEnabled())
                                    {
                                        if (!s.getViewID().Equals(e.Viewport.Id))
                                        {
                                            Point3d origin = new Point3d(s.getOrigin()[0], s.getOrigin()[1], s.getOrigin()[2]);
                                            Vector3d normal = new Vector3d(s.getNormal()[0], s.getNormal()[1], s.getNormal()[2]);
                                            Vector3d bcross = Vector3d.CrossProduct(e.Viewport.CameraDirection, normal);
                                            bcross.Unitize();
                                            normal.Unitize();
                                            double scale = origin.DistanceTo(e.Viewport.CameraLocation) * 10;
                                            Line temp = new Line(Point3d.Subtract(origin, Vector3d.Multiply(scale / 2, bcross)), bcross, scale);
                                            Line temp2 = new Line(Point3d.Add(Point3d.Subtract(origin, Vector3d.Multiply(scale / 2, bcross)), Vector3d.Multiply(((double)s.getWidth()) / 2, normal)), bcross, scale);
                                            Line temp3 = new Line(Point3d.Subtract(Point3d.Subtract(origin, Vector3d.Multiply(scale / 2, bcross)), Vector3d.Multiply(((double)s.getWidth()) / 2, normal)), bcross, scale);

                                            e.Display.PushDepthTesting(false);
                                            e.Display.DrawLine(temp, s.getColour(), 1);
                                            e.Display.DrawDottedLine(temp2, s.getColour());
                                            e.Display.DrawDottedLine(temp3, s.getColour());
                                            e.Display.PopDepthTesting();

                                        }
                                    }

                                    // A two-point slice that is not configured yet shows a blue
                                    // line between the two positions mc reports, in every parallel
                                    // view.
                                    if (s.isEnabled() && s.isTwoPoint() && !s.isTwoPointConfigured())
                                    {
                                        e.Display.PushDepthTesting(false);
                                        e.Display.DrawLine(new Line(mc.getTwoPointPosition(true), mc.getTwoPointPosition(false)),
                                                           Color.Blue, 1);
                                        e.Display.PopDepthTesting();
                                    }
                                }
                            }
                        }

                        // update snap temp point
                        bool recording = e.RhinoDoc.UndoRecordingEnabled;
                        // Undo recording is off while the snap point is added or deleted, and the
                        // previous setting is restored afterwards.
                        e.RhinoDoc.UndoRecordingEnabled = false;
                        // This runs only in the active viewport, with snapping on and no
                        // right-button drag.
                        if (activeViewPort && snapToPoint && !dc.getDragging())
                        {
                            if(runThreads && generateClickPoint(e))
                            {
                                // The old point is deleted before the new one is added, so at most
                                // one snap point exists. dc gets the new id so it can lock and
                                // unlock it.
                                Point3d point = new Point3d(cursorWorldPos[0], cursorWorldPos[1], cursorWorldPos[2]);
                                deleteSnapPoint(e.RhinoDoc);
                                pointGuid = e.RhinoDoc.Objects.AddPoint(point);
                                dc.updateGuid(pointGuid);
                                // Rhino snaps to locked objects for as long as the plug-in shows
                                // its own snap point, which is locked during a click.
                                ModelAidSettings.SnapToLocked = true;

                                // Draws a crosshair reaching 15 pixels either side of the cursor
                                // pixel, 1.5 wide, in the snapped point's colour.
                                float offset = 15.0f;
                        
                                PointF p1 = new PointF(cursorPos[0], cursorPos[1] + offset);
                                PointF p2 = new PointF(cursorPos[0], cursorPos[1] - offset);
                                PointF p3 = new PointF(cursorPos[0] + offset, cursorPos[1]);
                                PointF p4 = new PointF(cursorPos[0] - offset, cursorPos[1]);

                                e.Display.PushDepthTesting(false);
                                e.Display.Draw2dLine(p1, p2, Color.FromArgb(255, cursorColour[0], cursorColour[1], cursorColour[2]), offset / 10);
                                e.Display.Draw2dLine(p3, p4, Color.FromArgb(255, cursorColour[0], cursorColour[1], cursorColour[2]), offset / 10);
                                e.Display.PopDepthTesting();
                            }
                            else
                            {
                                // With no pixel under the cursor the snap point is deleted. In
                                // another viewport, or while dragging with snapping on, it is left
                                // as it is.
                                deleteSnapPoint(e.RhinoDoc);
                            }
                        }
                        else if (!snapToPoint)
                        {
                            deleteSnapPoint(e.RhinoDoc);
                        }
                        e.RhinoDoc.UndoRecordingEnabled = recording;

                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the engine finds a pixel under the cursor. That pixel is
        /// converted from screen to world, and findClosestPoint then replaces the position through
        /// twoFloat. When it returns false, the cursor arrays keep their previous values.
        /// </summary>
        private bool generateClickPoint(DrawEventArgs e)
        {
            System.Drawing.Point cursorLoc = e.Viewport.ScreenToClient(Cursor.Position);
            
            bool notOnClip = false;

            // update position of temp point to be drawn this cycle
            if (XStreamEngine.getClosestCursorPixel(cursorLoc.X, cursorLoc.Y, cursorPos, true))
            {
                //convert this into world position -> camera position is technically incorrect... should use rhino to do this transform
                Transform cameraToWorldProjection = e.RhinoDoc.Views.ActiveView.ActiveViewport.GetTransform(CoordinateSystem.Screen, CoordinateSystem.World);
                Point3d wPoint = new Point3d(cursorPos[0], cursorPos[1], cursorPos[2]);
                wPoint.Transform(cameraToWorldProjection);
                cursorWorldPos[0] = wPoint.X;
                cursorWorldPos[1] = wPoint.Y;
                cursorWorldPos[2] = wPoint.Z;

                //search for closest (barely a search... but less memory) point to the view
                double[] twoFloat = new double[] { cursorWorldPos[0], cursorWorldPos[1], cursorWorldPos[2], 9999 };
                // The fourth entry of twoFloat starts at 9999 and is not read back here.
                int pointCloudIndex = XStreamEngine.findClosestPoint(cursorWorldPos, twoFloat, cursorColour);

                cursorWorldPos[0] = twoFloat[0];
                cursorWorldPos[1] = twoFloat[1];
                cursorWorldPos[2] = twoFloat[2];

                // check for special colouring (low resolution colour axis) for some pointclouds
                if (pointCloudIndex != -1)
                {
                    foreach (PointCloudObject pc in manager.getPointCloudsObjects())
                    {
                        if (pc.getID() == pointCloudIndex)
                        {
                            if (pc.getColourMode() == 0 || pc.getColourMode() == 2)
                            {
                                cursorColour[0] = cursorColour[3];
                                cursorColour[1] = cursorColour[3];
                                cursorColour[2] = cursorColour[3];
                            }
                            break;
                        }
                    }
                }


                notOnClip = true;
            }

            return notOnClip;
        }       

        #region snap temp point
        /// <summary>
        /// Sets the state variables concerning the snappig state of the display conduit
        /// </summary>
        /// <param name="snap"></param>
        public void setSnap(bool snap)
        {
            // Also forwards the toggle to dc so mouse moves trigger redraws while snapping is on.
            arenaSnap = snap;
            dc.setSnap(snap);
        }

        /// <summary>
        /// Gets the state of the snapping
        /// </summary>
        /// <returns></returns>
        public bool getSnap()
        {
            return arenaSnap;
        }

        /// <summary>
        /// deletes the snap point
        /// </summary>
        /// <param name="doc"></param>
        public void deleteSnapPoint(RhinoDoc doc)
        {
            // Errors from unlocking or deleting are swallowed. pointGuid is cleared, and Rhino's
            // snapping to locked objects switched off, only when the delete finishes.
            try {
                // The point is unlocked first because MouseDragCallback locks it on mouse-down.
                // Nothing happens when no point exists or after shutdown has begun.
                if (runThreads && !pointGuid.Equals(Guid.Empty) && doc != null && doc.Objects != null)
                {
                    doc.Objects.Unlock(pointGuid, true);
                    doc.Objects.Delete(pointGuid, true);
                    pointGuid = Guid.Empty;
                    ModelAidSettings.SnapToLocked = false;
                }
            }catch(Exception) { }
        }
        #endregion



        #region mouse delete
        /// <summary>
        /// Locks the snap point while a mouse button is held and unlocks it afterwards. A
        /// right-button drag suppresses snapping, and redraws are requested so the crosshair
        /// follows the mouse.
        /// </summary>
        private class MouseDragCallback : MouseCallback
        {
            bool dragging;
            private readonly PluginManagerInterface manager;
            /// <summary>
            /// Id of the current snap point, supplied by updateGuid after each new point is added.
            /// </summary>
            Guid pg;
            bool snap;
            public MouseDragCallback(PluginManagerInterface pcm)
            {
                manager = pcm;
            }

            public void setSnap(bool enable)
            {
                snap = enable;
            }

            public bool getSnap()
            {
                return snap;
            }

            public void updateGuid(Guid guid)
            {
                pg = guid;
            }

            public bool getDragging()
            {
                return dragging;
            }
	        /// <summary>
	        /// A redraw is requested only when snapping is on, no right-drag is active and the
	        /// cursor is inside the active viewport, edges included. For example, in an 800×600
	        /// viewport the point (800, 600) counts as inside.
	        /// </summary>
	        protected override void OnMouseMove(MouseCallbackEventArgs e)
	        {
                // The snap point stays locked while a button is held after mouse-down.
                if (e.Button == MouseButtons.None)
                    RhinoDoc.ActiveDoc.Objects.Unlock(pg, true);
                if(snap && !dragging)
                {
                    System.Drawing.Point loc = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ScreenToClient(Cursor.Position);
                    if (loc.X >= 0 && loc.Y >= 0 && loc.X <= RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Size.Width && loc.Y <= RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Size.Height)
                    {
                      manager.redraw(false);
                    }
                }

	        }

            protected override void OnMouseDown(MouseCallbackEventArgs e)
            {
                RhinoDoc.ActiveDoc.Objects.Lock(pg, true);
                // Only a right-button press starts a drag. Any other button sets dragging back to
                // false.
                dragging = e.Button.Equals(MouseButtons.Right);
                manager.redraw(false);
            }

            protected override void OnMouseUp(MouseCallbackEventArgs e)
            {
                // Any button release unlocks the point. Only a right-button release ends the drag
                // and redraws.
                RhinoDoc.ActiveDoc.Objects.Unlock(pg, true);
                if(e.Button.Equals(MouseButtons.Right))
                {
                    dragging = false;
                    manager.redraw(false);
                }
            }
        }
        #endregion
    }
}
