/*
 * Checks the shared code's rules against fixed numbers. A point is packed into a record relative
 * to a minimum and a scale and read back. KD headers are built by hand and read back, with their
 * layout following the version number in them. Plane shader flags are then set per view.
 */
using System;
using System.IO;
using ArenaCommon.api;
using ArenaCommon.file;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// The first commit's own rules: the point record, the KD header and the plane shader's
    /// per-view flags.
    /// </summary>
    public class CommonRulesTests
    {
        [Fact]
        public void KPointRecordIs17BytesScaledFromTheMinimumAndDistancesAreEuclidean()
        {
            KPoint point = new KPoint(10.2567, 20.5, 30.75) { r = 1, g = 2, b = 3, intensity = 4, classification = 5 };
            byte[] record = new byte[20];
            // Packed at offset 3 with minimum (10, 20, 30) and scale 1000, x becomes (10.2567 −
            // 10) × 1000 = 256.7 and is stored as 256, so the fraction is cut, not rounded. The
            // 20-byte buffer holds the 3 untouched leading bytes plus exactly 17.
            point.toByteArray(record, 3, 10, 20, 30, 1000);

            KPoint back = new KPoint();
            back.fromByteArray(record, 3, 10, 20, 30, 1000);

            Assert.Equal(256, BitConverter.ToInt32(record, 3));
            // Unpacking gives 10 + 256 / 1000 = 10.256, so the 0.0007 cut off in packing is lost;
            // y and z were exact multiples of 1/1000 and come back whole.
            Assert.Equal(10.256, back.x, 9);
            Assert.Equal(20.5, back.y, 9);
            Assert.Equal(30.75, back.z, 9);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, new[] { back.r, back.g, back.b, back.intensity, back.classification });
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { record[0], record[1], record[2] });

            // getDistanceRaw gives the squared length of the 3-4-5 triangle's long side, and
            // getDistance gives its square root.
            Assert.Equal(25, KPoint.getDistanceRaw(new KPoint(0, 0, 0), new KPoint(3, 4, 0)));
            Assert.Equal(5, KPoint.getDistance(new KPoint(0, 0, 0), new KPoint(3, 4, 0)));
        }

        /// <summary>
        /// Writes three ints (the third is 7), an optional fourth int and the point count as a
        /// long. Then it optionally writes six bounds doubles and the longs 1 to 7. The stream is
        /// handed over at its end, without rewinding.
        /// </summary>
        private static KDFileHeader readHeader(int version, bool extraInt, bool bounds)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(1);
            writer.Write(version);
            writer.Write(7);
            if (extraInt)
            {
                writer.Write(99);
            }
            writer.Write(123456789012L);
            if (bounds)
            {
                foreach (double value in new double[] { -1, -2, -3, 4, 5, 6 })
                {
                    writer.Write(value);
                }
                for (int i = 1; i <= 7; i++)
                {
                    writer.Write((long)i);
                }
            }

            KDFileHeader header = new KDFileHeader();
            header.readHeader(stream);
            return header;
        }

        [Fact]
        public void KDHeaderLengthAndFieldsFollowTheVersion()
        {
            KDFileHeader v17 = readHeader(17, false, true);
            Assert.Equal(KDFileHeader.HEADER_BYTE_LENGTH_016, v17.HEADER_BYTE_LENGTH);
            Assert.Equal(123456789012L, v17.POINT_COUNT);
            Assert.Equal(new double[] { -1, -2, -3, 4, 5, 6 }, new[] { v17.MIN_X, v17.MIN_Y, v17.MIN_Z, v17.MAX_X, v17.MAX_Y, v17.MAX_Z });
            // RESERVED_3 and RESERVED_7 read back the third and seventh of the longs 1 to 7.
            Assert.Equal(3, v17.RESERVED_3);
            Assert.Equal(7, v17.RESERVED_7);

            KDFileHeader v12 = readHeader(12, false, false);
            Assert.Equal(KDFileHeader.HEADER_BYTE_LENGTH_010, v12.HEADER_BYTE_LENGTH);
            Assert.Equal(123456789012L, v12.POINT_COUNT);
            // Version 12 has no bounds block here, so MAX_X keeps its default of 0.
            Assert.Equal(0, v12.MAX_X);

            KDFileHeader v5 = readHeader(5, true, false);
            Assert.Equal(KDFileHeader.HEADER_BYTE_LENGTH_05, v5.HEADER_BYTE_LENGTH);
            // In version 5 the extra int 99 is consumed before the count, and the 7 written third
            // is read as the node count.
            Assert.Equal(7, v5.NODE_COUNT);
            Assert.Equal(123456789012L, v5.POINT_COUNT);
        }

        [Fact]
        public void PlaneShaderFlagsArePerViewAndEnableAllTouchesOnlyListedViews()
        {
            PlaneShader shader = new PlaneShader();
            shader.setEnabled("top", true);
            shader.setEnabled("front", false);

            Assert.True(shader.isEnabled("top"));
            Assert.False(shader.isEnabled("front"));
            Assert.False(shader.isEnabled("unknown"));

            // enableAll changes only views already in the list, so the unknown view stays off and
            // the list still has two entries.
            shader.enableAll(true);
            Assert.True(shader.isEnabled("front"));
            Assert.False(shader.isEnabled("unknown"));
            Assert.Equal(2, shader.getEnableList().Count);
        }
    }
}
