// Stand-in for Rhino's RhinoCommon: only what the Arena4D plug-in calls. Not Rhino.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino.Input
{
    public enum GetResult { Point, Object, Cancel, Nothing }
}

namespace Rhino.Input.Custom
{
    // Answers with the clicks queued by QueuePick, first in first out; cancels when none is queued.
    public class GetPoint
    {
        static readonly Queue<Point3d> picks = new Queue<Point3d>();
        Point3d point = Point3d.Unset;
        Result result = Result.Cancel;

        public static void QueuePick(Point3d point) { lock (picks) picks.Enqueue(point); }

        /// <summary>
        /// The prompt is ignored here; Rhino shows it on the command line while it waits.
        /// </summary>
        public void SetCommandPrompt(string prompt) { }

        public GetResult Get()
        {
            lock (picks)
            {
                if (picks.Count == 0)
                {
                    result = Result.Cancel;
                    return GetResult.Cancel;
                }
                point = picks.Dequeue();
            }
            result = Result.Success;
            return GetResult.Point;
        }

        public Result CommandResult() { return result; }
        public Point3d Point() { return point; }
    }

    public class GetObject
    {
        static readonly Queue<ObjRef> picks = new Queue<ObjRef>();
        ObjRef picked;
        Result result = Result.Cancel;

        public static void QueuePick(ObjRef objRef) { lock (picks) picks.Enqueue(objRef); }

        /// <summary>
        /// The filter is stored but never applied here, so any queued ObjRef is returned; Rhino
        /// accepts only objects of the filtered types.
        /// </summary>
        public ObjectType GeometryFilter { get; set; }

        public GetResult Get()
        {
            lock (picks)
            {
                if (picks.Count == 0)
                {
                    result = Result.Cancel;
                    return GetResult.Cancel;
                }
                picked = picks.Dequeue();
            }
            result = Result.Success;
            return GetResult.Object;
        }

        public Result CommandResult() { return result; }
        public ObjRef Object(int index) { return index == 0 ? picked : null; }
    }
}

namespace Rhino.UI
{
    public static class Panels
    {
        static readonly List<Type> registered = new List<Type>();
        static readonly Dictionary<Guid, object> open = new Dictionary<Guid, object>();

        public static void RegisterPanel(PlugIn plugin, Type panelType, string caption, Icon icon)
        {
            // Only the type is kept here; the plug-in, caption and icon are ignored, whereas Rhino
            // shows the caption and icon on the panel's tab.
            lock (registered) if (!registered.Contains(panelType)) registered.Add(panelType);
        }

        // Creates the panel once, as Rhino does, with the active document's serial number.
        public static void OpenPanel(Guid panelId)
        {
            Type type;
            lock (registered) type = registered.FirstOrDefault(t => t.GUID == panelId);
            if (type == null) return;
            lock (open) if (open.ContainsKey(panelId)) return;
            object panel = Activator.CreateInstance(type, RhinoDoc.ActiveDoc.RuntimeSerialNumber);
            lock (open) open[panelId] = panel;
        }

        public static bool IsPanelVisible(Guid panelId) { lock (open) return open.ContainsKey(panelId); }
    }

    public class MouseCallbackEventArgs : EventArgs
    {
        public MouseCallbackEventArgs(RhinoView view, MouseButtons button, System.Drawing.Point viewportPoint)
        {
            View = view;
            Button = button;
            ViewportPoint = viewportPoint;
        }

        public RhinoView View { get; private set; }
        public MouseButtons Button { get; private set; }
        public System.Drawing.Point ViewportPoint { get; private set; }
        public bool Cancel { get; set; }
    }

    // Enabled callbacks get the mouse events sent by Send*, in the order they were enabled.
    public abstract class MouseCallback
    {
        static readonly List<MouseCallback> enabled = new List<MouseCallback>();

        public bool Enabled
        {
            get { lock (enabled) return enabled.Contains(this); }
            set
            {
                lock (enabled)
                {
                    if (value && !enabled.Contains(this)) enabled.Add(this);
                    if (!value) enabled.Remove(this);
                }
            }
        }

        protected virtual void OnMouseDown(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseMove(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }

        static MouseCallback[] Enabled_() { lock (enabled) return enabled.ToArray(); }

        // A callback that throws writes its error on the command line; the others still get the event.
        static void Send(Action<MouseCallback> handler)
        {
            foreach (MouseCallback c in Enabled_())
            {
                try { handler(c); }
                catch (Exception ex) { RhinoApp.WriteLine(c.GetType().Name + ": " + ex.GetType().FullName + ": " + ex.Message); }
            }
        }

        public static void SendMouseDown(MouseCallbackEventArgs e) { Send(c => c.OnMouseDown(e)); }
        public static void SendMouseMove(MouseCallbackEventArgs e) { Send(c => c.OnMouseMove(e)); }
        public static void SendMouseUp(MouseCallbackEventArgs e) { Send(c => c.OnMouseUp(e)); }
    }
}

// A namespace with no type is not in the assembly, so each holds one internal placeholder.
namespace Rhino.UI.Controls { internal static class Placeholder { } }
namespace Rhino.UI.Forms { internal static class Placeholder { } }
namespace Rhino.UI.Gumball { internal static class Placeholder { } }

namespace Rhino.ApplicationSettings
{
    [Flags]
    public enum OsnapModes
    {
        None = 0, Near = 2, Focus = 8, Center = 16, Vertex = 32, Knot = 64, Quadrant = 512, Midpoint = 1024,
        Intersection = 2048, End = 4096, Perpendicular = 8192, Tangent = 16384, Point = 32768
    }

    public static class ModelAidSettings
    {
        public static bool SnapToLocked { get; set; }
        public static OsnapModes OsnapModes { get; set; }
    }
}
