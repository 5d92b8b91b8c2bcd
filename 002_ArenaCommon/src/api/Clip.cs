/*
 * Holds one clip's settings: a name, 16-entry view and projection matrices, a view name and Guid,
 * screen size, a list of screen points, a mouse point and select and invert flags. Getters return
 * the stored arrays and list themselves, and setters keep the references they are given, so a clip
 * and its callers share those objects. toString prints the name, view ID, view name, height, width
 * and then the 16 view-matrix values, one per line.
 */
using System.Drawing;
using System.Collections.Generic;
using System;

namespace ArenaCommon.api
{

    public class Clip
    {
        private String name = "Clip";
        private double[] projectionMatrix = new double[16];
        private double[] viewMatrix = new double[16];
        private String viewName = "";
        private Guid viewID;
        private int screenWidth;
        private int screenHeight;
        private List<Point> screenPoints = new List<Point>();
        /// <summary>
        /// Stays at (-999, -999) until setMousePoint is called.
        /// </summary>
        private Point mousePoint = new Point(-999, -999);
        private Boolean select = true;
        private Boolean invert = true;

	    public Clip(Boolean select) {
		    this.select = select;
	    }

	    private double getPointDistance(Point p1, Point p2)
	    {
		    // Plain Euclidean distance, with the coordinates cast to float first; for example
		    // (0,0) and (3,4) give sqrt(9 + 16) = 5.
		    return Math.Sqrt((((float)p2.X - (float)p1.X) * ((float)p2.X - (float)p1.X)) + (((float)p2.Y - (float)p1.Y)*((float)p2.Y - (float)p1.Y)));
	    }

	    public Boolean getInvert(){
		    return invert;
	    }

	    public Boolean getSelect(){
		    return select;
	    }

	    public Point getMousePoint(){
		    return mousePoint;
	    }

	    public String getName(){
		    return name;
	    }

	    public double[] getViewMatrix(){
		    return viewMatrix;
	    }

	    public double[] getProjectionMatrix(){
		    return projectionMatrix;
	    }

	    public String getView()
	    {
		    return viewName;
	    }

	    public Guid getViewID()
	    {
		    return viewID;
	    }

	    public List<Point> getScreenPoints(){
		    return screenPoints;
	    }

	    public int getScreenWidth(){
		    return screenWidth;
	    }

	    public int getScreenHeight(){
		    return screenHeight;
	    }

	    public void setInvert(Boolean invert){
		    this.invert = invert;
	    }

	    public void setSelect(Boolean select){
		    this.select = select;
	    }

	    public void setName(String name){
		    this.name = name;
	    }

	    public void setViewMatrix(double[] matrix){
		    viewMatrix = matrix;
	    }

	    public void setProjectionMatrix(double[] matrix){
		    projectionMatrix = matrix;
	    }

	    public void setView(String view) {
		    viewName = view;
	    }

	    public void setViewID(Guid id) {
		    viewID = id;
	    }

	    public void setScreenPoints(List<Point> points){
		    screenPoints = points;
	    }

	    public void setMousePoint(Point mousePoint){
		    // Point is a struct, so copying X and Y keeps no link to the caller's value.
		    this.mousePoint.X = mousePoint.X;
		    this.mousePoint.Y = mousePoint.Y;
	    }

	    public void setScreenWidth(int width){
		    screenWidth = width;
	    }

	    public void setScreenheight(int height) {
		    screenHeight = height;
	    }

	    public String toString(){
		    String s = "";
		    s += getName() + "\n";
		    s += getViewID().ToString() + "\n";
		    s += getView() + "\n";
		    s += getScreenHeight() + "\n";
		    s += getScreenWidth() + "\n";

		    // Reads indexes 0 to 15, so a view matrix shorter than 16 entries makes this throw;
		    // the projection matrix is not printed.
		    for (int x = 0; x < 16; x++) {
			    s += viewMatrix[x] + "\n";
		    }

		    return s;
	    }
    }
}
