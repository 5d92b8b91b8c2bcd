/*
 * Keeps the settings of a plane shader: a direction and centre vector, distance, blend, offset,
 * repeat count, hue and three colours. The colours can be set directly or picked by the user
 * through one ColorDialog each. reset puts every setting back to the same values the field
 * initialisers use. A dictionary keyed by view ID records whether the shader is on in each view,
 * and the methods that touch it lock on it.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System;
using System.Linq;

namespace ArenaCommon.api
{
    public class PlaneShader
    {
        private double[] direction = { 0, 0, 1 };
        private double[] center = { 0, 0, 0 };
        private double[] eye = { 0, 0, 0 };
        private double distance = 10;
        private double blend = 50;
        private double offset = 0;
        private int repeat = 0;
        private int hue = 0;

        private Color color1 = Color.FromArgb(255, 255, 000, 0);
        private Color color2 = Color.FromArgb(255, 0, 255, 0);
        private Color color3 = Color.FromArgb(255, 0, 0, 255);

        /// <summary>
        /// Each colour has its own dialog, so each keeps its own last selection between calls.
        /// </summary>
        private ColorDialog dialog1 = new ColorDialog();
        private ColorDialog dialog2 = new ColorDialog();
        private ColorDialog dialog3 = new ColorDialog();

        public override String ToString()
        {
            // Blend, offset, hue and eye are not included in this text.
            return "Center: " + center[0] + " " + center[1] + " " + center[2]
                + "\nDirection: " + direction[0] + " " + direction[1] + " " + direction[2]
                + "\nColor_1: " + color1.R + " " + color1.G + " " + color1.B
                + "\nColor_2: " + color2.R + " " + color2.G + " " + color2.B
                + "\nColor_3: " + color3.R + " " + color3.G + " " + color3.B
                + "\nDistance: " + distance
                + "\nRepeat: " + repeat;
        }

        public void reset()
        {
            // New arrays are made here, so arrays taken earlier from Direction or Center no longer
            // follow the shader after a reset.
            direction = new double[] { 0,0,1};
            center = new double[3];
            eye = new double[3];
            distance = 10;
            offset = 0;
            blend = 50;
            repeat = 0;
            hue = 0;
            color1 = Color.FromArgb(255, 255, 000, 0);
            color2 = Color.FromArgb(255, 0, 255, 0);
            color3 = Color.FromArgb(255, 0, 0, 255);
        }

        //The xyz direction of the plane shader goes from -1 to +1, defaulting positive up
        public double[] Direction
        {
            get
            {
                return direction;
            }
            set
            {
                // Copies the three values into the existing array instead of keeping value, so
                // value needs at least three entries and later edits to it do not reach the
                // shader; the getter returns the live array, so writes into that do.
                direction[0] = value[0];
                direction[1] = value[1];
                direction[2] = value[2];
            }
        }

        //The xyz center of the plane shader, assume double (due to rhino model movement)
        public double[] Center
        {
            get
            {
                return center;
            }
            set
            {
                // Same copy-in rule as Direction: three entries are read and the stored array
                // stays the same object.
                center[0] = value[0];
                center[1] = value[1];
                center[2] = value[2];
            }
        }

        //The distance the plane is from the center
        public double Distance
        {
            get
            {
                return distance;
            }
            set
            {
                distance = value;
            }
        }

        //The percentage from 0 to 100 where you want the planeshader to smoothly blend
        public double Blend
        {
            get
            {
                return blend;
            }
            set
            {
                blend = value;
            }
        }

        public double Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }

        public int Hue
        {
            get
            {
                return hue;
            }
            set
            {
                hue = value;
            }
        }

        public int Repeat
        {
            get
            {
                return repeat;
            }
            set
            {
                repeat = value;
            }
        }

        //The top color of the plane, default red
        public Color Color_1
        {
            get
            {
                return color1;
            }
            set
            {
                color1 = value;
            }
        }

        //The middle color of the plane shader, for the rainbow default this is green
        public Color Color_2
        {
            get
            {
                return color2;
            }
            set
            {
                color2 = value;
            }
        }

        //The final end or bottom color of the plane shader
        public Color Color_3
        {
            get
            {
                return color3;
            }
            set
            {
                color3 = value;
            }
        }

        public void setColour1()
        {
            // The colour only changes when the user confirms with OK; Cancel keeps the previous
            // colour.
            if (dialog1.ShowDialog() == DialogResult.OK)
            {
                color1 = dialog1.Color;
            }
        }
        public void setColour2()
        {
            if (dialog2.ShowDialog() == DialogResult.OK)
            {
                color2 = dialog2.Color;
            }
        }
        public void setColour3()
        {
            if (dialog3.ShowDialog() == DialogResult.OK)
            {
                color3 = dialog3.Color;
            }
        }

        private Dictionary<string, bool> enableList = new Dictionary<string, bool>();
        public void setEnabled(string viewID, bool enabled)
        {
            lock (enableList)
            {
                // Adds a new view ID or overwrites the flag of a known one, so calling twice with
                // the same ID leaves one entry holding the latest value.
                if (enableList.ContainsKey(viewID))
                {
                    enableList[viewID] = enabled;
                }
                else
                {
                    enableList.Add(viewID, enabled);
                }
            }
        }

        public bool isEnabled(string viewID)
        {
            lock (enableList)
            {
                bool enabled = false;
                // TryGetValue sets enabled to false when the ID is missing, so a view that was
                // never set counts as disabled.
                enableList.TryGetValue(viewID, out enabled);
                return enabled;
            }
        }

        public void enableAll(bool enabled)
        {
            lock (enableList)
            {
                // Works on a snapshot from ToList, because changing the dictionary while
                // enumerating it directly can invalidate the enumerator. Only views already in the
                // list are changed; views never added stay absent and so read as disabled.
                foreach (var pair in enableList.ToList())
                {
                    enableList[pair.Key] = enabled;
                }
            }
        }

        public System.Collections.Generic.Dictionary<string, bool> getEnableList()
        {
            // Returns the same dictionary the other methods lock on, not a copy.
            return enableList;
        }
    }
}
