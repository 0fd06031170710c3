/*
 * Tests the quad tree's insertion, splitting into quarters, searching by point and by rectangle,
 * ordered traversal and clearing. They also test the rotated image set's slot count, its lookup by
 * angle and its save and load through a file, and the per-pixel-alpha window's SetBitmap. Trees
 * are built by Tree over a 100 x 80 range, and results are compared as sorted strings from Found.
 * Bitmaps and pixel checks come from helpers in SpriteLibraryTests and MathAndTreeTests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PerPixelForm;
using Xunit;

// The quad tree, the rotated image sets and the per-pixel-alpha window.
public class QuadTreeImagesAndFormTests
{
    /// <summary>
    /// Sorts the Data strings before joining, so results match whatever order the tree returns them
    /// in; found entries "b" and "a" give "a,b". Every Data must be a string for the cast.
    /// </summary>
    private static string Found(List<classQuadTree.classQuadTreeData> lst)
    {
        return string.Join(",", lst.Select(d => (string)d.Data).OrderBy(s => s));
    }

    /// <summary>
    /// Reads the arguments as triples of x, y and data, so their count must be a multiple of three;
    /// each Insert must return true.
    /// </summary>
    private static classQuadTree Tree(params object[] xyData)
    {
        classQuadTree cTree = new classQuadTree(new RectangleF(0, 0, 100, 80));
        for (int i = 0; i < xyData.Length; i += 3)
        {
            // Insert takes the data by ref, so it goes through a local.
            object data = xyData[i + 2];
            Assert.True(cTree.Insert(new PointF(Convert.ToSingle(xyData[i]), Convert.ToSingle(xyData[i + 1])), ref data));
        }
        return cTree;
    }

    [Fact]
    public void QuadTreeSplitsIntoQuartersKeepsOnePositionInOneLeafAndClears()
    {
        // Two entries at the same point leave the tree unsplit.
        classQuadTree cTree = Tree(10, 10, "a", 10, 10, "b");
        Assert.Null(cTree.cQuad.cCorners[0]);

        object data = "c";
        // A third entry at another point splits the range into quarters of 50 x 40, in the order
        // TL, TR, BL, BR.
        cTree.Insert(new PointF(70, 60), ref data);
        Assert.Equal(new[] { new RectangleF(0, 0, 50, 40), new RectangleF(50, 0, 50, 40), new RectangleF(0, 40, 50, 40), new RectangleF(50, 40, 50, 40) },
            cTree.cQuad.cCorners.Select(c => c.rec));
        List<classQuadTree.classQuadTreeData> lstTopLeft = new List<classQuadTree.classQuadTreeData>();
        // Both entries at (10,10) lie in the top-left quarter.
        cTree.cQuad.cCorners[(int)classQuadTree.enuCorners.TL].TraverseQuadTree(ref lstTopLeft);
        Assert.Equal("a,b", Found(lstTopLeft));

        cTree.Clear();
        Assert.Empty(cTree.TraverseQuadTree());
        Assert.Null(cTree.cQuad.cCorners[0]);
    }

    [Fact]
    public void QuadTreeSearchesByPointWithinTheVariancesAndByRectangle()
    {
        classQuadTree cTree = Tree(10, 10, "a", 14, 12, "b", 70, 60, "c", 30, 70, "d");
        // With X within 5 and Y within 2, a search at (12,11) takes a (off by 2,1) and b (off by
        // 2,1); one at (8,9) takes a but not b, which is 6 off in X.
        cTree.SearchVariance_X = 5;
        cTree.SearchVariance_Y = 2;

        Assert.Equal("a,b", Found(cTree.Search(new PointF(12, 11))));
        Assert.Equal("a", Found(cTree.Search(new PointF(8, 9))));
        // The rectangle spans x 20 to 80 and y 50 to 80, holding c at (70,60) and d at (30,70).
        Assert.Equal("c,d", Found(cTree.Search(new RectangleF(20, 50, 60, 30))));
        // The whole range holds every quarter, each sharing edges with it.
        Assert.Equal("a,b,c,d", Found(cTree.Search(cTree.Range)));
        // With both variances at 0 a point finds what lies exactly there.
        cTree.SearchVariance_X = cTree.SearchVariance_Y = 0;
        Assert.Equal("c", Found(cTree.Search(new PointF(70, 60))));
    }

    [Fact]
    public void RectanglesIntersectWhenTheyOverlapNotWhenTheyOnlyTouch()
    {
        RectangleF rec = new RectangleF(0, 0, 50, 40);
        Assert.True(classQuadTree.RectanglesIntersect(rec, rec));
        Assert.True(classQuadTree.RectanglesIntersect(rec, new RectangleF(0, 0, 100, 80)));
        Assert.True(classQuadTree.RectanglesIntersect(rec, new RectangleF(20, 10, 100, 10)));
        // Rectangles that only share an edge do not intersect, but a zero-width one lying inside
        // does.
        Assert.False(classQuadTree.RectanglesIntersect(rec, new RectangleF(50, 0, 50, 40)));
        Assert.False(classQuadTree.RectanglesIntersect(rec, new RectangleF(0, 40, 50, 40)));
        Assert.False(classQuadTree.RectanglesIntersect(rec, new RectangleF(60, 50, 5, 5)));
        Assert.True(classQuadTree.RectanglesIntersect(rec, new RectangleF(10, 10, 0, 5)));
    }

    [Fact]
    public void TraverseQuadTreeSortsByXThenY()
    {
        // Entries are inserted out of order; a(10,10) and b(10,70) share X and are ordered by Y.
        classQuadTree cTree = Tree(70, 60, "c", 10, 70, "b", 10, 10, "a", 95, 5, "d");
        Assert.Equal(new[] { "a", "b", "c", "d" }, cTree.TraverseQuadTree().Select(d => (string)d.Data));
    }

    [Fact]
    public void RotatedImagesHoldFourQuadrantsPickByAngleAndSurviveAFile()
    {
        Bitmap bmp = SpriteLibraryTests.Picture(6, 3, Color.Red);
        classGraphics.classRotatedImages cImages = new classGraphics.classRotatedImages("bar", bmp, 2);
        // Two images per quadrant give 8 slots, each a quarter turn split in two.
        Assert.Equal(8, cImages.Images.Count);
        MathAndTreeTests.AssertQuarterTurns(i => cImages.Images[i], 2);
        // Each slot covers π/4, so π/2 is slot 2; -π/8 wraps below zero to the last slot, 7.
        Assert.Same(cImages.Images[2], cImages.Image(Math.PI / 2));
        Assert.Same(cImages.Images[7], cImages.Image(-Math.PI / 8));

        // A fresh name in the temp folder keeps runs from sharing a file.
        string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rif");
        cImages.save(strFile);
        classGraphics.classRotatedImages cLoaded = new classGraphics.classRotatedImages("other");
        cLoaded.load(strFile);
        // load replaces the name "other" with the saved "bar".
        Assert.Equal("bar", cLoaded.ImageName);
        Assert.Equal(8, cLoaded.Images.Count);
        for (int i = 0; i < 8; i++) MathAndTreeTests.AssertSamePixels(cImages.Images[i], cLoaded.Images[i]);

        // A slot left empty is saved empty and comes back empty.
        cImages.SetImage(0, null);
        cImages.save(strFile);
        cLoaded.load(strFile);
        Assert.Null(cLoaded.Images[0]);
        // Emptying one slot leaves its neighbour's pixels intact.
        MathAndTreeTests.AssertSamePixels(cImages.Images[1], cLoaded.Images[1]);
    }

    [Fact]
    public void SetBitmapShowsAnArgbBitmapAtTheWindowsPlaceAndRefusesOneWithoutAlpha()
    {
        using (PerPixelAlphaForm frm = new PerPixelAlphaForm())
        {
            // Windows Forms keeps a set Location only with a manual start position.
            frm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            frm.Location = new Point(50, 60);
            // A bitmap without an alpha channel is refused with ApplicationException.
            Assert.Throws<ApplicationException>(() => frm.SetBitmap(new Bitmap(30, 20, PixelFormat.Format24bppRgb)));

            Bitmap bmp = SpriteLibraryTests.Picture(28, 18, Color.Red);
            // Picture(28,18) is 30 x 20 with a white margin, made transparent here; the window
            // takes that size at its location.
            bmp.MakeTransparent(Color.White);
            frm.SetBitmap(bmp);

            Assert.Equal(new Rectangle(50, 60, 30, 20), frm.Bounds);
            MathAndTreeTests.AssertSamePixels(bmp, new Bitmap(frm.BackgroundImage));
        }
    }
}
