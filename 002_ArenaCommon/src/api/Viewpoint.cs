using System;

namespace ArenaCommon.api
{
    /// <summary>
    /// A saved camera: where it stands, what it looks at, its up direction and its projection,
    /// kept as plain values so that any host can put it back.
    /// </summary>
    public class Viewpoint
    {
        public String Name { get; set; }

        private double[] location = new double[3];
        private double[] target = new double[3];
        private double[] up = { 0, 0, 1 };
        private Boolean parallel = false;

        public double[] getLocation()
        {
            return location;
        }

        public double[] getTarget()
        {
            return target;
        }

        public double[] getUp()
        {
            return up;
        }

        public Boolean isParallel()
        {
            return parallel;
        }

        public void setLocation(double[] location)
        {
            this.location = location;
        }

        public void setTarget(double[] target)
        {
            this.target = target;
        }

        public void setUp(double[] up)
        {
            this.up = up;
        }

        public void setParallel(Boolean parallel)
        {
            this.parallel = parallel;
        }
    }
}
