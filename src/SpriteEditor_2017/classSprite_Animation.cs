/*
 * Models an articulated sprite as a tree of limbs joined by hinges, and stores animations as lists
 * of frames, each holding per-limb pose data and a paint order. Editing goes through classSprite,
 * which keeps limbs and animations both in lists and in name-keyed trees, and pushes new or
 * deleted limbs into every frame of every animation. To render, draw_Animation_Frame copies a
 * frame's pose into the live hinges and walks the hinge tree from the master limb to place each
 * limb and grow the frame's bounds. It then paints the limbs in draw order onto a bitmap sized to
 * those bounds and records limb positions in the caller's classSpriteData. Each frame caches its
 * last bitmap together with the angle, size factor and image-index key it was drawn with, so a
 * repeated request skips layout and painting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace SpriteEditor_2017
{
    /// <summary>
    /// One keyframe of an animation: the stored pose of each limb (lstData), the order limbs are
    /// painted in (lstDrawSequence), mirror flags, and the bounds and cached bitmap from its last
    /// render.
    /// </summary>
    public class classAnimation_Frame
    {
        /// <summary>
        /// Top-left and bottom-right corners of the rendered frame in the layout coordinates built
        /// by setDrawPoints. The bitmap size is ptBR minus ptTL, and ptTL is subtracted from limb
        /// centers to get pixel positions.
        /// </summary>
        public System.Drawing.Point ptTL;
        public System.Drawing.Point ptBR;

        /// <summary>
        /// Limb whose position anchors this frame when the caller switches frames; setSpriteData_PT
        /// compares it with the previous frame's anchor. draw_Animation_Frame sets it to the master
        /// limb while it is still null.
        /// </summary>
        private classSprite_Limb cLimb_DrawRelativeTo;
        public classSprite_Limb Limb_DrawRelativeTo
        {
            get
            {
                return cLimb_DrawRelativeTo;
            }
            set
            {
                if (object.ReferenceEquals(cLimb_DrawRelativeTo, value) == false)
                {
                    cLimb_DrawRelativeTo = value;
                }
            }
        }

        /// <summary>
        /// Entries are painted first to last, so later limbs cover earlier ones, and painting stops
        /// at the first null entry or the first limb without a hinge. Entries are shared limb
        /// references, not copies.
        /// </summary>
        public List<classSprite_Limb> lstDrawSequence = new List<classSprite_Limb>();

        private bool bolVertical_Mirror = false;
        public bool Vertical_Mirror
        {
            get
            {
                return bolVertical_Mirror;
            }
            set
            {
                bolVertical_Mirror = value;
            }
        }

        private bool bolHorizontal_Mirror = false;
        public bool Horizontal_Mirror
        {
            get
            {
                return bolHorizontal_Mirror;
            }
            set
            {
                bolHorizontal_Mirror = value;
            }
        }

        /// <summary>
        /// Stored pose for each limb in this frame, matched to limbs by reference.
        /// </summary>
        public List<classAnimation_Frame_LimbData> lstData = new List<classAnimation_Frame_LimbData>();

        /// <summary>
        /// Bounds restart at the origin before each layout; setDrawPoints only grows them, so the
        /// box always contains (0,0).
        /// </summary>
        public void resetTLBR()
        {
            ptTL = new Point(0, 0);
            ptBR = new Point(0, 0);
        }

        /// <summary>
        /// Resolves the name through the sprite's limb tree, reached via the first entry's limb,
        /// then returns the entry holding that same limb object. Returns null if the name is
        /// unknown or no entry matches. lstData must be non-empty.
        /// </summary>
        public classAnimation_Frame_LimbData getData(string strLimbName)
        {
            classSprite_Limb limb = (classSprite_Limb)lstData[0].Limb.cSprite.cAT_Limbs.Search(strLimbName);
            for (int index = 0; index < lstData.Count; index++)
            {
                classAnimation_Frame_LimbData data = lstData[index];
                if (object.ReferenceEquals(data.Limb, limb)) return data;
            }

            return null;
        }

        /// <summary>
        /// Returns a new frame with the same top-left corner and a Copy of each limb data entry.
        /// The draw sequence, mirror flags, anchor limb, bottom-right corner and cache keep a new
        /// frame's defaults.
        /// </summary>
        public classAnimation_Frame Copy()
        {
            classAnimation_Frame _Frame = new classAnimation_Frame();
            _Frame.ptTL.X = this.ptTL.X;
            _Frame.ptTL.Y = this.ptTL.Y;

            for (int k = 0; k < lstData.Count; k++)
            {
                _Frame.lstData.Add(lstData[k].Copy());
            }
            return _Frame;
        }

        /// <summary>
        /// Result of this frame's last render and the inputs it was made with. draw_Animation_Frame
        /// reuses bmp and cDrawData only while UseRamCache is on and the angle, size factor and
        /// image-index key all match.
        /// </summary>
        public classAnimation_Frame.classCache cCache = new classAnimation_Frame.classCache();

        public class classCache
        {
            public System.Drawing.Bitmap bmp;
            public double DrawAngle;
            public double DrawSizeFactor;
            /// <summary>
            /// Image-index key of the cached render, compared against strLimbDrawIndex_CacheTest.
            /// </summary>
            public string strLimbDrawIndex = "";
            public classSpriteData.classDrawData cDrawData = new classSpriteData.classDrawData();
        }
        /// <summary>
        /// Key built by setFrameAnimationVariables from the image index of each hinged limb, each
        /// followed by a dot: indexes 0, 2, 1 give "0.2.1.". It stays empty when UseRamCache is
        /// off.
        /// </summary>
        public string strLimbDrawIndex_CacheTest = "";
    }

    /// <summary>
    /// Named sequence of frames belonging to one sprite; insertion and removal shift entries by
    /// hand so indexes stay contiguous.
    /// </summary>
    public class classAnimation
    {
        public string Name;
        public List<classAnimation_Frame> lstFrames = new List<classAnimation_Frame>();

        public classSprite cSprite = null;

        /// <summary>
        /// Keeps the owning sprite, whose limb list seeds the first frame and whose animation tree
        /// ChangeName rebuilds.
        /// </summary>
        public classAnimation(ref classSprite Sprite)
        {
            cSprite = Sprite;
        }
        /// <summary>
        /// The animation tree is keyed by name, so after a rename it is rebuilt: every entry is
        /// read in order and reinserted under its animation's current Name. lstAnimations is not
        /// touched.
        /// </summary>
        public void ChangeName(string NewName)
        {
            Name = NewName;
            List<classAlphaNumTree.classTraversalReport_Record> lstRecord = cSprite.cAT_Animations.TraverseTree_InOrder();
            cSprite.cAT_Animations = new classAlphaNumTree();

            for (int index = 0; index < lstRecord.Count; index++)
            {
                classAnimation animation = (classAnimation)lstRecord[index].data;
                cSprite.cAT_Animations.Insert(ref lstRecord[index].data, animation.Name);
            }
        }

        /// <summary>
        /// Moves each frame after intFrame down one slot, then drops the last. For example, [A,B,C]
        /// with intFrame 1 becomes [A,C,C], then one C is removed, leaving [A,C]. Does nothing on
        /// an empty list.
        /// </summary>
        public void Frame_Sub(int intFrame)
        {
            if (lstFrames.Count > 0)
            {
                for (int k = intFrame; k < lstFrames.Count - 1; k++) lstFrames[k] = lstFrames[k + 1];
                lstFrames.Remove(lstFrames[lstFrames.Count - 1]);
            }
        }
        /// <summary>
        /// Inserts a blank frame after intFrame and fills it from the preceding frame's pose.
        /// </summary>
        public classAnimation_Frame Frame_Add(int intFrame)
        {
            classAnimation_Frame cFrameNew = new classAnimation_Frame();
            return Frame_Add(intFrame, ref cFrameNew);
        }
        /// <summary>
        /// Same as the three-argument form, with the preceding frame's limb data copied.
        /// </summary>
        public classAnimation_Frame Frame_Add(int intFrame, ref classAnimation_Frame cFrameNew)
        {
            return Frame_Add(intFrame, ref cFrameNew, true);
        }
        /// <summary>
        /// Inserts cFrameNew right after position intFrame and returns it. With existing frames, it
        /// takes the preceding frame's top-left corner, its draw order and, if
        /// bolCopyPrecedingFrame is set, fresh copies of its limb data. On an empty animation,
        /// intFrame is ignored and the first frame is built from the sprite's limbs.
        /// </summary>
        public classAnimation_Frame Frame_Add(int intFrame, ref classAnimation_Frame cFrameNew, bool bolCopyPrecedingFrame)
        {

            // Grows the list by one slot so the shift has room. For example, [A,B,C] with intFrame
            // 0 becomes [A,B,C,null], then [A,B,B,C] after shifting, and the new frame lands at
            // index 1: [A,N,B,C].
            lstFrames.Add(null);
            if (lstFrames.Count > 1)
            {
                for (int index = lstFrames.Count - 2; index > intFrame; index--) lstFrames[index + 1] = lstFrames[index];
                classAnimation_Frame cFrame = lstFrames[intFrame];
                // The pre-increment places the new frame after the source frame, which was read
                // from intFrame first.
                lstFrames[++intFrame] = cFrameNew;
                cFrameNew.ptTL.X = cFrame.ptTL.X;
                cFrameNew.ptTL.Y = cFrame.ptTL.Y;

                if (bolCopyPrecedingFrame)
                {
                    for (int k = 0; k < cFrame.lstData.Count; k++)
                    {
                        classAnimation_Frame_LimbData dataOld = cFrame.lstData[k];
                        // A new data object per limb lets the new frame's pose be edited without
                        // changing the source frame; only the limb reference is shared.
                        classAnimation_Frame_LimbData dataNew = new classAnimation_Frame_LimbData();
                        dataNew.Angle = dataOld.Angle;
                        dataNew.Limb = dataOld.Limb;
                        dataNew.ptDrawCenter.X = dataOld.ptDrawCenter.X;
                        dataNew.ptDrawCenter.Y = dataOld.ptDrawCenter.Y;
                        dataNew.SlaveContactMagnitude_Factor = dataOld.SlaveContactMagnitude_Factor;
                        dataNew.ImageList_Index = dataOld.ImageList_Index;
                        cFrameNew.lstData.Add(dataNew);
                    }
                }

                // The draw order is always copied, even when limb data is not.
                cFrameNew.lstDrawSequence.Clear();
                for (int index = 0; index < cFrame.lstDrawSequence.Count; index++)
                    cFrameNew.lstDrawSequence.Add(cFrame.lstDrawSequence[index]);
                return cFrameNew;
            }
            else
            {
                cFrameNew.lstDrawSequence.Clear();
                // First frame: the draw order lists every non-null limb of lstLimbs from index 1
                // onward, followed by the do-not-draw entry. Each entry gets a data object, which
                // Frame_Capture fills from the limbs' current state.
                for (int index = 1; index < cSprite.lstLimbs.Count; index++)
                {
                    classSprite_Limb limb = cSprite.lstLimbs[index];
                    if (limb != null) cFrameNew.lstDrawSequence.Add(limb);
                }
                cFrameNew.lstDrawSequence.Add(classSpriteMaker.cLimb_DoNotDraw);
                for (int index = 0; index < cFrameNew.lstDrawSequence.Count; index++)
                {
                    classAnimation_Frame_LimbData data = new classAnimation_Frame_LimbData();
                    data.Limb = cFrameNew.lstDrawSequence[index];
                    cFrameNew.lstData.Add(data);
                }

                Frame_Capture(ref cFrameNew);
                intFrame = 0;
                lstFrames[intFrame] = cFrameNew;
                return cFrameNew;
            }
        }

        /// <summary>
        /// Records the live pose into the frame. For each entry whose limb has a hinge, it copies
        /// the hinge angle, the slave contact factor, the limb's draw center and its image index;
        /// other entries are left as they were. setFrameAnimationVariables does the reverse.
        /// </summary>
        public void Frame_Capture(ref classAnimation_Frame cFrame)
        {
            for (int index = 0; index < cFrame.lstData.Count; index++)
            {
                classAnimation_Frame_LimbData data = cFrame.lstData[index];
                if (data != null && data.Limb != null && data.Limb.Hinge != null)
                {
                    data.Angle = data.Limb.Hinge.Angle;
                    data.SlaveContactMagnitude_Factor = data.Limb.Hinge.SlaveContact_MagnitudeFactor;
                    data.ptDrawCenter.X = data.Limb.ptDrawCenter.X;
                    data.ptDrawCenter.Y = data.Limb.ptDrawCenter.Y;
                    data.ImageList_Index = data.Limb.intImageList_Index;
                }
            }
        }

        /// <summary>
        /// Adds the limb to every frame's draw order. With bolDoNotDraw set it is appended at the
        /// end; otherwise all entries shift right and it goes first, so it is painted first and
        /// later limbs cover it.
        /// </summary>
        public void DrawList_Add(ref classSprite_Limb cLimb, bool bolDoNotDraw)
        {
            for (int index = 0; index < lstFrames.Count; index++)
            {
                classAnimation_Frame cFrame = lstFrames[index];
                if (bolDoNotDraw) cFrame.lstDrawSequence.Add(cLimb);
                else
                {

                    cFrame.lstDrawSequence.Add(null);
                    for (int k = cFrame.lstDrawSequence.Count - 2; k >= 0; k--)
                    {
                        cFrame.lstDrawSequence[k + 1] = cFrame.lstDrawSequence[k];
                    }
                    cFrame.lstDrawSequence[0] = cLimb;
                }
            }
        }

    }

    public class classSprite
    {
        /// <summary>
        /// When true, rejected limb edits and failed quad tree inserts show a MessageBox; otherwise
        /// they fail silently. Shared by all sprites.
        /// </summary>
        public static bool ShowErrorMessages = false;

        public const string conDrawSequenceDoNotDraw = "-do-not-draw-";
        public const string conMasterLimb_Name = "MasterLimb";

        System.Threading.Semaphore semDrawAnimation_Frame = new System.Threading.Semaphore(0, 1);

        /// <summary>
        /// Limbs live both in this name-keyed tree and in lstLimbs; removals rebuild the tree from
        /// the list so the two agree.
        /// </summary>
        public classAlphaNumTree cAT_Limbs = new classAlphaNumTree();
        public List<classSprite_Limb> lstLimbs = new List<classSprite_Limb>();
        public classSprite_Limb cLimb_Master = null;

        /// <summary>
        /// Animations by name; rebuilt from lstAnimations after a deletion and by
        /// classAnimation.ChangeName after a rename.
        /// </summary>
        public classAlphaNumTree cAT_Animations = new classAlphaNumTree();
        public List<classAnimation> lstAnimations = new List<classAnimation>();

        /// <summary>
        /// Scale applied to limb images and hinge contact lengths during layout; the setter ignores
        /// zero and negative values, so it stays positive.
        /// </summary>
        public double DrawSizeFactor
        {
            get
            {
                return _dblDrawSizeFactor;
            }
            set
            {
                if (value > 0) _dblDrawSizeFactor = value;
            }
        }
        private double _dblDrawSizeFactor = 1.0;

        /// <summary>
        /// A new count rebuilds every limb's image arrays. Slot 0, the unrotated source, is kept,
        /// the array is reallocated to four times the count (8 gives 32 slots), and
        /// GenerateFirstQuadrantImages refills it. Setting the current value does nothing.
        /// </summary>
        public int NumImagesPerQuadrant
        {
            get
            {
                return intNumImagesPerQuadrant;
            }
            set
            {
                if (intNumImagesPerQuadrant != value)
                {
                    intNumImagesPerQuadrant = value;
                    for (int index = 0; index < lstLimbs.Count; index++)
                    {
                        classSprite_Limb limb = lstLimbs[index];
                        for (int k = 0; k < limb.lstImages.Count; k++)
                        {
                            classSprite_Limb.classSprite_Limb_Images images = limb.lstImages[k];
                            Bitmap bmpFR = images.bmpImages[0];
                            images.bmpImages = new Bitmap[intNumImagesPerQuadrant * 4];
                            images.bmpImages[0] = bmpFR;
                            classSprite_Limb.GenerateFirstQuadrantImages(ref images, intNumImagesPerQuadrant);
                        }
                    }
                }
            }
        }
        static public classMath3 cMath3 = new classMath3();
        private int intNumImagesPerQuadrant = classSpriteMaker.conNumImagesPerQuadrant;

        /// <summary>
        /// Placeholder image for master limbs, shared by all sprites and made by the first
        /// constructor call: a white box sized to the letter M in Courier 12, with the letter drawn
        /// in black.
        /// </summary>
        static private System.Drawing.Bitmap bmpMasterLimb = null;

        /// <summary>
        /// Accumulator for Limb_Slaves_Get_Recursion, replaced at the start of each Limb_Slaves_Get
        /// call.
        /// </summary>
        List<classSprite_Limb> lstLimbSlavesGetRetVal = null;

        private string strSpriteName = "";
        private bool bolUseRAMCache = true;

        public classSprite(string name)
        {
            semDrawAnimation_Frame.Release();
            if (bmpMasterLimb == null)
            {
                string str = "M";
                Font font = new Font("courier", 12.0f, FontStyle.Regular);
                Size size = TextRenderer.MeasureText(str, font);
                classSprite.bmpMasterLimb = new Bitmap(size.Width, size.Height);
                using (Graphics g = Graphics.FromImage(classSprite.bmpMasterLimb))
                {
                    g.FillRectangle(Brushes.White, new System.Drawing.Rectangle(classGraphics.ptZero, size));
                    g.DrawString(str, font, Brushes.Black, classGraphics.ptZero);
                }
            }
            strSpriteName = name;
            classSprite Sprite = this;
            cAT_Limbs = new classAlphaNumTree();
            // The master limb is made before the default animation because Animation_New builds
            // the first frame from the sprite's current limbs.
            cLimb_Master = classSprite_Limb.New(name + "_MasterLimb", ref Sprite, classSprite.bmpMasterLimb);
            this.Animation_New(conDefaultAnimationName);
        }

        /// <summary>
        /// Deletes the named limb and its whole subtree, then rebuilds the name tree from lstLimbs
        /// so it no longer lists removed limbs. An unknown name deletes nothing but still rebuilds
        /// the tree.
        /// </summary>
        public void Limb_Delete(string strLimbName)
        {
            classSprite_Limb limb = (classSprite_Limb)cAT_Limbs.Search(strLimbName);
            Limb_Delete(ref limb);
            cAT_Limbs = new classAlphaNumTree();
            for (int index = 0; index < lstLimbs.Count; index++)
            {
                classSprite_Limb cLimb = lstLimbs[index];
                object objLimb = cLimb;
                cAT_Limbs.Insert(ref objLimb, cLimb.Name);
            }
        }

        /// <summary>
        /// Removes a limb and, depth first, every limb hanging from it: from each frame's draw
        /// order and data, from its master's slave list, and from lstLimbs. The master limb itself
        /// stays in lstLimbs, so deleting it only strips its slaves and frame entries.
        /// </summary>
        public void Limb_Delete(ref classSprite_Limb cLimb_Delete)
        {
            if (cLimb_Delete == null) return;

            // Walks backwards because each recursive call unhooks that slave from its master's
            // slave list, which for a slave of this limb is this list.
            for (int i = cLimb_Delete.lstHinge_Slaves.Count - 1; i >= 0; i--)
            {
                classSprite_Limb s = cLimb_Delete.lstHinge_Slaves[i].Limb_Slave;
                Limb_Delete(ref s);
            }

            for (int index = 0; index < lstAnimations.Count; index++)
            {
                classAnimation animation = lstAnimations[index];

                for (int k = 0; k < animation.lstFrames.Count; k++)
                {
                    classAnimation_Frame frame = animation.lstFrames[k];
                    frame.lstDrawSequence.Remove(cLimb_Delete);

                    for (int xx = 0; xx < frame.lstData.Count; xx++)
                    {
                        classAnimation_Frame_LimbData data = frame.lstData[xx];
                        if (ReferenceEquals(data.Limb, cLimb_Delete)) frame.lstData.Remove(data);
                    }
                }
            }

            // The master limb has no hinge, so there is no master to unhook it from.
            for (int index = 0; cLimb_Delete.Hinge != null && index < cLimb_Delete.Hinge.Limb_Master.lstHinge_Slaves.Count; index++)
            {
                if (cLimb_Delete.Hinge.Limb_Master.lstHinge_Slaves[index].Limb_Slave == cLimb_Delete)
                {
                    classSprite_Hinge hinge = cLimb_Delete.Hinge.Limb_Master.lstHinge_Slaves[index];
                    cLimb_Delete.Hinge.Limb_Master.lstHinge_Slaves.Remove(hinge);
                    break;
                }
            }

            if (object.ReferenceEquals(cLimb_Delete, cLimb_Master) == false) lstLimbs.Remove(cLimb_Delete);
        }

        /// <summary>
        /// Returns the names of all limbs below the named limb at any depth, sorted by name, or an
        /// empty list if the name is not found. For example, if A holds B and C and B holds D, the
        /// recursion collects B, D, C and the result is B, C, D.
        /// </summary>
        public List<string> Limb_Slaves_Get(string strLimbName)
        {
            List<string> lstReturnValue = new List<string>();

            classSprite_Limb cLimb = (classSprite_Limb)cAT_Limbs.Search(strLimbName);
            if (cLimb == null) return lstReturnValue;

            lstLimbSlavesGetRetVal = new List<classSprite_Limb>();
            Limb_Slaves_Get_Recursion(ref cLimb);

            var v1 = lstLimbSlavesGetRetVal.OrderBy(limb => limb.Name);
            lstLimbSlavesGetRetVal = v1.ToList();

            for (int index = 0; index < lstLimbSlavesGetRetVal.Count; index++) lstReturnValue.Add(lstLimbSlavesGetRetVal[index].Name);
            return lstReturnValue;
        }

        private void Limb_Slaves_Get_Recursion(ref classSprite_Limb cLimb)
        {
            for (int index = 0; index < cLimb.lstHinge_Slaves.Count; index++)
            {
                classSprite_Limb slave = cLimb.lstHinge_Slaves[index].Limb_Slave;
                lstLimbSlavesGetRetVal.Add(slave);
                Limb_Slaves_Get_Recursion(ref slave);
            }
        }

        /// <summary>
        /// Adds a limb hinged to cMaster and gives it a pose entry in every frame. Nothing changes
        /// if the bitmap is null, the name is taken, or cMaster is not the object stored under its
        /// own name in the limb tree.
        /// </summary>
        public void Limb_New(string strLimbName, Bitmap bmp, ref classSprite_Limb cMaster, string strHingeName)
        {
            if (bmp == null)
            {
                if (classSprite.ShowErrorMessages) MessageBox.Show("a bitmap is needed", "bitmap null");
                return;
            }
            else if (cAT_Limbs.Search(strLimbName) != null)
            {
                if (classSprite.ShowErrorMessages) MessageBox.Show("Limb " + strLimbName + " is already exists in sprite.  Name of limb must be unique for this sprite.", "name already used");
                return;
            }
            classSprite_Limb cLimb_found = (classSprite_Limb)cAT_Limbs.Search(cMaster.Name);

            if (object.ReferenceEquals(cMaster, cLimb_found) == false)
            {
                if (classSprite.ShowErrorMessages) MessageBox.Show("Master limb :" + cMaster.Name + " not found.");
                return;
            }

            classSprite spr = this;
            classSprite_Limb newLimb = SpriteEditor_2017.classSprite_Limb.New(strLimbName, ref spr, bmp);

            // The hinge starts with a slave contact factor of 1.0, so the slave contact is used at
            // full length. The new limb is registered in its master's slave list so the layout
            // recursion reaches it.
            newLimb.Hinge = new classSprite_Hinge(ref spr, ref newLimb, ref cMaster);
            newLimb.Hinge.SlaveContact_MagnitudeFactor = 1.0;
            newLimb.Hinge.Limb_Master = cMaster;
            newLimb.Hinge.Limb_Slave = newLimb;
            newLimb.Hinge.Limb_Master.Slave_Add(ref newLimb);
            for (int indexAnimation = 0; indexAnimation < lstAnimations.Count; indexAnimation++)
            {
                classAnimation animation = lstAnimations[indexAnimation];
                // Appended at the end of each frame's draw order rather than placed at the front.
                animation.DrawList_Add(ref newLimb, true);

                for (int k = 0; k < animation.lstFrames.Count; k++)
                {
                    classAnimation_Frame cFrame = animation.lstFrames[k];
                    // Each frame gets a neutral pose for the new limb: zero angle, draw center at
                    // the default point, full contact factor.
                    classAnimation_Frame_LimbData data = new classAnimation_Frame_LimbData();
                    data.Angle = 0;
                    data.Limb = newLimb;
                    data.ptDrawCenter = new System.Drawing.Point();
                    data.SlaveContactMagnitude_Factor = 1.0;

                    cFrame.lstData.Add(data);
                }
            }
        }

        public string Name
        {
            get
            {
                return strSpriteName;
            }
        }

        public bool UseRamCache
        {
            get
            {
                return bolUseRAMCache;
            }
            set
            {
                bolUseRAMCache = value;
            }
        }

        /// <summary>
        /// Looks the animation up by name; an unknown name does nothing.
        /// </summary>
        public void Animation_Delete(string strAnimation_Name)
        {
            classAnimation animation = (classAnimation)cAT_Animations.Search(strAnimation_Name);
            Animation_Delete(ref animation);
        }

        /// <summary>
        /// Removes the animation from the list and rebuilds the name tree from what remains.
        /// </summary>
        public void Animation_Delete(ref classAnimation animation)
        {
            if (animation == null) return;
            lstAnimations.Remove(animation);

            cAT_Animations = new classAlphaNumTree();
            for (int index = 0; index < lstAnimations.Count; index++)
            {
                classAnimation anime = lstAnimations[index];
                object objAnime = anime;
                cAT_Animations.Insert(ref objAnime, anime.Name);
            }
        }
        
        public const string conDefaultAnimationName = "New Animation";
        /// <summary>
        /// Creates and registers an animation with one frame, then keeps the list alphabetical.
        /// When other animations exist, the new frame's draw order is replaced by a copy of the
        /// draw order of lstAnimations[0]'s first frame, so animations start with the same paint
        /// order.
        /// </summary>
        public classAnimation Animation_New(string strAnimation_Name)
        {
            classSprite sprite = this;
            classAnimation animation = new classAnimation(ref sprite);
            animation.Name = strAnimation_Name;
            lstAnimations.Add(animation);
            object objAnimation = animation;
            cAT_Animations.Insert(ref objAnimation, animation.Name);

            animation.Frame_Add(0);
            if (lstAnimations.Count > 1)
            {
                animation.lstFrames[0].lstDrawSequence.Clear();
                for (int index = 0; index < lstAnimations[0].lstFrames[0].lstDrawSequence.Count; index++)
                {
                    animation.lstFrames[0].lstDrawSequence.Add(lstAnimations[0].lstFrames[0].lstDrawSequence[index]);
                }
            }
            AlphabetizeAnimations();
            return animation;
        }

        /// <summary>
        /// Replaces the list with a name-sorted copy; draw_Animation_Frame falls back to the first
        /// entry when no animation is chosen.
        /// </summary>
        public void AlphabetizeAnimations()
        {
            var v1 = lstAnimations.OrderBy(animation => animation.Name);
            lstAnimations = v1.ToList();
        }

        /// <summary>
        /// Applies the frame's stored pose to the live limbs: hinge angle, contact factor and image
        /// index for hinged limbs, and draw center for every limb with data. It also rebuilds the
        /// frame's cache key from the image indexes.
        /// </summary>
        private void setFrameAnimationVariables(ref classAnimation cAnimation, ref classAnimation_Frame cFrame)
        {
            cFrame.strLimbDrawIndex_CacheTest = "";
            if (cAnimation != null && cFrame != null)
            {
                for (int index = 0; index < cFrame.lstData.Count; index++)
                {
                    classAnimation_Frame_LimbData data = cFrame.lstData[index];
                    if (data.Limb != null)
                    {
                        if (data.Limb.Hinge != null)
                        {
                            data.Limb.Hinge.Angle = data.Angle;
                            data.Limb.Hinge.SlaveContact_MagnitudeFactor = data.SlaveContactMagnitude_Factor;
                            data.Limb.intImageList_Index = data.ImageList_Index;

                            if (UseRamCache)
                            {
                                cFrame.strLimbDrawIndex_CacheTest += data.ImageList_Index.ToString() + ".";
                            }
                        }

                        // On the cached path limbs keep these stored centers; a full render resets
                        // and recomputes them.
                        data.Limb.ptDrawCenter = data.ptDrawCenter;
                    }
                }
            }
        }

        /// <summary>
        /// Renders the current frame of the caller's animation as a bitmap and updates the caller's
        /// position and draw data.
        /// </summary>
        public Bitmap draw_Animation_Frame(ref classSpriteData cSpriteData)
        {
            // Binary semaphore created with count 0 and released once in the constructor, so only
            // one frame render runs at a time per sprite; the finally releases it on every exit,
            // a return or an exception, or the next call would block forever.
            semDrawAnimation_Frame.WaitOne();
            try
            {
                // With no animation chosen, the first in lstAnimations is used. A frame index past
                // the end wraps to 0 and a non-positive size factor becomes 1, each written back
                // into cSpriteData.
                if (cSpriteData.cAnimationData.cAnimation == null) cSpriteData.cAnimationData.cAnimation = cSpriteData.cAnimationData.cSprite.lstAnimations[0];
                classAnimation cAnimation = cSpriteData.cAnimationData.cAnimation;

                if (cAnimation == null) return new System.Drawing.Bitmap(20, 20);

                if (cSpriteData.cAnimationData.intFrameIndex >= cAnimation.lstFrames.Count) cSpriteData.cAnimationData.intFrameIndex = 0;
                classAnimation_Frame cFrame = cSpriteData.cAnimationData.cAnimation.lstFrames[cSpriteData.cAnimationData.intFrameIndex];

                if (cSpriteData.cAnimationData.dblDrawSizeFactor <= 0) cSpriteData.cAnimationData.dblDrawSizeFactor = 1;
                DrawSizeFactor = cSpriteData.cAnimationData.dblDrawSizeFactor;
                cLimb_Master.DrawAngle = cSpriteData.cAnimationData.dblDrawAngle;

                if (cAnimation == null || cFrame == null)
                {
                    return null;
                }

                Bitmap bmp = null;

                Size size = new Size();

                setFrameAnimationVariables(ref cAnimation, ref cFrame);
                // Cache hit: the stored bitmap and a copy of its draw data are reused after
                // moveData, which shifts the caller's draw data as on the render path. Layout,
                // painting and mirroring are skipped.
                if (UseRamCache && cFrame.cCache.DrawAngle == cLimb_Master.DrawAngle && cFrame.cCache.DrawSizeFactor == DrawSizeFactor && string.Compare(cFrame.cCache.strLimbDrawIndex, cFrame.strLimbDrawIndex_CacheTest) == 0)
                {
                    cSpriteData.moveData();

                    cSpriteData.cDrawData_current = cFrame.cCache.cDrawData.Copy();
                    bmp = cFrame.cCache.bmp;
                }
                else
                {
                    // Full render: reset the bounds, mark the limbs that must be placed, then lay
                    // out from the master limb outward, growing ptTL and ptBR around each placed
                    // limb.
                    cFrame.resetTLBR();
                    setDrawPoints_PrePass(ref cFrame.lstDrawSequence);
                    setDrawPoints(ref cLimb_Master, ref cAnimation, ref cFrame);

                    // The bitmap size is the extent of the bounds; for example, ptTL (-30,-10) and
                    // ptBR (50,40) give 80 by 50.
                    size = new Size(cFrame.ptBR.X - cFrame.ptTL.X, cFrame.ptBR.Y - cFrame.ptTL.Y);

                    if (size.Width > 0 && size.Height > 0)
                    {
                        bmp = new Bitmap(size.Width, size.Height);
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            for (int index = 0; index < cFrame.lstDrawSequence.Count; index++)
                            {
                                classSprite_Limb limb = cFrame.lstDrawSequence[index];
                                if (limb == null || limb.Hinge == null)
                                {
                                    break;
                                }
                                // Shifts from layout coordinates to bitmap pixels and centers the
                                // scaled image. Continuing the example, a 20 by 10 image centered
                                // at (0,0) with factor 1 is drawn at (0+30-10, 0+10-5) = (20,5).
                                Point ptD = new Point((int)(limb.ptDrawCenter.X - cFrame.ptTL.X - (limb.bmpDraw.Width * DrawSizeFactor) / 2), (int)(limb.ptDrawCenter.Y - cFrame.ptTL.Y - (limb.bmpDraw.Height * DrawSizeFactor) / 2));
                                Rectangle rSource = new System.Drawing.Rectangle(classGraphics.ptZero, limb.bmpDraw.Size);
                                Rectangle rDest = new System.Drawing.Rectangle(ptD, new Size((int)(limb.bmpDraw.Width * DrawSizeFactor), (int)(limb.bmpDraw.Height * DrawSizeFactor)));
                                g.DrawImage(limb.bmpDraw, rDest, rSource, GraphicsUnit.Pixel);
                            }
                        }
                    }
                    else
                    {
                        // Empty bounds: a copy of the master limb's image is used instead, and the
                        // bounds are set to its size.
                        bmp = new Bitmap(cLimb_Master.bmpDraw, cLimb_Master.bmpDraw.Size);
                        cFrame.ptTL = classGraphics.ptZero;
                        cFrame.ptBR = new Point(bmp.Width, bmp.Height);
                    }

                    if (cFrame.Limb_DrawRelativeTo == null) cFrame.Limb_DrawRelativeTo = cLimb_Master;

                    // Rotate180FlipX flips the bitmap top to bottom. The vertical bounds are
                    // mirrored about y = 0, so a range of -10 to 40 with height 50 becomes -40 to
                    // 10, and every limb's vertical center is negated to match.
                    if (cFrame.Vertical_Mirror)
                    {
                        cFrame.ptTL.Y = -cFrame.ptTL.Y - bmp.Height;
                        cFrame.ptBR.Y = bmp.Height + cFrame.ptTL.Y;
                        bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                        for (int index = 0; index < lstLimbs.Count; index++)
                        {
                            lstLimbs[index].ptDrawCenter_Y *= -1;
                        }
                    }
                    // The same mirroring left to right: a range of -30 to 50 with width 80 becomes
                    // -50 to 30.
                    if (cFrame.Horizontal_Mirror)
                    {
                        cFrame.ptTL.X = -cFrame.ptTL.X - bmp.Width;
                        cFrame.ptBR.X = bmp.Width + cFrame.ptTL.X;
                        bmp.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        for (int index = 0; index < lstLimbs.Count; index++)
                        {
                            classSprite_Limb limb = lstLimbs[index];
                            limb.ptDrawCenter_X *= -1;
                        }
                    }
                    setSpriteDataInfo(ref cSpriteData, ref cFrame, ref bmp);
                }
                // Runs on both paths, so the caller's position moves on every call; the cache is
                // then refreshed with this call's inputs and result.
                setSpriteData_PT(ref cSpriteData, ref cFrame, ref bmp);

                cFrame.cCache.strLimbDrawIndex = cFrame.strLimbDrawIndex_CacheTest;
                cFrame.cCache.DrawAngle = cLimb_Master.DrawAngle;
                cFrame.cCache.DrawSizeFactor = DrawSizeFactor;
                cFrame.cCache.cDrawData = cSpriteData.cDrawData_current.Copy();
                cFrame.cCache.bmp = bmp;
                return bmp;
            }
            finally
            {
                semDrawAnimation_Frame.Release();
            }
        }

        /// <summary>
        /// Moves cSpriteData.pt by the current draw data's ptTransition. When a previous frame is
        /// known, ptTransition is first recomputed with SubTwoPoints from the positions of the new
        /// and old frames' anchor limbs, both looked up in the current position tree, with a
        /// missing name giving the default point. Otherwise the existing transition is reused,
        /// which on a cache hit is the cached copy's.
        /// </summary>
        public void setSpriteData_PT(ref classSpriteData cSpriteData, ref classAnimation_Frame cFrame, ref Bitmap bmp)
        {
            if (cSpriteData.cDrawData_current.cFrame == null) cSpriteData.cDrawData_current.cFrame = cFrame;

            if (cSpriteData.cDrawData_old.cFrame != null)
            {
                classSprite_Limb cLimb_old = cSpriteData.cDrawData_old.cFrame.Limb_DrawRelativeTo;
                classSprite_Limb cLimb_new = cFrame.Limb_DrawRelativeTo;

                Point ptOld = (Point)(cSpriteData.cDrawData_current.cAT_LimbPositions.Search(cLimb_old.Name) == null ? new Point() : cSpriteData.cDrawData_current.cAT_LimbPositions.Search(cLimb_old.Name));
                Point ptNew = (Point)(cSpriteData.cDrawData_current.cAT_LimbPositions.Search(cLimb_new.Name) == null ? new Point() : cSpriteData.cDrawData_current.cAT_LimbPositions.Search(cLimb_new.Name));

                cSpriteData.cDrawData_current.ptTransition = cMath3.SubTwoPoints(ptNew, ptOld);
            }
            cSpriteData.pt = cMath3.AddTwoPoints(cSpriteData.pt, cSpriteData.cDrawData_current.ptTransition);
        }

        /// <summary>
        /// Shifts the caller's draw data with moveData, then stores this render's bitmap and frame.
        /// Each draw sequence limb's center is indexed in bitmap pixels in a name tree and in a
        /// quad tree bounded by the bitmap, so (0,0) with ptTL (-30,-10) is stored as (30,10). Null
        /// entries are stored as the master limb.
        /// </summary>
        public void setSpriteDataInfo(ref classSpriteData cSpriteData, ref classAnimation_Frame cFrame, ref Bitmap bmp)
        {
            cSpriteData.moveData();

            cSpriteData.cDrawData_current.bmp = bmp;
            cSpriteData.cDrawData_current.cFrame = cFrame;
            RectangleF rBounds = new System.Drawing.RectangleF(classGraphics.ptZero, new Size(cFrame.ptBR.X - cFrame.ptTL.X, cFrame.ptBR.Y - cFrame.ptTL.Y));
            cSpriteData.cDrawData_current.cAT_LimbPositions = new classAlphaNumTree();
            cSpriteData.cDrawData_current.cQT_LimbPositions = new classQuadTree(rBounds);

            for (int index = 0; index < cFrame.lstDrawSequence.Count; index++)
            {
                classSprite_Limb cLimb = cFrame.lstDrawSequence[index];
                if (cLimb == null) cLimb = cLimb_Master;
                Point ptCenter = cMath3.SubTwoPoints(cLimb.ptDrawCenter, cFrame.ptTL);
                object objCenter = ptCenter;
                cSpriteData.cDrawData_current.cAT_LimbPositions.Insert(ref objCenter, cLimb.Name);
                object objLimb = cLimb;
                if (cSpriteData.cDrawData_current.cQT_LimbPositions.Insert(new PointF(ptCenter.X, ptCenter.Y), ref objLimb) == false) if (classSprite.ShowErrorMessages) MessageBox.Show("Failed to insert " + cLimb.Name + " point into QuadTree");
            }
        }

        /// <summary>
        /// Decides which limbs setDrawPoints will place. It resets every limb's flag and center,
        /// then, for each draw sequence entry up to the first null or the master limb, marks that
        /// limb and each master above it. For example, Hand hinged to Forearm hinged to the master
        /// marks Hand and Forearm.
        /// </summary>
        private void setDrawPoints_PrePass(ref System.Collections.Generic.List<classSprite_Limb> lstDrawSequence)
        {
            for (int k = 0; k < lstLimbs.Count; k++)
            {
                lstLimbs[k].SetDrawPosition = false;
                lstLimbs[k].ptDrawCenter = classGraphics.ptZero;
            }

            for (int index = 0; index < lstDrawSequence.Count; index++)
            {
                classSprite_Limb limb = lstDrawSequence[index];
                if (limb == null)
                {
                    break;
                }
                if (object.ReferenceEquals(limb, cLimb_Master))
                {
                    limb.SetDrawPosition = true;
                    break;
                }
                limb.SetDrawPosition = true;
                if (limb.Hinge != null)
                {
                    // Climbs master links until the master limb or an already marked limb, so
                    // shared chains are walked once; each limb passed on the way must have a
                    // hinge.
                    for (classSprite_Limb slave = limb.Hinge.Limb_Master; object.ReferenceEquals(slave, cLimb_Master) == false && slave.SetDrawPosition == false; slave = slave.Hinge.Limb_Master)
                    {
                        slave.SetDrawPosition = true;
                    }
                }
            }
            // Always marked, so layout starts from it.
            cLimb_Master.SetDrawPosition = true;
        }
        /// <summary>
        /// Lays out a limb and then, recursively, every limb below it, starting from the master
        /// limb. A marked limb with a hinged master gets its angle as master angle plus hinge
        /// angle, a matching image, and a center found from its master's center via the two hinge
        /// contacts. Other limbs only get the unrotated image of their current image index. Slaves
        /// are visited either way.
        /// </summary>
        private void setDrawPoints(ref classSprite_Limb cLimb, ref classAnimation cAnimation, ref classAnimation_Frame cFrame)
        {
            if (cLimb != null && cLimb.SetDrawPosition && cLimb.Hinge != null && cLimb.Hinge.Limb_Master != null)
            {
                Point ptMasterMaster = cLimb.Hinge.Limb_Master.ptDrawCenter;
                // Contact point on the master: the master's center plus the master-side contact,
                // rotated by the master's negative draw angle and scaled by DrawSizeFactor.
                Point ptContact = cMath3.AddTwoPoints(ptMasterMaster, cMath3.RadToPt(cLimb.Hinge.Contact.Master, -cLimb.Hinge.Limb_Master.DrawAngle, DrawSizeFactor));
                cLimb.DrawAngle = cLimb.Hinge.Limb_Master.DrawAngle + cLimb.Hinge.Angle;
                cLimb.bmpDraw = cLimb.GetImage(cLimb.DrawAngle);

                // Vector from the contact to this limb's center: the slave-side contact angle
                // minus the hinge and master angles, with its length scaled by the hinge's contact
                // factor and the size factor.
                classMath3.classRadialCoordinate cRadialCoordinate = new classMath3.classRadialCoordinate(cLimb.Hinge.Contact.Slave.Radians - cLimb.Hinge.Angle - cLimb.Hinge.Limb_Master.DrawAngle, cLimb.Hinge.Contact.Slave.Magnitude * cLimb.Hinge.SlaveContact_MagnitudeFactor * _dblDrawSizeFactor);
                Point ptSlaveContactToCenterDifference = cMath3.RadToPt(cRadialCoordinate, 0);

                cLimb.ptDrawCenter = cMath3.AddTwoPoints(ptContact, ptSlaveContactToCenterDifference);
                // Grows the bounds to hold the scaled image around its center. For example, center
                // (100,50), a 40 by 20 image and factor 1.5 give half-extents of 30 and 15, so x
                // spans 70 to 130 and y spans 35 to 65.
                if (cFrame.ptTL.X > cLimb.ptDrawCenter.X - (cLimb.bmpDraw.Width * DrawSizeFactor) / 2) cFrame.ptTL.X = cLimb.ptDrawCenter.X - (int)(cLimb.bmpDraw.Width * DrawSizeFactor) / 2;
                if (cFrame.ptTL.Y > cLimb.ptDrawCenter.Y - (cLimb.bmpDraw.Height * DrawSizeFactor) / 2) cFrame.ptTL.Y = cLimb.ptDrawCenter.Y - (int)(cLimb.bmpDraw.Height * DrawSizeFactor) / 2;
                if (cFrame.ptBR.X < cLimb.ptDrawCenter.X + (cLimb.bmpDraw.Width * DrawSizeFactor) / 2) cFrame.ptBR.X = cLimb.ptDrawCenter.X + (int)(cLimb.bmpDraw.Width * DrawSizeFactor) / 2;
                if (cFrame.ptBR.Y < cLimb.ptDrawCenter.Y + (cLimb.bmpDraw.Height * DrawSizeFactor) / 2) cFrame.ptBR.Y = cLimb.ptDrawCenter.Y + (int)(cLimb.bmpDraw.Height * DrawSizeFactor) / 2;
            }
            else
            {
                cLimb.bmpDraw = cLimb.lstImages[cLimb.intImageList_Index].bmpImages[0];
            }

            for (int index = 0; index < cLimb.lstHinge_Slaves.Count; index++)
            {
                classSprite_Limb cSlave = cLimb.lstHinge_Slaves[index].Limb_Slave;
                setDrawPoints(ref cSlave, ref cAnimation, ref cFrame);
            }
        }
    }
}
