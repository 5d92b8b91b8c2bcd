/*
 * Sends the currently selected points from XStreamEngine to the native Pointfuse.dll and has it
 * write a model file. pointfuse picks an unused numbered file name, then calls initPointFuse with
 * a cache file, streams the points in chunks through addPoints, and finally calls processPoints;
 * that is the order the method uses. Both setupDLLFolder and writeSelectedData point the Windows
 * DLL search path at lib/pointfuse beside the executing assembly, so Pointfuse.dll and its
 * dependencies can be found.
 */
using System.IO;
using System.Runtime.InteropServices;
using ArenaCommon.sdk;

namespace ArenaCommon.plugin
{
    public class Pointfuse
    {
        /// <summary>
        /// This sets a single extra search directory and replaces any previous one. It only affects
        /// libraries loaded afterward, and Pointfuse.dll is loaded on the first call to one of its
        /// imports.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool SetDllDirectory(string lpPathName);

        [DllImport("Pointfuse.dll")]
        public static extern void abortProcessing();

        [DllImport("Pointfuse.dll")]
        public static extern bool hasValidLicense();

        [DllImport("Pointfuse.dll")]
        public static extern void initPointFuse(string cache_file);

        [DllImport("Pointfuse.dll")]
        public static extern void addPoints(double[] vertexData, byte[] colourData, int pointCount);

        [DllImport("Pointfuse.dll")]
        public static extern void processPoints(string output_filename, string cache_directory, double resolution);

        public static bool setupDLLFolder()
        {
            //Setup the path to find pointfuse.dll and its dependencies
            string ex = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The result reports whether the folder exists, not the return value of
            // SetDllDirectory.
            SetDllDirectory(ex + "/lib/pointfuse");

            return Directory.Exists(ex + "/lib/pointfuse");
        }

        void writeSelectedData(bool rgb)
        {
            //These dlls need to be in the paths
            SetDllDirectory(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "/lib/pointfuse");

            // Each chunk holds up to one million points. That is 3 doubles per point (24 MB), 5
            // input bytes per point and 4 output bytes per point.
            int bufferRows = 1000000;

            double[] points = new double[bufferRows * 3];
            byte[] bColor = new byte[bufferRows * 5];
            byte[] bGray = new byte[bufferRows * 4];

            long pointCount = XStreamEngine.getSelectedPointsCount(false);
            int currCount = bufferRows;

            for (long currRow = 0; currRow < pointCount; currRow += bufferRows)
            {
                // The last chunk is trimmed. For example, 2,500,000 points give chunks starting at
                // 0, 1,000,000 and 2,000,000 with counts 1M, 1M and 500,000. The arrays keep their
                // full size, and only currCount is passed on.
                if (currRow + currCount > pointCount)
                    currCount = (int)(pointCount - currRow);

                XStreamEngine.getSelectedPoints(points, bColor, currRow, currCount);

                for (int i = 0; i < currCount; i++)
                {
                    // In RGB mode, bytes 0–2 of each 5-byte record are copied; otherwise byte 3 is
                    // copied into all three channels. The fourth output byte is never written, so
                    // it stays 0 from the allocation.
                    if (rgb)
                    {
                        bGray[i * 4] = bColor[i * 5];
                        bGray[i * 4 + 1] = bColor[i * 5 + 1];
                        bGray[i * 4 + 2] = bColor[i * 5 + 2];
                    }
                    else
                    {
                        bGray[i * 4] = bColor[i * 5 + 3];
                        bGray[i * 4 + 1] = bColor[i * 5 + 3];
                        bGray[i * 4 + 2] = bColor[i * 5 + 3];
                    }
                }

                addPoints(points, bGray, currCount);
            }
        }

        /// <summary>
        /// type 1 produces .obj, type 2 produces .dxf, and any other value produces .fbx. If
        /// pointfuse_0 with that extension exists, the loop tries _1, _2 and so on until a name is
        /// free.
        /// </summary>
        public string pointfuse(string outputFolder, double resolution, int type, bool colour)
        {
            string fileBase = "/pointfuse";
            int counter = 0;

            string fileName = fileBase + "_" + counter + ".fbx";
            if (type == 1) fileName = fileBase + "_" + counter + ".obj";
            if (type == 2) fileName = fileBase + "_" + counter + ".dxf";
            while (File.Exists(outputFolder + fileName))
            {
                counter++;
                fileName = fileBase + "_" + counter + ".fbx";
                if (type == 1) fileName = fileBase + "_" + counter + ".obj";
                if (type == 2) fileName = fileBase + "_" + counter + ".dxf";
            }

            // The cache file and the cache directory both live in outputFolder.
            initPointFuse(outputFolder + "/pointfuse.pfc");
            writeSelectedData(colour);
            processPoints(outputFolder + fileName, outputFolder, resolution);

            // Returns the full path of the file name chosen above.
            return outputFolder + fileName;
        }
    }
}
