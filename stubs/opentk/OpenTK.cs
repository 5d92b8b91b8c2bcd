// Stand-in for OpenTK: only what the Arena4D plug-in calls. Not OpenTK.
// The OpenGL context belongs to the point-cloud renderer, and the engine stand-in draws nothing,
// so the context types make no context. Vector3d computes for real.
using System;

namespace OpenTK
{
    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d Add(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d Subtract(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d Multiply(Vector3d vector, double scale) { return new Vector3d(vector.X * scale, vector.Y * scale, vector.Z * scale); }

        // Scales the vector to length one; a zero vector gets NaN components.
        public void Normalize()
        {
            double length = Math.Sqrt(X * X + Y * Y + Z * Z);
            X /= length;
            Y /= length;
            Z /= length;
        }
    }
}

namespace OpenTK.Platform
{
    public interface IWindowInfo { }

    public static class Utilities
    {
        sealed class WindowsWindowInfo : IWindowInfo { }

        // No context is made on the window, so its handle is not kept.
        public static IWindowInfo CreateWindowsWindowInfo(IntPtr windowHandle) { return new WindowsWindowInfo(); }
    }
}

namespace OpenTK.Graphics
{
    using OpenTK.Platform;

    public class GraphicsMode
    {
        public static readonly GraphicsMode Default = new GraphicsMode();
    }

    public interface IGraphicsContext
    {
        void MakeCurrent(IWindowInfo window);
        void LoadAll();
    }

    // Makes no OpenGL context: there is no renderer to draw with it.
    public class GraphicsContext : IGraphicsContext
    {
        public GraphicsContext(GraphicsMode mode, IWindowInfo window) { }

        public void MakeCurrent(IWindowInfo window) { }
        public void LoadAll() { }
    }
}
