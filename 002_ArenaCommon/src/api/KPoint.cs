using System;
using System.Linq;
using System.Text;

namespace ArenaCommon.api
{
    /**
     * This class represents all data of a single point
     */
    public class KPoint
    {
        private static readonly object lockObject = new object();

        public double x, y, z;
        public byte r, g, b, intensity;
        public byte classification;
        public int index;

        private int restoredNumber;

        public KPoint() { }
        public KPoint(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        /**
         * Returns the euclidean distance between two points
         */
        static public double getDistance(KPoint source, KPoint point)
        {
            return Math.Sqrt(getDistanceRaw(source, point));
        }
        /**
         * Returns the euclidean distance without calculating the squared root of it
         */
        static public double getDistanceRaw(KPoint source, KPoint point)
        {
            // This is the squared distance, which is cheaper when only comparing. (0,0,0) to
            // (3,4,0) gives 25, and getDistance gives 5.
            return (source.x - point.x) * (source.x - point.x) + (source.y - point.y) * (source.y - point.y) + (source.z - point.z) * (source.z - point.z);
        }
        /**
         * Returns a string where the data of the point has been appended together, sepparated by blankspaces
         */
        override public string ToString()
        {
            return this.x + " " + this.y + " " + this.z + " " + (this.r & 0xff) + " " + (this.g & 0xff) + " " + (this.b & 0xff) + " " + (this.intensity & 0xff);
        }
        /**
         * Writes the point into a byte array in a specific order and data type (mainly used for writing the file)
         */
        public void toByteArray(byte[] array, int offset,
            double minx, double miny, double minz, double multiplier)
        {
            // The record is 17 bytes from offset: three int32 values at 0, 4 and 8 in machine byte
            // order, then r, g, b, intensity and classification at 12 to 16. Each coordinate is
            // stored as its distance from the minimum, scaled and truncated toward zero. For
            // example, x 10.2567, minx 10 and multiplier 1000 give 256, which reads back as
            // 10.256. Scaled values must fit an int.
            Array.Copy(BitConverter.GetBytes((int)((this.x - minx) * multiplier)), 0, array, offset + 0, 4);
            Array.Copy(BitConverter.GetBytes((int)((this.y - miny) * multiplier)), 0, array, offset + 4, 4);
            Array.Copy(BitConverter.GetBytes((int)((this.z - minz) * multiplier)), 0, array, offset + 8, 4);

            array[offset + 12] = r;
            array[offset + 13] = g;
            array[offset + 14] = b;
            array[offset + 15] = intensity;
            array[offset + 16] = classification;
        }
        /**
         * Reads the point from a byte array in a specific order and data type (mainly used for reading files)
         */
        public void fromByteArray(byte[] dat, int offset,
            double minx, double miny, double minz, double multiplier)
        {
            // This needs the same minimums and multiplier that were used when writing.
            this.x = (BitConverter.ToInt32(dat, offset + 0) / multiplier) + minx;
            this.y = (BitConverter.ToInt32(dat, offset + 4) / multiplier) + miny;
            this.z = (BitConverter.ToInt32(dat, offset + 8) / multiplier) + minz;

            r = dat[offset + 12];
            g = dat[offset + 13];
            b = dat[offset + 14];
            intensity = dat[offset + 15];
            classification = dat[offset + 16];
        }
    }
}
