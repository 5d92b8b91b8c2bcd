// Stand-in for Rhino's RhinoCommon: only what the Arena4D plug-in calls. Not Rhino.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino
{
    public static class RhinoApp
    {
        sealed class MainWindowWrapper : System.Windows.Forms.IWin32Window
        {
            public IntPtr Handle { get { return MainWindowHandle(); } }
        }

        static readonly MainWindowWrapper mainWindow = new MainWindowWrapper();

        public static event EventHandler Closing;

        public static void WriteLine(string message) { Console.WriteLine(message); }

        /// <summary>
        /// A fixed handle with no window behind it in this stub, unlike Rhino, which gives the
        /// handle of its real main window.
        /// </summary>
        public static IntPtr MainWindowHandle() { return new IntPtr(0x00010001); }

        public static System.Windows.Forms.IWin32Window MainWindow() { return mainWindow; }

        internal static bool MainWindowHasFocus { get; private set; }

        /// <summary>
        /// This stub only sets a flag that other code can read, where Rhino moves the focus to its
        /// main window.
        /// </summary>
        public static void SetFocusToMainWindow() { MainWindowHasFocus = true; }

        // Runs the registered command named by the script ("_Name" or "!Name" also work). A command
        // that throws writes its error on the command line and fails; Rhino goes on.
        public static bool RunScript(string script, bool echo)
        {
            // This stub takes the whole script as one command name and ignores echo, unlike Rhino,
            // which runs a full macro with its options.
            string name = (script ?? "").Trim().TrimStart('_', '!', ' ');
            Command command = Command.Find(name);
            if (command == null) return false;
            try
            {
                return command.Run(RhinoDoc.ActiveDoc, RunMode.Interactive) == Result.Success;
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null) ex = ex.InnerException;
                WriteLine("Command " + command.EnglishName + " failed: " + ex.GetType().FullName + ": " + ex.Message);
                return false;
            }
        }

        // Closing first, then every loaded plug-in's OnShutdown, as when Rhino quits.
        public static void Exit()
        {
            EventHandler handler = Closing;
            if (handler != null) handler(null, EventArgs.Empty);
            foreach (PlugIn plugIn in PlugIn.Loaded()) plugIn.Shutdown();
        }
    }

    public class RhinoDoc
    {
        static readonly Dictionary<uint, RhinoDoc> docs = new Dictionary<uint, RhinoDoc>();
        static int lastSerialNumber;
        static volatile RhinoDoc activeDoc;

        RhinoDoc()
        {
            RuntimeSerialNumber = (uint)Interlocked.Increment(ref lastSerialNumber);
            Views = new ViewTable();
            Objects = new ObjectTable();
            UndoRecordingEnabled = true;
        }

        public static RhinoDoc ActiveDoc { get { return activeDoc; } }

        // A new document with the standard Top, Front, Right and Perspective views; it becomes the active one.
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            RhinoDoc doc = new RhinoDoc();
            foreach (string name in new[] { "Top", "Front", "Right", "Perspective" })
                doc.Views.Add(new RhinoView(doc, name));
            // The template file name is ignored here, where Rhino would start the new document
            // from that template.
            doc.Views.ActiveView = doc.Views.Find("Perspective", true);
            lock (docs) docs[doc.RuntimeSerialNumber] = doc;
            activeDoc = doc;
            return doc;
        }

        // Writes the data of each loaded plug-in that asks to write into the file: its id, then
        // the length and bytes of what its WriteDocument wrote, which may be none.
        public bool WriteFile(string path, FileWriteOptions options)
        {
            // This stub writes a format of its own, not a 3dm file, and ignores the options.
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                foreach (PlugIn plugIn in PlugIn.Loaded())
                {
                    MemoryStream data = new MemoryStream();
                    if (!plugIn.Write(this, data, options)) continue;
                    file.Write(plugIn.GetType().GUID.ToByteArray());
                    file.Write((int)data.Length);
                    file.Write(data.ToArray());
                }
            }
            return true;
        }

        // Opens the file as a new active document and hands each loaded plug-in whose data the
        // file holds its own data.
        public static RhinoDoc OpenFile(string path)
        {
            // This stub reads only the format that WriteFile writes, not 3dm files.
            RhinoDoc doc = Create(null);
            using (BinaryReader file = new BinaryReader(File.OpenRead(path)))
            {
                while (file.BaseStream.Position < file.BaseStream.Length)
                {
                    Guid id = new Guid(file.ReadBytes(16));
                    byte[] data = file.ReadBytes(file.ReadInt32());
                    PlugIn plugIn = PlugIn.Loaded().FirstOrDefault(p => p.GetType().GUID == id);
                    if (plugIn != null) plugIn.Read(doc, new MemoryStream(data), new FileReadOptions());
                }
            }
            return doc;
        }

        public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber)
        {
            lock (docs)
            {
                RhinoDoc doc;
                return docs.TryGetValue(serialNumber, out doc) ? doc : null;
            }
        }

        public uint RuntimeSerialNumber { get; private set; }
        public ViewTable Views { get; private set; }
        public ObjectTable Objects { get; private set; }
        public bool UndoRecordingEnabled { get; set; }
    }
}

namespace Rhino.DocObjects
{
    public enum CoordinateSystem { World, Camera, Clip, Screen }

    [Flags]
    public enum ObjectType { None = 0, Point = 1, PointSet = 2, Curve = 4 }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry)
        {
            Id = Guid.NewGuid();
            Geometry = geometry;
        }

        public Guid Id { get; private set; }
        public GeometryBase Geometry { get; private set; }
        public bool IsLocked { get; internal set; }
    }

    public class ObjRef
    {
        readonly Point3d selectionPoint;

        public ObjRef(Guid objectId, Point3d selectionPoint)
        {
            ObjectId = objectId;
            this.selectionPoint = selectionPoint;
        }

        public Guid ObjectId { get; private set; }

        public Point3d SelectionPoint() { return selectionPoint; }

        /// <summary>
        /// This stub looks the object up in whichever document is active at the moment of the call.
        /// </summary>
        public Curve Curve()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            RhinoObject obj = doc == null ? null : doc.Objects.Find(ObjectId);
            return obj == null ? null : obj.Geometry as Curve;
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    // Thread-safe: the plug-in's worker threads and the UI thread both use it.
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly object sync = new object();
        readonly List<RhinoObject> objects = new List<RhinoObject>();

        internal ObjectTable() { }

        public int Count { get { lock (sync) return objects.Count; } }

        Guid Add(GeometryBase geometry)
        {
            if (geometry == null) return Guid.Empty;
            RhinoObject obj = new RhinoObject(geometry);
            lock (sync) objects.Add(obj);
            return obj.Id;
        }

        public Guid AddPoint(Point3d point) { return Add(new Point(point)); }
        public Guid AddPointCloud(PointCloud cloud) { return Add(cloud); }
        public Guid AddCurve(Curve curve) { return Add(curve); }

        public RhinoObject Find(Guid objectId)
        {
            lock (sync) return objects.FirstOrDefault(o => o.Id == objectId);
        }

        bool SetLocked(Guid objectId, bool locked)
        {
            lock (sync)
            {
                RhinoObject obj = objects.FirstOrDefault(o => o.Id == objectId);
                if (obj == null) return false;
                obj.IsLocked = locked;
                return true;
            }
        }

        public bool Lock(Guid objectId, bool quiet) { return SetLocked(objectId, true); }
        public bool Unlock(Guid objectId, bool quiet) { return SetLocked(objectId, false); }

        // Like Rhino, a locked object is not deleted: unlock it first.
        public bool Delete(Guid objectId, bool quiet)
        {
            lock (sync)
            {
                int index = objects.FindIndex(o => o.Id == objectId);
                if (index < 0 || objects[index].IsLocked) return false;
                objects.RemoveAt(index);
                return true;
            }
        }

        public IEnumerator<RhinoObject> GetEnumerator()
        {
            RhinoObject[] snapshot;
            lock (sync) snapshot = objects.ToArray();
            return ((IEnumerable<RhinoObject>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        readonly object sync = new object();
        readonly List<RhinoView> views = new List<RhinoView>();
        volatile RhinoView activeView;

        internal ViewTable() { }

        internal void Add(RhinoView view) { lock (sync) views.Add(view); }

        public RhinoView ActiveView
        {
            get { return activeView; }
            set { activeView = value; }
        }

        /// <summary>
        /// Always empty in this stub, unlike Rhino, which returns the document's layout page views.
        /// </summary>
        public RhinoPageView[] GetPageViews() { return new RhinoPageView[0]; }

        public void Redraw()
        {
            foreach (RhinoView view in this) view.Redraw();
        }

        /// <summary>
        /// compareViewportNames is ignored and main viewport names are always compared,
        /// case-insensitively, where Rhino compares view titles when it is false.
        /// </summary>
        public RhinoView Find(string mainViewportName, bool compareViewportNames)
        {
            return this.FirstOrDefault(v => string.Equals(v.MainViewport.Name, mainViewportName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<RhinoView> GetEnumerator()
        {
            RhinoView[] snapshot;
            lock (sync) snapshot = views.ToArray();
            return ((IEnumerable<RhinoView>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
