/*
 * Drives the gymnasts program as a user would and checks what it does. Start makes a panel, and
 * the first Start of a test copies the pictures and gymnast.sp3 into a new temporary folder that
 * becomes the current directory. xUnit makes a new instance for each test, so each test gets one
 * folder, and a second Start reuses it. Clicks go through Raise or PerformClick on context menus,
 * and time passes only when the test calls Animate or AnimateUntil, so the test steps every frame
 * itself. The sprite, the colour lists and bolTopMost are static and shared, so bolTopMost is
 * reset around each test and the swapped colour tree is put back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SpriteCloneMachine_Gymnasts;
using Xunit;

// The gymnasts program's jobs, driven through its panel, labels, menus and windows.
public class GymnastsProgramTests : IDisposable
{
    private List<formSpriteCloneMachine_Gymnasts> lstPanels = new List<formSpriteCloneMachine_Gymnasts>();
    /// <summary>
    /// Half the working area's height: the vertical middle that the walking gymnasts cross.
    /// </summary>
    private static int intMiddle = Screen.PrimaryScreen.WorkingArea.Height / 2;

    public GymnastsProgramTests()
    {
        // bolTopMost is static, so it is set to true before and after each test, whatever a test
        // leaves in it.
        formGymnast.bolTopMost = true;
    }

    // A fresh working folder holding the program's data, as the build leaves it in the output folder.
    private static string NewWorkFolder()
    {
        // Format "N" gives 32 hex digits without hyphens, so each call makes a folder with a new
        // name.
        string strDir = Path.Combine(Path.GetTempPath(), "gymnasts_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(strDir);
        string strFrom = AppDomain.CurrentDomain.BaseDirectory;
        // gymnast.sp3 is listed by name, so File.Copy throws when the build left none in the
        // output folder. The new folder is empty, so no copy meets an existing file.
        foreach (string strFile in Directory.GetFiles(strFrom, "*.bmp").Concat(new[] { Path.Combine(strFrom, "gymnast.sp3") }))
            File.Copy(strFile, Path.Combine(strDir, Path.GetFileName(strFile)));
        // The tests open pictures and .rot files by relative name, so they rely on this being the
        // current directory.
        Directory.SetCurrentDirectory(strDir);
        return strDir;
    }

    private formSpriteCloneMachine_Gymnasts Start()
    {
        // Only a test's first panel makes a folder; later panels reuse it, so files the first
        // panel wrote are still there for them.
        if (lstPanels.Count == 0) NewWorkFolder();
        formSpriteCloneMachine_Gymnasts frm = new formSpriteCloneMachine_Gymnasts();
        lstPanels.Add(frm);
        return frm;
    }

    public void Dispose()
    {
        foreach (formSpriteCloneMachine_Gymnasts frm in lstPanels)
        {
            // Each panel's gymnasts are disposed before the panel itself. The list is read from
            // the panel, so gymnasts it has already removed are not in it.
            foreach (formGymnast frmGymnast in frm.lstGymnasts) frmGymnast.Dispose();
            frm.Dispose();
        }
        formGymnast.bolTopMost = true;
    }

    private static MenuItem Menu(Control ctl, string strText)
    {
        // Single throws unless exactly one item of the context menu has this text, so a missing or
        // repeated entry fails the test.
        return ctl.ContextMenu.MenuItems.Cast<MenuItem>().Single(mnu => mnu.Text == strText);
    }

    private static IEnumerable<Control> AllControls(Control ctl)
    {
        // Depth first: each control comes before its own children.
        foreach (Control ctlChild in ctl.Controls)
        {
            yield return ctlChild;
            foreach (Control ctlGrandChild in AllControls(ctlChild)) yield return ctlGrandChild;
        }
    }

    private static Label PanelLabel(formSpriteCloneMachine_Gymnasts frm, string strText)
    {
        // Single makes the test fail when no label, or more than one, carries the text.
        return AllControls(frm).OfType<Label>().Single(lbl => lbl.Text == strText);
    }

    private static string Info(formSpriteCloneMachine_Gymnasts frm)
    {
        // The info box is the panel's only direct TextBox child; the tests read counts such as
        // "Gymnasts : 2" from it.
        return frm.Controls.OfType<TextBox>().Single().Text;
    }

    // What the user's click or pointer does: the control's own On... method raises the event.
    private static void Raise(Control ctl, string strMethod, EventArgs e)
    {
        // The On... methods are protected on Control, so reflection finds them there. Invoking the
        // virtual method reaches a form's override and the handlers attached to the event.
        typeof(Control).GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctl, new object[] { e });
    }

    private static string AnimationName(formGymnast frm)
    {
        // The animation the gymnast plays now, read from its draw data.
        return frm.cData.cAnimationData.cAnimation.Name;
    }

    // Animates the panel until the condition holds, at most intMaxFrames times.
    private static void AnimateUntil(formSpriteCloneMachine_Gymnasts frm, Func<bool> funDone, int intMaxFrames = 1000)
    {
        // The condition is checked before each frame, so no frame runs when it already holds. With
        // the default, the assert fails with its message once 1000 frames pass without the
        // condition holding.
        for (int i = 0; i < intMaxFrames && !funDone(); i++) frm.Animate();
        Assert.True(funDone(), "not reached in " + intMaxFrames + " frames");
    }

    private static Color CentreColour(string strFile)
    {
        // The centre pixel gives a part's colour, away from the white background at the edges; for
        // a 30 by 50 picture it is (15, 25).
        using (Bitmap bmp = new Bitmap(strFile))
            return bmp.GetPixel(bmp.Width / 2, bmp.Height / 2);
    }

    [Fact]
    public void StartTurnsThePicturesOnceSortsThemAndShowsTheLoadingGymnastAndOneMore()
    {
        formSpriteCloneMachine_Gymnasts frm = Start();
        string strDir = Directory.GetCurrentDirectory();

        Assert.Equal(35, formSpriteCloneMachine_Gymnasts.cSprite.lstAnimations.Count);
        Assert.Equal(2, frm.lstGymnasts.Count);
        // The loading gymnast is held in a static field and comes first in the panel's list.
        Assert.Same(formSpriteCloneMachine_Gymnasts.frmGymnastLoading, frm.lstGymnasts[0]);
        Assert.All(frm.lstGymnasts, frmGymnast => Assert.True(frmGymnast.Visible));
        // Each colour list holds the pictures of one colour and is named by its first entry.
        // Sorting the names makes the order of the lists not matter.
        Assert.Equal(new[] { "Blonde", "Brown" }, formGymnast.classUniform.lstHair_Colors.Select(lst => lst[0].name_ColorOrSkintone).OrderBy(s => s));
        Assert.Equal(new[] { "Blue", "Red" }, formGymnast.classUniform.lstLeotard_Colors.Select(lst => lst[0].name_ColorOrSkintone).OrderBy(s => s));
        Assert.Equal(new[] { "Peach", "Tan" }, formGymnast.classUniform.lstSkintones.Select(lst => lst[0].name_ColorOrSkintone).OrderBy(s => s));
        Assert.Contains("Gymnasts : 2", Info(frm));
        frm.Show();
        Assert.Equal(new Rectangle(10, 10, 300, 170), frm.Bounds);
        Assert.True(frm.TopMost);

        // Each picture's rotations are written beside it, and a later start reads them.
        string[] strRotFiles = Directory.GetFiles(strDir, "*.bmp").Select(s => Path.ChangeExtension(s, ".rot")).ToArray();
        // All 46 copied .bmp files must each have their .rot file beside them.
        Assert.Equal(46, strRotFiles.Length);
        Assert.All(strRotFiles, s => Assert.True(File.Exists(s), s));
        // These write times are taken before the panel closes and compared after the second start.
        Dictionary<string, DateTime> dicWritten = strRotFiles.ToDictionary(s => s, s => File.GetLastWriteTimeUtc(s));
        // What is read from a .rot file carries its name, so it can be read again from it.
        formGymnast.classUniform.classRotatedImage data = formGymnast.classUniform.RotImage_Load(Path.Combine(strDir, "Hair_Brown"));
        Assert.Equal("Hair", formGymnast.classUniform.RotImage_Load(data.strFilename).cLimb.Name);
        // Quit closes the whole panel and disposes it.
        Menu(frm, "Quit").PerformClick();
        Assert.True(frm.IsDisposed);

        // This second Start reuses the folder, since lstPanels is not empty. Unchanged write times
        // show the .rot files were read, not rewritten.
        frm = Start();
        Assert.Equal(2, frm.lstGymnasts.Count);
        Assert.All(strRotFiles, s => Assert.Equal(dicWritten[s], File.GetLastWriteTimeUtc(s)));
    }

    private static List<formGymnast.classUniform.classRotatedImage> Images(params string[] strLimbs)
    {
        // Records with only cLimb set, looked up by name in the shared sprite's limb tree, so
        // Start must come first. Search gives null for a name it lacks.
        return strLimbs.Select(strLimb => new formGymnast.classUniform.classRotatedImage { cLimb = (SpriteEditor_2017.classSprite_Limb)formSpriteCloneMachine_Gymnasts.cSprite.cAT_Limbs.Search(strLimb) }).ToList();
    }

    [Fact]
    public void AColourIsTakenForHairOrLeotardOnlyWithEachOfItsLimbsWhateverTheirVariants()
    {
        Start();
        // cAT_SourceBy_Color is private and static, so it is swapped through reflection, and the
        // kept value is put back in finally for the tests that follow.
        FieldInfo fldByColour = typeof(formGymnast.classUniform).GetField("cAT_SourceBy_Color", BindingFlags.NonPublic | BindingFlags.Static);
        object oKept = fldByColour.GetValue(null);
        try
        {
            // Two pictures of the hair and of the torso's top, as two variants give.
            classAlphaNumTree cByColour = new classAlphaNumTree();
            // Each colour key holds that colour's pictures in one list; a limb that is repeated
            // stands for its other variants.
            object o = Images("Hair", "Hair", "Ponytail");
            cByColour.Insert(ref o, "Brown");
            o = Images("TorsoTop", "TorsoTop", "ArmLeft", "TorsoBottom", "ArmRight");
            cByColour.Insert(ref o, "Red");
            fldByColour.SetValue(null, cByColour);
            // collateHair and collateLeotard are private, static and take no parameters; they read
            // the swapped tree and fill the public colour lists.
            foreach (string strCollate in new[] { "collateHair", "collateLeotard" })
                typeof(formGymnast.classUniform).GetMethod(strCollate, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // Each list keeps one picture per limb, in the order the limbs are first met, so Hair
            // is taken once and TorsoTop once.
            Assert.Equal(new[] { "Hair", "Ponytail" }, formGymnast.classUniform.lstHair_Colors.Single().Select(d => d.cLimb.Name));
            Assert.Equal(new[] { "TorsoTop", "ArmLeft", "TorsoBottom", "ArmRight" }, formGymnast.classUniform.lstLeotard_Colors.Single().Select(d => d.cLimb.Name));
        }
        finally
        {
            fldByColour.SetValue(null, oKept);
        }
    }

    [Fact]
    public void GymnastWalksInDressedThenFrolicsAndWrapsAtTheEdges()
    {
        formSpriteCloneMachine_Gymnasts frm = Start();
        // Index 1 is the gymnast that Start adds beside the loading one at index 0.
        formGymnast frmGymnast = frm.lstGymnasts[1];
        string strWalk = AnimationName(frmGymnast);
        Assert.Equal(formGymnast.enuGymast_FSM.entering, frmGymnast.FSM);
        Assert.Contains(strWalk, new[] { "WalkDown", "WalkUp" });
        // It enters from off screen: above the top when walking down, below twice the middle when
        // walking up.
        Assert.True(strWalk == "WalkDown" ? frmGymnast.cData.pt.Y < 0 : frmGymnast.cData.pt.Y > 2 * intMiddle);

        AnimateUntil(frm, () => frmGymnast.FSM == formGymnast.enuGymast_FSM.frolicking);
        // By the time it frolics, it has passed the middle in the direction it walked.
        Assert.True(strWalk == "WalkDown" ? frmGymnast.cData.pt.Y > intMiddle : frmGymnast.cData.pt.Y < intMiddle);
        // The frame checked below is drawn only once the gymnast plays an animation other than a
        // walk.
        AnimateUntil(frm, () => !AnimationName(frmGymnast).StartsWith("Walk"));

        // Dressed in its own hair, leotard and skin: the drawn frame holds each of their colours,
        // and none of the pictures' white backgrounds.
        formGymnast.classUniform cUniform = (formGymnast.classUniform)typeof(formGymnast).GetField("cUniform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frmGymnast);
        // File names are built from the uniform's colour names, for example "Hair_" plus the hair
        // colour plus ".bmp". The head picture has "Skinned" after the skintone.
        Color[] clrsUniform = { CentreColour("Hair_" + cUniform.strHairColor + ".bmp"), CentreColour("TorsoBottom_" + cUniform.strLeotardColor + ".bmp"), CentreColour("Head_" + cUniform.strSkintone + "Skinned.bmp") };
        Bitmap bmp = frmGymnast.cData.cDrawData_current.bmp;
        // Every ARGB value in the frame, so a colour is found wherever it is drawn.
        HashSet<int> hshDrawn = new HashSet<int>();
        for (int x = 0; x < bmp.Width; x++)
            for (int y = 0; y < bmp.Height; y++) hshDrawn.Add(bmp.GetPixel(x, y).ToArgb());
        Assert.All(clrsUniform, clr => Assert.Contains(clr.ToArgb(), hshDrawn));
        // Opaque white would mean a picture's background was drawn instead of made transparent.
        Assert.DoesNotContain(Color.White.ToArgb(), hshDrawn);

        // Off the left edge it comes back from the right, and the other way round.
        frmGymnast.cData.pt.X = -1000;
        // One frame brings it back from the right.
        frm.Animate();
        Assert.True(frmGymnast.cData.pt.X > 0);
        frmGymnast.cData.pt.X = 3000;
        frm.Animate();
        // On a working area 1920 wide, this asks for X below 1080: it has moved left by more than
        // a screen width.
        Assert.True(frmGymnast.cData.pt.X < 3000 - Screen.PrimaryScreen.WorkingArea.Width);
    }

    [Fact]
    public void AddLabelAndBothMenusAddGymnastsThatStartWalkingIn()
    {
        formSpriteCloneMachine_Gymnasts frm = Start();

        // Clicking the Add label takes the count from 2 to 7.
        Raise(PanelLabel(frm, "Add"), "OnClick", EventArgs.Empty);
        Assert.Equal(7, frm.lstGymnasts.Count);
        Menu(frm, "Add Gymnasts").PerformClick();
        // A gymnast's own menu adds to the panel's list too. Each menu click adds one, giving 9.
        Menu(frm.lstGymnasts[1], "Add Gymnasts").PerformClick();

        Assert.Equal(9, frm.lstGymnasts.Count);
        Assert.Contains("Gymnasts : 9", Info(frm));
        // Skip(2) leaves only the gymnasts added here.
        Assert.All(frm.lstGymnasts.Skip(2), frmGymnast =>
        {
            Assert.True(frmGymnast.Visible);
            // Shown, it walks in; adding the others animates it meanwhile, maybe past its walk in.
            Assert.NotEqual(formGymnast.enuGymast_FSM.newBorn, frmGymnast.FSM);
        });
    }

    [Fact]
    public void SubLabelAndMenusSendGymnastsOffUntilTheyAreRemoved()
    {
        formSpriteCloneMachine_Gymnasts frm = Start();
        // The batch size is set to 10, more than the two gymnasts there are.
        AllControls(frm).OfType<NumericUpDown>().Single().Value = 10;

        // A batch never sends every gymnast: of two, one goes.
        Raise(PanelLabel(frm, "Sub"), "OnClick", EventArgs.Empty);
        // Single fails unless exactly one gymnast is leaving.
        formGymnast frmLeaving = frm.lstGymnasts.Single(f => f.FSM == formGymnast.enuGymast_FSM.wrap_it_up);
        List<formGymnast.enuGymast_FSM> lstStates = new List<formGymnast.enuGymast_FSM>();
        // Records each state the leaving gymnast passes through, once each and in order, until the
        // panel drops it.
        AnimateUntil(frm, () =>
        {
            if (!lstStates.Contains(frmLeaving.FSM)) lstStates.Add(frmLeaving.FSM);
            return !frm.lstGymnasts.Contains(frmLeaving);
        });
        // Quit is the last state seen before the panel removes the gymnast.
        Assert.Equal("wrap_it_up waving exiting quit", string.Join(" ", lstStates));
        Assert.True(frmLeaving.IsDisposed);
        // Only the loading gymnast is left.
        Assert.Single(frm.lstGymnasts);
        Assert.Contains("Gymnasts : 1", Info(frm));

        // The panel's menu sends one; a gymnast's own menu sends that one.
        frm.AddGymnast(2);
        Menu(frm, "Sub Gymnasts").PerformClick();
        // The panel's menu sends the one at index 0.
        Assert.Equal(formGymnast.enuGymast_FSM.wrap_it_up, frm.lstGymnasts[0].FSM);
        Menu(frm.lstGymnasts[2], "Sub Gymnasts").PerformClick();
        Assert.Equal(formGymnast.enuGymast_FSM.wrap_it_up, frm.lstGymnasts[2].FSM);

        // One already leaving is not sent again, and nothing else is sent in its place.
        frm.SubGymnast(1);
        // After SubGymnast(1), gymnast 1, the only one not leaving, is still not leaving.
        Assert.NotEqual(formGymnast.enuGymast_FSM.wrap_it_up, frm.lstGymnasts[1].FSM);
    }

    [Fact]
    public void PointerOverAGymnastMakesItDodgeThenLeapAwayThenFrolic()
    {
        formSpriteCloneMachine_Gymnasts frm = Start();
        formGymnast frmGymnast = frm.lstGymnasts[1];
        // The dodge is checked from the frolicking state, so the gymnast must reach it first.
        AnimateUntil(frm, () => frmGymnast.FSM == formGymnast.enuGymast_FSM.frolicking);

        foreach (bool bolLeftHalf in new[] { true, false })
        {
            // In the middle of the screen, so that the leap does not wrap at an edge.
            frmGymnast.cData.pt = new Point(Screen.PrimaryScreen.WorkingArea.Width / 2, intMiddle);
            // In the left half, the pointer is near the bottom-left corner; otherwise it is near
            // the top-right corner. Both points lie inside the window.
            Point pt = bolLeftHalf ? new Point(1, frmGymnast.Height - 1) : new Point(frmGymnast.Width - 1, 1);
            // A move with no button pressed, as when the pointer passes over the gymnast.
            Raise(frmGymnast, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
            Assert.Equal(formGymnast.enuGymast_FSM.DontTouchMe, frmGymnast.FSM);
            Assert.Equal(bolLeftHalf ? "DontTouchMe_BL" : "DontTouchMe_TR", AnimationName(frmGymnast));

            AnimateUntil(frm, () => frmGymnast.FSM == formGymnast.enuGymast_FSM.LeapAway);
            // It leaps away from the side touched: right after a touch at the bottom left, left
            // after one at the top right.
            Assert.Equal(bolLeftHalf ? "LeapRight" : "LeapLeft", AnimationName(frmGymnast));
            int intX = frmGymnast.cData.pt.X;
            AnimateUntil(frm, () => frmGymnast.FSM == formGymnast.enuGymast_FSM.frolicking);
            // By the time it frolics again, its X has moved in the leap's direction.
            Assert.True(bolLeftHalf ? frmGymnast.cData.pt.X > intX : frmGymnast.cData.pt.X < intX);
        }

        // A move from outside the window, as Mono sends when its menu closes, is no touch.
        Menu(frmGymnast, "Sub Gymnasts").PerformClick();
        // This point lies 100 pixels to the right of the window's width.
        Raise(frmGymnast, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, frmGymnast.Width + 100, 37, 0));
        Assert.Equal(formGymnast.enuGymast_FSM.wrap_it_up, frmGymnast.FSM);
    }

    [Fact]
    public void TogglesInBothMenusResizeSpreadsTheControlsAndQuitCloses()
    {
        formSpriteCloneMachine_Gymnasts frm = Start();
        formGymnast frmGymnast = frm.lstGymnasts[1];

        // The RAM cache flag is on the shared sprite, so both menus flip the same value: the
        // panel's menu turns it on, and the gymnast's menu turns it off again.
        Menu(frm, "Toggle RAM Cache").PerformClick();
        Assert.True(formSpriteCloneMachine_Gymnasts.cSprite.UseRamCache);
        Assert.Contains("RAM Cache :On", Info(frm));
        Menu(frmGymnast, "Toggle RAM Cache").PerformClick();
        Assert.False(formSpriteCloneMachine_Gymnasts.cSprite.UseRamCache);

        Menu(frm, "Toggle TopMost").PerformClick();
        // The TopMost change is checked only after a frame, so the test animates once first.
        frm.Animate();
        Assert.All(frm.lstGymnasts, f => Assert.False(f.TopMost));
        Menu(frmGymnast, "Toggle TopMost").PerformClick();
        frm.Animate();
        Assert.All(frm.lstGymnasts, f => Assert.True(f.TopMost));

        frm.Size = new Size(400, 200);
        Label lblSub = PanelLabel(frm, "Sub"), lblAdd = PanelLabel(frm, "Add");
        NumericUpDown nud = AllControls(frm).OfType<NumericUpDown>().Single();
        // Three controls with four equal gaps: the left edge, two between them and the right edge.
        // With a width of 400 and controls 60, 80 and 60 wide, the gap is 50; integer division
        // drops any remainder.
        int intGap = (frm.Width - lblSub.Width - nud.Width - lblAdd.Width) / 4;
        Assert.Equal(new[] { intGap, intGap, intGap }, new[] { lblSub.Left, nud.Left - lblSub.Right, lblAdd.Left - nud.Right });

        // Quit from a gymnast's menu closes the panel too.
        Menu(frmGymnast, "Quit").PerformClick();
        Assert.True(frm.IsDisposed);
    }
}
