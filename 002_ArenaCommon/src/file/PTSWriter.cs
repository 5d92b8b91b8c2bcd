/*
 * Writes a PTS text file: the first line holds the point count given to setOutputFile, then each
 * point becomes one line of "x y z intensity r g b", and close shuts the writer and the file.
 */
using ArenaCommon.api;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ArenaCommon.file
{
    public class PTSWriter : WriterInterface
    {
        private StreamWriter sw;
        private FileStream fileStream;

        public void setOutputFile(FileStream file, long pointCount)
        {
            fileStream = file;
            sw = new StreamWriter(file);
            sw.BaseStream.Seek(0, SeekOrigin.Begin);
            // The count comes from the caller, not from the points written, so it is right only if
            // writePoints later writes exactly that many lines.
            sw.WriteLine("" + pointCount);
        }

        public void writePoints(List<KPoint> points)
        {
            foreach (KPoint point in points)
            {
                // The 8-bit intensity is mapped to 16*i - 2048. For example, 0 gives -2048 and 255
                // gives 2032. Coordinates always take a decimal point, whatever the culture.
                sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6}", point.x, point.y, point.z, (point.intensity & 0xFF) * 16 - 2048, point.r & 0xFF, point.g & 0xFF, point.b & 0xFF));
            }
        }

        public void close()
        {
            sw.Close();
            fileStream.Close();
        }

    }
}
