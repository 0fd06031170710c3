/*
 * Loads the gymnast sprite's limb images from the resource folder, groups them into complete hair,
 * leotard and skintone sets, and runs each gymnast as its own borderless window that draws and
 * moves one animation frame per Animate call. classUniform.loadImages has to run before any
 * regular formGymnast is built. It parses *.rot and *.bmp names into static catalogs, rotating and
 * caching any bitmap that has no .rot file yet, and the collate methods then keep only the
 * complete sets. Build_Uniform picks a hair colour, leotard colour and skintone for each gymnast,
 * loads their .rot files and stores the image lists per limb name in that form's own classUniform.
 * Animate puts those lists onto the sprite's limbs before drawing, places the window, and at the
 * end of each animation loop steps the FSM property through entering, frolicking, touch reactions,
 * waving and exiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;
using SpriteEditor_2017;
using PerPixelForm;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;

namespace SpriteCloneMachine_Gymnasts
{
    /// <summary>
    /// Each instance is one gymnast: a per-pixel-alpha window whose bitmap is replaced by the drawn
    /// frame on every Animate call, with its own position, state machine and uniform.
    /// </summary>
    public class formGymnast : PerPixelAlphaForm
    {
        #region Variables

        /// <summary>
        /// Shared by every gymnast. The menu flips it, and each Animate call copies it into that
        /// form's TopMost, so one click reaches all windows within a frame.
        /// </summary>
        public static bool bolTopMost = true;

        /// <summary>
        /// Taken from the main form in InitSprite; classUniform keeps its own static pair, which
        /// loadImages sets.
        /// </summary>
        public static Form frmProbar;
        public static ProgressBar probar;
        #endregion//Variables

        #region Class classUniform

        /// <summary>
        /// The static members form the catalog of complete colour sets that all gymnasts share,
        /// filled by loadImages. The instance members hold one gymnast's chosen colours and its map
        /// from limb name to image list.
        /// </summary>
        public class classUniform
        {
            /// <summary>
            /// Set from the main form at the start of loadImages and used by ParseFilenames to
            /// advance the bar and change the caption.
            /// </summary>
            public static ProgressBar probar;
            public static Form frmProbar;

            #region enu: Leotard
            /// <summary>
            /// The four limbs a leotard colour must supply before collateLeotard accepts it;
            /// _numLimbs_Leotard is that count, 4.
            /// </summary>
            public enum enuGymnast_Leotard
            {
                ArmLeft,
                ArmRight,
                TorsoTop,
                TorsoBottom,
                _numLimbs_Leotard,
            }

            /// <summary>
            /// Maps a colour name to the list of accepted leotard images. lstLeotard_Colors holds
            /// the same lists in collation order, so Build_Uniform can pick one by random index.
            /// </summary>
            public static classAlphaNumTree cAT_Leotard_Color = new classAlphaNumTree();
            public static List<List<classRotatedImage>> lstLeotard_Colors = new List<List<classRotatedImage>>();
            #endregion//enu: Leotard

            #region enu: Hair
            /// <summary>
            /// Hair and Ponytail must both be present for a hair colour to be accepted;
            /// _numLimbs_Hair is 2.
            /// </summary>
            public enum enuGymnast_Hair
            {
                Hair,
                Ponytail,
                _numLimbs_Hair,
            }
            /// <summary>
            /// Filled by collateHair in the same way as the leotard pair. Build_Uniform picks a set
            /// by index and reads the colour name from its first entry.
            /// </summary>
            public static classAlphaNumTree cAT_Hair_Color = new classAlphaNumTree();
            public static List<List<classRotatedImage>> lstHair_Colors = new List<List<classRotatedImage>>();
            #endregion//enu: Hair

            public int intHair = 0;
            public int intSkintone = 0;
            public int intLeotard = 0;

            /// <summary>
            /// Chosen per gymnast in Build_Uniform. The leotard and skintone names are also built
            /// back into .rot file names there, so they must match the text parsed from the image
            /// file names.
            /// </summary>
            public string strHairColor = "default";
            public string strLeotardColor = "default";
            public string strSkintone = "default";

            /// <summary>
            /// Maps a skintone name to its full set of limb images, which Build_Uniform searches by
            /// name. lstSkintones holds the same sets for a random choice by index.
            /// </summary>
            public static classAlphaNumTree cAT_Skintone = new classAlphaNumTree();
            public static List<List<classRotatedImage>> lstSkintones = new List<List<classRotatedImage>>();
            /// <summary>
            /// Per gymnast: maps a limb name to a list parallel to that sprite limb's lstImages.
            /// Slot j holds this uniform's image set for the limb's j-th variant, or null where
            /// none was loaded; setSpriteUniform puts these lists onto the sprite's limbs before
            /// each draw.
            /// </summary>
            public classAlphaNumTree cAT_LimbImages_ByLimb = new classAlphaNumTree();
            /// <summary>
            /// Raw groups built by ParseFilenames before collation. Each maps a skintone name, or a
            /// colour name, to every parsed image carrying it, whatever limb that image belongs to.
            /// </summary>
            private static classAlphaNumTree cAT_SourceBY_Skintone = new classAlphaNumTree();
            private static classAlphaNumTree cAT_SourceBy_Color = new classAlphaNumTree();
            /// <summary>
            /// Stays null until the first getTypeAppearance call builds it.
            /// </summary>
            private static classAlphaNumTree cATTypeAppearance = null;
            /// <summary>
            /// Each name is a limb name, an underscore, then an enuTypeAppearance name.
            /// Build_Uniform splits the name at its first underscore, so limb names here must
            /// contain none. _numGymnast_Appearance is 22.
            /// </summary>
            public enum enuGymnast_Appearance
            {
                TorsoBottom_Leotard,
                LegLeft_Skintone, ShinLeft_Skintone, FootLeft_Skintone,
                LegRight_Skintone, ShinRight_Skintone, FootRight_Skintone,
                TorsoTop_SkintoneLeotard,
                ArmLeft_SkintoneLeotard, ForearmLeft_Skintone, HandLeft_Skintone,
                ArmRight_SkintoneLeotard, ForearmRight_Skintone, HandRight_Skintone,
                Head_Skintone, EyeLidLeft_Skintone, EyeLidRight_Skintone, Nose_Skintone,
                LipLower_General, Tongue_General, EyeLeft_General, EyeRight_General,
                _numGymnast_Appearance = EyeRight_General + 1,
            }
            /// <summary>
            /// The suffixes used in enuGymnast_Appearance. Leotard limbs come only from the leotard
            /// colour and Skintone limbs only from the skintone. SkintoneLeotard limbs merge both,
            /// and General limbs keep the sprite's own images.
            /// </summary>
            public enum enuTypeAppearance
            {
                Leotard, Skintone, SkintoneLeotard, General,
                _numTypeAppearance,
            }
            /// <summary>
            /// Forwards to the main form's instance, so the static loaders can animate its progress
            /// display.
            /// </summary>
            private static void Probar_Animate()
            {
                formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
            }

            private enum enuGymnast_Limbs
            {
                Gymnast_MasterLimb, Base,
                TorsoCrane, TorsoAxis, TorsoBottom,
                LegLeft, ShinLeft, FootLeft,
                LegRight, ShinRight, FootRight,
                TorsoTop,
                ArmLeft, ForearmLeft, HandLeft,
                ArmRight, ForearmRight, HandRight,
                Head, EyeLeft, EyeLidLeft, EyeRight, EyeLidRight, Nose, LipLower, Tongue, Hair, Ponytail,
                _numGymnastLimbs,
            }

            /// <summary>
            /// The seventeen limbs a skintone must supply; collateSkintone rejects a skintone that
            /// is missing any of them.
            /// </summary>
            private enum enuGymnast_Skintone
            {
                LegLeft,
                ShinLeft,
                FootLeft,
                LegRight,
                ShinRight,
                FootRight,
                TorsoTop,
                ArmLeft,
                ForearmLeft,
                HandLeft,
                ArmRight,
                ForearmRight,
                HandRight,
                Head,
                EyeLidLeft,
                EyeLidRight,
                Nose,
                _numGymnast_Skintone,
            }

            /// <summary>
            /// Keys are the full paths, without extension, of every .rot file parsed. A .bmp whose
            /// path without extension is already here is skipped, so its rotation is not repeated.
            /// </summary>
            private static classAlphaNumTree cAT_RotatedFiles = new classAlphaNumTree();
            #region class classRotatedImage
            /// <summary>
            /// One parsed image file: the limb it belongs to, its variant name and bitmaps in
            /// cLimbImages, the colour or skintone text from its name, and the path without
            /// extension used to find its .rot file.
            /// </summary>
            public class classRotatedImage
            {
                public classSprite_Limb.classSprite_Limb_Images cLimbImages = new classSprite_Limb.classSprite_Limb_Images();
                public string name_ColorOrSkintone;
                public classSprite_Limb cLimb;
                public string strFilename;
                /// <summary>
                /// Set by ParseFilenames when the file name ends in "skinned", and written to and
                /// read from the .rot file.
                /// </summary>
                public bool IsASkintone = false;
                public int intImageIndex = -1;
            }//end-class classRotatedImage
            #endregion//class classRotatedImage

            #region public methods
            /// <summary>
            /// Maps a suffix such as "SkintoneLeotard" to its enum value through a tree of every
            /// enuTypeAppearance name. The tree is built on the first call and reused; the text
            /// must equal a member name exactly.
            /// </summary>
            public static enuTypeAppearance getTypeAppearance(string strAppearance)
            {
                if (cATTypeAppearance == null)
                {
                    cATTypeAppearance = new classAlphaNumTree();
                    for (int i = 0; i < (int)enuTypeAppearance._numTypeAppearance; i++)
                    {
                        enuTypeAppearance e = (enuTypeAppearance)i;
                        object o = e;
                        cATTypeAppearance.Insert(ref o, e.ToString());
                    }
                }
                return (enuTypeAppearance)cATTypeAppearance.Search(strAppearance);
            }
            /// <summary>
            /// Resource files are read from and written to the folder this returns, and
            /// Build_Uniform appends file names straight onto it.
            /// </summary>
            public static string getDirectory()
            {
                string strDirectory = Directory.GetCurrentDirectory();
                // When run from a bin\Debug folder the project's Resources folder is used;
                // otherwise the working directory itself. Either ends with a separator.
                int index = strDirectory.IndexOf(@"\bin\Debug");
                // For example, a working directory of ...\Proj\bin\Debug gives
                // ...\Proj\Resources\, while any other directory only gains a trailing separator.
                if (index > 0)
                    strDirectory = strDirectory.Substring(0, index) + @"\Resources\";
                else
                    strDirectory += Path.DirectorySeparatorChar;
                return strDirectory;
            }
            #endregion//public methods

            #region Private Methods

            /// <summary>
            /// Builds the static catalogs in a fixed order. It lists the .rot and .bmp files,
            /// strips their extensions, parses the .rot names first and the .bmp names second, then
            /// collates the hair, leotard and skintone sets, changing the progress caption at each
            /// stage.
            /// </summary>
            public static void loadImages()
            {
                #region Files cAT and rotation
                string strDirectory = getDirectory();

                frmProbar = formSpriteCloneMachine_Gymnasts.instance.frmProgressBar;
                probar = formSpriteCloneMachine_Gymnasts.instance.proBar;

                probar.Value = 0;
                // Centres the progress form in the primary screen's working area; for a 1920-wide
                // area and a 400-wide form, Left is 760.
                frmProbar.Left = (Screen.PrimaryScreen.WorkingArea.Width - frmProbar.Width) / 2;
                frmProbar.Top = (Screen.PrimaryScreen.WorkingArea.Height - frmProbar.Height) / 2;
                frmProbar.Show();
                // Each caption change repaints the form at once, so the status text shows while
                // loading carries on inside this same call.
                frmProbar.TextChanged += new EventHandler(FrmProbar_TextChanged);
                frmProbar.Text = "Loading and Parsing images";

                // Only files directly in the folder are listed, as full paths.
                List<string> lstFiles = System.IO.Directory.GetFiles(strDirectory, "*.bmp").ToList();
                List<string> lstFilesRotationData = System.IO.Directory.GetFiles(strDirectory, "*.rot").ToList();
                Probar_Animate();
                removeExtensions(ref lstFilesRotationData);
                Probar_Animate();
                removeExtensions(ref lstFiles);
                // ParseFilenames advances the bar once per name, whether the name is parsed or
                // skipped, so the total of both lists is the bar's full range.
                probar.Maximum = lstFilesRotationData.Count + lstFiles.Count;

                cAT_RotatedFiles = new classAlphaNumTree();

                // The .rot names must be parsed first. They fill cAT_RotatedFiles, and the .bmp
                // pass then skips every bitmap whose cached rotation exists; in the other order,
                // every bitmap would be rotated and saved again.
                ParseFilenames(ref lstFilesRotationData, true);
                Probar_Animate();
                ParseFilenames(ref lstFiles, false);
                Probar_Animate();
                #endregion

                // The collate steps read the groups that ParseFilenames built, so they must follow
                // both parse passes.
                frmProbar.Text = "Collating Hair images";
                collateHair();
                frmProbar.Text = "Collating Leotard Images";
                collateLeotard();
                frmProbar.Text = "Collating Skintone Images";
                collateSkintone();
            }
            private static void FrmProbar_TextChanged(object sender, EventArgs e)
            {
                frmProbar.Refresh();
            }
            
            /// <summary>
            /// Walks every colour group in key order and keeps those holding both a Hair and a
            /// Ponytail image. strTargets starts as ".Hair.Ponytail.", and each limb name found is
            /// replaced by "." in a working copy. With one Hair and one Ponytail image the copy
            /// ends as "...." and the pair is kept. With only Hair images the copy stays
            /// "...Ponytail." and that remainder is shown in the message.
            /// </summary>
            private static void collateHair()
            {
                lstHair_Colors = new List<List<classRotatedImage>>();
                List<classAlphaNumTree.classTraversalReport_Record> lstTargets = cAT_SourceBy_Color.TraverseTree_InOrder();
                string strTargets = ".";
                Probar_Animate();
                for (int i = 0; i < (int)enuGymnast_Hair._numLimbs_Hair; i++)
                    strTargets += ((enuGymnast_Hair)i) + ".";

                Probar_Animate();
                //handle each color combo being searched
                for (int index = 0; index < lstTargets.Count; index++)
                {
                    Probar_Animate();
                    classAlphaNumTree.classTraversalReport_Record targetColor = lstTargets[index];
                    List<classRotatedImage> lstSearchFor = (List<classRotatedImage>)targetColor.data;
                    string colorName = targetColor.SearchKey;
                    List<classRotatedImage> lstFound = new List<classRotatedImage>();

                    // A colour group needs at least the hair limbs' count of images to be
                    // considered; smaller groups are skipped without a message.
                    if (lstSearchFor.Count >= (int)enuGymnast_Hair._numLimbs_Hair)
                    {
                        string strWorkCopy = strTargets;
                        //does our [Color] have each one of our [Hair] images?
                        for (int j = 0; j < lstSearchFor.Count && lstFound.Count < (int)enuGymnast_Hair._numLimbs_Hair; j++)
                        {
                            classRotatedImage data1 = lstSearchFor[j];
                            // This tests against strWorkCopy, so a hair limb already found
                            // (another of its variants) does not count again.
                            if (strWorkCopy.Contains(data1.cLimb.Name))
                            {
                                //found one
                                lstFound.Add(data1);
                                strWorkCopy = strWorkCopy.Replace(data1.cLimb.Name, ".");
                            }
                        }
                        //if found
                        if (lstFound.Count == (int)enuGymnast_Hair._numLimbs_Hair)
                        {
                            object o = lstFound;
                            cAT_Hair_Color.Insert(ref o, colorName);
                            lstHair_Colors.Add(lstFound);
                        }
                        else
                        {
                            // A colour group with no hair image at all, such as one holding only
                            // leotard limbs, leaves the copy equal to strTargets and raises no
                            // message; only partial hair sets are reported.
                            if (String.Compare(strWorkCopy, strTargets) != 0)
                                MessageBox.Show("the following images for the hair color(" + colorName + ") were not found :" + strWorkCopy);
                        }
                    }
                }
            }
            /// <summary>
            /// Follows the same procedure as collateHair over the same colour groups, but for the
            /// four leotard limbs. A group is kept when ArmLeft, ArmRight, TorsoTop and TorsoBottom
            /// all appear, and lstFound then holds the first image found for each.
            /// </summary>
            private static void collateLeotard()
            {
                Probar_Animate();
                lstLeotard_Colors = new List<List<classRotatedImage>>();
                List<classAlphaNumTree.classTraversalReport_Record> lstTargets = cAT_SourceBy_Color.TraverseTree_InOrder();
                string strTargets = ".";

                for (int i = 0; i < (int)enuGymnast_Leotard._numLimbs_Leotard; i++)
                    strTargets += ((enuGymnast_Leotard)i) + ".";

                //handle each color combo being searched
                for (int index = 0; index < lstTargets.Count; index++)
                {
                    Probar_Animate();
                    classAlphaNumTree.classTraversalReport_Record targetColor = lstTargets[index];
                    List<classRotatedImage> lstSearchFor = (List<classRotatedImage>)targetColor.data;
                    string colorName = targetColor.SearchKey;
                    List<classRotatedImage> lstFound = new List<classRotatedImage>();

                    // Groups with fewer images than leotard limbs are skipped silently.
                    if (lstSearchFor.Count >= (int)enuGymnast_Leotard._numLimbs_Leotard)
                    {
                        string strWorkCopy = strTargets;
                        //does our [Color] have each one of our [Leotard] images?
                        for (int j = 0; j < lstSearchFor.Count && lstFound.Count < (int)enuGymnast_Leotard._numLimbs_Leotard; j++)
                        {
                            classRotatedImage data1 = lstSearchFor[j];
                            // A leotard limb already found (another of its variants) does not
                            // count again.
                            if (strWorkCopy.Contains(data1.cLimb.Name))
                            {
                                //found one
                                lstFound.Add(data1);
                                strWorkCopy = strWorkCopy.Replace(data1.cLimb.Name, ".");
                            }
                        }
                        //if found
                        if (lstFound.Count == (int)enuGymnast_Leotard._numLimbs_Leotard)
                        {
                            object o = lstFound;
                            cAT_Leotard_Color.Insert(ref o, colorName);
                            lstLeotard_Colors.Add(lstFound);
                        }
                        else
                        {
                            // Colour groups with no leotard image, such as pure hair colours,
                            // leave the copy unchanged and are passed over without a message.
                            if (String.Compare(strWorkCopy, strTargets) != 0)
                                MessageBox.Show("the following images for the leotard color(" + colorName + ") were not found :" + strWorkCopy);
                        }
                    }
                }
            }
            /// <summary>
            /// Keeps every skintone group that covers all seventeen skintone limbs. Every image
            /// whose limb name occurs in strTargets is added, so a kept set holds all of the
            /// group's variants rather than one per limb.
            /// </summary>
            private static void collateSkintone()
            {
                lstSkintones = new List<List<classRotatedImage>>();
                List<classAlphaNumTree.classTraversalReport_Record> lstTargets = cAT_SourceBY_Skintone.TraverseTree_InOrder();
                string strTargets = ".";
                Probar_Animate();
                for (int i = 0; i < (int)enuGymnast_Skintone._numGymnast_Skintone; i++)
                    strTargets += ((enuGymnast_Skintone)i) + ".";

                //handle each color combo being searched
                for (int index = 0; index < lstTargets.Count; index++)
                {
                    Probar_Animate();
                    classAlphaNumTree.classTraversalReport_Record targetColor = lstTargets[index];
                    List<classRotatedImage> lstSearchFor = (List<classRotatedImage>)targetColor.data;
                    string strSkintone = targetColor.SearchKey;
                    List<classRotatedImage> lstFound = new List<classRotatedImage>();

                    // Groups with fewer images than there are skintone limbs are not collated;
                    // their limb names are printed and shown instead. Groups that are large enough
                    // but still incomplete are dropped without a message.
                    if (lstSearchFor.Count >= (int)enuGymnast_Skintone._numGymnast_Skintone)
                    {
                        string strWorkCopy = strTargets;
                        //does our [Skintone] have each one of our [Skintone] images?
                        for (int j = 0; j < lstSearchFor.Count; j++)
                        {
                            classRotatedImage data1 = lstSearchFor[j];
                            if (strTargets.Contains(data1.cLimb.Name))
                            {
                                //found one
                                lstFound.Add(data1);
                                strWorkCopy = strWorkCopy.Replace(data1.cLimb.Name, ".");
                            }
                        }
                        // Found names become ".", which leaves runs of dots; collapsing the runs
                        // shows whether the set is complete. If all seventeen were found, only "."
                        // is left; if the Nose is missing, ".Nose." is left.
                        while (strWorkCopy.Contains(".."))
                            strWorkCopy = strWorkCopy.Replace("..", ".");
                        //if found
                        if (strWorkCopy.Length == 1)
                        {
                            object o = lstFound;
                            cAT_Skintone.Insert(ref o, strSkintone);
                            lstSkintones.Add(lstFound);
                        }
                    }
                    else
                    {
                        string strMessage = "Limbs found in Skintone("+ strSkintone +")\r\n\t";
                        for (int i = 0; i < lstSearchFor.Count; i++)
                        {
                            strMessage += lstSearchFor[i].cLimb.Name + "\r\n\t";
                        }
                        Debug.Print(strMessage);
                        MessageBox.Show(strMessage);
                    }
                }
            }
            
            /// <summary>
            /// Turns each path (without extension) into a classRotatedImage and files it into the
            /// colour or skintone group named in it. Names read Limb_Colour or Limb_Variant_Colour,
            /// and a skintone name ends in "Skinned". "ArmLeft_Raised_Red" gives limb ArmLeft,
            /// variant Raised and colour Red; "Head_TanSkinned" gives limb Head, variant "default"
            /// and skintone Tan. With bolRotated false the bitmap is loaded, rotated and saved as
            /// .rot; with it true the path is recorded in cAT_RotatedFiles.
            /// </summary>
            private static void ParseFilenames(ref List<string> lstFiles, bool bolRotated)
            {
                for (int i = 0; i < lstFiles.Count; i++)
                {
                    string strFile = lstFiles[i];
                    int index = strFile.LastIndexOf(Path.DirectorySeparatorChar);
                    string strFilenameOnly = strFile;
                    // Without a separator, the whole string is taken as the file name.
                    if (index > 0)
                        strFilenameOnly = strFile.Substring(index + 1);
                    //insert into tree storing filename only
                    object o = cAT_RotatedFiles.Search(strFile);
                    Debug.Print(strFile);

                    // A path already in cAT_RotatedFiles, because its .rot file was parsed, is not
                    // parsed again and only advances the bar.
                    if (o == null)
                    {
                        classRotatedImage data = new classRotatedImage();
                        data.strFilename = strFile;
                        //parse filename 

                        //look for first _
                        index = strFilenameOnly.IndexOf("_");
                        // File names need an underscore: with none, IndexOf returns -1 and
                        // Substring(0, -1) throws ArgumentOutOfRangeException.
                        string strPrefix = strFilenameOnly.Substring(0, index);//limb-name

                        //look for second _
                        index = strFilenameOnly.IndexOf("_", (index + 1));
                        // A second underscore marks a variant between the first two underscores.
                        // Without it the variant is "default", a name that the file-name building
                        // in Build_Uniform leaves out.
                        if (index > 0)
                        {
                            data.cLimbImages.Name = strFilenameOnly.Substring(strPrefix.Length + 1, index - strPrefix.Length - 1);
                        }
                        else
                        {
                            data.cLimbImages.Name = "default";
                        }
                        // The limb is looked up by the name's prefix in the main sprite's limb
                        // tree, so prefixes must equal the sprite's limb names.
                        data.cLimb = (classSprite_Limb)formSpriteCloneMachine_Gymnasts.cSprite.cAT_Limbs.Search(strPrefix);
                        //rotate images (what caller should do!)
                        if (!bolRotated)
                        {
                            string newfilename = strFile + ".bmp";
                            // The array has room for four quadrants of NumImagesPerQuadrant
                            // images, and the loaded file goes into slot 0.
                            data.cLimbImages.bmpImages = new Bitmap[(4 * formSpriteCloneMachine_Gymnasts.cSprite.NumImagesPerQuadrant)];
                            // Copied into a 32-bit ARGB bitmap: Mono's MakeTransparent leaves the
                            // background of a 24-bit file opaque.
                            data.cLimbImages.bmpImages[0] = new Bitmap(System.Drawing.Image.FromFile(newfilename));
                            index = newfilename.LastIndexOf(Path.DirectorySeparatorChar);
                            if (index > 0)
                            {
                                // Drops the directory, the separator and the four-character ".bmp"
                                // (hence the 5), so the caption shows only the bare name, such as
                                // Head_Red.
                                newfilename = newfilename.Substring(index + 1, newfilename.Length - index - 5);
                            }
                            frmProbar.Text = "Rotating:" + newfilename;
                            classSprite_Limb.GenerateFirstQuadrantImages(ref data.cLimbImages, formSpriteCloneMachine_Gymnasts.cSprite.NumImagesPerQuadrant, new EventHandler(formSpriteCloneMachine_Gymnasts.instance.Probar_Animate_Event));
                        }
                        string txt1 = "";
                        string txt2 = "skinned";
                        // The test ignores case: the last seven characters are lowercased and
                        // compared with "skinned". A name of seven characters or fewer never
                        // counts as a skintone.
                        if (strFilenameOnly.Length > txt2.Length)
                        {
                            txt1 = strFilenameOnly.ToLower().Substring(strFilenameOnly.Length - txt2.Length);
                        }
                        index = strFilenameOnly.LastIndexOf("_");
                        if ((String.Compare(txt1, txt2) == 0) && (index > 0))
                        {
                            data.IsASkintone = true;
                            // Takes the text between the last underscore and "Skinned". For
                            // "Head_TanSkinned" (15 characters, last underscore at 4), the length
                            // is 15 - 4 - 7 - 1 = 3, which gives "Tan".
                            string strSkintone = strFilenameOnly.Substring(index + 1, strFilenameOnly.Length - index - txt2.Length - 1);

                            data.name_ColorOrSkintone = strSkintone;
                            // The first image of a skintone creates its list in the tree; later
                            // images of that skintone are appended to the same list.
                            object oSkintoneName = cAT_SourceBY_Skintone.Search(data.name_ColorOrSkintone);
                            if (oSkintoneName != null)
                                ((List<classRotatedImage>)oSkintoneName).Add(data);
                            else
                            {
                                oSkintoneName = new List<classRotatedImage>();
                                ((List<classRotatedImage>)oSkintoneName).Add(data);
                                object o2 = oSkintoneName;
                                cAT_SourceBY_Skintone.Insert(ref o2, data.name_ColorOrSkintone);
                            }
                        }
                        else
                        {
                            data.IsASkintone = false;
                            // The colour is everything after the last underscore, so a colour name
                            // cannot itself contain an underscore.
                            data.name_ColorOrSkintone = strFilenameOnly.Substring(index + 1);
                            object oColorName = cAT_SourceBy_Color.Search(data.name_ColorOrSkintone);
                            if (oColorName != null)
                                ((List<classRotatedImage>)oColorName).Add(data);
                            else
                            {
                                oColorName = new List<classRotatedImage>();
                                ((List<classRotatedImage>)oColorName).Add(data);
                                object o2 = oColorName;
                                cAT_SourceBy_Color.Insert(ref o2, data.name_ColorOrSkintone);
                            }
                        }
                        //Save this rotation data in a file for future loading
                        if (!bolRotated)
                            RotImage_Save(ref data, strFile + ".rot");



                        //store *.rot file info
                        if (bolRotated)
                        {
                            // Only .rot paths are recorded, keyed by their path without extension,
                            // which is exactly what the .bmp pass searches for.
                            object oKEY = lstFiles[i];

                            System.Diagnostics.Debug.Print(lstFiles[i]);
                            cAT_RotatedFiles.Insert(ref oKEY, lstFiles[i]);
                        }
                    }


                    // Advanced for every path, including those skipped as already cached.
                    probar.Value++;
                    probar.Refresh();
                }
            }
            
            /// <summary>
            /// Uses BinaryFormatter to write, in order, the colour or skintone name, the limb name,
            /// the variant name, the skintone flag and then the first NumImagesPerQuadrant bitmaps.
            /// RotImage_Load reads the same items in the same order, so the two methods must change
            /// together. FileMode.Create replaces any existing file.
            /// </summary>
            private static void RotImage_Save(ref classRotatedImage cRotImage, string strFilename)
            {
                FileStream fs = new FileStream(strFilename, FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                int cntImages = formSpriteCloneMachine_Gymnasts.cSprite.NumImagesPerQuadrant;

                formatter.Serialize(fs, cRotImage.name_ColorOrSkintone);
                formatter.Serialize(fs, cRotImage.cLimb.Name);
                formatter.Serialize(fs, cRotImage.cLimbImages.Name);
                formatter.Serialize(fs, cRotImage.IsASkintone);
                for (int iQuadrant = 0; iQuadrant < cntImages; iQuadrant++)
                {
                    formatter.Serialize(fs, cRotImage.cLimbImages.bmpImages[iQuadrant]);
                }
                fs.Close();
            }
            /// <summary>
            /// Reads a file written by RotImage_Save from the given path plus ".rot", and finds the
            /// limb again by name in the main sprite. The image count is not stored in the file, so
            /// NumImagesPerQuadrant must equal its value when the file was written. The array spans
            /// four quadrants, but only its first NumImagesPerQuadrant slots are filled. A null
            /// bitmap shows a message and loading goes on.
            /// </summary>
            public static classRotatedImage RotImage_Load(string strFilename)
            {
                FileStream fs = new FileStream(strFilename + ".rot", FileMode.Open);
                BinaryFormatter formatter = new BinaryFormatter();
                classRotatedImage cRotImage = new classRotatedImage();
                // The loaded data keeps its file name, so it can be loaded again from it.
                cRotImage.strFilename = strFilename;
                int cntImages = formSpriteCloneMachine_Gymnasts.cSprite.NumImagesPerQuadrant;
                cRotImage.name_ColorOrSkintone = (string)formatter.Deserialize(fs);
                string strLimbName = (string)formatter.Deserialize(fs);
                cRotImage.cLimb = (classSprite_Limb)formSpriteCloneMachine_Gymnasts.cSprite.cAT_Limbs.Search(strLimbName);
                cRotImage.cLimbImages.Name = (string)formatter.Deserialize(fs);
                cRotImage.IsASkintone = (bool)formatter.Deserialize(fs);
                cRotImage.cLimbImages.bmpImages = new Bitmap[(4 * cntImages)];
                for (int iQuadrant = 0; iQuadrant < cntImages; iQuadrant++)
                {
                    cRotImage.cLimbImages.bmpImages[iQuadrant] = (Bitmap)formatter.Deserialize(fs);
                    if (cRotImage.cLimbImages.bmpImages[iQuadrant] == null)
                        MessageBox.Show("null image loaded");
                }
                fs.Close();
                return cRotImage;
            }
            
            /// <summary>
            /// Cuts each path at its last dot, so "...\Head_Red.bmp" and "...\Head_Red.rot" both
            /// become "...\Head_Red". This is how a bitmap and its cache file meet in
            /// cAT_RotatedFiles. A string whose only dot is its first character is left as it is.
            /// </summary>
            private static void removeExtensions(ref List<string> lst)
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    string strTemp = lst[i];
                    int index = strTemp.LastIndexOf(".");
                    if (index > 0)
                        strTemp = strTemp.Substring(0, index);
                    lst[i] = strTemp;
                }
            }
            /// <summary>
            /// Returns the accepted hair set for a colour name from the shared tree, whatever this
            /// instance's own colours are.
            /// </summary>
            public List<classRotatedImage> getLimbImages_Hairs(string strHairColor)
            {
                #region check for match found in compare
                List<classRotatedImage> lstCompareTo_ColorHairList = (List<classRotatedImage>)cAT_Hair_Color.Search(strHairColor);
                return lstCompareTo_ColorHairList;
                #endregion
            }
            #endregion
        }
        #endregion//Class classUniform

        /// <summary>
        /// The states of one gymnast. The FSM property applies each state's setup, and Animate
        /// moves between states only when an animation loop ends.
        /// </summary>
        public enum enuGymast_FSM { newBorn, entering, frolicking, wrap_it_up, waving, exiting, quit, DontTouchMe, LeapAway, _NumGymnast_FSM, }
        /// <summary>
        /// Entering places the window off screen: X is a random value kept 100 pixels in from each
        /// side, and Y is 60 pixels above the top (walking down) or 60 below the bottom (walking
        /// up), chosen by an even or odd draw. Exiting, waving and DontTouchMe choose their
        /// animations and rewind to frame 0.
        /// </summary>
        public enuGymast_FSM FSM
        {
            get { return eFSM; }
            set
            {
                // Setting the state it already has does nothing, so repeating a state does not
                // restart its animation.
                if (eFSM != value)
                {
                    eFSM = value;
                    switch (eFSM)
                    {
                        case enuGymast_FSM.newBorn:
                            break;
                        case enuGymast_FSM.entering:
                            intRepCounter = 0;
                            intMaxReps = 10000;
                            int offset = 60;
                            cData.cAnimationData.intFrameIndex = 0;
                            cData.pt = new Point();
                            int xBorder = 100;
                            // For a 1920-wide working area, X = 100 + cRnd.getInt(0, 1720), so the
                            // start is at least 100 pixels from the left edge.
                            cData.pt.X = xBorder + cRnd.getInt(0, Screen.PrimaryScreen.WorkingArea.Width - (2 * xBorder));
                            if (cRnd.getInt(0, 128) % 2 == 0)
                            {
                                cData.pt.Y = -offset;
                                cData.cAnimationData.cAnimation = cData.cAnimationData.cSprite.lstAnimations[(int)enuGymnast_Animations.WalkDown00];
                            }
                            else
                            {
                                cData.pt.Y = Screen.PrimaryScreen.WorkingArea.Height + offset;
                                cData.cAnimationData.cAnimation = cData.cAnimationData.cSprite.lstAnimations[(int)enuGymnast_Animations.WalkUp00];
                            }
                            Location = cData.pt;
                            break;
                        case enuGymast_FSM.exiting:
                            intRepCounter = 0;
                            intMaxReps = 10000;
                            cData.cAnimationData.intFrameIndex = 0;
                            if (cRnd.getInt(0, 128) % 2 == 0)
                            {
                                intRepCounter = 0;
                                cData.cAnimationData.cAnimation = cData.cAnimationData.cSprite.lstAnimations[(int)enuGymnast_Animations.WalkDown00];
                            }
                            else
                            {
                                cData.cAnimationData.cAnimation = cData.cAnimationData.cSprite.lstAnimations[(int)enuGymnast_Animations.WalkUp00];
                            }
                            break;
                        case enuGymast_FSM.frolicking:
                            // With intMaxReps at 0, the default branch in Animate finds
                            // intRepCounter >= 0 at the next loop end and picks a random
                            // animation.
                            intMaxReps = 0;
                            break;
                        case enuGymast_FSM.waving:
                            intRepCounter = 0;
                            intMaxReps = 1;
                            cData.cAnimationData.intFrameIndex = 0;
                            cData.cAnimationData.cAnimation = (cRnd.getInt(0, 128) % 2 == 0) ? cData.cAnimationData.cSprite.lstAnimations[(int)enuGymnast_Animations.Waving_LeftHand00] : cData.cAnimationData.cSprite.lstAnimations[(int)enuGymnast_Animations.Waving_RightHand00];
                            break;
                        case enuGymast_FSM.DontTouchMe:
                            cData.cAnimationData.intFrameIndex = 0;
                            string strAnimation = "";
                            // The touched quadrant picks the matching DontTouchMe animation, and
                            // the enum's "00" suffix is cut off to get the key stored in
                            // cAT_Animations.
                            switch (eDontTouchMe)
                            {
                                case enuDontTouchMe.BL:
                                    strAnimation = enuGymnast_Animations.DontTouchMe_BL00.ToString();
                                    break;
                                case enuDontTouchMe.BR:
                                    strAnimation = enuGymnast_Animations.DontTouchMe_BR00.ToString();
                                    break;
                                case enuDontTouchMe.TL:
                                    strAnimation = enuGymnast_Animations.DontTouchMe_TL00.ToString();
                                    break;
                                case enuDontTouchMe.TR:
                                    strAnimation = enuGymnast_Animations.DontTouchMe_TR00.ToString();
                                    break;
                            }
                            strAnimation = strAnimation.Substring(0, strAnimation.Length - 2);
                            cData.cAnimationData.cAnimation = (classAnimation)cData.cAnimationData.cSprite.cAT_Animations.Search(strAnimation);
                            break;
                        case enuGymast_FSM.quit:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// The quadrant of the window the pointer moved in: top or bottom, left or right.
        /// </summary>
        public enum enuDontTouchMe { TL, TR, BL, BR, }
        /// <summary>
        /// pt is the screen point where the frame's reference limb is pinned. cAnimationData holds
        /// the sprite, the current animation and the frame index, and cDrawData_current supplies
        /// the limb positions after a draw.
        /// </summary>
        public classSpriteData cData = new classSpriteData();
        /// <summary>
        /// Setting it starts a named animation with a random repeat count read from the name's last
        /// two digits. For CartWheel_Left10 the key is "CartWheel_Left" and intMaxReps is 1 plus
        /// cRND.getInt(0, 10); a suffix of 00, as in WalkUp00, sets intMaxReps to 0. The counter
        /// and frame index are reset so the animation starts at its first frame.
        /// </summary>
        private enuGymnast_Animations eGymnast_Animation
        {
            get { return _eGymnast_Animation; }
            set
            {
                _eGymnast_Animation = value;
                string strName = _eGymnast_Animation.ToString();
                string strAnimation = strName.Substring(0, strName.Length - 2);
                string strIterations = strName.Substring(strAnimation.Length);
                int iterations = Convert.ToInt32(strIterations);
                if (iterations > 0) intMaxReps = 1 + cRND.getInt(0, iterations);
                else intMaxReps = 0;
                cData.cAnimationData.cAnimation = (classAnimation)cData.cAnimationData.cSprite.cAT_Animations.Search(strAnimation);
                intRepCounter = 0;
                cData.cAnimationData.intFrameIndex = 0;
            }
        }
        #region Variables
        /// <summary>
        /// Used only by the eGymnast_Animation setter; cRnd below serves every other random pick.
        /// </summary>
        classMath3.classRandom cRND = new classMath3.classRandom();
        classMath3 cMath3 = new classMath3();
        classMath3.classRandom cRnd = new classMath3.classRandom();

        /// <summary>
        /// Built in InitSprite, from the chosen colours by Build_Uniform, or from the sprite's own
        /// limb images for the loading sprite.
        /// </summary>
        classUniform cUniform = null;

        ContextMenu cmuContextMenu = new ContextMenu();
        MenuItem mnuQuit = new MenuItem();
        MenuItem mnuAddGymnasts = new MenuItem();
        MenuItem mnuSubGymnasts = new MenuItem();
        MenuItem mnuToggleRamCache = new MenuItem();
        MenuItem mnuToggle_TopMost = new MenuItem();

        /// <summary>
        /// The last frame drawn; Animate also uses its size for the off-screen wrap.
        /// </summary>
        Bitmap bmpImage = null;

        /// <summary>
        /// The loops the current animation may play and the loops it has played. In the default and
        /// LeapAway branches, Animate draws a new random animation once the counter reaches the
        /// maximum.
        /// </summary>
        int intMaxReps = 0;
        int intRepCounter = 0;
        enuDontTouchMe eDontTouchMe = enuDontTouchMe.TL;
        enuGymast_FSM eFSM = enuGymast_FSM.newBorn;
        /// <summary>
        /// Each name's last two digits give the maximum repetitions, and the rest is the
        /// animation's key in cAT_Animations. The walk and wave members are also used as indexes
        /// into the sprite's lstAnimations and compared with IndexOf, so their positions here must
        /// match that list.
        /// </summary>
        private enum enuGymnast_Animations
        {
            ArmsUpDown03, ArmSwinging03, ArmSwinging203, CartWheel_Left10, CartWheel_Right10, DontTouchMe_BL00, DontTouchMe_BR00, DontTouchMe_TL00, DontTouchMe_TR00, FistPump_Left01, FixHair01, FlexBiceps_Both01, FlexBiceps_Left01, FlexBiceps_Right01, Flip_BackRight05, Flowers01, FootWave_Left01, HeelKick_Left01, HeelKick_Right01, JumpingJacks10, JumpingSplits03, LeapLeft00, LeapRight00, Plank_Left01, Splits02, Squat20, StairStep_Left03, StretchLeg_Left04, StretchLeg_Right04, StretchTorso06, WalkDown00, WalkUp00, Waving_LeftHand00, Waving_RightHand00, Whoosh_Dance10, _numAnimations01,
        }
        enuGymnast_Animations _eGymnast_Animation = enuGymnast_Animations.ArmsUpDown03;

        /// <summary>
        /// True for the window shown while images load. It keeps the sprite's own images, has no
        /// context menu and repaints itself after each frame.
        /// </summary>
        public bool bol_I_Am_the_Loading_Sprite = false;
        #endregion

        #region Debug
        // In the temporary folder, which every machine has.
        string strDebug_Traverse = Path.Combine(Path.GetTempPath(), "TraverseTree_ByLimb.txt");
        #endregion//Debug

        #region Constructors
        /// <summary>
        /// Builds a regular gymnast with a random uniform.
        /// </summary>
        public formGymnast(ref classSprite cSprite)
        {
            InitSprite(ref cSprite, false);
        }
        /// <summary>
        /// Passing true builds the loading-screen gymnast.
        /// </summary>
        public formGymnast(ref classSprite cSprite, bool bolLoadingSprite)
        {
            InitSprite(ref cSprite, bolLoadingSprite);
        }
        /// <summary>
        /// The sprite goes into cData first, because setting Visible at the end raises
        /// VisibleChanged. That handler switches to entering, which reads the sprite's animations.
        /// </summary>
        private void InitSprite(ref classSprite cSprite, bool bolLoadingSprite)
        {
            cData.cAnimationData.cSprite = cSprite;
            frmProbar = formSpriteCloneMachine_Gymnasts.instance.frmProgressBar;
            probar = formSpriteCloneMachine_Gymnasts.instance.proBar;
            bol_I_Am_the_Loading_Sprite = bolLoadingSprite;

            // Restarts the debug trace file in the temporary folder each time a gymnast is built.
            debug_Traverse_clear();

            if (!bol_I_Am_the_Loading_Sprite)
            {
                formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();

                mnuAddGymnasts.Text = "Add Gymnasts";
                mnuAddGymnasts.Click += new EventHandler(MnuAddGymnasts_Click);
                cmuContextMenu.MenuItems.Add(mnuAddGymnasts);

                mnuSubGymnasts.Text = "Sub Gymnasts";
                mnuSubGymnasts.Click += new EventHandler(MnuSubGymnasts_Click);
                cmuContextMenu.MenuItems.Add(mnuSubGymnasts);

                mnuToggle_TopMost.Text = "Toggle TopMost";
                mnuToggle_TopMost.Click += new EventHandler(MnuToggle_TopMost_Click);
                cmuContextMenu.MenuItems.Add(mnuToggle_TopMost);

                mnuToggleRamCache.Text = "Toggle RAM Cache";
                mnuToggleRamCache.Click += new EventHandler(MnuToggleRamCache_Click);
                cmuContextMenu.MenuItems.Add(mnuToggleRamCache);

                mnuQuit.Text = "Quit";
                mnuQuit.Click += new EventHandler(MnuQuit_Click);
                cmuContextMenu.MenuItems.Add(mnuQuit);

                this.ContextMenu = cmuContextMenu;

                // Build_Uniform reads the static catalogs, so classUniform.loadImages must already
                // have run.
                Build_Uniform();
            }
            else
            {
                // The loading gymnast's uniform maps each limb name to a new list holding the same
                // image sets as that limb's lstImages, so setSpriteUniform puts the sprite's own
                // sets back onto it.
                cUniform = new classUniform();
                for (int i = 0; i < cSprite.lstLimbs.Count; i++)
                {
                    classSprite_Limb cLimb = cSprite.lstLimbs[i];
                    List<classSprite_Limb.classSprite_Limb_Images> lstImages = cLimb.lstImages;
                    List<classSprite_Limb.classSprite_Limb_Images> lstCopy = new List<classSprite_Limb.classSprite_Limb_Images>();
                    for (int j = 0; j < lstImages.Count; j++)
                    {
                        lstCopy.Add(lstImages[j]);
                    }
                    object o = lstCopy;
                    cUniform.cAT_LimbImages_ByLimb.Insert(ref o, cLimb.Name);
                }
            }
            this.Activated += new EventHandler(FormGymnast_Activated);
            // Being shown starts the walk in too, where activation comes later or never.
            this.VisibleChanged += new EventHandler(FormGymnast_Activated);
            this.MouseEnter += new EventHandler(FormGymnast_MouseEnter);
            this.MouseMove += new MouseEventHandler(FormGymnast_MouseMove);

            this.FormBorderStyle = FormBorderStyle.None;
            this.TopMost = true;
            this.ShowInTaskbar = false;
            // VisibleChanged is hooked above, so this line already moves a new gymnast from
            // newBorn to entering.
            this.Visible = true;
        }
        private void FormGymnast_MouseMove(object sender, MouseEventArgs e)
        {
            // Mono sends a move from outside the window when its menu closes; that is no touch.
            if (!this.ClientRectangle.Contains(e.Location))
                return;
            // The pointer position picks the quadrant. In a 120-pixel-wide window, X = 61 is right
            // and X = 60 is left; Y and the height follow the same rule.
            if (e.X > this.Width / 2)
            {
                if (e.Y > this.Height / 2)
                    eDontTouchMe = enuDontTouchMe.BR;
                else
                    eDontTouchMe = enuDontTouchMe.TR;
            }
            else
            {
                if (e.Y > this.Height / 2)
                    eDontTouchMe = enuDontTouchMe.BL;
                else
                    eDontTouchMe = enuDontTouchMe.TL;
            }
            // Because FSM only reacts to a change, further moves during the reaction leave the
            // animation running, though eDontTouchMe still follows the pointer and later decides
            // the leap direction.
            FSM = enuGymast_FSM.DontTouchMe;
        }
        private void FormGymnast_MouseEnter(object sender, EventArgs e)
        {
        }

        private void FormGymnast_Activated(object sender, EventArgs e)
        {
            // Only the first activation or showing starts the walk in; later ones leave the
            // state alone.
            switch (FSM)
            {
                case enuGymast_FSM.newBorn:
                    FSM = enuGymast_FSM.entering;
                    break;
            }
        }
        /// <summary>
        /// Chooses a hair colour, leotard colour and skintone, then fills
        /// cUniform.cAT_LimbImages_ByLimb with image sets loaded from their .rot files, one list
        /// per limb name. Hair limbs are loaded first. Then every enuGymnast_Appearance entry is
        /// resolved by its type: General limbs keep the sprite's lists, Leotard and Skintone limbs
        /// load one file per variant, and SkintoneLeotard limbs are drawn as skin over leotard.
        /// </summary>
        private void Build_Uniform()
        {
            #region make uniform
            cUniform = new classUniform();

            #region load hair
            formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
            // The number of gymnasts already running steers the random choices below.
            int count = formSpriteCloneMachine_Gymnasts.instance.lstGymnasts.Count;
            int iHair = 0;
            // Hair names containing "Mohawk" are drawn again unless the count is a nonzero
            // multiple of 12. With 12 or 24 gymnasts running a Mohawk may stay; with 0 or 5 it is
            // redrawn.
            do
            {
                iHair = cRnd.getInt(0, classUniform.lstHair_Colors.Count);
                cUniform.strHairColor = classUniform.lstHair_Colors[iHair][0].name_ColorOrSkintone;
            } while ((count % 12 != 0 && cUniform.strHairColor.IndexOf("Mohawk") >= 0) || (count == 0 && cUniform.strHairColor.IndexOf("Mohawk") >= 0));

                List<classUniform.classRotatedImage> lstHairColor = classUniform.lstHair_Colors[iHair];
                for (int i = 0; i < lstHairColor.Count; i++)
                {
                    formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
                    classUniform.classRotatedImage data0 = lstHairColor[i];
                    for (int j = 0; j < data0.cLimb.lstImages.Count; j++)
                    {
                        data0 = classUniform.RotImage_Load(data0.strFilename);
                        // On first use the limb's list is created with one slot per sprite
                        // variant, holding the loaded set in the slot whose variant name matches
                        // and null elsewhere. A later image for the same limb only fills its
                        // matching slot.
                        List<classSprite_Limb.classSprite_Limb_Images> lstInsertInto = (List<classSprite_Limb.classSprite_Limb_Images>)cUniform.cAT_LimbImages_ByLimb.Search(data0.cLimb.Name);
                        if (lstInsertInto == null)
                        {
                            lstInsertInto = new List<classSprite_Limb.classSprite_Limb_Images>();
                            for (int jj = 0; jj < data0.cLimb.lstImages.Count; jj++)
                            {
                                if (String.Compare(data0.cLimb.lstImages[jj].Name, data0.cLimbImages.Name) == 0)
                                    lstInsertInto.Add(data0.cLimbImages);
                                else
                                    lstInsertInto.Add(null);
                            }
                            object oTemp = lstInsertInto;
                            cUniform.cAT_LimbImages_ByLimb.Insert(ref oTemp, data0.cLimb.Name);
                        }
                        else
                        {
                            for (int jj = 0; jj < data0.cLimb.lstImages.Count; jj++)
                            {
                                if (String.Compare(data0.cLimb.lstImages[jj].Name, data0.cLimbImages.Name) == 0)
                                    lstInsertInto[jj] = data0.cLimbImages;
                            }
                        }
                    }
                }

            #endregion//load hair

            #region find/load appearance
            #region find/load leotard
            int iLeo = cRnd.getInt(0, classUniform.lstLeotard_Colors.Count);
            cUniform.strLeotardColor = classUniform.lstLeotard_Colors[iLeo][0].name_ColorOrSkintone;
            
            List<classUniform.classRotatedImage> lstLeotard_Colors = classUniform.lstLeotard_Colors[iLeo];
            // Groups the chosen leotard colour's images by limb name. The Leotard case only checks
            // that a limb is present; SkintoneLeotard uses the limb's list as the slots it
            // overwrites.
            classAlphaNumTree cFilter = new classAlphaNumTree();
            for (int i = 0; i < lstLeotard_Colors.Count; i++)
            {
                formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
                classUniform.classRotatedImage data0 = lstLeotard_Colors[i];

                List<classSprite_Limb.classSprite_Limb_Images> lstLeo_Insert = (List<classSprite_Limb.classSprite_Limb_Images>)cFilter.Search(data0.cLimb.Name);
                if (lstLeo_Insert == null)
                {
                    lstLeo_Insert = new List<classSprite_Limb.classSprite_Limb_Images>();
                    lstLeo_Insert.Add(data0.cLimbImages);
                    object oTemp = lstLeo_Insert;
                    cFilter.Insert(ref oTemp, data0.cLimb.Name);
                }
                else
                {
                    lstLeo_Insert.Add(data0.cLimbImages);
                }
            }
            #endregion//find/load leotard
            #region find/load skintone
            int iTone = 0;
            // Skintones containing "Black" are redrawn unless the count is a multiple of 4, and
            // those containing "Light" unless it is a multiple of 3. With 6 gymnasts running,
            // Black is redrawn and Light may stay; with 0 or 12, both may stay.
            do
            {
                iTone = cRnd.getInt(0, classUniform.lstSkintones.Count);
                cUniform.strSkintone = classUniform.lstSkintones[iTone][0].name_ColorOrSkintone;
            } while ((count % 4 != 0 && cUniform.strSkintone.IndexOf("Black") >= 0) || (count % 3 != 0 && cUniform.strSkintone.IndexOf("Light") >= 0));

            List<classUniform.classRotatedImage> lstSkintone = (List<classUniform.classRotatedImage>)classUniform.cAT_Skintone.Search(cUniform.strSkintone);
            classAlphaNumTree cFilterSkin = new classAlphaNumTree();
            for (int i = 0; i < lstSkintone.Count; i++)
            {
                formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
                classUniform.classRotatedImage data0 = lstSkintone[i];
                // Lowercased in place on the shared catalog entry, so the comparison below matches
                // variant names without regard to case, for every later gymnast too.
                data0.cLimbImages.Name = data0.cLimbImages.Name.ToLower();

                // Uses the same slot layout as the hair lists: one slot per sprite variant, filled
                // where the names match.
                List<classSprite_Limb.classSprite_Limb_Images> lstSkin_Insert = (List<classSprite_Limb.classSprite_Limb_Images>)cFilterSkin.Search(data0.cLimb.Name);
                if (lstSkin_Insert == null)
                {
                    lstSkin_Insert = new List<classSprite_Limb.classSprite_Limb_Images>();
                    for (int j = 0; j < data0.cLimb.lstImages.Count; j++)
                    {
                        if (String.Compare(data0.cLimb.lstImages[j].Name.ToLower(), data0.cLimbImages.Name) == 0)
                            lstSkin_Insert.Add(data0.cLimbImages);
                        else
                        {
                            lstSkin_Insert.Add(null);
                        }
                    }
                    object oTemp = lstSkin_Insert;
                    cFilterSkin.Insert(ref oTemp, data0.cLimb.Name);
                }
                else
                {
                    for (int j = 0; j < data0.cLimb.lstImages.Count; j++)
                    {
                        if (String.Compare(data0.cLimb.lstImages[j].Name.ToLower(), data0.cLimbImages.Name) == 0)
                        {
                            lstSkin_Insert[j] = data0.cLimbImages;
                        }
                    }
                }
            }
            #endregion//find/load skintone

            #region find/load appearance

            // Each name splits at its first underscore: "ArmLeft_SkintoneLeotard" gives limb
            // ArmLeft and type SkintoneLeotard.
            for (int iEnum = 0; iEnum < (int)classUniform.enuGymnast_Appearance._numGymnast_Appearance; iEnum++)
            {
                formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
                string strAppearance = (classUniform.enuGymnast_Appearance)iEnum + "";
                int index = strAppearance.IndexOf("_");
                string strLimbName = strAppearance.Substring(0, index);
                classSprite_Limb cLimb = (classSprite_Limb)formSpriteCloneMachine_Gymnasts.cSprite.cAT_Limbs.Search(strLimbName);
                strAppearance = (classUniform.enuGymnast_Appearance)iEnum + "";
                index = strAppearance.IndexOf("_");
                string strApperImageType = strAppearance.Substring(index + 1);
                classUniform.enuTypeAppearance eType = classUniform.getTypeAppearance(strApperImageType);
                if (eType == classUniform.enuTypeAppearance.General)
                {
                    // General limbs, such as the eyes and tongue, reuse the sprite limb's own list
                    // unchanged.
                    List<classSprite_Limb.classSprite_Limb_Images> lstImages = cLimb.lstImages;
                    object oGeneral = lstImages;
                    cUniform.cAT_LimbImages_ByLimb.Insert(ref oGeneral, cLimb.Name);
                }
                else
                {
                    // One null slot per variant; only the SkintoneLeotard case fills them.
                    List<classSprite_Limb.classSprite_Limb_Images> lstImages = new List<classSprite_Limb.classSprite_Limb_Images>();
                    classSprite_Limb.classSprite_Limb_Images[] aImages = new classSprite_Limb.classSprite_Limb_Images[cLimb.lstImages.Count];
                    lstImages = aImages.ToList();
                    for (int iImage = 0; iImage < cLimb.lstImages.Count; iImage++)
                    {
                        formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
                        switch (eType)
                        {
                            case classUniform.enuTypeAppearance.Leotard:
                                // For Leotard limbs this lookup only confirms that the chosen
                                // colour has the limb; the images themselves come from the .rot
                                // files loaded below.
                                List<classSprite_Limb.classSprite_Limb_Images> lstLeotard = (List<classSprite_Limb.classSprite_Limb_Images>)cFilter.Search(strLimbName);
                                if (lstLeotard == null)
                                {
                                    MessageBox.Show("LimbImages not found: Leotard");
                                }
                                else
                                {
                                    for (int iLimb = 0; iLimb < cLimb.lstImages.Count; iLimb++)
                                    {
                                        // Rebuilds the file name that ParseFilenames parsed.
                                        // Variant Raised of ArmLeft in colour Red gives
                                        // ArmLeft_Raised_Red, while the default variant of
                                        // TorsoBottom gives TorsoBottom_Red.
                                        string strFile = classUniform.getDirectory() + cLimb.Name + "_" +
                                            ((String.Compare(cLimb.lstImages[iImage].Name, "default") != 0) ?
                                            cLimb.lstImages[iImage].Name + "_" : "") +
                                            cUniform.strLeotardColor;
                                        classUniform.classRotatedImage data = classUniform.RotImage_Load(strFile);

                                        List<classSprite_Limb.classSprite_Limb_Images> lstInsertInto = (List<classSprite_Limb.classSprite_Limb_Images>)cUniform.cAT_LimbImages_ByLimb.Search(data.cLimb.Name);
                                        if (lstInsertInto == null)
                                        {
                                            lstInsertInto = new List<classSprite_Limb.classSprite_Limb_Images>();
                                            for (int jj = 0; jj < data.cLimb.lstImages.Count; jj++)
                                            {
                                                if (String.Compare(data.cLimb.lstImages[jj].Name, data.cLimbImages.Name) == 0)
                                                    lstInsertInto.Add(data.cLimbImages);
                                                else
                                                    lstInsertInto.Add(null);
                                            }
                                            object oTemp = lstInsertInto;
                                            cUniform.cAT_LimbImages_ByLimb.Insert(ref oTemp, data.cLimb.Name);
                                        }
                                        else
                                        {
                                            for (int jj = 0; jj < data.cLimb.lstImages.Count; jj++)
                                            {
                                                if (String.Compare(data.cLimb.lstImages[jj].Name, data.cLimbImages.Name) == 0)
                                                    lstInsertInto[jj] = data.cLimbImages;
                                            }
                                        }
                                    }
                                }
                                break;
                            case classUniform.enuTypeAppearance.Skintone:
                                for (int iLimb = 0; iLimb < cLimb.lstImages.Count; iLimb++)
                                {
                                    formSpriteCloneMachine_Gymnasts.instance.Probar_Animate();
                                    // Skintone files carry the skintone name followed by
                                    // "Skinned", as in Head_TanSkinned for the default variant.
                                    string strFile = classUniform.getDirectory() + cLimb.Name + "_" +
                                        ((String.Compare(cLimb.lstImages[iImage].Name, "default") != 0) ?
                                        cLimb.lstImages[iImage].Name + "_" : "") +
                                        cUniform.strSkintone + "Skinned";
                                    classUniform.classRotatedImage data = classUniform.RotImage_Load(strFile);
                                    List<classSprite_Limb.classSprite_Limb_Images> lstInsertInto = (List<classSprite_Limb.classSprite_Limb_Images>)cUniform.cAT_LimbImages_ByLimb.Search(data.cLimb.Name);
                                    if (lstInsertInto == null)
                                    {
                                        lstInsertInto = new List<classSprite_Limb.classSprite_Limb_Images>();
                                        for (int jj = 0; jj < data.cLimb.lstImages.Count; jj++)
                                        {
                                            if (String.Compare(data.cLimb.lstImages[jj].Name, data.cLimbImages.Name) == 0)
                                                lstInsertInto.Add(data.cLimbImages);
                                            else
                                                lstInsertInto.Add(null);
                                        }
                                        object oTemp = lstInsertInto;
                                        cUniform.cAT_LimbImages_ByLimb.Insert(ref oTemp, data.cLimb.Name);
                                    }
                                    else
                                    {
                                        for (int jj = 0; jj < data.cLimb.lstImages.Count; jj++)
                                        {
                                            // Only this update branch compares the variant names
                                            // without regard to case.
                                            if (String.Compare(data.cLimb.lstImages[jj].Name.ToLower(), data.cLimbImages.Name.ToLower()) == 0)
                                                lstInsertInto[jj] = data.cLimbImages;
                                        }
                                    }
                                }
                                break;
                            // Loads this variant's leotard part and skin part into the two
                            // filtered lists at index iImage, then merges them into a new image
                            // set at the same index of lstImages.
                            case classUniform.enuTypeAppearance.SkintoneLeotard:
                                List<classSprite_Limb.classSprite_Limb_Images> lstLimbImages = (List<classSprite_Limb.classSprite_Limb_Images>)cFilter.Search(strLimbName);
                                // Slot iImage must exist before the assignment below. Missing
                                // slots are filled with the limb's first image set and overwritten
                                // as their turn comes.
                                if (lstLimbImages.Count < cLimb.lstImages.Count)
                                {
                                    //extend the list so we can insert at specific locations
                                    int max = cLimb.lstImages.Count - lstLimbImages.Count;
                                    for (int abc = 0; abc < max; abc++)
                                    {
                                        lstLimbImages.Add(cLimb.lstImages[0]);
                                    }
                                }
                                if (lstLimbImages == null)
                                {
                                    MessageBox.Show("LimbImages not found: Leotard");
                                }
                                else
                                {
                                    // Limbs whose lowercased name starts with "arm" use one
                                    // leotard file for every variant. ArmLeft_Red serves every
                                    // ArmLeft variant, while a TorsoTop variant Bent reads
                                    // TorsoTop_Bent_Red.
                                    string strAppended = (cLimb.Name.ToLower().IndexOf("arm") == 0) ? "" : cLimb.lstImages[iImage].Name + "_";
                                    string strFile = classUniform.getDirectory() + cLimb.Name + "_" +
                                        ((String.Compare(cLimb.lstImages[iImage].Name, "default") != 0) ?
                                        strAppended : "") +
                                        cUniform.strLeotardColor;
                                    classUniform.classRotatedImage data = classUniform.RotImage_Load(strFile);
                                    lstLimbImages[iImage] = data.cLimbImages;
                                }
                                //load the skintoned limb
                                List<classSprite_Limb.classSprite_Limb_Images> lstSkinned = (List<classSprite_Limb.classSprite_Limb_Images>)cFilterSkin.Search(strLimbName);
                                // The skin list gets the same padding, so index iImage can be
                                // assigned.
                                if (lstSkinned.Count < cLimb.lstImages.Count)
                                {
                                    //extend the list so we can insert at specific locations
                                    int max = cLimb.lstImages.Count - lstSkinned.Count;
                                    for (int abc = 0; abc < max; abc++)
                                    {
                                        lstSkinned.Add(cLimb.lstImages[0]);
                                    }
                                }
                                if (lstSkinned == null)
                                {
                                    MessageBox.Show("LimbImages not found: Skintone");
                                }
                                else
                                {
                                    string strFile = classUniform.getDirectory() + cLimb.Name + "_" +
                                        ((String.Compare(cLimb.lstImages[iImage].Name, "default") != 0) ?
                                        cLimb.lstImages[iImage].Name + "_" : "") +
                                        cUniform.strSkintone + "Skinned";
                                    classUniform.classRotatedImage data = classUniform.RotImage_Load(strFile);
                                    lstSkinned[iImage] = data.cLimbImages;
                                }


                                //merge the above images into one image
                                lstImages[iImage] = new classSprite_Limb.classSprite_Limb_Images();
                                lstImages[iImage].Name = cLimb.lstImages[iImage].Name;
                                lstImages[iImage].bmpImages = new Bitmap[4 * formSpriteCloneMachine_Gymnasts.cSprite.NumImagesPerQuadrant];
                                //merge the images from each quadrant
                                for (int iQuadrant = 0; iQuadrant < formSpriteCloneMachine_Gymnasts.cSprite.NumImagesPerQuadrant; iQuadrant++)
                                {
                                    Bitmap bmpResult = lstLimbImages[iImage].bmpImages[iQuadrant];
                                    // A fresh canvas the size of the leotard image. The leotard is
                                    // drawn first, so the skin lies on top of it.
                                    Bitmap bmpWin = new Bitmap(bmpResult.Width, bmpResult.Height);
                                    using (Graphics gpDraw = Graphics.FromImage(bmpWin))
                                    {
                                        //Load the first
                                        Rectangle rcSrce = new Rectangle(classGraphics.ptZero, bmpResult.Size);
                                        Rectangle rcDest = new Rectangle(classGraphics.ptZero, bmpResult.Size);
                                        gpDraw.DrawImage(bmpResult, rcDest, rcSrce, GraphicsUnit.Pixel);
                                        //now write over the top of it the other image
                                        Bitmap bmpResult2 = lstSkinned[iImage].bmpImages[iQuadrant];
                                        // The skin bitmap's top-left pixel colour becomes
                                        // transparent, so only the skin shape covers the leotard.
                                        // MakeTransparent changes the loaded bitmap itself.
                                        bmpResult2.MakeTransparent(bmpResult2.GetPixel(0, 0));
                                        gpDraw.DrawImage(bmpResult2, rcDest, rcSrce, GraphicsUnit.Pixel);
                                    }
                                    lstImages[iImage].bmpImages[iQuadrant] = bmpWin;
                                }
                                //save merged image
                                object o2 = lstImages;
                                cUniform.cAT_LimbImages_ByLimb.Insert(ref o2, cLimb.Name);
                                break;
                            default:
                                // A type with no case here is reported once for each variant of
                                // the limb.
                                MessageBox.Show("incorrect Appearance Type");
                                break;
                        }
                    }
                }
            }
            #endregion//find/load appearance

            #endregion//find/load appearance
            #endregion//make uniform
        }
        #endregion

        #region Events Handlers
        /// <summary>
        /// Flips the shared flag; every gymnast picks it up on its next Animate call.
        /// </summary>
        private void MnuToggle_TopMost_Click(object sender, EventArgs e)
        {
            bolTopMost = !bolTopMost;
        }
        /// <summary>
        /// The setter has no case for wrap_it_up, so the running animation finishes its loop, and
        /// Animate then moves on to waving and exiting.
        /// </summary>
        private void MnuSubGymnasts_Click(object sender, EventArgs e)
        {
            FSM = enuGymast_FSM.wrap_it_up;
        }
        /// <summary>
        /// Adds one gymnast through the main form.
        /// </summary>
        private void MnuAddGymnasts_Click(object sender, EventArgs e)
        {
            int iNumToAdd = 1;
            formSpriteCloneMachine_Gymnasts.instance.AddGymnast(iNumToAdd);
        }
        private void MnuToggleRamCache_Click(object sender, EventArgs e)
        {
            formSpriteCloneMachine_Gymnasts.instance.ToggleUserRamCache();
        }
        /// <summary>
        /// Disposes the main form, not only this gymnast window.
        /// </summary>
        private void MnuQuit_Click(object sender, EventArgs e)
        {
            formSpriteCloneMachine_Gymnasts.instance.Dispose();
        }
        #endregion

        #region Animate

        /// <summary>
        /// Draws and advances one frame. The uniform's lists go onto the sprite's limbs first, then
        /// the frame is drawn and shown, and the window is moved so the frame's reference limb
        /// lands on cData.pt. The state machine advances only when the frame index wraps to 0,
        /// meaning the animation has finished a loop. Last, gymnasts outside the entering and
        /// exiting states wrap around the screen edges.
        /// </summary>
        public void Animate()
        {
            if (TopMost != bolTopMost)
                TopMost = bolTopMost;
            cData.cAnimationData.dblDrawSizeFactor = 1.0;
            classAnimation_Frame cFrame = cData.cAnimationData.cAnimation.lstFrames[cData.cAnimationData.intFrameIndex];
            #region fill Uniform
            setSpriteUniform(ref cFrame);
            #endregion


            bmpImage = cData.cAnimationData.cSprite.draw_Animation_Frame(ref cData);
            SetBitmap(bmpImage, 255);
            // The position recorded for the frame's reference limb during the draw. Subtracting it
            // from cData.pt places the window so that this limb sits at pt.
            Point ptRelToPoint = (Point)cData.cDrawData_current.cAT_LimbPositions.Search(cFrame.Limb_DrawRelativeTo.Name);
            this.Location = cMath3.SubTwoPoints(cData.pt, ptRelToPoint);
            // With 8 frames, index 7 wraps to 0, which marks the end of a loop.
            cData.cAnimationData.intFrameIndex = (cData.cAnimationData.intFrameIndex + 1) % cData.cAnimationData.cAnimation.lstFrames.Count;
            if (cData.cAnimationData.intFrameIndex == 0)
            {
                switch (FSM)
                {
                    // After one wave, the gymnast walks off.
                    case enuGymast_FSM.waving:
                        FSM = enuGymast_FSM.exiting;
                        break;
                    case enuGymast_FSM.exiting:
                        // The gymnast quits only once the walk has carried pt 200 pixels beyond
                        // the top or bottom of the working area; until then the walk loops again.
                        int offset = 200;
                        switch (cData.cAnimationData.cSprite.lstAnimations.IndexOf(cData.cAnimationData.cAnimation))
                        {
                            case (int)enuGymnast_Animations.WalkUp00:
                                if (cData.pt.Y < -offset)
                                    FSM = enuGymast_FSM.quit;
                                break;
                            case (int)enuGymnast_Animations.WalkDown00:
                                if (cData.pt.Y > Screen.PrimaryScreen.WorkingArea.Height + offset)
                                    FSM = enuGymast_FSM.quit;
                                break;
                        }
                        break;
                    case enuGymast_FSM.wrap_it_up:
                        FSM = enuGymast_FSM.waving;
                        break;
                    // The walk-in ends, and random routines begin, once pt crosses the middle of
                    // the working area from either side.
                    case enuGymast_FSM.entering:
                        switch (cData.cAnimationData.cSprite.lstAnimations.IndexOf(cData.cAnimationData.cAnimation))
                        {
                            case (int)enuGymnast_Animations.WalkUp00:
                                if (cData.pt.Y < Screen.PrimaryScreen.WorkingArea.Height / 2)
                                    FSM = enuGymast_FSM.frolicking;
                                break;
                            case (int)enuGymnast_Animations.WalkDown00:
                                if (cData.pt.Y > Screen.PrimaryScreen.WorkingArea.Height / 2)
                                    FSM = enuGymast_FSM.frolicking;
                                break;
                        }
                        break;
                    // After the touch reaction, the gymnast leaps away from the side that was
                    // touched: a touch on the left half leaps right, and one on the right half
                    // leaps left.
                    case enuGymast_FSM.DontTouchMe:
                        string strAnimation = "";
                        switch (eDontTouchMe)
                        {
                            case enuDontTouchMe.TL:
                            case enuDontTouchMe.BL:
                                strAnimation = enuGymnast_Animations.LeapRight00.ToString();
                                break;
                            case enuDontTouchMe.TR:
                            case enuDontTouchMe.BR:
                                strAnimation = enuGymnast_Animations.LeapLeft00.ToString();
                                break;
                        }
                        cData.cAnimationData.intFrameIndex = 0;
                        strAnimation = strAnimation.Substring(0, strAnimation.Length - 2);
                        cData.cAnimationData.cAnimation = (classAnimation)cData.cAnimationData.cSprite.cAT_Animations.Search(strAnimation);
                        FSM = enuGymast_FSM.LeapAway;
                        break;
                    // Leaving the leap sets frolicking, whose intMaxReps of 0 lets the incremented
                    // counter pass the test at once, so a new random animation is drawn.
                    case enuGymast_FSM.LeapAway:
                        FSM = enuGymast_FSM.frolicking;
                        intRepCounter++;

                        while (intRepCounter >= intMaxReps)
                            eGymnast_Animation = (enuGymnast_Animations)cRnd.getInt(0, (int)enuGymnast_Animations._numAnimations01);
                        break;
                    default:
                        // Counts another loop of the current routine. A new random routine is
                        // drawn when the count reaches intMaxReps; a draw whose intMaxReps is 0
                        // leaves the loop condition true, so another is drawn.
                        intRepCounter++;

                        while (intRepCounter >= intMaxReps)
                            eGymnast_Animation = (enuGymnast_Animations)cRnd.getInt(0, (int)enuGymnast_Animations._numAnimations01);
                        break;
                }
            }

            // Walking in and out must be able to leave the screen, so the wrap is skipped in those
            // states.
            if (!(FSM == enuGymast_FSM.exiting || FSM == enuGymast_FSM.entering))
            {
                // A window fully past the left edge moves right by the screen width plus twice the
                // image width: with a 1920-wide area and a 100-pixel image, pt.X gains 2120. The
                // vertical wrap uses the height plus one image height.
                if (this.Left + bmpImage.Width < 0)
                    cData.pt.X += Screen.PrimaryScreen.WorkingArea.Width + 2 * bmpImage.Width;
                if (this.Left > Screen.PrimaryScreen.WorkingArea.Width)
                    cData.pt.X -= Screen.PrimaryScreen.WorkingArea.Width + 2 * bmpImage.Width;

                if (this.Top + bmpImage.Height < 0)
                    cData.pt.Y += Screen.PrimaryScreen.WorkingArea.Height + bmpImage.Height;
                if (this.Top > Screen.PrimaryScreen.WorkingArea.Height)
                    cData.pt.Y -= Screen.PrimaryScreen.WorkingArea.Height + bmpImage.Height;
            }

            // Only the loading sprite forces an immediate repaint.
            if(bol_I_Am_the_Loading_Sprite)
                this.Refresh();
        }
        /// <summary>
        /// Puts this gymnast's limb lists onto the limbs in the frame's draw order; limbs without
        /// an entry are left as they are. A null limb stops the pass, so limbs after it in the
        /// sequence keep whatever lists they already had.
        /// </summary>
        private void setSpriteUniform(ref classAnimation_Frame cFrame)
        {
            for (int iLimbData = 0; iLimbData < cFrame.lstDrawSequence.Count; iLimbData++)
            {
                classSprite_Limb cLimb = cFrame.lstDrawSequence[iLimbData];
                if (cLimb == null)
                    return;
                List<classSprite_Limb.classSprite_Limb_Images> lstCopy = (List<classSprite_Limb.classSprite_Limb_Images>)cUniform.cAT_LimbImages_ByLimb.Search(cLimb.Name);
                if (lstCopy != null)
                {
                    cLimb.lstImages = lstCopy;
                }
            }
        }
        #endregion//Animate

        #region Debug
        /// <summary>
        /// Deletes the trace file and writes its header line again.
        /// </summary>
        private void debug_Traverse_clear()
        {
            if (File.Exists(strDebug_Traverse))
                File.Delete(strDebug_Traverse);
            File.AppendAllText(strDebug_Traverse, "cUniform.cAT_LimbImages_ByLimb.TraverseTree_InOrder() TEST");
        }
        /// <summary>
        /// Marks a problem if any sprite limb has a null image set. It then writes every entry of
        /// the uniform's limb map, with its variant names or a NULL marker naming the sprite's
        /// variant at that slot, to the trace file and the debug output. The text is shown in a
        /// message box only when a problem was found.
        /// </summary>
        private void debug_Traverse_ByLimb()
        {
            bool foundProblem = false;
            classSprite cSprite = formSpriteCloneMachine_Gymnasts.cSprite;
            for (int i = 0; i < cSprite.lstLimbs.Count; i++)
            {
                classSprite_Limb cLimb = cSprite.lstLimbs[i];
                for (int j = 0; j < cLimb.lstImages.Count; j++)
                {
                    classSprite_Limb.classSprite_Limb_Images cPair = cLimb.lstImages[j];
                    if (cPair == null)
                        foundProblem = true;

                }
            }

            List<classAlphaNumTree.classTraversalReport_Record> lstOut = cUniform.cAT_LimbImages_ByLimb.TraverseTree_InOrder();
            string strOut = "\r\n...................................................................";
            for (int i = 0; i < lstOut.Count; i++)
            {
                classAlphaNumTree.classTraversalReport_Record rec = lstOut[i];
                strOut += "\r\n\t" + rec.SearchKey;
                List<classSprite_Limb.classSprite_Limb_Images> lst = (List<classSprite_Limb.classSprite_Limb_Images>)rec.data;
                classSprite_Limb cLimb = (classSprite_Limb)cSprite.cAT_Limbs.Search(rec.SearchKey);
                for (int j = 0; j < lst.Count; j++)
                {
                    if (j > 0)
                        strOut += "\r\n\t\t";

                    if (lst[j] != null)
                        strOut += lst[j].Name;
                    else
                        strOut += "------------NULL:" + ((cLimb.lstImages[j] == null) ? "" : (cLimb.lstImages[j].Name + "---------------"));
                }
            }

            File.AppendAllText(strDebug_Traverse, strOut);
            Debug.Print(strOut);
            if (foundProblem)
                MessageBox.Show(strOut);
        }
        #endregion//Debug
    }
}
