/*
 * Holds the panel-side state of one point cloud that the engine already has loaded under an
 * integer id. The constructor copies the header bytes and the bounding box out of the engine, so
 * both describe the cloud as it was at creation. Each display setting keeps a local copy for the
 * panel and for saving with the document. setEnabled sends its own engine call, while the other
 * setters all resend the whole property set through updateProperties.
 */
using System;
using System.IO;
using ArenaCommon.file;
using ArenaCommon.sdk;

namespace ArenaCommon.api
{
    /// <summary>
    /// One point cloud loaded in the engine, with its header, extents and the display settings
    /// the panel edits. Every setter hands the new value to the engine at once.
    /// </summary>
    public class PointCloudObject
    {
        /// <summary>
        /// Key into the engine for every call this object makes.
        /// </summary>
        private int id;
        private String fileLocation;
        private KDFileHeader header = new KDFileHeader();
        /// <summary>
        /// Filled in place by the engine in the constructor.
        /// </summary>
        private double[] extents = new double[6];
        private Boolean enabled = true;
        /// <summary>
        /// Held as a float but sent to the engine as an int.
        /// </summary>
        private float quality = 100;
        private int pointSize = 1;
        private int colourMode = 1;
        private Boolean smoothing = false;
        private float smoothingRatio = 0.5f;
        private float brightness = 0.5f;
        private float contrast = 0.5f;
        private float opacity = 1;

        /// <summary>
        /// Reads the header and the bounding box of the cloud the engine loaded under this id.
        /// </summary>
        public PointCloudObject(int id, String fileLocation)
        {
            this.id = id;
            this.fileLocation = fileLocation;

            // The buffer size comes from the header format constant; the engine fills the buffer
            // before it is parsed.
            byte[] headerBytes = new byte[KDFileHeader.HEADER_BYTE_LENGTH_016];
            XStreamEngine.getHeader(id, headerBytes);
            header.readHeader(new MemoryStream(headerBytes));

            XStreamEngine.getBoundingBox(id, extents);
        }

        public int getID()
        {
            return id;
        }

        public String getFileLocation()
        {
            return fileLocation;
        }

        public String getName()
        {
            // Only the file name, without folder or extension, so "scans/site.pts" gives "site".
            return Path.GetFileNameWithoutExtension(fileLocation);
        }

        public KDFileHeader getHeader()
        {
            return header;
        }

        /// <summary>
        /// Min x, y, z followed by max x, y, z.
        /// </summary>
        public double[] getExtents()
        {
            // Returns the stored array itself, so writing into it changes this object's extents.
            return extents;
        }

        public long getPointCount()
        {
            // Taken from the parsed header, not counted from the points.
            return header.POINT_COUNT;
        }

        public Boolean isEnabled()
        {
            return enabled;
        }

        public float getQuality()
        {
            return quality;
        }

        public int getPointSize()
        {
            return pointSize;
        }

        public int getColourMode()
        {
            return colourMode;
        }

        public Boolean getSmoothing()
        {
            return smoothing;
        }

        public float getSmoothingRatio()
        {
            return smoothingRatio;
        }

        public float getBrightness()
        {
            return brightness;
        }

        public float getContrast()
        {
            return contrast;
        }

        public float getOpacity()
        {
            return opacity;
        }

        public void setEnabled(Boolean enabled)
        {
            this.enabled = enabled;
            // Enabling uses its own engine call and does not resend the other properties.
            XStreamEngine.setEnabled(id, enabled);
        }

        public void setQuality(float quality)
        {
            this.quality = quality;
            updateProperties();
        }

        public void setPointSize(int pointSize)
        {
            this.pointSize = pointSize;
            updateProperties();
        }

        public void setColourMode(int colourMode)
        {
            this.colourMode = colourMode;
            updateProperties();
        }

        public void setSmoothing(Boolean smoothing)
        {
            this.smoothing = smoothing;
            updateProperties();
        }

        public void setSmoothingRatio(float smoothingRatio)
        {
            this.smoothingRatio = smoothingRatio;
            updateProperties();
        }

        public void setBrightness(float brightness)
        {
            this.brightness = brightness;
            updateProperties();
        }

        public void setContrast(float contrast)
        {
            this.contrast = contrast;
            updateProperties();
        }

        public void setOpacity(float opacity)
        {
            this.opacity = opacity;
            updateProperties();
        }

        // The cloud keeps its own colours, so the tint is plain white.
        private void updateProperties()
        {
            // Every property goes in one call, so changing any one of them resends the current
            // values of the rest. The cast truncates quality, so 99.7 is sent as 99.
            XStreamEngine.setPointCloudProperties(id, (int)quality, pointSize, smoothingRatio, colourMode, smoothing, 1, 1, 1, brightness, contrast, opacity);
        }
    }
}
