/*
 * Pairs a display name with a color, and builds a new brush from that color on every read.
 */
using System.Windows.Media;

namespace OpenSourceControls
{
    public class ColorViewModel
    {
        public Color Color { get; set; }
        public Brush Brush
        {
            get { return new SolidColorBrush(Color); }
        }
        public string Name { get; set; }
    }
}
