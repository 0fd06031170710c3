using System;
using System.Drawing;

/// <summary>
/// Point and angle helpers. Angles are screen angles: 0 along +X, growing toward +Y (down the
/// screen).
/// </summary>
public class classMath3
{
    public static classMath3 instance;

    // Makes sure instance is set before anything reads it, so a rotation can always run.
    static classMath3()
    {
        new classMath3();
    }

    public classMath3()
    {
        instance = this;
    }

    public Point AddTwoPoints(Point pt1, Point pt2)
    {
        return new Point(pt1.X + pt2.X, pt1.Y + pt2.Y);
    }

    public Point AddTwoPoints(myPointF pt1, myPointF pt2)
    {
        return new Point((int)Math.Round(pt1.X + pt2.X), (int)Math.Round(pt1.Y + pt2.Y));
    }

    public Point SubTwoPoints(Point pt1, Point pt2)
    {
        return new Point(pt1.X - pt2.X, pt1.Y - pt2.Y);
    }

    /// <summary>
    /// The coordinate turned by dblAngle, with its magnitude scaled by dblFactor.
    /// </summary>
    public Point RadToPt(classRadialCoordinate cRad, double dblAngle, double dblFactor = 1.0)
    {
        return new classRadialCoordinate(cRad.Radians + dblAngle, cRad.Magnitude * dblFactor).toPoint();
    }

    public class myPointF
    {
        public double X;
        public double Y;

        public myPointF(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public class classRadialCoordinate
    {
        private double dblRadians = 0;
        private double dblMagnitude = 0;

        public classRadialCoordinate()
        {
        }
        public classRadialCoordinate(myPointF pt)
        {
            dblRadians = Math.Atan2(pt.Y, pt.X);
            dblMagnitude = Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y);
        }
        public classRadialCoordinate(Point ptCentre, Point pt)
            : this(new myPointF(pt.X - ptCentre.X, pt.Y - ptCentre.Y))
        {
        }
        public classRadialCoordinate(double radians, double magnitude)
        {
            dblRadians = radians;
            dblMagnitude = magnitude;
        }

        public double Radians
        {
            get { return dblRadians; }
            set { dblRadians = value; }
        }
        public double Magnitude
        {
            get { return dblMagnitude; }
            set { dblMagnitude = value; }
        }

        public myPointF toPointF()
        {
            return new myPointF(dblMagnitude * Math.Cos(dblRadians), dblMagnitude * Math.Sin(dblRadians));
        }
        public Point toPoint()
        {
            myPointF ptF = toPointF();
            return new Point((int)Math.Round(ptF.X), (int)Math.Round(ptF.Y));
        }
    }

    public class classRotateImage
    {
        public static classRotateImage instance;
        private classGraphics.classRotatedImages cRotator = new classGraphics.classRotatedImages(string.Empty);

        public classRotateImage()
        {
            instance = this;
        }

        /// <summary>
        /// The picture turned by dblRadians; its top-left pixel's colour is taken as transparent.
        /// </summary>
        public Bitmap rotateImage(Bitmap bmp, double dblRadians)
        {
            return cRotator.rotateImage(bmp, dblRadians, bmp.GetPixel(0, 0));
        }
    }

    public class classRandom
    {
        // One source shared by all instances, so instances made in the same moment differ.
        private static Random rnd = new Random();

        /// <summary>
        /// From intMin up to but not including intMax.
        /// </summary>
        public int getInt(int intMin, int intMax)
        {
            return rnd.Next(intMin, intMax);
        }
    }
}
