/*
 * Streams batches of points to an E57 file through native functions in a DLL. setOutputFile keeps
 * the file's name and point count and closes the managed stream so the native side can open that
 * path itself. The first writePoints call that has points opens the native writer, passing the
 * first point's coordinates. Each later batch is packed into flat arrays for writeData, and close
 * ends the native writer.
 */
using ArenaCommon.api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ArenaCommon.file
{
    public class E57Writer : WriterInterface
    {
        [DllImport("e57Java_x64.dll")]
        public static extern void openWriter(string filename, long numPoints, double x, double y, double z);
        [DllImport("e57Java_x64.dll")]
        public static extern void writeData(int numPoints, double[] coordinates, byte[] colours);
        [DllImport("e57Java_x64.dll")]
        public static extern void closeWriter();

        private string fileName;
        private long numPoints;
        private bool first = true;

        public void setOutputFile(FileStream file, long pointCount)
        {
            // Resetting the flag lets the same instance start a new output file.
            first = true;

            this.numPoints = pointCount;
            this.fileName = file.Name;
            file.Close();
        }

        public void writePoints(List<KPoint> points)
        {
            // An empty batch arriving before any data leaves the native writer unopened.
            if (first && points.Count > 0)
            {
                first = false;
                openWriter(this.fileName, this.numPoints, points[0].x, points[0].y, points[0].z);
            }

            if (!first)
            {
                // Point i's x, y and z sit at index 3*i, and its r, g, b and intensity at 4*i; two
                // points give 6 doubles and 8 bytes.
                double[] coordinates = new double[points.Count * 3];
                byte[] colours = new byte[points.Count * 4];

                int cCount = 0, pCount = 0;
                foreach (KPoint point in points)
                {
                    coordinates[cCount] = point.x;
                    coordinates[cCount + 1] = point.y;
                    coordinates[cCount + 2] = point.z;
                    cCount += 3;

                    colours[pCount] = point.r;
                    colours[pCount + 1] = point.g;
                    colours[pCount + 2] = point.b;
                    colours[pCount + 3] = point.intensity;
                    pCount += 4;
                }

                writeData(points.Count, coordinates, colours);
            }
        }

        public void close()
        {
            closeWriter();
        }
    }
}
