/*
 * Collects a screen-space polygon for a clip by intercepting mouse events while a clip is set. The
 * first press records the viewport's name, id, matrices and size on the clip. Left presses then
 * add vertices, and a right press adds a last vertex and closes the polygon, passes the clip to
 * manager.processClips and clears it, which ends capture. Mouse moves update the clip's live mouse
 * point. While a clip is set, events are cancelled and a redraw is requested.
 */
using System.Drawing;
using ArenaCommon.api;
using ArenaCommon.plugin;
using Rhino.UI;
using System.Collections.Generic;

namespace ArenaRhino
{
    public class ClipMouseCallback : MouseCallback
    {
        private Clip currentClip;
        private PluginManagerInterface manager;

        public ClipMouseCallback(PluginManagerInterface manager)
        {
            this.manager = manager;
        }

        public void setClip(Clip clip)
        {
            currentClip = clip;
        }

        public Clip getClip()
        {
            return currentClip;
        }

        /// <summary>
        /// Fixes the clip to the viewport and camera in use at the first press, so later screen
        /// points are read against those matrices and that size.
        /// </summary>
        private void initialiseClip(MouseCallbackEventArgs e)
        {
            int screenWidth = 0, screenHeight = 0;
            double[] viewMatrix = new double[16];
            double[] projectionMatrix = new double[16];

            Utils.getViewMatrix(e.View, viewMatrix, projectionMatrix, false);

            screenWidth = e.View.ActiveViewport.Bounds.Width;
            screenHeight = e.View.ActiveViewport.Bounds.Height;

            currentClip.setView(e.View.ActiveViewport.Name);
            currentClip.setViewID(e.View.ActiveViewport.Id);
            currentClip.setViewMatrix(viewMatrix);
            currentClip.setProjectionMatrix(projectionMatrix);
            currentClip.setScreenheight(screenHeight);
            currentClip.setScreenWidth(screenWidth);

            ((RhinoPluginManager)manager).refreshCurrentUIValues(true);
        }

        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            if (currentClip != null)
            {
                // Initialisation runs once per clip, on its first press of any button.
                if (currentClip.getScreenPoints().Count == 0)
                {
                    initialiseClip(e);
                }

                if (e.Button.Equals(System.Windows.Forms.MouseButtons.Left))
                {
                    currentClip.getScreenPoints().Add(new Point(e.ViewportPoint.X, e.ViewportPoint.Y));
                }
                else if (e.Button.Equals(System.Windows.Forms.MouseButtons.Right))
                {
                    currentClip.getScreenPoints().Add(new Point(e.ViewportPoint.X, e.ViewportPoint.Y));
                    // Repeating the first point closes the outline; presses at (10,10), (50,10)
                    // and then a right press at (30,40) give (10,10), (50,10), (30,40), (10,10).
                    currentClip.getScreenPoints().Add(new Point(currentClip.getScreenPoints()[0].X, currentClip.getScreenPoints()[0].Y));

                    currentClip.setMousePoint(new Point(-999, -999));

                    List<Clip> clips = new List<Clip>();
                    clips.Add(currentClip);

                    manager.processClips(clips);

                    // Clearing the clip stops interception, and later events reach Rhino until
                    // setClip is called again.
                    currentClip = null;
                }

                // Cancelling keeps Rhino from handling the press; other buttons are cancelled too
                // but add no point.
                e.Cancel = true;
                manager.redraw(false);
            }
        }

        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            if (currentClip != null)
            {
                currentClip.setMousePoint(new Point(e.ViewportPoint.X, e.ViewportPoint.Y));

                e.Cancel = true;
                manager.redraw(false);
            }
        }
    }
}
