/*
 * Checks the rotation of pictures, the point and radial helpers in classMath3, the range of
 * classRandom and the keyed tree. Pictures are compared pixel by pixel, and fully transparent
 * pixels count as equal whatever colour they hold. DrawnPart crops a picture to its drawn pixels,
 * so canvases of different sizes can be compared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;

public class MathAndTreeTests
{
    // The part of a picture that is not transparent, as a new picture.
    internal static Bitmap DrawnPart(Bitmap bmp)
    {
        // Starts empty. The first pixel with any alpha above zero sets it to that pixel, and each
        // later one widens it, through Union, to the smallest rectangle holding all of them.
        Rectangle rect = Rectangle.Empty;
        for (int x = 0; x < bmp.Width; x++)
            for (int y = 0; y < bmp.Height; y++)
            {
                Color clr = bmp.GetPixel(x, y);
                if (clr.A == 0) continue;
                rect = rect.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(rect, new Rectangle(x, y, 1, 1));
            }
        return bmp.Clone(rect, bmp.PixelFormat);
    }

    internal static void AssertSamePixels(Bitmap expected, Bitmap actual)
    {
        // Sizes are compared first, so GetPixel stays inside the actual picture. Pixels
        // transparent in both pass whatever colour they hold; all others must match in every ARGB
        // channel.
        Assert.Equal(expected.Size, actual.Size);
        for (int x = 0; x < expected.Width; x++)
            for (int y = 0; y < expected.Height; y++)
            {
                Color clrExpected = expected.GetPixel(x, y), clrActual = actual.GetPixel(x, y);
                if (clrExpected.A == 0 && clrActual.A == 0) continue;
                Assert.Equal(clrExpected.ToArgb(), clrActual.ToArgb());
            }
    }

    // Pictures N to 4N-1 are the first N turned by one, two and three quarter turns.
    internal static void AssertQuarterTurns(Func<int, Bitmap> funImage, int n)
    {
        // Quadrant q uses eTurns[q - 1]. With n = 8, picture 10 must equal picture 2 turned by
        // Rotate270FlipNone, the turn that the test below finds for PI/2.
        RotateFlipType[] eTurns = { RotateFlipType.Rotate270FlipNone, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate90FlipNone };
        for (int intQuadrant = 1; intQuadrant < 4; intQuadrant++)
            for (int i = 0; i < n; i++)
            {
                // This is a copy, because RotateFlip changes a bitmap in place and funImage's own
                // picture must stay as it was.
                Bitmap bmpExpected = new Bitmap(funImage(i));
                bmpExpected.RotateFlip(eTurns[intQuadrant - 1]);
                AssertSamePixels(bmpExpected, funImage(intQuadrant * n + i));
            }
    }

    // A red and a blue rectangle on white, the white made transparent.
    static Bitmap RedAndBlueOnClear(Size siz, Rectangle rctRed, Rectangle rctBlue)
    {
        // A new Bitmap is 32-bit ARGB, so MakeTransparent sets the white pixels' alpha to zero. An
        // empty rectangle fills nothing.
        Bitmap bmp = new Bitmap(siz.Width, siz.Height);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            g.FillRectangle(Brushes.Red, rctRed);
            g.FillRectangle(Brushes.Blue, rctBlue);
        }
        bmp.MakeTransparent(Color.White);
        return bmp;
    }

    [Fact]
    public void TurnByZeroKeepsAPictureWholeAndAQuarterTurnMatchesRotate270()
    {
        // A cross drawn up to all four edges comes back the same size and pixels.
        Bitmap bmpCross = RedAndBlueOnClear(new Size(20, 10), new Rectangle(8, 0, 4, 10), new Rectangle(0, 3, 20, 4));
        AssertSamePixels(bmpCross, new classMath3.classRotateImage().rotateImage(bmpCross, 0));

        // An L shape on white, so that both the direction of the turn and the crop show.
        Bitmap bmp = RedAndBlueOnClear(new Size(12, 9), new Rectangle(2, 2, 4, 5), new Rectangle(6, 5, 3, 2));
        Bitmap bmpExpected = DrawnPart(bmp);
        bmpExpected.RotateFlip(RotateFlipType.Rotate270FlipNone);

        Bitmap bmpTurned = new classMath3.classRotateImage().rotateImage(bmp, Math.PI / 2);

        // Only the drawn parts are compared, since the turned canvas may have another size.
        AssertSamePixels(bmpExpected, DrawnPart(bmpTurned));

        // A picture of nothing but its background turns into one transparent pixel.
        Bitmap bmpBlank = new classMath3.classRotateImage().rotateImage(RedAndBlueOnClear(new Size(6, 4), Rectangle.Empty, Rectangle.Empty), 0.3);
        Assert.Equal(new Size(1, 1), bmpBlank.Size);
        Assert.Equal(0, bmpBlank.GetPixel(0, 0).A);
    }

    [Fact]
    public void RadToPtTurnsAndScales()
    {
        classMath3 cMath = new classMath3();
        classMath3.classRadialCoordinate cRad = new classMath3.classRadialCoordinate(0, 10);

        // Radius 10 at angle 0, turned by PI/2 and doubled, is (20 cos PI/2, 20 sin PI/2).
        // Rounding removes the tiny cosine, giving (0, 20). With the default factor, a turn of PI
        // gives (-10, 0).
        Assert.Equal(new Point(0, 20), cMath.RadToPt(cRad, Math.PI / 2, 2));
        Assert.Equal(new Point(-10, 0), cMath.RadToPt(cRad, Math.PI));
    }

    [Fact]
    public void RadialCoordinateFromACentreGivesThePointBack()
    {
        Point ptCentre = new Point(5, -3), pt = new Point(-7, 12);
        // The offset is (-12, 15), stored as its Atan2 angle and a magnitude near 19.21; toPoint
        // rounds it back exactly.
        classMath3.classRadialCoordinate cRad = new classMath3.classRadialCoordinate(ptCentre, pt);

        Assert.Equal(pt, classMath3.instance.AddTwoPoints(ptCentre, cRad.toPoint()));
        Assert.Equal(pt, classMath3.instance.AddTwoPoints(new classMath3.myPointF(5, -3), cRad.toPointF()));
        Assert.Equal(new Point(-12, 15), classMath3.instance.SubTwoPoints(pt, ptCentre));
    }

    [Fact]
    public void GetIntStaysBelowItsMaximum()
    {
        classMath3.classRandom cRandom = new classMath3.classRandom();
        HashSet<int> seen = new HashSet<int>();
        // Equality with {3, 4, 5} means every value appeared and 6 never did.
        for (int i = 0; i < 500; i++) seen.Add(cRandom.getInt(3, 6));

        Assert.Equal(new HashSet<int> { 3, 4, 5 }, seen);
    }

    [Fact]
    public void TreeFindsKeepsTheLatestAndWalksInKeyOrder()
    {
        classAlphaNumTree cTree = new classAlphaNumTree();
        foreach (string key in new[] { "Head", "Arm", "Leg", "Arm" })
        {
            // Each value is the key plus the record count before inserting: Head0, Arm1, Leg2,
            // then Arm3, which replaces Arm1 and leaves three records.
            object data = key + cTree.TraverseTree_InOrder().Count;
            cTree.Insert(ref data, key);
        }

        Assert.Equal("Arm3", cTree.Search("Arm"));
        Assert.Null(cTree.Search("Foot"));
        List<classAlphaNumTree.classTraversalReport_Record> lstRecords = cTree.TraverseTree_InOrder();
        // Ordinal order puts Arm before Head and Head before Leg.
        Assert.Equal(new[] { "Arm", "Head", "Leg" }, lstRecords.ConvertAll(r => r.SearchKey));
        Assert.Equal(new object[] { "Arm3", "Head0", "Leg2" }, lstRecords.ConvertAll(r => r.data));
    }
}
