/*
 * Tests the sprite library through a fixed sprite from Toy: three limbs, each hinged to a master,
 * under one animation "Wave". Covered are limb creation and refusals, image lists, renaming,
 * deleting with slaves, animations and their frames, drawing, mirroring, caching, recovery after a
 * failed draw, movement between frames, and save and load. Draw fills a classSpriteData's
 * animation data and calls draw_Animation_Frame. That draw leaves each limb's drawn point in
 * cDrawData_current, which Position and FromBody read back. Picture, Limb and AddLimb also serve
 * other test classes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SpriteEditor_2017;
using Xunit;

// The sprite library's jobs: build a sprite, animate it, draw its frames, save and load it.
public class SpriteLibraryTests
{
    /// <summary>
    /// A limb's image array holds four quadrants of N images each, 4 * N in all.
    /// </summary>
    internal const int N = 4;

    // A filled rectangle of w x h in the colour, on a white margin of one pixel.
    internal static Bitmap Picture(int w, int h, Color clr)
    {
        // The one-pixel margin on each side makes Picture(20, 10) a 22 x 12 bitmap.
        Bitmap bmp = new Bitmap(w + 2, h + 2);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            using (Brush br = new SolidBrush(clr)) g.FillRectangle(br, 1, 1, w, h);
        }
        return bmp;
    }

    internal static classSprite_Limb Limb(classSprite cSprite, string strName)
    {
        // Returns null for a name the sprite no longer has, which the deletion and renaming tests
        // rely on.
        return (classSprite_Limb)cSprite.cAT_Limbs.Search(strName);
    }

    // A sprite "Toy": Body on the master limb, Arm hinged at the Body's right edge, Hand on the
    // Arm's end; its default animation is replaced by "Wave", whose first frame draws them all.
    internal static classSprite Toy()
    {
        classSprite cSprite = new classSpriteMaker().New("Toy");
        cSprite.NumImagesPerQuadrant = N;
        // With the cache off every draw builds a new bitmap, which the caching test checks before
        // turning it on.
        cSprite.UseRamCache = false;
        // Body sits on the master's centre; Arm's joint is 10 right of Body's centre with its own
        // centre 8 below; Hand's joint is 8 below Arm's centre, with its centre 3 below that.
        AddLimb(cSprite, "Body", cSprite.cLimb_Master, Picture(20, 10, Color.Blue), 0, 0, 0, 0);
        AddLimb(cSprite, "Arm", Limb(cSprite, "Body"), Picture(4, 16, Color.Red), 10, 0, 0, 8);
        AddLimb(cSprite, "Hand", Limb(cSprite, "Arm"), Picture(6, 6, Color.Green), 0, 8, 0, 3);
        // Leaves "Wave" as the sprite's only animation, with one frame.
        cSprite.Animation_Delete(classSprite.conDefaultAnimationName);
        cSprite.Animation_New("Wave");
        return cSprite;
    }

    // The joint lies at (xm, ym) from the master's centre; the limb's centre at (xs, ys) from the joint.
    internal static void AddLimb(classSprite cSprite, string strName, classSprite_Limb cMaster, Bitmap bmp, int xm, int ym, int xs, int ys)
    {
        // The hinge name is the limb name plus the hinge extension constant.
        cSprite.Limb_New(strName, bmp, ref cMaster, strName + classSprite_Hinge.conHingeNameExtension);
        classSprite_Limb cLimb = Limb(cSprite, strName);
        // The contact vectors are set after Limb_New, replacing whatever it gave the hinge.
        cLimb.Hinge.Contact.Master = new classMath3.classRadialCoordinate(new classMath3.myPointF(xm, ym));
        cLimb.Hinge.Contact.Slave = new classMath3.classRadialCoordinate(new classMath3.myPointF(xs, ys));
    }

    private static List<string> Names(IEnumerable<classSprite_Limb> limbs)
    {
        // A null place stays null, so a draw sequence read back from a file shows its empty slot.
        return limbs.Select(limb => limb == null ? null : limb.Name).ToList();
    }

    private static Bitmap Draw(classSprite cSprite, classSpriteData cData, int intFrame, double dblSizeFactor = 1)
    {
        cData.cAnimationData.cSprite = cSprite;
        cData.cAnimationData.intFrameIndex = intFrame;
        cData.cAnimationData.dblDrawSizeFactor = dblSizeFactor;
        // cData goes by ref; the draw leaves limb positions and the sprite's step in it.
        return cSprite.draw_Animation_Frame(ref cData);
    }

    private static Point Position(classSpriteData cData, string strLimb)
    {
        // Positions are stored as Points in a name-keyed tree.
        return (Point)cData.cDrawData_current.cAT_LimbPositions.Search(strLimb);
    }

    // Where the limb was drawn, from the Body's centre.
    private static Point FromBody(classSpriteData cData, string strLimb)
    {
        // Subtracting Body's point makes positions independent of where the bitmap's origin falls.
        Point ptBody = Position(cData, "Body"), pt = Position(cData, strLimb);
        return new Point(pt.X - ptBody.X, pt.Y - ptBody.Y);
    }

    [Fact]
    public void LimbNewHingesTheLimbAndRefusesANullPictureATakenNameAndAForeignMaster()
    {
        classSprite cSprite = Toy();
        classSprite_Limb cBody = Limb(cSprite, "Body"), cArm = Limb(cSprite, "Arm");

        Assert.Same(cBody, cArm.Hinge.Limb_Master);
        Assert.Same(cArm, cArm.Hinge.Limb_Slave);
        Assert.Contains(cArm.Hinge, cBody.lstHinge_Slaves);
        Assert.Equal(1.0, cArm.Hinge.SlaveContact_MagnitudeFactor);
        // A contact of (10,0) has magnitude 10; the slave's (0,8) points along +Y, at π/2.
        Assert.Equal(10, cArm.Hinge.Contact.Master.Magnitude, 9);
        Assert.Equal(Math.PI / 2, cArm.Hinge.Contact.Slave.Radians, 9);
        // Only the first quadrant's N images are required to exist after creation.
        Assert.Equal(4 * N, cArm.lstImages[0].bmpImages.Length);
        Assert.All(cArm.lstImages[0].bmpImages.Take(N), bmp => Assert.NotNull(bmp));

        classSprite_Limb cForeign = Limb(Toy(), "Arm");
        // A null picture, a name already taken and a master from another sprite are each refused:
        // no limb is added, Arm is unchanged and the foreign master gains no hinge.
        cSprite.Limb_New("Leg", null, ref cBody, "Leg_Hinge");
        cSprite.Limb_New("Arm", Picture(2, 2, Color.Red), ref cBody, "Arm_Hinge");
        cSprite.Limb_New("Finger", Picture(2, 2, Color.Red), ref cForeign, "Finger_Hinge");

        Assert.Equal(new[] { "Toy_MasterLimb", "Body", "Arm", "Hand" }, Names(cSprite.lstLimbs));
        Assert.Same(cArm, Limb(cSprite, "Arm"));
        Assert.Single(cForeign.lstHinge_Slaves);
    }

    [Fact]
    public void ImageListsAreFoundByTheNameAndIndexOfAFramesLimbData()
    {
        classSprite cSprite = Toy();
        classSprite_Limb cArm = Limb(cSprite, "Arm");
        cArm.ListImages_Add("Open", Picture(4, 12, Color.Orange));
        classAnimation_Frame_LimbData data = cSprite.lstAnimations[0].lstFrames[0].getData("Arm");

        // ListImages_Add appends the list at index 1 and makes it findable by name.
        Assert.Same(cArm.lstImages[1], cArm.cAT_LimbImages.Search("Open"));
        // Setting the name sets the index, and setting the index sets the name.
        data.ImageList_Name = "Open";
        Assert.Equal(1, data.ImageList_Index);
        data.ImageList_Index = 0;
        Assert.Equal(classSprite_Limb.conDefaultLimbImageName, data.ImageList_Name);
        data.ImageList_Index = 1;
        Assert.Equal("Open", data.ImageList_Name);
        // A name no list has keeps the index.
        data.ImageList_Name = "Closed";
        Assert.Equal(1, data.ImageList_Index);

        // The list a limb is made with is found by its name too.
        Bitmap[] bmps = new Bitmap[4 * N];
        // The default list's array is replaced by reference, not copied.
        cArm.Image_SetNew(bmps, classSprite_Limb.conDefaultLimbImageName);
        Assert.Same(bmps, cArm.lstImages[0].bmpImages);
    }

    [Fact]
    public void RenamingRekeysTheLimbAndRefusesATakenName()
    {
        classSprite cSprite = Toy();
        classSprite_Limb cArm = Limb(cSprite, "Arm");

        cArm.Name = "Wing";
        Assert.Same(cArm, Limb(cSprite, "Wing"));
        Assert.Null(Limb(cSprite, "Arm"));

        // Renaming to a name already taken leaves the limb and both keys as they were.
        cArm.Name = "Body";
        Assert.Equal("Wing", cArm.Name);
        Assert.NotSame(cArm, Limb(cSprite, "Body"));
    }

    [Fact]
    public void LimbDeleteRemovesTheLimbAndItsSlavesEverywhereAndSlavesGetListsAllBelow()
    {
        classSprite cSprite = Toy();
        // Every limb below the master is listed, here in name order rather than limb order; an
        // unknown name gives an empty list.
        Assert.Equal(new[] { "Arm", "Body", "Hand" }, cSprite.Limb_Slaves_Get("Toy_MasterLimb"));
        Assert.Equal(new[] { "Hand" }, cSprite.Limb_Slaves_Get("Arm"));
        Assert.Empty(cSprite.Limb_Slaves_Get("Nobody"));

        // A second frame makes the deletion check cover more than one frame.
        cSprite.lstAnimations[0].Frame_Add(0);
        cSprite.Limb_Delete("Arm");

        Assert.Equal(new[] { "Toy_MasterLimb", "Body" }, Names(cSprite.lstLimbs));
        Assert.Null(Limb(cSprite, "Arm"));
        Assert.Null(Limb(cSprite, "Hand"));
        Assert.Empty(Limb(cSprite, "Body").lstHinge_Slaves);
        Assert.All(cSprite.lstAnimations[0].lstFrames, frame =>
        {
            // Every frame drops Arm and Hand from both its draw sequence and its data, keeping
            // Body and the do-not-draw marker.
            Assert.Equal(new[] { "Body", "-do-not-draw-" }, Names(frame.lstDrawSequence));
            Assert.Equal(new[] { "Body", "-do-not-draw-" }, Names(frame.lstData.Select(d => d.Limb)));
        });

        // Deleting the master limb deletes all below it and keeps the master.
        cSprite.Limb_Delete("Toy_MasterLimb");
        Assert.Equal(new[] { "Toy_MasterLimb" }, Names(cSprite.lstLimbs));
        Assert.Null(Limb(cSprite, "Body"));
    }

    [Fact]
    public void AnimationsAreMadeRenamedDeletedAndTheirFramesAddedCapturedAndRemoved()
    {
        classSprite cSprite = Toy();
        classAnimation cWave = cSprite.lstAnimations[0];
        classAnimation_Frame cFirst = cWave.lstFrames[0];
        // Limbs appear in creation order, followed by the do-not-draw marker.
        Assert.Equal(new[] { "Body", "Arm", "Hand", "-do-not-draw-" }, Names(cFirst.lstDrawSequence));

        // A later animation copies the first one's draw order.
        cFirst.lstDrawSequence.Reverse();
        classAnimation cJump = cSprite.Animation_New("Jump");
        Assert.Equal(Names(cFirst.lstDrawSequence), Names(cJump.lstFrames[0].lstDrawSequence));
        Assert.Equal(new[] { "Jump", "Wave" }, cSprite.lstAnimations.Select(a => a.Name));

        // ChangeName rekeys the animation in the sprite's name tree.
        cJump.ChangeName("Hop");
        Assert.Same(cJump, cSprite.cAT_Animations.Search("Hop"));
        Assert.Null(cSprite.cAT_Animations.Search("Jump"));
        cSprite.Animation_Delete("Hop");
        Assert.Null(cSprite.cAT_Animations.Search("Hop"));
        Assert.Equal(new[] { cWave }, cSprite.lstAnimations);

        // Frame_Capture takes the hinges' state; Frame_Add inserts after the given frame, copying it.
        classSprite_Limb cArm = Limb(cSprite, "Arm");
        cArm.Hinge.Angle = 0.5;
        // Frame_Capture copies Arm's hinge angle of 0.5 into the frame's data.
        cWave.Frame_Capture(ref cFirst);
        Assert.Equal(0.5, cFirst.getData("Arm").Angle);
        // Each Frame_Add(0) inserts right after frame 0, so the second call lands before the first
        // one's frame.
        classAnimation_Frame cLast = cWave.Frame_Add(0);
        classAnimation_Frame cMiddle = cWave.Frame_Add(0);
        Assert.Equal(new[] { cFirst, cMiddle, cLast }, cWave.lstFrames);
        Assert.Equal(0.5, cMiddle.getData("Arm").Angle);
        Assert.Equal(Names(cFirst.lstDrawSequence), Names(cMiddle.lstDrawSequence));

        // Frame_Sub removes the frame at the given index.
        cWave.Frame_Sub(1);
        Assert.Equal(new[] { cFirst, cLast }, cWave.lstFrames);

        // DrawList_Add puts a drawn limb first, and one not drawn last.
        classSprite_Limb cHand = Limb(cSprite, "Hand");
        // The change applies to every frame of the animation.
        cWave.DrawList_Add(ref cHand, false);
        cWave.DrawList_Add(ref cArm, true);
        Assert.All(cWave.lstFrames, frame =>
        {
            Assert.Same(cHand, frame.lstDrawSequence.First());
            Assert.Same(cArm, frame.lstDrawSequence.Last());
        });
    }

    [Fact]
    public void DrawPlacesLimbsByContactAngleAndSizeAndSizesTheBitmapToThem()
    {
        classSprite cSprite = Toy();
        classAnimation_Frame cFrame = cSprite.lstAnimations[0].lstFrames[0];
        classSpriteData cData = new classSpriteData();

        // Arm is at (10,0) + (0,8) = (10,8), and Hand at (10,8) + (0,8) + (0,3) = (10,19). The
        // width runs from Body's left edge at -11 to Hand's right edge at 10 + 4 = 14, which is
        // 25. The height runs from Body's top at -6 to Hand's bottom at 19 + 4 = 23, which is 29.
        Bitmap bmp = Draw(cSprite, cData, 0);
        Assert.Equal(new Point(10, 8), FromBody(cData, "Arm"));
        Assert.Equal(new Point(10, 19), FromBody(cData, "Hand"));
        // From the Body's left edge to the Hand's right, from the Body's top to the Hand's bottom.
        Assert.Equal(new Size(25, 29), bmp.Size);
        foreach (KeyValuePair<string, Color> kvp in new Dictionary<string, Color> { { "Body", Color.Blue }, { "Arm", Color.Red }, { "Hand", Color.Green } })
            Assert.Equal(kvp.Value.ToArgb(), bmp.GetPixel(Position(cData, kvp.Key).X, Position(cData, kvp.Key).Y).ToArgb());

        // A quarter turn of the Arm's hinge swings it and the Hand toward +X; a size factor scales.
        cFrame.getData("Arm").Angle = Math.PI / 2;
        Draw(cSprite, cData, 0);
        Assert.Equal(new Point(29, 0), FromBody(cData, "Hand"));
        cFrame.getData("Arm").Angle = 0;
        // Factor 2 doubles each offset: Arm's centre at (20,16), Hand's joint at (20,32) and Hand
        // at (20,38).
        Draw(cSprite, cData, 0, 2);
        Assert.Equal(new Point(20, 38), FromBody(cData, "Hand"));
    }

    [Fact]
    public void DrawMirrorsAndReusesItsCacheOnlyWhileOnAndUnchanged()
    {
        classSprite cSprite = Toy();
        classAnimation_Frame cFrame = cSprite.lstAnimations[0].lstFrames[0];
        classSpriteData cData = new classSpriteData();
        Bitmap bmpPlain = Draw(cSprite, cData, 0);

        foreach (RotateFlipType eFlip in new[] { RotateFlipType.RotateNoneFlipY, RotateFlipType.RotateNoneFlipX })
        {
            // Vertical_Mirror matches a flip in Y and Horizontal_Mirror a flip in X, each of the
            // plain frame.
            cFrame.Vertical_Mirror = eFlip == RotateFlipType.RotateNoneFlipY;
            cFrame.Horizontal_Mirror = !cFrame.Vertical_Mirror;
            Bitmap bmpExpected = new Bitmap(bmpPlain);
            bmpExpected.RotateFlip(eFlip);
            MathAndTreeTests.AssertSamePixels(bmpExpected, Draw(cSprite, cData, 0));
        }
        // Clearing the mirror makes the cached draws below match the plain frame.
        cFrame.Horizontal_Mirror = false;

        // With the cache off, two draws of the same frame give different bitmaps.
        Assert.NotSame(Draw(cSprite, cData, 0), Draw(cSprite, cData, 0));
        cSprite.UseRamCache = true;
        Bitmap bmpCached = Draw(cSprite, cData, 0);
        // With the cache on, the same frame at the same size returns the same bitmap. Another size
        // factor gets its own entry, and a changed image list leads to a new bitmap.
        Assert.Same(bmpCached, Draw(cSprite, cData, 0));
        Bitmap bmpBig = Draw(cSprite, cData, 0, 2);
        Assert.NotSame(bmpCached, bmpBig);
        Assert.Same(bmpBig, Draw(cSprite, cData, 0, 2));
        Limb(cSprite, "Arm").ListImages_Add("Open", Picture(4, 12, Color.Orange));
        cFrame.getData("Arm").ImageList_Name = "Open";
        Assert.NotSame(bmpBig, Draw(cSprite, cData, 0, 2));
    }

    [Fact]
    public void ADrawThatFailsLetsTheNextDrawRun()
    {
        classSprite cSprite = Toy();
        classAnimation cEmpty = cSprite.Animation_New("Empty");
        // Removing the new animation's only frame makes drawing frame 0 throw.
        cEmpty.Frame_Sub(0);
        classSpriteData cData = new classSpriteData();
        cData.cAnimationData.cAnimation = cEmpty;
        Assert.Throws<ArgumentOutOfRangeException>(() => Draw(cSprite, cData, 0));

        cData.cAnimationData.cAnimation = (classAnimation)cSprite.cAT_Animations.Search("Wave");
        Bitmap bmp = null;
        // Drawing on a background thread with a timeout turns a draw that never returns into a
        // failure instead of a stalled run.
        System.Threading.Thread thread = new System.Threading.Thread(() => bmp = Draw(cSprite, cData, 0)) { IsBackground = true };
        thread.Start();
        Assert.True(thread.Join(10000), "the next draw still waits");
        Assert.Equal(new Size(25, 29), bmp.Size);
    }

    [Fact]
    public void DrawMovesTheSpriteByTheStepBetweenTheFramesReferenceLimbs()
    {
        classSprite cSprite = Toy();
        classAnimation cWave = cSprite.lstAnimations[0];
        cWave.Frame_Add(0);
        // Frame 0 is drawn relative to Body and frame 1 to Hand; cData.pt moves by the step
        // between them.
        cWave.lstFrames[0].Limb_DrawRelativeTo = Limb(cSprite, "Body");
        cWave.lstFrames[1].Limb_DrawRelativeTo = Limb(cSprite, "Hand");
        classSpriteData cData = new classSpriteData();
        cData.cAnimationData.cAnimation = cWave;

        Draw(cSprite, cData, 0);
        Assert.Equal(Point.Empty, cData.pt);
        Draw(cSprite, cData, 1);
        // Hand lies (10,19) from Body, so moving to frame 1 adds (10,19), and returning to frame 0
        // subtracts it back to zero.
        Assert.Equal(new Point(10, 19), cData.pt);
        Draw(cSprite, cData, 0);
        Assert.Equal(Point.Empty, cData.pt);
    }

    [Fact]
    public void SaveAndLoadBringBackTheWholeSprite()
    {
        classSprite cSprite = Toy();
        classAnimation cWave = cSprite.lstAnimations[0];
        Limb(cSprite, "Arm").ListImages_Add("Open", Picture(4, 12, Color.Orange));
        classAnimation_Frame cSecond = cWave.Frame_Add(0);
        cSecond.getData("Arm").Angle = 1.25;
        cSecond.getData("Arm").SlaveContactMagnitude_Factor = 0.5;
        cSecond.getData("Arm").ImageList_Name = "Open";
        cSecond.Horizontal_Mirror = true;
        cSecond.Limb_DrawRelativeTo = Limb(cSprite, "Hand");
        cSprite.Animation_New("Jump").lstFrames[0].Vertical_Mirror = true;

        classSpriteMaker cMaker = new classSpriteMaker();
        string strFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
        // Save rewrites the passed name through ref, replacing the .png extension with .sp3.
        cMaker.Save(ref cSprite, ref strFile);
        Assert.EndsWith(".sp3", strFile);
        classSprite cLoaded = cMaker.Load(strFile);

        Assert.Equal("Toy", cLoaded.Name);
        Assert.Equal(N, cLoaded.NumImagesPerQuadrant);
        Assert.Equal(Names(cSprite.lstLimbs), Names(cLoaded.lstLimbs));
        // The master limb at index 0 has no hinge to compare.
        foreach (classSprite_Limb cLimb in cSprite.lstLimbs.Skip(1))
        {
            classSprite_Limb cBack = Limb(cLoaded, cLimb.Name);
            Assert.Equal(cLimb.Hinge.Limb_Master.Name, cBack.Hinge.Limb_Master.Name);
            Assert.Contains(cBack.Hinge, cBack.Hinge.Limb_Master.lstHinge_Slaves);
            Assert.Equal(cLimb.Hinge.Contact.Master.Radians, cBack.Hinge.Contact.Master.Radians);
            Assert.Equal(cLimb.Hinge.Contact.Slave.Magnitude, cBack.Hinge.Contact.Slave.Magnitude);
            Assert.Equal(cLimb.lstImages.Select(l => l.Name), cBack.lstImages.Select(l => l.Name));
            for (int i = 0; i < cLimb.lstImages.Count; i++)
                for (int k = 0; k < N; k++)
                    MathAndTreeTests.AssertSamePixels(cLimb.lstImages[i].bmpImages[k], cBack.lstImages[i].bmpImages[k]);
        }
        Assert.Equal(new[] { "Jump", "Wave" }, cLoaded.lstAnimations.Select(a => a.Name));
        Assert.True(cLoaded.lstAnimations[0].lstFrames[0].Vertical_Mirror);
        classAnimation cWaveBack = (classAnimation)cLoaded.cAT_Animations.Search("Wave");
        classAnimation_Frame cSecondBack = cWaveBack.lstFrames[1];
        Assert.Equal(2, cWaveBack.lstFrames.Count);
        Assert.True(cSecondBack.Horizontal_Mirror);
        Assert.Equal("Hand", cSecondBack.Limb_DrawRelativeTo.Name);
        Assert.Null(cWaveBack.lstFrames[0].Limb_DrawRelativeTo);
        // The do-not-draw marker comes back as an empty place.
        Assert.Equal(new[] { "Body", "Arm", "Hand", null }, Names(cSecondBack.lstDrawSequence));
        classAnimation_Frame_LimbData data = cSecondBack.getData("Arm");
        Assert.Equal(1.25, data.Angle);
        Assert.Equal(0.5, data.SlaveContactMagnitude_Factor);
        Assert.Equal(1, data.ImageList_Index);

        // Loading a file that does not exist returns null.
        Assert.Null(cMaker.Load(strFile + ".missing"));
    }

    [Fact]
    public void GetImageBuildsTheOtherQuadrantsByQuarterTurnsOfTheFirst()
    {
        classSprite_Limb cArm = Limb(Toy(), "Arm");
        // The other quadrants' images are expected to be quarter turns of the first.
        MathAndTreeTests.AssertQuarterTurns(i => cArm.GetImage(i, 0), N);
        // Each slot spans π/(2N), so π/2 plus one slot is slot N + 1, and -π/2 wraps to 3π/2, slot
        // 3N.
        Assert.Same(cArm.GetImage(N + 1, 0), cArm.GetImage(Math.PI / 2 + Math.PI / (2 * N), 0));
        Assert.Same(cArm.GetImage(3 * N, 0), cArm.GetImage(-Math.PI / 2));
    }
}
