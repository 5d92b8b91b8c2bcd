using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Expando;
using ArenaCommon.api;
using ArenaCommon.plugin;
using ArenaCommon.sdk;
using Rhino;
using Rhino.Geometry;

namespace ArenaRhino
{
    /// <summary>
    /// ComVisible exposes the public methods to COM callers, such as a script host.
    /// </summary>
    [ComVisible(true)]
    public class ArenaScript
    {
        /// <summary>
        /// Every method delegates to this manager; it is set once in the constructor and not
        /// reassigned.
        /// </summary>
        PluginManagerInterface manager;

        public ArenaScript(PluginManagerInterface manager)
        {
            this.manager = manager;
        }

        public void SetPointCloudsVisible(bool visible)
        {
            manager.setPointCloudsVisible(visible);
        }

        /// <summary>
        /// Colour components go to Color.FromArgb, which throws for values outside 0–255. When
        /// addSlice returns null, nothing else happens. The properties are set first, then the UI
        /// is refreshed, and only then is the slice selected and the view redrawn.
        /// </summary>
        public void AddSlice(int red, int green, int blue, double step, double width, bool colourPoints, bool clipping, bool locked)
        {
            Slice slice = manager.addSlice(false);
            if (slice != null)
            {
                slice.setColour(Color.FromArgb(red, green, blue));
                slice.setStep(step);
                slice.setWidth(width);
                slice.setColourPoints(colourPoints);
                slice.setApplyToClipping(clipping);
                slice.setLock(locked);

                RefreshUI(true);

                manager.setSelectedSlice(slice);
                manager.redraw(true);
            }
        }
        
        /// <summary>
        /// The width flag is passed straight to the manager, and the UI tables are refreshed only
        /// when it is true.
        /// </summary>
        public void PositionSlice(bool width)
        {
            manager.positionSlice(width);
            if (width)
            {
                RefreshUI(true);
            }
        }

        /// <summary>
        /// The position must be an array of at least three values convertible to double; only the
        /// first three are used, as x, y, z.
        /// </summary>
        public void PositionSlicePoint(Object position)
        {
            Array list = position as Array;
            manager.positionSlice(new double[] { Convert.ToDouble(list.GetValue(0)), Convert.ToDouble(list.GetValue(1)), Convert.ToDouble(list.GetValue(2)) });
        }

        /// <summary>
        /// The argument must be an outer array of two three-value arrays, origin then width, for
        /// example [[0,0,0],[1,0,0]].
        /// </summary>
        public void PositionSliceWidth(Object positionList)
        {
            Array origin = ((Array)positionList).GetValue(0) as Array;
            Array width = ((Array)positionList).GetValue(1) as Array;

            manager.positionSlice(new double[] { Convert.ToDouble(origin.GetValue(0)), Convert.ToDouble(origin.GetValue(1)), Convert.ToDouble(origin.GetValue(2)) }, new double[] { Convert.ToDouble(width.GetValue(0)), Convert.ToDouble(width.GetValue(1)), Convert.ToDouble(width.GetValue(2)) });
        }
        
        public void EnableSelectedSlice(bool enable)
        {
            Slice slice = manager.getSelectedSlice();

            if (slice != null)
            {
                slice.setEnabled(enable);
                RefreshUI(true);
            }
        }
        
        /// <summary>
        /// Steps the selected slice's origin along its normal by the slice step. positive
        /// subtracts, so the slice moves against the normal. Example: normal (0,0,2) unitised to
        /// (0,0,1), step 0.5, origin (0,0,3) gives (0,0,2.5) when positive and (0,0,3.5) otherwise.
        /// Nothing happens when no slice is selected or it is disabled.
        /// </summary>
        public void MoveSlice(bool positive)
        {
            Slice slice = manager.getSelectedSlice();

            if (slice != null)
            {
                if (slice.isEnabled())
                {
                    Vector3d sliceNormal = new Vector3d(slice.getNormal()[0], slice.getNormal()[1], slice.getNormal()[2]);
                    Vector3d origin = new Vector3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]);
                    // Unitizing makes the displacement equal the step whatever length the stored
                    // normal has.
                    sliceNormal.Unitize();

                    if (positive)
                    {
                        origin = Vector3d.Subtract(origin, Vector3d.Multiply(sliceNormal, slice.getStep()));
                    }
                    else
                    {
                        origin = Vector3d.Add(origin, Vector3d.Multiply(sliceNormal, slice.getStep()));
                    }

                    manager.positionSlice(new double[] { origin.X, origin.Y, origin.Z });
                }
            }
        }

        /// <summary>
        /// Viewport ids are compared through their string forms. The first enabled slice whose view
        /// matches is selected; with no match, the selection is left as it was.
        /// </summary>
        public void SetActiveSliceByView()
        {
            Guid activeViewID = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Id;

            foreach (Slice slice in manager.getSlices())
            {
                if (slice.isEnabled())
                {
                    if (slice.getViewID().ToString().CompareTo(activeViewID.ToString()) == 0)
                    {
                        manager.setSelectedSlice(slice);
                        return;
                    }
                }
            }
        }

        public void AddClip()
        {
            manager.addClip(false);
            RefreshUI(true);            
        }

        public void AddViewpoint()
        {
            manager.addViewpoint();
            RefreshUI(true);
        }

        /// <summary>
        /// This redraws and then refreshes without the tables.
        /// </summary>
        public void SetPointSnap(bool on)
        {
            manager.setSnap(on);
            manager.redraw(true);
            RefreshUI(false);
        }
        
        /// <summary>
        /// When loadPointCloud returns null, the settings and UI refresh are skipped.
        /// </summary>
        public void OpenPointCloud(String path, int pointSize, float quality, int colourMode)
        {
            PointCloudObject pointCloudObject = manager.loadPointCloud(path);

            if (pointCloudObject != null)
            {
                pointCloudObject.setEnabled(true);
                pointCloudObject.setPointSize(pointSize);
                pointCloudObject.setQuality(quality);
                pointCloudObject.setColourMode(colourMode);
                RefreshUI(true);
            }
        }

        /// <summary>
        /// Locations come back in manager order, so a position in this array is the index
        /// RemovePointCloud expects.
        /// </summary>
        public Object ListPointClouds()
        {
            ArrayList list = new ArrayList();

            foreach (PointCloudObject pointCloudObject in manager.getPointCloudsObjects())
            {
                list.Add(pointCloudObject.getFileLocation());
            }

            return list.ToArray();
        }

        /// <summary>
        /// An out-of-range index is ignored without error.
        /// </summary>
        public void RemovePointCloud(int index)
        {
            if (index >= 0 && index < manager.getPointCloudsObjects().Count)
            {
                PointCloudObject pointCloudObject = manager.getPointCloudsObjects()[index];
                manager.closePointCloud(pointCloudObject);
                RefreshUI(true);
            }
        }

        /// <summary>
        /// Returns a flat sequence of boxed doubles x0, y0, z0, x1 and so on, with length three
        /// times the selected count.
        /// </summary>
        public Object GetSelectedPoints()
        {
            ArrayList list = new ArrayList();

            int BLOCK = 1000000;
            // Both buffers are allocated once and reused for every block.
            double[] coordsArray = new double[BLOCK * 3];
            byte[] colourArray = new byte[BLOCK * 5];
            
            long count = XStreamEngine.getSelectedPointsCount(false);
            int thisCount = BLOCK;

            // Example: 2,500,000 selected points give blocks starting at 0, 1,000,000 and
            // 2,000,000, and the last one shrinks thisCount to 500,000.
            for (long i = 0; i < count; i += BLOCK)
            {
                // This can be true only for the final partial block, so earlier blocks always use
                // the full block size.
                if (i + thisCount > count)
                {
                    thisCount = (int)(count - i);
                }

                XStreamEngine.getSelectedPoints(coordsArray, colourArray, i, thisCount);

                for (int j = 0; j < thisCount; j++)
                {
                    list.Add(coordsArray[j * 3]);
                    list.Add(coordsArray[j * 3 + 1]);
                    list.Add(coordsArray[j * 3 + 2]);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// The tables flag is forwarded unchanged. The cast throws InvalidCastException when the
        /// manager is not a RhinoPluginManager.
        /// </summary>
        private void RefreshUI(bool tables)
        {
            ((RhinoPluginManager)manager).refreshCurrentUIValues(tables);
        }
    }
}
