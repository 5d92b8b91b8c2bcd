/*
 * Holds the state of one slice for the panel, the display and the document archive. It only stores
 * values and checks none of them. Origin and normal are kept as the arrays passed in and returned
 * as those same arrays. A new slice sits at the world origin facing +Z, is one unit thick, moves
 * one unit per curve step and is coloured opaque red. setTwoPoint changes the two-point flags
 * together, and setTwoPointConfigured changes only the second.
 */
using System;
using System.Drawing;

namespace ArenaCommon.api
{
    /// <summary>
    /// A slice plane through the point clouds: made in one viewport, placed by its origin and
    /// normal, and as thick as its width.
    /// </summary>
    public class Slice
    {
        private String name = "Slice";
        private String viewName = "";
        /// <summary>
        /// Id of the viewport the slice belongs to. The Rhino manager finds the viewport by this id
        /// and does nothing when no view matches.
        /// </summary>
        private Guid viewID;
        private double[] origin = { 0, 0, 0 };
        private double[] normal = { 0, 0, 1 };
        private double width = 1;
        /// <summary>
        /// Arc length moved along the curve on each sliceFollowCurve call.
        /// </summary>
        private double step = 1;
        private Color colour = Color.FromArgb(255, 255, 0, 0);
        private Boolean enabled = true;
        private Boolean locked = false;
        /// <summary>
        /// Not written by saveSettings, so it is false after a document is loaded.
        /// </summary>
        private Boolean dragging = false;
        private Boolean colourPoints = false;
        private Boolean applyToClipping = false;
        private Boolean applyToPerspectiveView = false;
        private Boolean attachConstructionPlane = false;
        private Boolean curveSlice = false;
        /// <summary>
        /// The curve that sliceFollowCurve follows when curveSlice is set.
        /// </summary>
        private Guid curveID;
        private Boolean twoPoint = false;
        private Boolean twoPointConfigured = false;

        public String getName()
        {
            return name;
        }

        public String getView()
        {
            return viewName;
        }

        public Guid getViewID()
        {
            return viewID;
        }

        public double[] getOrigin()
        {
            // Returns the stored array, so changes to its contents move the slice without a call
            // to setOrigin.
            return origin;
        }

        public double[] getNormal()
        {
            return normal;
        }

        public double getWidth()
        {
            return width;
        }

        public double getStep()
        {
            return step;
        }

        public Color getColour()
        {
            return colour;
        }

        public Boolean isEnabled()
        {
            return enabled;
        }

        public Boolean getLock()
        {
            return locked;
        }

        public Boolean isDragging()
        {
            return dragging;
        }

        public Boolean getColourPoints()
        {
            return colourPoints;
        }

        public Boolean getApplyToClipping()
        {
            return applyToClipping;
        }

        public Boolean getApplyToPerspectiveView()
        {
            return applyToPerspectiveView;
        }

        public Boolean getAttachConstructionPlane()
        {
            return attachConstructionPlane;
        }

        public Boolean getCurveSlice()
        {
            return curveSlice;
        }

        public Guid getCurveID()
        {
            return curveID;
        }

        public Boolean isTwoPoint()
        {
            return twoPoint;
        }

        public Boolean isTwoPointConfigured()
        {
            return twoPointConfigured;
        }

        public void setName(String name)
        {
            this.name = name;
        }

        public void setView(String view)
        {
            viewName = view;
        }

        public void setViewID(Guid id)
        {
            viewID = id;
        }

        public void setOrigin(double[] origin)
        {
            // The array is kept, not copied, so the caller's later writes to it show up in the
            // slice.
            this.origin = origin;
        }

        public void setNormal(double[] normal)
        {
            this.normal = normal;
        }

        public void setWidth(double width)
        {
            this.width = width;
        }

        public void setStep(double step)
        {
            this.step = step;
        }

        public void setColour(Color colour)
        {
            this.colour = colour;
        }

        public void setEnabled(Boolean enabled)
        {
            this.enabled = enabled;
        }

        public void setLock(Boolean locked)
        {
            this.locked = locked;
        }

        public void setDragging(Boolean dragging)
        {
            this.dragging = dragging;
        }

        public void setColourPoints(Boolean colourPoints)
        {
            this.colourPoints = colourPoints;
        }

        public void setApplyToClipping(Boolean applyToClipping)
        {
            this.applyToClipping = applyToClipping;
        }

        public void setApplyToPerspectiveView(Boolean applyToPerspectiveView)
        {
            this.applyToPerspectiveView = applyToPerspectiveView;
        }

        public void setAttachConstructionPlane(Boolean attachConstructionPlane)
        {
            this.attachConstructionPlane = attachConstructionPlane;
        }

        public void setCurveSlice(Boolean curveSlice)
        {
            this.curveSlice = curveSlice;
        }

        public void setCurveID(Guid id)
        {
            curveID = id;
        }

        /// <summary>
        /// Marks the slice as placed by two picks; it is not used for clipping until the picks
        /// are done.
        /// </summary>
        public void setTwoPoint()
        {
            // Calling this on a configured slice turns configured back off.
            twoPoint = true;
            twoPointConfigured = false;
        }

        public void setTwoPointConfigured()
        {
            twoPointConfigured = true;
        }
    }
}
