/*
 * Writes a LAS 1.2 file with point data format 2. setOutputFile resets the count and bounds and
 * moves the stream to byte 227, the header size, so the point records are written first. Each
 * writePoints call appends 26-byte records whose coordinates are integers scaled by 10000 relative
 * to the first point, and it widens the bounds as it goes. close then returns to byte 0, writes
 * the header with the final count, scale, offset and bounds, and closes the writer and file, so
 * calls must come in that order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ArenaCommon.api;

namespace ArenaCommon.file
{
    public class LASWriter : WriterInterface
    {
        /// <summary>
        /// Coordinates are stored as int(value * 10000), giving 0.0001 resolution and a reach of
        /// about ±214748 units from the offset.
        /// </summary>
        private double scale = 10000F;
        private double[] offset = new double[3];
        private double[] bounds = new double[6];
        private FileStream outputFile;
        private int counter = 0;
        private BinaryWriter bw;

        public void close()
        {
            writeHeader();

            bw.Close();
            outputFile.Close();
        }

        //Set the output file and write the header bytes
        public void setOutputFile(FileStream file, long pointCount)
        {
            outputFile = file;
            counter = 0;
            // Minimums start at MaxValue and maximums at MinValue so the first point replaces
            // them; if no points are written, these sentinel values go into the header.
            bounds[0] = double.MaxValue;
            bounds[1] = double.MaxValue;
            bounds[2] = double.MaxValue;
            bounds[3] = double.MinValue;
            bounds[4] = double.MinValue;
            bounds[5] = double.MinValue;
            outputFile.Position = 227;
            bw = new BinaryWriter(outputFile);
        }

        //write the points
        public void writePoints(List<KPoint> points)
        {
            
            foreach (KPoint point in points)
            {
                // The first point becomes the offset, so it is stored as (0,0,0). For example,
                // with an offset x of 100.5, a point at 100.61234 is written as int(0.11234 *
                // 10000) = 1123, read back as 100.5 + 1123 * 0.0001 = 100.6123.
                if (counter == 0)
                {
                    offset[0] = point.x;
                    offset[1] = point.y;
                    offset[2] = point.z;
                }
                bw.Write((int)((point.x - offset[0]) * scale));
                bw.Write((int)((point.y - offset[1]) * scale));
                bw.Write((int)((point.z - offset[2]) * scale));
                // Only the low 8 bits are kept, so an intensity of 300 is written as 44; red,
                // green and blue below are also cut to 0 to 255 inside 16-bit fields.
                bw.Write((short)(point.intensity & 0xFF)); //intensity
                bw.Write((Byte)0);//return number
                bw.Write(point.classification); //classification
                bw.Write((Byte)0);//scan angle rank
                bw.Write((Byte)0);//user data
                bw.Write((short)0);//point source ID
                bw.Write((short)(point.r & 0xFF));//red
                bw.Write((short)(point.g & 0xFF));//green
                bw.Write((short)(point.b & 0xFF));//bule
                bounds[0] = Math.Min(bounds[0], point.x);
                bounds[1] = Math.Min(bounds[1], point.y);
                bounds[2] = Math.Min(bounds[2], point.z);
                bounds[3] = Math.Max(bounds[3], point.x);
                bounds[4] = Math.Max(bounds[4], point.y);
                bounds[5] = Math.Max(bounds[5], point.z);
                counter++;
            }
        }

        private void writeHeader()
        {
            // Rewinds over the 227 bytes left free by setOutputFile; the fields below add up to
            // exactly that size.
            outputFile.Position = 0;
            //Write File ID
            String ID = "LASF";
            bw.Write((Byte)ID.ToCharArray()[0]);
            bw.Write((Byte)ID.ToCharArray()[1]);
            bw.Write((Byte)ID.ToCharArray()[2]);
            bw.Write((Byte)ID.ToCharArray()[3]);

            short sourceID = 0;
            bw.Write(sourceID);

            short globalEncoding = 0;
            bw.Write(globalEncoding);

            int guidData1 = 0;
            bw.Write(guidData1);

            short guidData2 = 0;
            bw.Write(guidData2);

            short guidData3 = 0;
            bw.Write(guidData3);

            long guidData4 = 0;
            bw.Write(guidData4);

            Byte versionMajor = 1;
            bw.Write(versionMajor);

            Byte versionMinor = 2;
            bw.Write(versionMinor);

            //Write system identifier
            bw.Write((Byte)'S');
            bw.Write((Byte)'u');
            bw.Write((Byte)'r');
            bw.Write((Byte)'v');
            bw.Write((Byte)'e');
            bw.Write((Byte)'y');
            // Fills the 32-byte system identifier field: 6 letters, then 26 bytes skipped.
            outputFile.Position += 26; 

            //Write generation software
            bw.Write((Byte)'A');
            bw.Write((Byte)'r');
            bw.Write((Byte)'e');
            bw.Write((Byte)'n');
            bw.Write((Byte)'a');
            bw.Write((Byte)'4');
            bw.Write((Byte)'D');
            // Fills the 32-byte generating software field: 7 letters, then 25 bytes skipped.
            outputFile.Position += 25;

            // The creation day of the year comes first, then the year.
            short dayOfYear = (short)DateTime.Today.DayOfYear;
            bw.Write(dayOfYear);

            short year = (short)DateTime.Today.Year;
            bw.Write(year);

            short size = 227;
            bw.Write(size);

            int offsetToPointData = 227;
            bw.Write(offsetToPointData);

            int variableLengthRecords = 0;
            bw.Write(variableLengthRecords);

            Byte pointDataFormat = 2;
            bw.Write(pointDataFormat);

            // 12 bytes of coordinates, 2 of intensity, 4 single bytes, 2 of source ID and 6 of
            // colour, matching each record from writePoints.
            short pointsLength = 26;
            bw.Write(pointsLength);

            // The count of points actually written, stored as a 4-byte integer.
            bw.Write(counter);

            // 20 zero bytes in place of the points-by-return counts.
            byte[] unused = new byte[20];
            bw.Write(unused);

            bw.Write(1.0 / (scale));
            bw.Write(1.0 / (scale));
            bw.Write(1.0 / (scale));

            bw.Write(offset[0]);
            bw.Write(offset[1]);
            bw.Write(offset[2]);

            // Max and min of each axis in turn: max x, min x, max y, min y, max z, min z.
            bw.Write(bounds[3]);
            bw.Write(bounds[0]);
            bw.Write(bounds[4]);
            bw.Write(bounds[1]);
            bw.Write(bounds[5]);
            bw.Write(bounds[2]);
        }
    }
}
