// Does Rhino's part for the Arena4D plug-in, and no more: loads the plug-in as Rhino does,
// opens a document with the standard views, runs the Arena4D command, reporting each step, and
// quits Rhino.
// Rhino itself is the stand-in in stubs/rhino.
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

namespace ArenaExample
{
    class Program
    {
        static void Main()
        {
            RhinoDoc doc = RhinoDoc.Create(null);
            Console.WriteLine("Document " + doc.RuntimeSerialNumber + " opened with the views " + String.Join(", ", doc.Views.Select(view => view.ActiveViewport.Name)));

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArenaRhino.rhp");
            Guid plugInId;
            LoadPlugInResult result = PlugIn.LoadPlugIn(path, out plugInId);
            Console.WriteLine("Loading " + Path.GetFileName(path) + ": " + result);

            bool ran = RhinoApp.RunScript("_Arena4D", true);
            Console.WriteLine("Command Arena4D " + (ran ? "ran" : "did not run") + "; the Arena4D panel is " + (Panels.IsPanelVisible(new Guid("C29BC573-2D37-4E84-8357-3830CD50BD21")) ? "open" : "not open"));

            RhinoApp.Exit();
        }
    }
}
