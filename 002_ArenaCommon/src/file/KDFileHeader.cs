using System;

namespace ArenaCommon.file
{

    /// <summary>
    /// The file header contains everything that you need to know about a specific file in this format.
    /// It mainly contains version information, file byte offsets, the amount of points and node data,
    /// and scale, position and translation information.
    /// 
    /// NOTE: Only compatible with KD files
    /// </summary>
    public class KDFileHeader
    {

        /// <summary>
        /// In a KD file the first int is 1.
        /// </summary>
        public int RESERVED = 1; //should not be changed as it flags that this is a KD hence 1
        public int VERSION = 17;
        public int NODE_COUNT;
        public long POINT_COUNT;
        /// <summary>
        /// Default for version 16 and later. readHeader replaces it with 80 or 20 for older
        /// versions.
        /// </summary>
        public int HEADER_BYTE_LENGTH = 124; //The header info for some reason contains two flags, HEADER_BYTE_LENTH flags and NODE_DATA_OFFSET flags, the second really isn't important
                                             //as it's just the HEADER_BYTE_LENTH in the main file stream, so i'm going to leave the header byte length public, as you may want to change it
                                             //and append more data i.e. intensity
        public double MIN_X;
        public double MIN_Y;
        public double MIN_Z;
        public double MAX_X;
        public double MAX_Y;
        public double MAX_Z;
        public long RESERVED_1;
        public long RESERVED_2;
        public long RESERVED_3;
        public long RESERVED_4;
        public long RESERVED_5;
        public long RESERVED_6;
        public long RESERVED_7;

        public const int HEADER_BYTE_LENGTH_01 = 48;  //8 bytes = a double or long
        public const int HEADER_BYTE_LENGTH_02 = 72;
        public const int HEADER_BYTE_LENGTH_05 = 80;
        public const int HEADER_BYTE_LENGTH_010 = 20;
        public const int HEADER_BYTE_LENGTH_016 = 124;

        /// <summary>
        /// Reads the header from the start of the stream. The field order must match the file
        /// layout: the fourth int exists only before version 10, and the bounds and reserved longs
        /// exist only from version 16 on. Read errors are swallowed, so a failed read leaves the
        /// fields partly filled.
        /// </summary>
        public virtual void readHeader(System.IO.Stream stream)
        {
            //Read the first bytes
            try
            {
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);

                RESERVED = reader.ReadInt32();
                VERSION = reader.ReadInt32();
                NODE_COUNT = reader.ReadInt32();
                if (VERSION < 10)
                {
                    reader.ReadInt32();
                    HEADER_BYTE_LENGTH = HEADER_BYTE_LENGTH_05;
                }
                POINT_COUNT = reader.ReadInt64();

                // Versions 10 to 15 have the 20 byte header; older ones keep the 80 set above.
                if (VERSION >= 10 && VERSION < 16)
                {
                    HEADER_BYTE_LENGTH = HEADER_BYTE_LENGTH_010;
                }
            
                //The new header contains absoulte values to set the models bounding box false..
                if (VERSION >= 16)
                {
                    MIN_X = reader.ReadDouble();
                    MIN_Y = reader.ReadDouble();
                    MIN_Z = reader.ReadDouble();
                    MAX_X = reader.ReadDouble();
                    MAX_Y = reader.ReadDouble();
                    MAX_Z = reader.ReadDouble();
                    RESERVED_1 = reader.ReadInt64();
                    RESERVED_2 = reader.ReadInt64();
                    RESERVED_3 = reader.ReadInt64();
                    RESERVED_4 = reader.ReadInt64();
                    RESERVED_5 = reader.ReadInt64();
                    RESERVED_6 = reader.ReadInt64();
                    RESERVED_7 = reader.ReadInt64();
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        public override string ToString()
        {
            String desc = "";
            desc += "Version: " + RESERVED + " " + VERSION + "\n";
            desc += "Node Count: " + NODE_COUNT + "\n";
            desc += "Point Count: " + POINT_COUNT + "\n";
            return desc;
        }
    }
}
