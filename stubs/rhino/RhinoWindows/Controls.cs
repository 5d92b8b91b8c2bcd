// Stand-in for Rhino's RhinoWindows: only what the Arena4D plug-in calls. Not Rhino.
namespace RhinoWindows.Controls
{
    public class WpfElementHost
    {
        public WpfElementHost(object wpfElement, object viewModel)
        {
            WpfElement = wpfElement;
        }

        public object WpfElement { get; private set; }
    }
}
