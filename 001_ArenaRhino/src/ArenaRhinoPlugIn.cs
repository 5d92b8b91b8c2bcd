using System;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Globalization;

using Rhino;
using Rhino.Display;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.PlugIns;
using Rhino.Input;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Rhino.UI.Gumball;

using RhinoWindows.Controls;

using ArenaCommon.api;
using ArenaCommon.plugin;
using ArenaRhino;

namespace ArenaRhino
{
    ////////////////////////////////////////////////////////////////////////
    // <summary>
    // Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    // class. DO NOT create instances of this class yourself. It is the
    // responsibility of Rhino to create an instance of this class.
    // </summary>
    public class ArenaRhinoPlugIn : PlugIn
    {
        public ArenaRhinoPlugIn()
        {
            // Only the first instance is kept, so Instance stays the same if Rhino builds the
            // class again.
            if (Instance == null) Instance = this;
        }

        public static int MAJOR_VERSION = 2, MINOR_VERSION = 0;

        public static ArenaRhinoPlugIn Instance { get; private set; }

        ////////////////////////////////////////////////////////////////////////
        // <summary>
        // Overrides Rhino.PlugIns.NamedPlugIn.GetPlugInObject
        // </summary>
        public override object GetPlugInObject()
        {
            return new ArenaScript(RhinoPluginManager.getInstance());
        }

        // This specifies how the plugin is loaded by Rhino.
        public override PlugInLoadTime LoadTime { get { return PlugInLoadTime.AtStartup; } }

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {

            // Loads the singleton plugin manager.
            RhinoPluginManager.getInstance();

            // Sets English as the default language for Rhino's displayed text.
            if (ArenaCommon.license.LicenseChecker.hasValidLicense(false))
            {
                //Alter the culture to suit the Arena license.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture("en");
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CreateSpecificCulture("en");

                //Choose the Japanese culture depending on the license setting.
                if (ArenaCommon.license.LicenseChecker.isJapanese())
                {
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture("ja-JP");
                    CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CreateSpecificCulture("ja-JP");
                }
            }

            // Reqisters the panel window with Rhino's panel manager.
            Panels.RegisterPanel(this, typeof(PluginUIHost), "Arena4D", Arena4D.Properties.Resources.icon);

            return LoadReturnCode.Success;
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();

            // Shuts down the plugin manager and the Javascript engine.
            RhinoPluginManager.getInstance().shutdown();
        }

        // Determine whether plugin attempts to serialize document settings to a 3dm file: only
        // when WriteDocument writes them, so ReadDocument never gets an empty chunk.
        protected override bool ShouldCallWriteDocument(FileWriteOptions options) { return options.IncludeHistory; }

        // Integration with File->Save command.
        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            // Settings go into the file only when the write options include history.
            if (options.IncludeHistory)
                RhinoPluginManager.getInstance().saveSettings(archive);
        }

        // Integration with opening .3dm files and Paste, Import, and Merge commands.
        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            // Opening a file resets the manager before loading, so settings from the earlier
            // document are not carried over. Import, paste and merge keep the current settings.
            if (!options.ImportMode)
            {
                RhinoPluginManager.getInstance().reset();
                RhinoPluginManager.getInstance().loadSettings(archive);
            }
        }
    }

    ////////////////////////////////////////////////////////////////////////
    // <summary>
    // Defines Arena4D's window element host.
    // </summary>
    [Guid("C29BC573-2D37-4E84-8357-3830CD50BD21")]
    public class PluginUIHost : WpfElementHost
    {
        //Sets the document the RhinoPluginManager operates on.
        public PluginUIHost(uint docSn)
            : base(new PluginUI(RhinoPluginManager.getInstance()), null)
        {
            RhinoPluginManager.getInstance().setDocument(docSn);
        }

        public static Guid PanelId
        {
            get { return typeof(PluginUIHost).GUID; }
        }
    }

    ////////////////////////////////////////////////////////////////////////
    // <summary>
    // Defines information and action for selecting the slice in the Rhino viewport.
    // </summary>
    public class SliceMouseCallback : MouseCallback
    {
        private Slice currentSlice;
        private Boolean dragging;
        private readonly PluginManagerInterface manager;
        private Point3d twoPointA;
        private Point3d twoPointB;
        private int twoPointClickCount;
        /// <param name="pcm">Contains current slice information.</param>
        public SliceMouseCallback(PluginManagerInterface pcm)
        {
            manager = pcm;
        }

        /// <summary>Sets a 3d point by prompting to select a position in model space</summary>
        /// <param name="pickPoint">The Point3d that will be set with the pick result</param>
        private void getPickPoint(ref Point3d pickPoint)
        {
            GetPoint gp = new GetPoint();
            gp.SetCommandPrompt("Click for new point");
            gp.Get();
            if (gp.CommandResult() == Result.Success)
            {
                Point3d P = gp.Point();
                if (P.IsValid)
                {
                    pickPoint.X = P.X;
                    pickPoint.Y = P.Y;
                    pickPoint.Z = P.Z;
                    RhinoApp.WriteLine(pickPoint.ToString());
                
                }
            }
        }

        /// <summary>Sets a 3d point by taking the position of the mouse in screen space</summary>
        /// <param name="pickPoint">The Point3d that will be set with the screen pick position</param>
        /// <param name="mousePoint">The viewport pixel location to translate</param>
        private void readScreenPoint(ref Point3d pickPoint, System.Drawing.Point mousePoint)
        {
            // Changes a pixel into a world point and then moves it onto the active construction
            // plane. It always uses the active view, not necessarily the view the event came from.
            Transform invProject = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetTransform(CoordinateSystem.Screen, CoordinateSystem.World);
            Point3d worldMousePos = new Point3d(mousePoint.X, mousePoint.Y, 0);
            worldMousePos.Transform(invProject);
            worldMousePos = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane().ClosestPoint(worldMousePos);
            pickPoint.X = worldMousePos.X;
            pickPoint.Y = worldMousePos.Y;
            pickPoint.Z = worldMousePos.Z;
        }

        /// <summary>
        ///  Positions the slice plane or plane using a pick from the Rhino viewport. Slice is positioned by picking points.
        /// </summary>
        public void positionSlice(Boolean doWidth)
        {
            if (manager.getSelectedSlice() != null)
            {
                Point3d pickPoint = new Point3d();
                Point3d pickPointW = new Point3d();

                // In width mode, the second pick is passed along as the width point.
                if (!doWidth)
                {
                    getPickPoint(ref pickPoint);
                    manager.positionSlice(new double[] { pickPoint.X, pickPoint.Y, pickPoint.Z });
                }
                else
                {
                    getPickPoint(ref pickPoint);
                    getPickPoint(ref pickPointW);
                    manager.positionSlice(new double[] { pickPoint.X, pickPoint.Y, pickPoint.Z },new double[] { pickPointW.X, pickPointW.Y, pickPointW.Z });
                }
            }
        }

        /// <summary>
        ///  Positions the slice plane or plane using a pick from the Rhino viewport. Slice is aligned to a curve.
        /// </summary>
        public void alignToCurve()
        {
            if (manager.getSelectedSlice() != null)
            {
                if (manager.getSelectedSlice().isEnabled())
                {
                    GetObject gO = new GetObject();
                    gO.GeometryFilter = ObjectType.Curve;
                    gO.Get();

                    if (gO.CommandResult() == Result.Success)
                    {
                        ObjRef oR = gO.Object(0);
                        Point3d P = oR.SelectionPoint();
                        if (P.IsValid)
                        {
                            Plane frame = new Plane();
                            Curve objCrv = oR.Curve();
                            double st;
                            // The plane is perpendicular to the curve at the point nearest the
                            // click, but its origin is the raw selection point, which may lie a
                            // little off the curve.
                            objCrv.ClosestPoint(P, out st);
                            objCrv.PerpendicularFrameAt(st, out frame);
                            Slice slice = manager.getSelectedSlice();
                            slice.setOrigin(new double[] { P.X, P.Y, P.Z });
                            slice.setNormal(new double[] { frame.Normal.X, frame.Normal.Y, frame.Normal.Z });
                            slice.setCurveSlice(true);

                            // The curve ID is stored and the view is aligned only when a view
                            // whose active viewport matches the slice's view ID is open.
                            foreach (RhinoView view in RhinoDoc.ActiveDoc.Views.AsEnumerable())
                            {
                                if (view.ActiveViewport.Id.Equals(manager.getSelectedSlice().getViewID()))
                                {
                                    manager.getSelectedSlice().setCurveID(oR.ObjectId);
                                    if (manager.getSelectedSlice().getAttachConstructionPlane())
                                    {
                                        manager.alignConstructionPlaneToSlice(manager.getSelectedSlice());
                                    }
                                    manager.alignViewToSlice(slice);
                                }
                            }

                            manager.redraw(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Gets the first or second point of the two point slice
        /// </summary>
        public Point3d getTwoPointPosition(bool first)
        {
            if (!first)
            {
                return twoPointB;
            } else
            {
                return twoPointA;
            }
        }

        /// <summary>
        /// Positions the  a slice plane using two points as a diameter of a circle positioned on a plane parallel to  the camera
        /// </summary>
        public void doTwoPointSlice()
        {
            if (manager.getSelectedSlice() != null)
            {
                if (manager.getSelectedSlice().isTwoPoint())
                {
                    if (!manager.getSelectedSlice().isTwoPointConfigured())
                    {
                        // The count goes up between the two picks, so while the second pick runs,
                        // mouse moves update only the second point.
                        getPickPoint(ref twoPointA);
                        twoPointClickCount++;
                        getPickPoint(ref twoPointB);

                        manager.getSelectedSlice().setTwoPointConfigured();

                        // The origin is the midpoint of the two picks. For example, (0,0,0) and
                        // (4,2,0) give (2,1,0).
                        Point3d center = Point3d.Add(twoPointA, twoPointB);
                        center.X = center.X / 2;
                        center.Y = center.Y / 2;
                        center.Z = center.Z / 2;

                        manager.getSelectedSlice().setOrigin(new double[] { center.X, center.Y, center.Z });

                        Vector3d normOne = new Vector3d((twoPointB.X - twoPointA.X), (twoPointB.Y - twoPointA.Y), (twoPointB.Z - twoPointA.Z));
                        normOne.Unitize();
                        Vector3d viewDir = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraDirection;
                        // The normal is at right angles both to the picked segment and to the view
                        // direction, so the plane holds the segment and runs parallel to the
                        // camera direction. If the segment lies along the view direction, the
                        // cross product is zero.
                        Vector3d normTwo = Vector3d.CrossProduct(normOne, viewDir);
                        normTwo.Unitize();
                        manager.getSelectedSlice().setNormal(new double[] { normTwo.X, normTwo.Y, normTwo.Z });

                        twoPointClickCount = 0;

                        manager.alignConstructionPlaneToSlice(manager.getSelectedSlice());
                        manager.alignViewToSlice(manager.getSelectedSlice());
                        manager.redraw(true);
                    }
                }
            }
        }

        /// <summary>Sets a dragging flag when the mouse is clicked</summary>
        /// <param name="e">Specifies the action when the mousecallback detects a mouse click</param>
        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            // The press is taken only if a slice was found under the cursor on the last move.
            // Cancelling the event keeps Rhino from handling the click as well.
            if (currentSlice != null)
            {
                if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                {
                    if (!currentSlice.getLock())
                    {
                        dragging = true;
                        e.Cancel = true;
                        manager.redraw(true);
                    }
                }
            }
        }


        /// <summary>Finds the slice under the mouse position the viewport, if any, and sets the event so that the viewport cross hair cursor will display</summary>
        /// <param name="e">Specifies the action when the mousecallback detects a mouse move</param>
        private void findSliceUnderMouse(MouseCallbackEventArgs e)
        {
            currentSlice = null;

            Point2d screenPt = e.View.ScreenToClient(new Point2d(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y));
            Transform vpTransform = e.View.ActiveViewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);
            foreach (Slice slice in manager.getSlices())
            {
                slice.setDragging(false);
                if (slice.isEnabled())
                {
                    if (!slice.getViewID().Equals(e.View.ActiveViewport.Id))
                    {
                        if (!slice.getLock())
                        {
                            Point3d sliceOrigin = new Point3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]);
                            Vector3d sliceNormal = new Vector3d(slice.getNormal()[0], slice.getNormal()[1], slice.getNormal()[2]);
                            // This line lies in the slice plane and runs at right angles to the
                            // camera direction, so it is how the plane shows edge-on in this view.
                            // The 999999 half-length makes it long enough to act as infinite once
                            // it is on screen.
                            Vector3d crossDir = Vector3d.CrossProduct(e.View.ActiveViewport.CameraDirection, sliceNormal);
                            crossDir.Unitize();
                            sliceNormal.Unitize();
                            double length = 999999;

                            Point3d planePointOne = Point3d.Add(sliceOrigin, Vector3d.Multiply(length, crossDir));
                            Point3d planePointTwo = Point3d.Subtract(sliceOrigin, Vector3d.Multiply(length, crossDir));

                            Line sliceLine = new Line(planePointOne, planePointTwo);
                            sliceLine.Transform(vpTransform);

                            // The point's Z is 0 and the line has been moved into screen space, so
                            // the distance is measured in pixels.
                            if (sliceLine.DistanceTo(new Point3d(screenPt.X, screenPt.Y, 0), false) < 5)
                            {
                                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                                currentSlice = slice;
                            }
                        }
                    }
                }
            }
            // Away from every slice line the hand cursor is taken off again.
            if (currentSlice == null)
                System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>Processes the slice selection and update via mouse drags.</summary>
        /// <param name="e">Specifies the action when the mousecallback detects a mouse move</param>
        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            // Slices are picked and dragged only in parallel views; in perspective views every
            // mouse move is ignored.
            if(!e.View.ActiveViewport.IsPerspectiveProjection){

                if (manager.getSelectedSlice() != null)
                {
                    if (manager.getSelectedSlice().isTwoPoint())
                    {
                        if (!manager.getSelectedSlice().isTwoPointConfigured())
                        {
                            // Until the first click, both points follow the cursor. After it, only
                            // the second point does, so the preview shows the span from the fixed
                            // first point to the cursor.
                            if(twoPointClickCount == 0)
                            {
                                readScreenPoint(ref twoPointA, e.ViewportPoint);
                            }

                            readScreenPoint(ref twoPointB, e.ViewportPoint);
                            manager.redraw(false);

                            // While a two-point slice is being placed, dragging and hit-testing
                            // are skipped.
                            return;
                        }
                    }
                }

                // The hit test runs only while the button is up, so a slice being dragged stays
                // current even when the cursor moves away from its line.
                if (!dragging)
                {
                    findSliceUnderMouse(e);
                }
                else
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                }

                // A slice is moved only while the button is held on an unlocked slice that was
                // found under the cursor before the press.
                if (currentSlice != null && dragging && !currentSlice.getLock())
                {
                    currentSlice.setDragging(true);

                    Point3d sliceOrigin = new Point3d(currentSlice.getOrigin()[0], currentSlice.getOrigin()[1], currentSlice.getOrigin()[2]);
                    Transform worldToSliceCameraTransform = e.View.ActiveViewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);

                    sliceOrigin.Transform(worldToSliceCameraTransform);
                    // The cursor is given the slice origin's screen depth, so after the inverse
                    // transform the world point lies at the slice's depth and not on the near clip
                    // plane.
                    Point3d mouseCamera = new Point3d(e.ViewportPoint.X, e.ViewportPoint.Y, sliceOrigin.Z);
                    Transform screenToWorld = e.View.ActiveViewport.GetTransform(CoordinateSystem.Screen, CoordinateSystem.World);
                    mouseCamera.Transform(screenToWorld);

                    // A curve slice follows its curve while the stored curve ID still finds it in
                    // the view's document; otherwise it slides like an ordinary slice.
                    if (currentSlice.getCurveSlice() && e.View.Document.Objects.Find(currentSlice.getCurveID()) != null)
                    {
                        Curve currentCurve = (Curve)e.View.Document.Objects.Find(currentSlice.getCurveID()).Geometry;
                        double t;
                        currentCurve.ClosestPoint(mouseCamera, out t);
                        Plane newPlane;
                        currentCurve.PerpendicularFrameAt(t, out newPlane);
                        currentSlice.setOrigin(new double[] { newPlane.Origin.X, newPlane.Origin.Y, newPlane.Origin.Z });
                        currentSlice.setNormal(new double[] { newPlane.Normal.X, newPlane.Normal.Y, newPlane.Normal.Z });
                    }
                    else
                    {
                        // An ordinary slice slides only along its own normal: the mouse point is
                        // projected onto the infinite line through the origin in the normal
                        // direction. For example, origin (0,0,0), normal (0,0,1) and mouse (3,4,7)
                        // give a new origin of (0,0,7).
                        Point3d sliceOrigin1 = new Point3d(currentSlice.getOrigin()[0], currentSlice.getOrigin()[1], currentSlice.getOrigin()[2]);
                        Point3d sliceNormal1 = new Point3d(currentSlice.getNormal()[0], currentSlice.getNormal()[1], currentSlice.getNormal()[2]);
                        Line normalVector = new Line(sliceOrigin1, Point3d.Add(sliceOrigin1, sliceNormal1));
                        Point3d projP = normalVector.ClosestPoint(mouseCamera, false);
                        currentSlice.setOrigin(new double[] { projP.X, projP.Y, projP.Z });
                    }

                    if (currentSlice.getAttachConstructionPlane())
                    {
                        manager.alignConstructionPlaneToSlice(currentSlice);
                    }

                    manager.alignViewToSlice(currentSlice);
                    manager.redraw(true);
                }
            }
        }

        /// <summary>Clears the slice drag flag </summary>
        /// <param name="e">Specifies the action when the mousecallback detects a mouse up</param>
        protected override void OnMouseUp(MouseCallbackEventArgs e){

            foreach (Slice s in manager.getSlices())
            {
                s.setDragging(false);
            }

            dragging = false;
            manager.redraw(true);
        }
    }

    ////////////////////////////////////////////////////////////////////////
    // <summary>
    // Defines singular miscellaneous utility operations and definitions.
    // </summary>
    public class Utils
    {
        /// <summary>
        /// Takes the Rhino display pipline of a view and get its projection and view matrix to pass to Arena application
        /// </summary>
        /// <param name="view">The Rhino view to query</param>
        /// <param name="viewMatrix">The array to populate which will become the view matrix </param>
        /// <param name="projectionMatrix">The array to populate which will become the projection matrix </param>
        public static double getViewMatrix(RhinoView view, double[] viewMatrix, double[] projectionMatrix, Boolean render)
        {
            RhinoViewport viewport = view.ActiveViewport;
            DisplayPipeline pipeline = view.DisplayPipeline;
            // The clip matrix from OpenGL is used only when render is false. Otherwise, the loop
            // below writes over it.
            for (int i = 0; i < 16; i++)
                projectionMatrix[i] = pipeline.GetOpenGLCameraToClip()[i];

            // Get the Rhino view transformations from World to camera and camera to clip coordinates.
            Transform worldToCamera = view.ActiveViewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Camera);
            Transform cameraToClip = view.ActiveViewport.GetTransform(CoordinateSystem.Camera, CoordinateSystem.Clip);
            // Assign the view transformation values to the view matrix array.
            int count = 0;
            // Rhino transforms are indexed [row, column]. Reading [k, j] with k running fastest
            // fills the arrays in column-major order, as OpenGL expects.
            for (int j = 0; j < 4; j++)
            {
                for (int k = 0; k < 4; k++)
                {
                    viewMatrix[count] = worldToCamera[k, j];
                    if (render)
                    {
                        projectionMatrix[count] = cameraToClip[k, j];
                    }
                    count++;
                }
            }
            // Inverse Z-axis system change for DirectX
            if (render)
            {
                projectionMatrix[2] = -projectionMatrix[2];
                projectionMatrix[6] = -projectionMatrix[6];
                projectionMatrix[10] = -projectionMatrix[10];
                projectionMatrix[14] = -projectionMatrix[14];
            }

            // Gets the camera angle of the view.
            double halfDiagonalAngle;
            double halfVerticalAngle;
            double halfHorizontalAngle;
            viewport.GetCameraAngle(out halfDiagonalAngle, out halfVerticalAngle, out halfHorizontalAngle);
            // The smaller half-angle is scaled by 90. In parallel views this result is replaced
            // below.
            double cameraAngle = halfVerticalAngle < halfHorizontalAngle ? halfVerticalAngle * 90 : halfHorizontalAngle * 90;

            // If the view is orthographic derive the angle from the frustum size for shader node parameter normalisation. 
            if (viewport.IsParallelProjection)
            {
                double left;
                double right;
                double bottom;
                double top;
                double near;
                double far;
                viewport.GetFrustum(out left, out right, out bottom, out top, out near, out far);
                double targetDist = viewport.CameraLocation.DistanceTo(viewport.CameraTarget);
                // The wider side of the frustum sets the angle, so the value stays the same
                // whether the view is landscape or portrait.
                double dimension = (right - left) > (top - bottom) ? (right - left) : (top - bottom);
                cameraAngle = Math.Atan((dimension / 2.0) / targetDist) * 70;
            }
            return cameraAngle;
        }

        /// <summary>
        /// Activates visual feedback for slice in Rhino viewports to indicate placement and alignment
        /// </summary>
        public static void activateClipBox(Slice slice, 
            int type,
            bool colourContents)
        {
            //Setup the box at the current slice props

            Point3d cP = new Point3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]);
            Vector3d n = new Vector3d(slice.getNormal()[0], slice.getNormal()[1], slice.getNormal()[2]);
            ; Plane cPlane = new Plane(cP, n);

            // These are taken only for their direction: two in-plane axes 45 degrees from the
            // plane's X axis, each sqrt(450), about 21.2, long.
            Point3d ptX = cPlane.PointAt(15, 15);
            Point3d ptY = cPlane.PointAt(-15, 15);

            Vector3d w = new Vector3d(ptX.X - cP.X, ptX.Y - cP.Y, ptX.Z - cP.Z);
            Vector3d h = new Vector3d(ptY.X - cP.X, ptY.Y - cP.Y, ptY.Z - cP.Z);

            // Layout: origin (3), normal (3), half slice width (1), then width axis and height
            // axis, each as 3 components plus an unbounded length.
            double[] planePropsArray = { slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2], 
                                            n.X, n.Y, n.Z, 
                                            slice.getWidth() / 2, 
                                            w.X, w.Y, w.Z, double.MaxValue,  //New Width Vector and maximum length (infinite) 
                                            h.X, h.Y, h.Z, double.MaxValue}; //New Height Vector and maximum length (infinite)

            // Without contents colouring, every component is zero. Alpha 150 is used only when
            // colouring is on.
            float[] colour = {0, 0, 0, 0 };
            if (colourContents)
            {
                colour[0] = slice.getColour().R;
                colour[1] = slice.getColour().G;
                colour[2] = slice.getColour().B;
                colour[3] = 150;
            }


            ArenaCommon.sdk.XStreamEngine.activateClipBox(planePropsArray, colour, type);
        }
    }
}
