using System;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.PlugIns;
using Rhino.UI;
using Rhino.Input;
using Rhino.Geometry;

using ArenaCommon.license;
using ArenaRhino;
using ArenaCommon.sdk;
using ArenaCommon.api;

namespace ArenaRhino
{
    [System.Runtime.InteropServices.Guid("a90ba2a3-6708-4e2c-9eaf-cba8618a0ecf")]
    public class ArenaRhinoCommand : Rhino.Commands.Command
    {
        /// <summary>
        /// The constructor records this object as the single instance of the command.
        /// </summary>
        public ArenaRhinoCommand()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static ArenaRhinoCommand Instance
        {
            get;
            private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "Arena4D"; }
        }

        /// <summary>
        /// Opens the plug-in panel and always returns success. The document and run mode are not
        /// used.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Panels.OpenPanel(PluginUIHost.PanelId);
            return Result.Success;
        }
    }
}
