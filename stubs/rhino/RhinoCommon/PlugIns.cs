// Stand-in for Rhino's RhinoCommon: only what the Arena4D plug-in calls. Not Rhino.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.FileIO;

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        static readonly List<Command> registered = new List<Command>();

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc, RunMode mode) { return RunCommand(doc, mode); }

        internal static void Register(Command command) { lock (registered) registered.Add(command); }

        internal static Command Find(string englishName)
        {
            lock (registered)
                return registered.FirstOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Rhino.PlugIns
{
    using Rhino.Commands;

    public enum PlugInLoadTime { Disabled, AtStartup, WhenNeeded }

    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }

    public enum LoadPlugInResult { Success, SuccessAlreadyLoaded, ErrorUnknown }

    public abstract class PlugIn
    {
        static readonly List<PlugIn> loaded = new List<PlugIn>();

        public virtual object GetPlugInObject() { return null; }
        public virtual PlugInLoadTime LoadTime { get { return PlugInLoadTime.WhenNeeded; } }

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) { return LoadReturnCode.Success; }
        protected virtual void OnShutdown() { }
        protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) { return false; }
        protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }
        protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }

        internal void Shutdown() { OnShutdown(); }

        internal bool Write(RhinoDoc doc, Stream stream, FileWriteOptions options)
        {
            if (!ShouldCallWriteDocument(options)) return false;
            BinaryArchiveWriter archive = new BinaryArchiveWriter(stream);
            WriteDocument(doc, archive, options);
            archive.Flush();
            return true;
        }

        internal void Read(RhinoDoc doc, Stream stream, FileReadOptions options) { ReadDocument(doc, new BinaryArchiveReader(stream), options); }

        internal static PlugIn[] Loaded() { lock (loaded) return loaded.ToArray(); }

        // What Rhino does with a .rhp: load the assembly, create its PlugIn and its commands, call OnLoad.
        public static LoadPlugInResult LoadPlugIn(string path, out Guid plugInId)
        {
            plugInId = Guid.Empty;
            string fileName = Path.GetFileName(path);
            try
            {
                Assembly assembly = Assembly.LoadFrom(path);
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }

                Type plugInType = types.FirstOrDefault(t => !t.IsAbstract && typeof(PlugIn).IsAssignableFrom(t));
                if (plugInType == null)
                    return Fail(fileName, "no PlugIn class in " + fileName);
                // The id comes from the PlugIn class's GUID here; Rhino takes a plug-in's id from
                // the assembly's Guid attribute.
                plugInId = plugInType.GUID;
                lock (loaded)
                    if (loaded.Any(p => p.GetType() == plugInType)) return LoadPlugInResult.SuccessAlreadyLoaded;

                PlugIn plugIn = (PlugIn)Activator.CreateInstance(plugInType);
                List<Command> commands = types
                    .Where(t => !t.IsAbstract && typeof(Command).IsAssignableFrom(t))
                    .Select(t => (Command)Activator.CreateInstance(t))
                    .ToList();

                string message = "";
                LoadReturnCode code = plugIn.OnLoad(ref message);
                if (code != LoadReturnCode.Success)
                    return Fail(fileName, message);

                foreach (Command command in commands) Command.Register(command);
                lock (loaded) loaded.Add(plugIn);
                return LoadPlugInResult.Success;
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null) ex = ex.InnerException;
                return Fail(fileName, ex.GetType().FullName + ": " + ex.Message);
            }
        }

        static LoadPlugInResult Fail(string fileName, string message)
        {
            RhinoApp.WriteLine("Unable to load " + fileName + " plug-in: " + message);
            return LoadPlugInResult.ErrorUnknown;
        }
    }
}

namespace Rhino.FileIO
{
    using System.Drawing;
    using System.Text;

    public class FileWriteOptions
    {
        public bool IncludeHistory { get; set; }
    }

    public class FileReadOptions
    {
        public bool ImportMode { get; set; }
    }

    // Values go to the stream in order; the stream is left open.
    public class BinaryArchiveWriter
    {
        readonly BinaryWriter writer;

        /// <summary>
        /// The archive here is a plain BinaryWriter straight on the stream, with no chunks or
        /// version numbers. Rhino's archive stores a plug-in's data inside a chunk of the 3dm file.
        /// </summary>
        public BinaryArchiveWriter(Stream stream) { writer = new BinaryWriter(stream, Encoding.UTF8, true); }

        public void WriteInt(int value) { writer.Write(value); }
        public void WriteBool(bool value) { writer.Write(value); }
        public void WriteDouble(double value) { writer.Write(value); }
        public void WriteSingle(float value) { writer.Write(value); }
        public void WriteString(string value) { writer.Write(value ?? ""); }
        public void WriteGuid(Guid value) { writer.Write(value.ToByteArray()); }
        public void WriteColor(Color value) { writer.Write(value.ToArgb()); }

        public void WriteDoubleArray(IEnumerable<double> values)
        {
            double[] array = values == null ? new double[0] : values.ToArray();
            writer.Write(array.Length);
            foreach (double v in array) writer.Write(v);
        }

        public void Flush() { writer.Flush(); }
    }

    public class BinaryArchiveReader
    {
        readonly BinaryReader reader;

        public BinaryArchiveReader(Stream stream) { reader = new BinaryReader(stream, Encoding.UTF8, true); }

        public int ReadInt() { return reader.ReadInt32(); }
        public bool ReadBool() { return reader.ReadBoolean(); }
        public double ReadDouble() { return reader.ReadDouble(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public string ReadString() { return reader.ReadString(); }
        public Guid ReadGuid()
        {
            byte[] bytes = reader.ReadBytes(16);
            if (bytes.Length < 16) throw new EndOfStreamException();
            return new Guid(bytes);
        }
        public Color ReadColor() { return Color.FromArgb(reader.ReadInt32()); }

        public double[] ReadDoubleArray()
        {
            double[] values = new double[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++) values[i] = reader.ReadDouble();
            return values;
        }
    }
}
