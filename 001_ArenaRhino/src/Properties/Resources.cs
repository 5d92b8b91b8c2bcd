using System.Drawing;

namespace Arena4D.Properties
{
    /// <summary>
    /// The plug-in's resources. The panel icon is a blank placeholder.
    /// </summary>
    internal class Resources
    {
        internal static Icon icon
        {
            get
            {
                using (Bitmap bitmap = new Bitmap(32, 32))
                {
                    return Icon.FromHandle(bitmap.GetHicon());
                }
            }
        }
    }
}
