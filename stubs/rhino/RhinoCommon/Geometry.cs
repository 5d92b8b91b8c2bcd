// Stand-in for Rhino's RhinoCommon: only what the Arena4D plug-in calls. Not Rhino.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        internal const double UnsetValue = -1.23432101234321e+308;
        double x, y, z;

        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public double Z { get { return z; } set { z = value; } }

        public static Point3d Unset { get { return new Point3d(UnsetValue, UnsetValue, UnsetValue); } }

        public bool IsValid { get { return Valid(x) && Valid(y) && Valid(z); } }

        static bool Valid(double v) { return !double.IsNaN(v) && !double.IsInfinity(v) && v != UnsetValue; }

        public void Transform(Transform xform)
        {
            double w = xform[3, 0] * x + xform[3, 1] * y + xform[3, 2] * z + xform[3, 3];
            double s = w != 0 ? 1.0 / w : 1.0;
            double nx = xform[0, 0] * x + xform[0, 1] * y + xform[0, 2] * z + xform[0, 3];
            double ny = xform[1, 0] * x + xform[1, 1] * y + xform[1, 2] * z + xform[1, 3];
            double nz = xform[2, 0] * x + xform[2, 1] * y + xform[2, 2] * z + xform[2, 3];
            x = nx * s; y = ny * s; z = nz * s;
        }

        public double DistanceTo(Point3d other) { return (this - other).Length; }

        public static Point3d Add(Point3d a, Point3d b) { return new Point3d(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Point3d Add(Point3d p, Vector3d v) { return p + v; }
        public static Point3d Subtract(Point3d p, Vector3d v) { return p - v; }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.x + v.X, p.y + v.Y, p.z + v.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.x - v.X, p.y - v.Y, p.z - v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", x, y, z);
        }
    }

    public struct Point2d
    {
        double x, y;
        public Point2d(double x, double y) { this.x = x; this.y = y; }
        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
    }

    public struct Vector3d
    {
        double x, y, z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3d(Point3d p) { x = p.X; y = p.Y; z = p.Z; }

        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public double Z { get { return z; } set { z = value; } }

        public double Length { get { return Math.Sqrt(x * x + y * y + z * z); } }

        public bool Unitize()
        {
            double len = Length;
            if (len <= 0 || double.IsNaN(len) || double.IsInfinity(len)) return false;
            x /= len; y /= len; z /= len;
            return true;
        }

        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public static Vector3d Zero { get { return new Vector3d(0, 0, 0); } }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3d Multiply(double t, Vector3d v) { return t * v; }
        public static Vector3d Multiply(Vector3d v, double t) { return t * v; }
        public static Vector3d Add(Vector3d a, Vector3d b) { return a + b; }
        public static Vector3d Subtract(Vector3d a, Vector3d b) { return a - b; }

        public static Vector3d operator *(double t, Vector3d v) { return new Vector3d(t * v.x, t * v.y, t * v.z); }
        public static Vector3d operator *(Vector3d v, double t) { return t * v; }
        public static double operator *(Vector3d a, Vector3d b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.x, -v.y, -v.z); }

        // Any unit vector perpendicular to this one (which must not be zero).
        internal Vector3d Perpendicular()
        {
            Vector3d n = this;
            n.Unitize();
            Vector3d seed = Math.Abs(n.y) < 0.9 ? YAxis : ZAxis;
            Vector3d p = CrossProduct(seed, n);
            p.Unitize();
            return p;
        }
    }

    public struct Interval
    {
        double t0, t1;
        public Interval(double t0, double t1) { this.t0 = t0; this.t1 = t1; }
        public double Min { get { return Math.Min(t0, t1); } }
        public double Max { get { return Math.Max(t0, t1); } }
    }

    public struct Line
    {
        Point3d from, to;

        public Line(Point3d from, Point3d to) { this.from = from; this.to = to; }

        public Line(Point3d start, Vector3d direction, double length)
        {
            Vector3d d = direction;
            d.Unitize();
            from = start;
            to = start + length * d;
        }

        public Point3d To { get { return to; } set { to = value; } }

        public bool Transform(Transform xform)
        {
            from.Transform(xform);
            to.Transform(xform);
            return true;
        }

        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            Vector3d d = to - from;
            double dd = d * d;
            double t = dd > 0 ? ((p - from) * d) / dd : 0;
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return from + t * d;
        }

        public double DistanceTo(Point3d p, bool limitToFiniteSegment)
        {
            return p.DistanceTo(ClosestPoint(p, limitToFiniteSegment));
        }
    }

    public struct Plane
    {
        Point3d origin;
        Vector3d xAxis, yAxis, zAxis;

        public Plane(Point3d origin, Vector3d normal)
        {
            this.origin = origin;
            zAxis = normal;
            zAxis.Unitize();
            xAxis = zAxis.Perpendicular();
            yAxis = Vector3d.CrossProduct(zAxis, xAxis);
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            this.origin = origin;
            xAxis = xDirection;
            xAxis.Unitize();
            zAxis = Vector3d.CrossProduct(xDirection, yDirection);
            zAxis.Unitize();
            yAxis = Vector3d.CrossProduct(zAxis, xAxis);
        }

        public Point3d Origin { get { return origin; } set { origin = value; } }
        public Vector3d XAxis { get { return xAxis; } set { xAxis = value; } }
        public Vector3d YAxis { get { return yAxis; } set { yAxis = value; } }
        public Vector3d ZAxis { get { return zAxis; } set { zAxis = value; } }
        public Vector3d Normal { get { return zAxis; } }

        public static Plane WorldXY { get { return new Plane(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis); } }

        public Point3d PointAt(double u, double v) { return origin + u * xAxis + v * yAxis; }

        public Point3d ClosestPoint(Point3d p)
        {
            Vector3d d = p - origin;
            return PointAt(d * xAxis, d * yAxis);
        }
    }

    // 4x4 matrix. The array is copied before every write, so copies of the struct never share changes.
    public struct Transform
    {
        double[] m;

        public double this[int row, int column]
        {
            get { return m == null ? 0 : m[row * 4 + column]; }
            set
            {
                if (row < 0 || row > 3 || column < 0 || column > 3) throw new IndexOutOfRangeException();
                m = m == null ? new double[16] : (double[])m.Clone();
                m[row * 4 + column] = value;
            }
        }

        internal Transform(double[] values) { m = values; }

        public static Transform Identity
        {
            get { return new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); }
        }

        public static Transform operator *(Transform a, Transform b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i * 4 + j] = s;
                }
            return new Transform(r);
        }

        public bool TryGetInverse(out Transform inverse)
        {
            double[] a = new double[16], inv = new double[16];
            for (int i = 0; i < 16; i++) a[i] = m == null ? 0 : m[i];
            for (int i = 0; i < 4; i++) inv[i * 5] = 1;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (Math.Abs(a[p * 4 + c]) < 1e-300)
                {
                    inverse = new Transform(new double[16]);
                    return false;
                }
                for (int k = 0; k < 4; k++)
                {
                    double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r * 4 + c];
                    if (f == 0) continue;
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                }
            }
            inverse = new Transform(inv);
            return true;
        }
    }

    public struct BoundingBox
    {
        Point3d min, max;

        public BoundingBox(Point3d min, Point3d max) { this.min = min; this.max = max; }

        public Point3d Min { get { return min; } set { min = value; } }
        public Point3d Max { get { return max; } set { max = value; } }
        public Point3d Center { get { return new Point3d((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2); } }

        internal bool IsValid
        {
            get { return min.IsValid && max.IsValid && min.X <= max.X && min.Y <= max.Y && min.Z <= max.Z; }
        }

        internal static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid) return b;
            if (!b.IsValid) return a;
            return new BoundingBox(
                new Point3d(Math.Min(a.min.X, b.min.X), Math.Min(a.min.Y, b.min.Y), Math.Min(a.min.Z, b.min.Z)),
                new Point3d(Math.Max(a.max.X, b.max.X), Math.Max(a.max.Y, b.max.Y), Math.Max(a.max.Z, b.max.Z)));
        }
    }

    public abstract class GeometryBase
    {
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
    }

    public class PointCloud : GeometryBase
    {
        readonly List<Point3d> points = new List<Point3d>();
        readonly List<Color> colors = new List<Color>();

        public void Add(Point3d point, Color color)
        {
            points.Add(point);
            colors.Add(color);
        }

        public int Count { get { return points.Count; } }
        public Point3d[] GetPoints() { return points.ToArray(); }
        public Color[] GetColors() { return colors.ToArray(); }
    }

    public abstract class Curve : GeometryBase
    {
        public abstract Interval Domain { get; }
        public abstract Point3d PointAt(double t);
        public abstract Vector3d TangentAt(double t);
        public abstract bool ClosestPoint(Point3d testPoint, out double t);
        public abstract double GetLength(Interval subdomain);
        public abstract bool LengthParameter(double segmentLength, out double t);

        public double GetLength() { return GetLength(Domain); }

        /// <summary>
        /// This stub takes each frame's x axis from that point's tangent alone, so frames at nearby
        /// parameters can turn about the curve, unlike Rhino, which keeps the rotation between
        /// frames small.
        /// </summary>
        public bool PerpendicularFrameAt(double t, out Plane plane)
        {
            Vector3d tangent = TangentAt(t);
            if (tangent.Length == 0)
            {
                plane = new Plane();
                return false;
            }
            plane = new Plane(PointAt(t), tangent);
            return true;
        }
    }

    // Parameter t is the vertex index; the curve is straight between vertices.
    public class PolylineCurve : Curve
    {
        readonly Point3d[] pts;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            pts = new List<Point3d>(points).ToArray();
        }

        public override Interval Domain { get { return new Interval(0, Math.Max(0, pts.Length - 1)); } }

        // Segment index and fraction within it for parameter t, clamped to the domain.
        void Locate(double t, out int i, out double f)
        {
            int segs = pts.Length - 1;
            if (segs < 1) { i = 0; f = 0; return; }
            t = Math.Max(0, Math.Min(segs, t));
            i = Math.Min(segs - 1, (int)Math.Floor(t));
            f = t - i;
        }

        public override Point3d PointAt(double t)
        {
            if (pts.Length == 0) return Point3d.Unset;
            if (pts.Length == 1) return pts[0];
            int i; double f;
            Locate(t, out i, out f);
            return pts[i] + f * (pts[i + 1] - pts[i]);
        }

        public override Vector3d TangentAt(double t)
        {
            if (pts.Length < 2) return Vector3d.Zero;
            int i; double f;
            Locate(t, out i, out f);
            Vector3d d = pts[i + 1] - pts[i];
            d.Unitize();
            return d;
        }

        public override bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0;
            if (pts.Length == 0) return false;
            double best = testPoint.DistanceTo(pts[0]);
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                Vector3d d = pts[i + 1] - pts[i];
                double dd = d * d;
                double f = dd > 0 ? Math.Max(0, Math.Min(1, ((testPoint - pts[i]) * d) / dd)) : 0;
                double dist = testPoint.DistanceTo(pts[i] + f * d);
                if (dist < best) { best = dist; t = i + f; }
            }
            return true;
        }

        double LengthTo(double t)
        {
            if (pts.Length < 2) return 0;
            int i; double f;
            Locate(t, out i, out f);
            double len = 0;
            for (int k = 0; k < i; k++) len += pts[k].DistanceTo(pts[k + 1]);
            return len + f * pts[i].DistanceTo(pts[i + 1]);
        }

        public override double GetLength(Interval subdomain)
        {
            return LengthTo(subdomain.Max) - LengthTo(subdomain.Min);
        }

        public override bool LengthParameter(double segmentLength, out double t)
        {
            t = 0;
            double total = GetLength();
            double tol = 1e-9 * Math.Max(1, total);
            if (pts.Length < 2 || segmentLength < -tol || segmentLength > total + tol) return false;
            double remaining = Math.Max(0, segmentLength);
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                double seg = pts[i].DistanceTo(pts[i + 1]);
                if (remaining <= seg || i + 2 == pts.Length)
                {
                    t = i + (seg > 0 ? Math.Min(1, remaining / seg) : 0);
                    return true;
                }
                remaining -= seg;
            }
            return true;
        }
    }

    public class LineCurve : PolylineCurve
    {
        /// <summary>
        /// This stub derives LineCurve from PolylineCurve, unlike RhinoCommon, where it derives
        /// from Curve, so here a line also passes a type test for PolylineCurve.
        /// </summary>
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }
    }
}
