/*
 * Detects whether a Rhino view's camera or its window's point count has changed since the previous
 * check. hasChanged compares the current OpenGL world-to-camera and camera-to-clip matrices, a
 * fixed-point field of view and the XStreamEngine point count with stored copies, then overwrites
 * those copies. Each call therefore reports change relative to the previous call, and the
 * constructor primes the copies.
 */
using Rhino.Display;

namespace ArenaRhino
{
    public class CameraMonitor
    {
        private int fov;
        private int pointCount;
        private double[] viewMatrix = new double[16];
        private double[] projectionMatrix = new double[16];

        public CameraMonitor(RhinoView view, int windowVal)
        {
            hasChanged(view, windowVal);
        }

        public bool hasChanged(RhinoView view, int windowVal)
        {
            int currentViewPointCount = ArenaCommon.sdk.XStreamEngine.getWindowPointCount(windowVal);
            DisplayPipeline pipeline = view.DisplayPipeline;

            bool changed = false;

            // The loop never exits early because it also copies every element for the next
            // comparison.
            for (int i = 0; i < 16; i++)
            {
                if (viewMatrix[i] != pipeline.GetOpenGLWorldToCamera(false)[i])
                {
                    changed = true;
                }

                if (projectionMatrix[i] != pipeline.GetOpenGLCameraToClip()[i])
                {
                    changed = true;
                }

                viewMatrix[i] = pipeline.GetOpenGLWorldToCamera(false)[i];
                projectionMatrix[i] = pipeline.GetOpenGLCameraToClip()[i];
            }

            double angleDiagonal;
            double angleVertical;
            double angleHorizontal;

            view.ActiveViewport.GetCameraAngle(out angleDiagonal, out angleVertical, out angleHorizontal);

            // The smaller of the vertical and horizontal angles, times 10000 and truncated;
            // 0.52359 becomes 5235, so differences below 0.0001 are not seen.
            int fovVal = (int)((angleVertical < angleHorizontal ? angleVertical : angleHorizontal) * 10000);

            if (fov != fovVal || pointCount != currentViewPointCount)
            {
                changed = true;
            }

            fov = fovVal;
            pointCount = currentViewPointCount;

            return changed;
        }

        /// <summary>
        /// Overrides the stored count, so the next hasChanged compares against this value.
        /// </summary>
        public void setPointCount(int count)
        {
            pointCount = count;
        }

        public int getPointCount()
        {
            return pointCount;
        }
    }
}
