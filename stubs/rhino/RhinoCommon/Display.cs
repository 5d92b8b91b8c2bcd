// Stand-in for Rhino's RhinoCommon: only what the Arena4D plug-in calls. Not Rhino.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum ViewportType { StandardModelingViewport, PageViewMainViewport, DetailViewport }

    public class RhinoView
    {
        int redrawCount;

        internal RhinoView(RhinoDoc doc, string name)
        {
            Document = doc;
            ActiveViewport = new RhinoViewport(this, name);
            DisplayPipeline = new DisplayPipeline(this);
        }

        public RhinoViewport ActiveViewport { get; private set; }
        public RhinoViewport MainViewport { get { return ActiveViewport; } }
        public Guid ActiveViewportID { get { return ActiveViewport.Id; } }
        public DisplayPipeline DisplayPipeline { get; private set; }
        public RhinoDoc Document { get; private set; }
        public int RedrawCount { get { return redrawCount; } }

        /// <summary>
        /// Only counts the call, atomically; RhinoCommon's Redraw repaints the view, which this
        /// stub never does.
        /// </summary>
        public void Redraw() { System.Threading.Interlocked.Increment(ref redrawCount); }

        // The view sits at screen (0,0), so screen and client coordinates are the same.
        public System.Drawing.Point ScreenToClient(System.Drawing.Point screenPoint) { return screenPoint; }
        public Point2d ScreenToClient(Point2d screenPoint) { return screenPoint; }
    }

    public class RhinoPageView : RhinoView
    {
        internal RhinoPageView(RhinoDoc doc, string name) : base(doc, name) { }
    }

    // Camera conventions: camera X right, Y up, looking down -Z. Camera->Clip is the OpenGL
    // glOrtho/glFrustum matrix; Clip->Screen puts (0,0) at the top left with y growing downward.
    public class RhinoViewport
    {
        readonly object sync = new object();
        Point3d location, target;
        Vector3d direction, up;
        bool parallel;
        double halfWidth;      // parallel: half the visible width at the target
        double tanHalfWidth;   // perspective: tangent of half the horizontal view angle
        Plane cplane;
        Size size = new Size(800, 600);

        internal RhinoViewport(RhinoView parent, string name)
        {
            ParentView = parent;
            Name = name;
            Id = Guid.NewGuid();
            Vector3d dir, upDir;
            cplane = Plane.WorldXY;
            parallel = true;
            halfWidth = 50;
            tanHalfWidth = 0.5;
            switch (name)
            {
                case "Top": dir = new Vector3d(0, 0, -1); upDir = Vector3d.YAxis; break;
                case "Front":
                    dir = Vector3d.YAxis; upDir = Vector3d.ZAxis;
                    cplane = new Plane(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.ZAxis);
                    break;
                case "Right":
                    dir = new Vector3d(-1, 0, 0); upDir = Vector3d.ZAxis;
                    cplane = new Plane(new Point3d(0, 0, 0), Vector3d.YAxis, Vector3d.ZAxis);
                    break;
                default: dir = new Vector3d(-1, 1, -1); upDir = Vector3d.ZAxis; parallel = false; break;
            }
            dir.Unitize();
            target = new Point3d(0, 0, 0);
            location = target - 100 * dir;
            direction = dir;
            up = upDir;
            FixUp();
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public RhinoView ParentView { get; private set; }
        /// <summary>
        /// Every viewport, a page view's too, reports StandardModelingViewport here, while
        /// RhinoCommon reports PageViewMainViewport for a page view's main viewport.
        /// </summary>
        public ViewportType ViewportType { get { return ViewportType.StandardModelingViewport; } }

        public Size Size
        {
            get { lock (sync) return size; }
            set { lock (sync) size = new Size(Math.Max(1, value.Width), Math.Max(1, value.Height)); }
        }

        public Rectangle Bounds { get { Size s = Size; return new Rectangle(0, 0, s.Width, s.Height); } }

        public Point3d CameraLocation { get { lock (sync) return location; } }
        public Point3d CameraTarget { get { lock (sync) return target; } }
        public Vector3d CameraDirection { get { lock (sync) return direction; } }

        public Vector3d CameraUp
        {
            get { lock (sync) return up; }
            set { lock (sync) { up = value; FixUp(); } }
        }

        public bool IsParallelProjection { get { lock (sync) return parallel; } }
        public bool IsPerspectiveProjection { get { lock (sync) return !parallel; } }

        // Makes the up vector a unit vector perpendicular to the direction.
        void FixUp()
        {
            Vector3d u = up - (up * direction) * direction;
            if (!u.Unitize())
            {
                Vector3d seed = Math.Abs(direction.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.YAxis;
                u = seed - (seed * direction) * direction;
                u.Unitize();
            }
            up = u;
        }

        double TargetDistance
        {
            get
            {
                double d = (target - location) * direction;
                return d > 1e-9 ? d : 100;
            }
        }

        public bool SetCameraLocations(Point3d targetLocation, Point3d cameraLocation)
        {
            Vector3d dir = targetLocation - cameraLocation;
            if (!dir.Unitize()) return false;
            lock (sync)
            {
                target = targetLocation;
                location = cameraLocation;
                direction = dir;
                FixUp();
            }
            return true;
        }

        /// <summary>
        /// symmetricFrustum is ignored here; every frustum in this stub is symmetric, with left =
        /// -right and bottom = -top.
        /// </summary>
        public bool ChangeToParallelProjection(bool symmetricFrustum)
        {
            lock (sync)
            {
                if (!parallel) halfWidth = tanHalfWidth * TargetDistance;
                parallel = true;
            }
            return true;
        }

        // The horizontal view angle is that of a lens of this length on 36 mm wide film.
        public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength)
        {
            lock (sync)
            {
                if (lensLength > 0) tanHalfWidth = 18.0 / lensLength;
                else if (parallel) tanHalfWidth = halfWidth / TargetDistance;
                parallel = false;
            }
            return true;
        }

        public bool ZoomBoundingBox(BoundingBox box)
        {
            if (!box.IsValid) return false;
            lock (sync)
            {
                double radius = Math.Max(box.Min.DistanceTo(box.Max) / 2, 1e-6);
                double aspect = (double)size.Width / size.Height;
                target = box.Center;
                if (parallel)
                {
                    halfWidth = radius * Math.Max(1.0, aspect);
                    location = target - Math.Max(TargetDistance, 2 * radius) * direction;
                }
                else
                {
                    double tanMin = Math.Min(tanHalfWidth, tanHalfWidth / aspect);
                    double d = radius / Math.Sin(Math.Atan(tanMin));
                    location = target - d * direction;
                }
            }
            return true;
        }

        public Plane ConstructionPlane() { lock (sync) return cplane; }
        public void SetConstructionPlane(Plane plane) { lock (sync) cplane = plane; }

        public bool GetCameraAngle(out double halfDiagonalAngle, out double halfVerticalAngle, out double halfHorizontalAngle)
        {
            double l, r, b, t, n, f;
            GetFrustum(out l, out r, out b, out t, out n, out f);
            double dist = IsParallelProjection ? TargetDistanceLocked() : n;
            double tw = (r - l) / 2 / dist, th = (t - b) / 2 / dist;
            halfHorizontalAngle = Math.Atan(tw);
            halfVerticalAngle = Math.Atan(th);
            halfDiagonalAngle = Math.Atan(Math.Sqrt(tw * tw + th * th));
            return true;
        }

        double TargetDistanceLocked() { lock (sync) return TargetDistance; }

        // Perspective: the frustum at the near plane, near = d/1000, far = 10 d (d = target distance).
        // Parallel: near and far are symmetric around the target; near may be behind the camera.
        public bool GetFrustum(out double left, out double right, out double bottom, out double top, out double nearDistance, out double farDistance)
        {
            lock (sync)
            {
                double d = TargetDistance;
                double aspect = (double)size.Width / size.Height;
                if (parallel)
                {
                    double depth = Math.Max(1000, 10 * Math.Max(d, halfWidth));
                    right = halfWidth;
                    nearDistance = d - depth;
                    farDistance = d + depth;
                }
                else
                {
                    nearDistance = d / 1000;
                    farDistance = d * 10;
                    right = tanHalfWidth * nearDistance;
                }
                left = -right;
                top = right / aspect;
                bottom = -top;
            }
            return true;
        }

        Transform WorldToCamera()
        {
            Point3d loc; Vector3d z, y;
            lock (sync) { loc = location; z = -direction; y = up; }
            Vector3d x = Vector3d.CrossProduct(y, z);
            Vector3d o = new Vector3d(loc);
            return Make(
                x.X, x.Y, x.Z, -(x * o),
                y.X, y.Y, y.Z, -(y * o),
                z.X, z.Y, z.Z, -(z * o),
                0, 0, 0, 1);
        }

        Transform CameraToClip()
        {
            double l, r, b, t, n, f;
            GetFrustum(out l, out r, out b, out t, out n, out f);
            if (IsParallelProjection)
                return Make(
                    2 / (r - l), 0, 0, -(r + l) / (r - l),
                    0, 2 / (t - b), 0, -(t + b) / (t - b),
                    0, 0, -2 / (f - n), -(f + n) / (f - n),
                    0, 0, 0, 1);
            return Make(
                2 * n / (r - l), 0, (r + l) / (r - l), 0,
                0, 2 * n / (t - b), (t + b) / (t - b), 0,
                0, 0, -(f + n) / (f - n), -2 * f * n / (f - n),
                0, 0, -1, 0);
        }

        Transform ClipToScreen()
        {
            Size s = Size;
            return Make(
                s.Width / 2.0, 0, 0, s.Width / 2.0,
                0, -s.Height / 2.0, 0, s.Height / 2.0,
                0, 0, 0.5, 0.5,
                0, 0, 0, 1);
        }

        static Transform Make(params double[] rowMajor) { return new Transform(rowMajor); }

        Transform FromWorld(CoordinateSystem cs)
        {
            switch (cs)
            {
                case CoordinateSystem.Camera: return WorldToCamera();
                case CoordinateSystem.Clip: return CameraToClip() * WorldToCamera();
                case CoordinateSystem.Screen: return ClipToScreen() * CameraToClip() * WorldToCamera();
                default: return Transform.Identity;
            }
        }

        public Transform GetTransform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem)
        {
            Transform toWorld;
            FromWorld(sourceSystem).TryGetInverse(out toWorld);
            return FromWorld(destinationSystem) * toWorld;
        }

        internal float[] OpenGLWorldToCamera() { return ColumnMajor(WorldToCamera()); }
        internal float[] OpenGLCameraToClip() { return ColumnMajor(CameraToClip()); }

        static float[] ColumnMajor(Transform m)
        {
            float[] values = new float[16];
            for (int c = 0; c < 4; c++)
                for (int r = 0; r < 4; r++)
                    values[c * 4 + r] = (float)m[r, c];
            return values;
        }

        /// <summary>
        /// Returns the point unchanged; RhinoCommon converts screen coordinates to the viewport's
        /// client coordinates.
        /// </summary>
        public System.Drawing.Point ScreenToClient(System.Drawing.Point screenPoint) { return screenPoint; }
    }

    // Reports the view's matrices; every drawing call draws nothing.
    public class DisplayPipeline
    {
        readonly RhinoView view;

        internal DisplayPipeline(RhinoView view) { this.view = view; }

        public float[] GetOpenGLCameraToClip() { return view.ActiveViewport.OpenGLCameraToClip(); }
        /// <summary>
        /// includeModelTransform is ignored in this stub; only the world-to-camera matrix comes
        /// back, as column-major floats.
        /// </summary>
        public float[] GetOpenGLWorldToCamera(bool includeModelTransform) { return view.ActiveViewport.OpenGLWorldToCamera(); }

        /// <summary>
        /// Fixed answers here, never printing and always OpenGL, whereas RhinoCommon reports the
        /// pipeline's actual state.
        /// </summary>
        public bool IsPrinting { get { return false; } }
        public bool IsOpenGL { get { return true; } }

        public void PushDepthWriting(bool enable) { }
        public void PopDepthWriting() { }
        public void PushDepthTesting(bool enable) { }
        public void PopDepthTesting() { }
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) { }
        public void DrawLine(Line line, Color color, int thickness) { }
        public void DrawDottedLine(Line line, Color color) { }
        public void Draw2dLine(PointF from, PointF to, Color color, float thickness) { }
    }

    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(RhinoViewport viewport)
        {
            Viewport = viewport;
            RhinoView view = viewport == null ? null : viewport.ParentView;
            Display = view == null ? null : view.DisplayPipeline;
            RhinoDoc = view == null ? null : view.Document;
        }

        public DisplayPipeline Display { get; private set; }
        public RhinoViewport Viewport { get; private set; }
        public RhinoDoc RhinoDoc { get; private set; }
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        BoundingBox box = new BoundingBox(Point3d.Unset, Point3d.Unset);

        public CalculateBoundingBoxEventArgs(RhinoViewport viewport) : base(viewport) { }

        public BoundingBox BoundingBox { get { return box; } }

        public void IncludeBoundingBox(BoundingBox box) { this.box = BoundingBox.Union(this.box, box); }
    }

    public abstract class DisplayConduit
    {
        /// <summary>
        /// Only a flag in this stub: nothing calls a conduit's overrides, while in RhinoCommon an
        /// enabled conduit has them called as Rhino draws.
        /// </summary>
        public bool Enabled { get; set; }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e) { }
        protected virtual void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e) { }
        protected virtual void PostDrawObjects(DrawEventArgs e) { }
    }
}
