using ArenaCommon.api;
using System.Collections.Generic;
using System.IO;

namespace ArenaCommon.file
{
    /// <summary>
    /// A point file writer: the output file and the expected point count first, then the points
    /// in batches, then close.
    /// </summary>
    public interface WriterInterface
    {
        void setOutputFile(FileStream file, long pointCount);

        void writePoints(List<KPoint> points);

        void close();
    }
}
