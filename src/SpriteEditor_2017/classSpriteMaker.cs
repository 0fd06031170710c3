/*
 * Writes a sprite and its limbs, images and animations to a .sp3 file and reads it back with one
 * BinaryFormatter whose binder admits only string, Int32, Double, Boolean and Bitmap. Save writes
 * a flat run of values in a fixed order: a header, then limb records depth-first from the master
 * limb through Save_LimbRecursion, then animations with their frames, draw sequences and limb
 * data. Load reads the same values in the same order and rebuilds limbs, hinges and frames by
 * looking names up in cAT_Limbs, so any change to one side must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;

using static classMath3;
namespace SpriteEditor_2017
{
    public class classSpriteMaker
    {
        
       //--------------------------------------
        public static classSpriteMaker instance;
        /// <summary>
        /// Each Serialize call writes one value and each Deserialize call reads the next one. The
        /// stream carries no field names, so only the order of calls ties a value to its meaning.
        /// </summary>
        public static BinaryFormatter formatter = new BinaryFormatter() { Binder = new classSpriteFileBinder() };

        /// <summary>
        /// Static, so it is built once by the first constructor call and kept for every later
        /// instance.
        /// </summary>
        public static classSprite_Limb cLimb_DoNotDraw = null;

        /// <summary>
        /// Written as the master name of the limb that has no hinge, so its record has the same
        /// fields as every hinged limb record.
        /// </summary>
        const string conMasterLimb_HingeName = "___none___";
        const string conMasterLimb_MasterLimb = "___none___";

        /// <summary>
        /// Zero contact values written for the hingeless master limb, keeping its record the same
        /// length as a hinged limb's four doubles.
        /// </summary>
        const double conMasterLimb_Contact_MasterRad = (0);
        const double conMasterLimb_Contact_MasterMag = (0);
        const double conMasterLimb_Contact_SlaveRad = (0);
        const double conMasterLimb_Contact_SlaveMag = (0);

        /// <summary>
        /// The open stream of the current Save or Load; debug reads its Position in the output and
        /// rtf modes, so those modes need a stream already opened.
        /// </summary>
        FileStream fs = null;

        public const string conSpriteFileExtension = ".sp3";
        /// <summary>
        /// Names written through FormatString are cut to this many characters.
        /// </summary>
        const Int32 conMaxNameSize = 40;


        /// <summary>
        /// The number a new sprite starts with. A sprite's own NumImagesPerQuadrant decides how many
        /// bitmaps each image list writes and reads. That field is what Save and Load use, not this
        /// constant.
        /// </summary>
        public const int conNumImagesPerQuadrant = 32;

        //-------------------------------------------------------------
        //
        //      Debugging functions/s
        //
        //-------------------------------------------------------------
        enum enuDebugOutput { none, output, rtf, txt }; // where are debug messages routed to
        /// <summary>
        /// Collects rtf-mode debug lines in memory until debugSave writes them to disk.
        /// </summary>
        RichTextBox rtxDebug = new RichTextBox();       
        int intDebugIndent = 0;                         // used to give debug output (to RTF) proper spacing
        string strDebugFilename = "debug";              // for all debug file --files
        string strDebugPath = "c:\\debug\\";            // for all debug file -- files
        enuDebugOutput _eDebugOutput = enuDebugOutput.none; // debug is turned off by default

        // only the types a sprite file contains may be read back
        private class classSpriteFileBinder : SerializationBinder
        {
            /// <summary>
            /// Matches on the type's full name only and ignores assemblyName. Any other type in the
            /// stream throws SerializationException, which ends the running Load through its catch.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string).FullName) return typeof(string);
                if (typeName == typeof(Int32).FullName) return typeof(Int32);
                if (typeName == typeof(Double).FullName) return typeof(Double);
                if (typeName == typeof(Boolean).FullName) return typeof(Boolean);
                if (typeName == typeof(Bitmap).FullName) return typeof(Bitmap);
                throw new SerializationException("Type not allowed in sprite file: " + typeName);
            }
        }

        // ------------------------------------------------

        public classSpriteMaker()
        {
            // The newest instance replaces any earlier one in the static field.
            instance = this;
            classSprite tmpSprite = null;
            // Later constructor calls find the shared limb already set and skip building it again.
            if ( cLimb_DoNotDraw == null) cLimb_DoNotDraw = classSprite_Limb.New(classSprite.conDrawSequenceDoNotDraw,ref tmpSprite);
        }
      //remove whitespace from end of limb/animation name, then pad string recommended to be used before saving file
        public string FormatString(string str)
        {
            if (str.Length > conMaxNameSize) str = str.Substring(0, conMaxNameSize);
            else str.PadRight(conMaxNameSize);
            return str;
        }
        /// <summary>
        /// Builds a new classSprite with the given name.
        /// </summary>
        public classSprite New(string name)
        {
            classSprite cSpriteDuplicateName;
            classSprite cSprite_New=null;

            cSpriteDuplicateName = null;
            if ( cSpriteDuplicateName != null)
            {
                if (classSprite.ShowErrorMessages)
                {
                    if (MessageBox.Show("Sprites must have a unique name.  A sprite with the name " + name + " already exists.  Do you wish to overwrite?", "Name already exists", MessageBoxButtons.YesNo) == DialogResult.No) return null;
                    cSprite_New = cSpriteDuplicateName;
                }
            }

            return new classSprite(name);
        }
        /// <summary>
        /// Writes cSprite with the file's extension replaced by .sp3 and hands the final name back
        /// through the ref parameter. Any exception is caught, shown in a message box only when
        /// ShowErrorMessages is set and not rethrown, so the caller gets no failure signal and a
        /// partly written file can remain.
        /// </summary>
        public void Save(ref classSprite cSprite, ref string strFilename)
        {
           
            // Only a dot after the last path separator counts as an extension: "hero.png" becomes
            // "hero", while in "C:\old.v1\hero" the dot comes before the last backslash, nothing
            // is cut, and the result is "C:\old.v1\hero.sp3". A dot at index 0 is kept as well.
            int intPos = strFilename.LastIndexOf('.');
            if (intPos > 0 && intPos > strFilename.LastIndexOfAny(new char[] { '\\', '/' }))
            {
                strFilename = strFilename.Substring(0, intPos);
            }
            strFilename += conSpriteFileExtension;

            debugClear();
            eDebugOutput = enuDebugOutput.none;
           
            try
            {
                // FileMode.Create replaces any existing file with that name.
                fs = new FileStream(strFilename, FileMode.Create);

                // _____sprite info_________
                fs.Position = 0;

                debug("before sprite name");
                // Header order is name, images per quadrant, RAM-cache flag and limb count; Load
                // reads them back in exactly this order.
                formatter.Serialize(fs, FormatString(cSprite.Name));
                debug("after sprite name " + cSprite.Name);

                debug("before NumImagesPerQuadrant");
                // Written before any limb, because Load needs it to know how many bitmaps each
                // image list holds.
                formatter.Serialize(fs, cSprite.NumImagesPerQuadrant);
                debug("after NumIMagesPerQuadrant " + cSprite.NumImagesPerQuadrant);

                debug("before boolean : use RAM cache");
                formatter.Serialize(fs, cSprite.UseRamCache );
                debug("before boolean : use RAM cache");

                debug("before Limbs.Count");
                // Load reads back exactly this many limb records, so lstLimbs.Count must equal the
                // number of limbs reachable from cLimb_Master through the slave lists.
                formatter.Serialize(fs, cSprite.lstLimbs.Count);
                debug("after Limbs.Count " + cSprite.lstLimbs.Count.ToString());

                //------------
                debug("entering Recursion ");
                // Depth-first order from the master puts every limb after its own master. Load
                // relies on that, because it looks the master up by name while reading each slave.
                Save_LimbRecursion(ref cSprite.cLimb_Master, ref fs);

                eDebugOutput =enuDebugOutput.none;
                intDebugIndent = 0;
                debug("before animations count");
                //-------------------------------------------------------------
                //
                //              write animation info
                //
                //-------------------------------------------------------------
                formatter.Serialize(fs, cSprite.lstAnimations.Count);
                debug("after animations count");
                debug("forEach Animation");
                // number of Animations below
                for (int intFrame = 0; intFrame < cSprite.lstAnimations.Count; intFrame++)
                {
                    intDebugIndent = 1;

                    classAnimation cAnimation = cSprite.lstAnimations[intFrame];
                    debug("-------------------------------- start animation " + cAnimation.Name + "-----------------------------");
                    debug("before animation name " + cAnimation.Name);
                    formatter.Serialize(fs, FormatString(cAnimation.Name));
                    debug("after animation name " + cAnimation.Name);

                    //-------------------------------------------------------------
                    //
                    //          write animation/Frame info
                    //
                    //-------------------------------------------------------------

                    intDebugIndent = 1; debug("before FramesCount " + cAnimation.lstFrames.Count.ToString());
                    formatter.Serialize(fs, cAnimation.lstFrames.Count);
                    debug("after FramesCount " + cAnimation.lstFrames.Count.ToString());

                    debug("forEAch Frame");
                    // number of frames below
                    for (int intFrameCounter = 0; intFrameCounter < cAnimation.lstFrames.Count; intFrameCounter++)
                    {
                        intDebugIndent = 2; debug("forEAch --------------------------------------Frame[" + intFrameCounter.ToString() + "] loopStart----------------------------------");
                        classAnimation_Frame cFrame = cAnimation.lstFrames[intFrameCounter];

                        debug("before ptTL.x " + cFrame.ptTL.X.ToString());
                        // Each frame record is top-left X and Y, the vertical and horizontal
                        // mirror flags, the relative-to limb name, then the draw sequence and the
                        // limb data.
                        formatter.Serialize(fs, cFrame.ptTL.X);
                        debug("after ptTL.x " + cFrame.ptTL.X.ToString());

                        debug("before ptTL.y " + cFrame.ptTL.Y.ToString());
                        formatter.Serialize(fs, cFrame.ptTL.Y);
                        debug("after ptTL.y " + cFrame.ptTL.Y.ToString());

                        debug("before vertical mirror " + cFrame.Vertical_Mirror.ToString());
                        formatter.Serialize(fs, cFrame.Vertical_Mirror);
                        debug("after vertical mirror " + cFrame.Vertical_Mirror.ToString());

                        debug("before Horizontal mirror " + cFrame.Horizontal_Mirror.ToString());
                        formatter.Serialize(fs, cFrame.Horizontal_Mirror);
                        debug("after Horizontal mirror " + cFrame.Horizontal_Mirror.ToString());

                        debug("before Limb_DrawRelativeTo " + cFrame.ptTL.Y.ToString());
                        // "null" is written when no relative limb is set, so this field is always
                        // a string and the stream stays in step.
                        formatter.Serialize(fs, cFrame.Limb_DrawRelativeTo != null ? cFrame.Limb_DrawRelativeTo.Name : "null");
                        debug("after Limb_DrawRelativeTo " + cFrame.ptTL.Y.ToString());

                        //-------------------------------------------------------------
                        //
                        //              write drawsequence info
                        //
                        //-------------------------------------------------------------
                        debug("before drawSequence Count " + cFrame.lstDrawSequence.Count.ToString());
                        formatter.Serialize(fs, cFrame.lstDrawSequence.Count);
                        debug("after drawSequence Count " + cFrame.lstDrawSequence.Count.ToString());
                        debug("forEAch DrawSequenceLimb");
                        // Each entry is written by name; a null entry is written as the
                        // do-not-draw name, so the count just written always matches the names
                        // that follow.
                        for (int i = 0; i < cFrame.lstDrawSequence.Count; i++)
                        {
                            debug("-----------" + i.ToString() + ":" + (cFrame.lstDrawSequence[i] != null ? cFrame.lstDrawSequence[i].Name : "null") + " -------------");
                            intDebugIndent = 3;
                            if (cFrame.lstDrawSequence[i] == null) // null is used to say "dont draw anything on this sequence.  used for layers"
                            {
                                debug("before -do-not-draw-");
                                formatter.Serialize(fs, FormatString(classSprite.conDrawSequenceDoNotDraw));
                                debug("after -do-not-draw-");
                            }
                            else
                            {
                                debug("before " + cFrame.lstDrawSequence[i].Name);
                                formatter.Serialize(fs, FormatString(cFrame.lstDrawSequence[i].Name));
                                debug("after " + cFrame.lstDrawSequence[i].Name);
                            }
                        }

                        //-------------------------------------------------------------
                        //
                        //              write limbdata info
                        //
                        //-------------------------------------------------------------
                        intDebugIndent = 2; debug("forEach LimbData-----------------------------------------------");

                        // remember, this must be the same size as List_drawSequence
                        for (int intLimb = 0; intLimb < cAnimation.lstFrames[intFrameCounter].lstData.Count; intLimb++)
                        {
                            intDebugIndent = 3;
                            classAnimation_Frame_LimbData cLimbData = cFrame.lstData[intLimb];
                            debug("-------------limb:" + intLimb.ToString() + "(" + cLimbData.Limb.Name + ")---------------");
                            debug("before LimbName " + cLimbData.Limb.Name);
                            // Each limb-data record is limb name, angle, contact factor, draw
                            // center X and Y, then image list name.
                            formatter.Serialize(fs, FormatString(cLimbData.Limb.Name));
                            debug("after LimbName " + cLimbData.Limb.Name);


                            debug("before Angle" + cLimbData.Angle.ToString());
                            // Load unboxes these values straight to double, so the type written
                            // here has to match.
                            formatter.Serialize(fs, cLimbData.Angle);
                            debug("after Angle" + cLimbData.Angle.ToString());

                            debug("before SCMag_Factor" + cLimbData.SlaveContactMagnitude_Factor.ToString());
                            formatter.Serialize(fs, cLimbData.SlaveContactMagnitude_Factor);
                            debug("after SCMag_Factor" + cLimbData.SlaveContactMagnitude_Factor.ToString());

                            debug("before ptDrawTL.x" + cLimbData.ptDrawCenter.X.ToString());
                            // The draw center coordinates are Int32 values and Load unboxes them
                            // as Int32, so the point's integer type must be kept.
                            formatter.Serialize(fs, cLimbData.ptDrawCenter.X);
                            debug("after ptDrawCenter.x" + cLimbData.ptDrawCenter.X.ToString());

                            debug("before ptDrawCenter.y" + cLimbData.ptDrawCenter.Y.ToString());
                            formatter.Serialize(fs, cLimbData.ptDrawCenter.Y);
                            debug("after ptDrawCenter.y" + cLimbData.ptDrawCenter.Y.ToString());

                            debug("before LimbDrawList_Name " + cLimbData.ImageList_Name);
                            // Written without FormatString; Load reads it back untrimmed and
                            // passes it to the ImageList_Name setter.
                            formatter.Serialize(fs, cLimbData.ImageList_Name);
                            debug("after LimbDrawList_Name " + cLimbData.ImageList_Name);

                        }
                        debug("forEach Frame loopEnd");
                    }
                    debug("END OF aNIMATION " + cAnimation.Name);
                }

                intDebugIndent = 0;
                debug("AFter Animation Loop");
            }
            catch ( System.Exception err)
            {
                // The error is reported but swallowed, so the code below still runs and closes the
                // stream.
                if ( classSprite.ShowErrorMessages) MessageBox.Show("Error saving File(" + strFilename + "):" + err.Message, "Error");
            }
             strDebugFilename ="rtfSave";
            eDebugOutput = enuDebugOutput.none;   // jsut in case we are using debug outputs, we want to make this the last save
            debugSave();

            if (fs != null) fs.Close();
        }
        /// <summary>
        /// Writes one limb record and then recurses into each slave in lstHinge_Slaves order. A
        /// record is: name, master name, four contact doubles (master radians, master magnitude,
        /// slave radians, slave magnitude), the image list count, then each list's name followed by
        /// its bitmaps.
        /// </summary>
        private void Save_LimbRecursion(ref classSprite_Limb cLimb, ref FileStream fs)
        {
            intDebugIndent = 1; debug("Begin Recursion");
            debug("before cLimb.Name");
            // The limb name goes through FormatString, as the names that refer to it do.
            formatter.Serialize(fs, FormatString(cLimb.Name));
            debug("after cLimb.Name " + cLimb.Name);


            // A limb with no Hinge is written as the master; both branches write the same six
            // values, so Load reads every record the same way.
            if (cLimb.Hinge != null)
            {
                debug("not a master limb");
                debug("before LimbMasterName");
                formatter.Serialize(fs, FormatString(cLimb.Hinge.Limb_Master.Name));
                debug("after LimbMaster.Name " + cLimb.Hinge.Limb_Master.Name);

                debug("before cmRad");
                formatter.Serialize(fs, cLimb.Hinge.Contact.Master.Radians);
                debug("after cmRad " + cLimb.Hinge.Contact.Master.Radians.ToString());

                debug("before cmMag ");
                formatter.Serialize(fs, cLimb.Hinge.Contact.Master.Magnitude);
                debug("after cmMag " + cLimb.Hinge.Contact.Master.Magnitude.ToString());

                debug("before csRad");
                formatter.Serialize(fs, cLimb.Hinge.Contact.Slave.Radians);
                debug("after csRad " + cLimb.Hinge.Contact.Slave.Radians.ToString());

                debug("before csMag");
                formatter.Serialize(fs, cLimb.Hinge.Contact.Slave.Magnitude);
                debug("after csMag " + cLimb.Hinge.Contact.Slave.Magnitude.ToString());
            }
            else
            {
                debug("master limb");
                debug("before MasterHingeName ");
                debug("after MasterHingeName " + conMasterLimb_HingeName);
                debug("before MasterLimbName");
                formatter.Serialize(fs, FormatString(conMasterLimb_MasterLimb));
                debug("after MasterLimbName " + conMasterLimb_MasterLimb);

                debug("before cmRad");
                formatter.Serialize(fs, conMasterLimb_Contact_MasterRad);
                debug("after cmRad " + conMasterLimb_Contact_MasterRad);

                debug("before cmMag");
                formatter.Serialize(fs, conMasterLimb_Contact_MasterMag);
                debug("after cmMag " + conMasterLimb_Contact_MasterMag);

                debug("before csRad");
                formatter.Serialize(fs, conMasterLimb_Contact_SlaveRad);
                debug("after csRad " + conMasterLimb_Contact_SlaveRad);

                debug("before csMag");
                formatter.Serialize(fs, conMasterLimb_Contact_SlaveMag);
                debug("after csMag " + conMasterLimb_Contact_SlaveMag);
            }

            

            debug("before number of lists");
            // Load reads this count before it creates the limb's image lists.
            formatter.Serialize(fs, cLimb.lstImages.Count);
            debug("after number of lists " + cLimb.lstImages.Count.ToString());
            for (int i = 0; i < cLimb.lstImages.Count; i++)
            {
                classSprite_Limb.classSprite_Limb_Images cImageList = cLimb.lstImages[i];
                debug("before image list name");
                formatter.Serialize(fs, cImageList.Name);
                debug("after images list name :" + cImageList.Name);
                debug("forEach image");
                // Reads bmpImages from index 0 up to NumImagesPerQuadrant - 1, so each list's
                // array must be at least that long; these are the only slots Load fills back.
                for (int intImages = 0; intImages < cLimb.cSprite.NumImagesPerQuadrant; intImages++)
                {
                    intDebugIndent = 2;
                    Bitmap bmpImage = cImageList.bmpImages[intImages];

                    debug("before bmp");
                    formatter.Serialize(fs, bmpImage);
                    debug("after bmp");
                }
            }


            debug("forEach slave");
            for (int i = 0; i < cLimb.lstHinge_Slaves.Count; i++)
            {
   
                classSprite_Limb cSlave = cLimb.lstHinge_Slaves[i].Limb_Slave;
                // Recursion depth equals the depth of the limb tree, and each slave is written in
                // full before its next sibling.
                Save_LimbRecursion(ref cSlave, ref fs);
            }
            intDebugIndent = 1; debug("exit recursion :" + cLimb.Name);
           

        }


        enuDebugOutput eDebugOutput
        {
            get { return _eDebugOutput; }
            set { _eDebugOutput = value; }
        }
        /// <summary>
        /// Only the rtf mode writes anything here: it replaces the .rtf file under strDebugPath,
        /// writes the plain text beside it as .txt and prints it. The output and txt modes already
        /// emitted each line as it came.
        /// </summary>
        void debugSave()
        {
            switch ( eDebugOutput)
            {
                case enuDebugOutput.rtf:
                    string filenameRTF = strDebugPath + strDebugFilename + ".rtf";
                    if ( System.IO.File.Exists(filenameRTF)) System.IO.File.Delete(filenameRTF);
                    rtxDebug.SaveFile(filenameRTF);
                    System.IO.File.WriteAllText(strDebugPath + strDebugFilename + ".txt", rtxDebug.Text);
                    System.Diagnostics.Debug.Print(rtxDebug.Text);
                    break;
            }
        }
        void debugClear()
        {
            rtxDebug.Text = "";
        }
        /// <summary>
        /// In output mode each line is printed with the stream position; txt mode appends the
        /// message to the .txt file with no line break; rtf mode adds it to rtxDebug.
        /// </summary>
        void debug(String strMessage)
        {
            switch ( eDebugOutput)
            {
                case enuDebugOutput.output: System.Diagnostics.Debug.Print(strMessage + " (" + fs.Position + ")");
                    break;
                case enuDebugOutput.txt: System.IO.File.AppendAllText(strDebugPath+strDebugFilename + ".txt", strMessage);
                    break;
                case enuDebugOutput.rtf:

                    rtxDebug.Multiline = true;
                    // PadRight pads the two-character "\n\r" to a total width of intDebugIndent,
                    // so an indent of 3 adds one tab and indents 0 to 2 add none.
                    rtxDebug.Text += "\n\r".PadRight(intDebugIndent, '\t') + fs.Position + ":" + strMessage;

                    break;
            }

        }
       
        /// <summary>
        /// Holds one limb record while Load reads it, before the limb and its hinge exist; lstBmp
        /// gathers the bitmaps of one image list at a time.
        /// </summary>
        public class classLoadLimbsInfo
        {
            public string LimbName;
            public string HingeName;
            public string MasterLimbName;
            public classRadialCoordinate cRad_ContactMaster;
            public classRadialCoordinate cRad_ContactSlave;
            public List<Bitmap> lstBmp = new List<Bitmap>();
        }

        
       
        /// <summary>
        /// Reads a sprite in the order Save writes it. A missing file gives null and an optional
        /// message. A read error is reported only when ShowErrorMessages is set, and the sprite
        /// built so far is still returned with the limbs and animations already read; it is null
        /// only if the failure came before the sprite was created.
        /// </summary>
        public classSprite Load(string filename) // Version_Load_g3
        {
            debugClear();
            eDebugOutput = enuDebugOutput.none;

            classSprite cSprite = null;
            if (System.IO.File.Exists(filename))
            {
                try
                {
                    fs = new FileStream(filename, FileMode.Open);
                    fs.Position = 0;

                    intDebugIndent = 0;
                    debug("startLoad_G3");
                    debug("before spriteName");
                    String strSpriteName = ((String)formatter.Deserialize(fs)).Trim();
                    debug("before spriteName " + strSpriteName.ToString());
                    cSprite = new classSprite(strSpriteName);
                    // The constructor's default animation is removed so that only the file's
                    // animations remain.
                    cSprite.Animation_Delete( classSprite.conDefaultAnimationName);

                    debug("intNumimages");
                    // Read before any limb, because it sets how many bitmaps every image list
                    // reads.
                    cSprite.NumImagesPerQuadrant = (int)formatter.Deserialize(fs);
                    debug("after intNUmImages " + cSprite.NumImagesPerQuadrant.ToString());

                    debug("before boolean Use RAM Cache");
                    cSprite.UseRamCache = (bool)formatter.Deserialize(fs);
                    debug("after bool Use RAM Cache");
                    
                    debug("before intNumberLImbs");
                    Int32 intNumberLimbs = (Int32)formatter.Deserialize(fs);
                    debug("after intNumberLimibs " + intNumberLimbs.ToString());

                    debug("forEach Limb");

                    for (Int32 intLimb = 0; intLimb < intNumberLimbs; intLimb++)                 //<< load each LIMB(loop)
                    {
                        intDebugIndent = 1;

                        classLoadLimbsInfo cLLI = new classLoadLimbsInfo();
                        debug("before LimbName ");
                        // Read without Trim, unlike the master name below, and passed as it is to
                        // classSprite_Limb.New.
                        cLLI.LimbName = (String)formatter.Deserialize(fs);
                        debug("after limbName " + cLLI.LimbName);

                        debug("before HingeName");
                        debug("after hingeName " + cLLI.HingeName);

                        debug("before MasterLimbName");
                        // Trimmed before it is used as the search key in cAT_Limbs.
                        cLLI.MasterLimbName = ((String)formatter.Deserialize(fs)).Trim();
                        debug("after MasterLimbName " + cLLI.MasterLimbName);

                        debug("before MasterRad");
                        Double dblMasterRad = (Double)formatter.Deserialize(fs);
                        debug("after MasterRad " + dblMasterRad.ToString());

                        debug("before MasterMag");
                        Double dblMasterMag = (Double)formatter.Deserialize(fs);
                        debug("after MasterMag " + dblMasterMag.ToString());

                        cLLI.cRad_ContactMaster = new classRadialCoordinate(dblMasterRad, dblMasterMag);

                        debug("before SlaveRad");
                        Double dblSlaveRad = (Double)formatter.Deserialize(fs);
                        debug("after SlaveRad " + dblSlaveRad.ToString());
                        debug("before SlaveMag");
                        Double dblSlaveMag = (Double)formatter.Deserialize(fs);
                        debug("after SlaveMag " + dblSlaveMag.ToString());
                        cLLI.cRad_ContactSlave = new classRadialCoordinate(dblSlaveRad, dblSlaveMag);

                        debug("before number of lists");
                        Int32 intListCount = (Int32)formatter.Deserialize(fs);
                        debug("after number of lists:" + intListCount.ToString());
                        classSprite_Limb cLimb = null;
                        // A record whose name contains "_MasterLimb" creates no new limb. Its
                        // image lists are still read below so the stream stays in step, but they
                        // are attached to nothing.
                        if (cLLI.LimbName.IndexOf("_MasterLimb") < 0)
                        {
                            cLimb = classSprite_Limb.New(cLLI.LimbName, ref cSprite);
                            
                            // The new limb's starting image lists are removed so that only the
                            // lists from the file are kept.
                            cLimb.lstImages.Clear();
                        }

                            for (Int32 intList = 0; intList < intListCount; intList++)
                        {
                            
                            classSprite_Limb.classSprite_Limb_Images cList = new classSprite_Limb.classSprite_Limb_Images();
                           
                            debug("before Image List Name:");
                            cList.Name = (string) formatter.Deserialize(fs);

                            if ( cLimb != null && cLimb.lstImages != null )
                            {
                                cLimb.lstImages.Add(cList);
                                object objLimbImage = cList;
                                // Also added to the limb's name tree so the list can be found by
                                // name.
                                cLimb.cAT_LimbImages.Insert(ref objLimbImage, cList.Name);
                            }
                            debug("after Image list name:" + cList.Name);
                         
                            debug("forEach Bitmap");
                            
                            // load the bmps

                            for (Int32 intLimbImage = 0; intLimbImage < cSprite.NumImagesPerQuadrant; intLimbImage++)
                            {
                                intDebugIndent = 2;
                                debug("before BMP");

                                Bitmap bmpCurrent = (Bitmap)formatter.Deserialize(fs);
                                debug("after Bmp ");
                                cLLI.lstBmp.Add(bmpCurrent);
                            }
                            // save the bmps into the current image list
                            if ( cLimb != null)
                            {
                                // With 32 images per quadrant the array gets 128 slots, and only
                                // indexes 0 to 31 are filled from the file; the rest stay null.
                                cLimb.lstImages[intList].bmpImages = new Bitmap[4 * cSprite.NumImagesPerQuadrant];
                                for (int intLimbImage = 0; intLimbImage < cSprite.NumImagesPerQuadrant; intLimbImage++) cLimb.lstImages[intList].bmpImages[intLimbImage] = cLLI.lstBmp[intLimbImage];
                                // Cleared so the next list's bitmaps start again at index 0 of
                                // lstBmp.
                                cLLI.lstBmp.Clear();
                            }

                            // ==========create the parent for this Limb.
                            if (intList == 0)
                                if (cLLI.LimbName.IndexOf("MasterLimb") < 0)
                                {
                                    // Relies on Save's depth-first order, which writes each master
                                    // before its slaves; if the name is not found, the null master
                                    // makes the next calls throw and the outer catch ends the
                                    // load.
                                    classSprite_Limb cLimbMaster = (classSprite_Limb)cSprite.cAT_Limbs.Search(cLLI.MasterLimbName);
                                    cLimb.Hinge = new classSprite_Hinge(ref cSprite, ref cLimb, ref cLimbMaster);
                                    // slave name MUST be assigned to master BEFORE loading contact data
                                    cLimbMaster.Slave_Add(ref cLimb);
                                    cLimb.Hinge.Contact.Master = cLLI.cRad_ContactMaster;
                                    cLimb.Hinge.Contact.Slave = cLLI.cRad_ContactSlave;
                                }
                        }
                    }
                    intDebugIndent = 0;
                    eDebugOutput = enuDebugOutput.none;
                    debug("before numAnimations");
                    // Limbs are done; the animation section follows.
                    Int32 intAniCount = (Int32)formatter.Deserialize(fs);

                    debug("after numAnimations " + intAniCount.ToString());

                    debug("forEAch Animation");

                    // load Animations

                    cSprite.cAT_Animations = new classAlphaNumTree();
                    for (Int32 intAni = 0; intAni < intAniCount; intAni++)
                    {
                        intDebugIndent = 1;

                        classAnimation cAnimation = new classAnimation(ref cSprite);

                        debug("-------------------------start animation [" + intAni.ToString() + "]" + cAnimation.Name + "--------------------");
                        // Added to the list before its fields are read, so an animation that fails
                        // partway stays in lstAnimations, while its insert into cAT_Animations
                        // below is never reached.
                        cSprite.lstAnimations.Add(cAnimation);
                        debug("before animation Name");
                        cAnimation.Name = ((String)formatter.Deserialize(fs)).Trim();
                        debug("after animation Name " + cAnimation.Name);


                        intDebugIndent = 1;
                        // A failure inside one animation is written to the debug output here and
                        // passed on, since the rest of the stream can no longer be read in step.
                        try
                        {
                            debug("Before numFrames");
                            Int32 intFrameCount = (Int32)formatter.Deserialize(fs);
                            debug("after numFrames " + intFrameCount.ToString());
                            debug("forEach Frame");
                            for (Int32 intFrame = 0; intFrame < intFrameCount; intFrame++)
                            {
                                debug("--------------------------------Framecounter:(" + intFrame.ToString() + ")-----------------------------");

                                intDebugIndent = 2;
                                classAnimation_Frame cFrame = new classAnimation_Frame();
                                // The frame is attached before its fields are read, so a failure
                                // leaves a partly filled frame in the animation.
                                cAnimation.lstFrames.Add(cFrame);

                                debug("before FramePtTL.x");
                                cFrame.ptTL.X = (Int32)formatter.Deserialize(fs);
                                debug("after FramePtTL.x " + cFrame.ptTL.X.ToString());

                                debug("before FramePtTL.y");
                                cFrame.ptTL.Y = (Int32)formatter.Deserialize(fs);
                                debug("after FramePtTL.y " + cFrame.ptTL.Y.ToString());


                                debug("before Vertical mirror");
                                cFrame.Vertical_Mirror = (Boolean)formatter.Deserialize(fs);
                                debug("after Vertical mirror:" + cFrame.Vertical_Mirror.ToString());


                                debug("before Horizontal mirror");
                                cFrame.Horizontal_Mirror = (Boolean)formatter.Deserialize(fs);
                                debug("after Horizontal mirror:" + cFrame.Horizontal_Mirror.ToString());


                                debug("before Limb_DrawRelativeTo ");
                                string strLimbRelativeTo = (String)formatter.Deserialize(fs);
                                // Read without Trim and looked up directly; the result is whatever
                                // Search returns for that string.
                                cFrame.Limb_DrawRelativeTo = (classSprite_Limb)cSprite.cAT_Limbs.Search(strLimbRelativeTo);
                                debug("after Limb_DrawRelativeTo " + cFrame.ptTL.Y.ToString());

                                debug("before NumInDrawSequence");
                                Int32 intNumInDrawSequence = (Int32)formatter.Deserialize(fs);
                                debug("after NumInDrawSequence " + intNumInDrawSequence.ToString());
                                
                                debug("forEAch LimbInDrawSequence");
                                for (Int32 intLimb = 0; intLimb < intNumInDrawSequence; intLimb++)
                                {
                                    intDebugIndent = 2;
                                    debug("before DrawSequence LimbName");
                                    // Names are trimmed and looked up in cAT_Limbs, and each
                                    // result is added even when the search finds nothing.
                                    string limbNameInDrawSequence = ((String)formatter.Deserialize(fs)).Trim();
                                    debug("after DrawSequence LimbName " + limbNameInDrawSequence);
                                    debug ("-----------------------------Limb[" + intLimb.ToString() + "]" + limbNameInDrawSequence + "-------------------");
                                    classSprite_Limb cLimbInDrawSequence = (classSprite_Limb)cSprite.cAT_Limbs.Search(limbNameInDrawSequence);
                                    cFrame.lstDrawSequence.Add(cLimbInDrawSequence);
                                }

                                debug("----------------------------------forEach LimbToDraw");
                                
                                // Reads one limb-data record per draw-sequence entry, which is why
                                // Save needs lstData and lstDrawSequence to be the same length.
                                for (Int32 intLimb = 0; intLimb < intNumInDrawSequence; intLimb++)
                                {
                                    intDebugIndent = 3;
                                    classAnimation_Frame_LimbData cLimbData = new classAnimation_Frame_LimbData();
                                    cFrame.lstData.Add(cLimbData);

                                    debug("before LimbName");
                                    string limbName= ((String)formatter.Deserialize(fs)).Trim();
                                    debug("-------------------LImbCounter(" + intLimb.ToString() + ")" + limbName+ "--------------------");
                                    cLimbData.Limb = (classSprite_Limb)cSprite.cAT_Limbs.Search(limbName);
                                    // A name not found in cAT_Limbs falls back to the master limb,
                                    // so Limb is set before ImageList_Name below is assigned.
                                    if ( cLimbData.Limb == null)
                                    {
                                        cLimbData.Limb = cSprite.cLimb_Master;
                                        debug("after Limbname : Null");
                                    }
                                    else debug ("after LimbName " + cLimbData.Limb.Name);
                                    debug("before Angle");
                                    // Unboxing with a cast needs the stored object to be exactly a
                                    // Double; Save writes Angle and the contact factor as Double.
                                    cLimbData.Angle = (double)formatter.Deserialize(fs);
                                    debug("after Angle " + cLimbData.Angle.ToString());

                                    debug("before SCMag_Factor");
                                    cLimbData.SlaveContactMagnitude_Factor = (double)formatter.Deserialize(fs);

                                    debug("after SCMag_Factor " + cLimbData.SlaveContactMagnitude_Factor.ToString());

                                    debug("before ptDrawTL.x");
                                    cLimbData.ptDrawCenter.X = (Int32)formatter.Deserialize(fs);
                                    debug("after ptDrawCenter.x " + cLimbData.ptDrawCenter.X.ToString());

                                    debug("before ptDrawCenter.y");
                                    cLimbData.ptDrawCenter.Y = (Int32)formatter.Deserialize(fs);
                                    debug("after ptDrawCenter.y " + cLimbData.ptDrawCenter.Y.ToString());

                                    debug("before LimbDrawList_Name");
                                    // Set after Limb because the setter searches Limb.lstImages.
                                    // The value "default" matches the starting name, so nothing is
                                    // searched and the index stays 0.
                                    cLimbData.ImageList_Name = (String)formatter.Deserialize(fs);
                                    debug("after LimbImageDrawList_Name " + cLimbData.ImageList_Name);
                               
                            }
                        }
                        debug("End animation : " + cAnimation.Name);
                      
                    }
                    catch (Exception err)
                    {
                        // The error is logged and rethrown to the outer catch, because once a read
                        // fails the rest of the stream cannot be placed.
                        debug("err: " + err);
                        strDebugFilename = "rtf_Load";
                        eDebugOutput = enuDebugOutput.none;
                        debugSave();
                        throw;
                    }
                        // Only an animation read in full reaches this point and is added to the
                        // name tree.
                        object objAni = cAnimation;
                        cSprite.cAT_Animations.Insert(ref objAni, cAnimation.Name); 
                    }
                    eDebugOutput = enuDebugOutput.none;
                    intDebugIndent = 0;
                    debug("end of load_g3");
                }
                catch (Exception err)
                {
                    if ( classSprite.ShowErrorMessages) MessageBox.Show("Error loading file(" + filename + "):" + err.Message, "Error");
                }
                // Runs after both a finished load and a failed one.
                if (fs != null) fs.Close();

                // Also runs on a partly loaded sprite.
                if (cSprite != null) cSprite.AlphabetizeAnimations();
                debugSave();
                return cSprite;
            }
            else
            {
                 if(  classSprite.ShowErrorMessages) MessageBox.Show("file \"" + filename + "\" not found.");
                return null;
            }
        }
        /// <summary>
        /// Uses string.Compare, which orders by the current culture and places null before any
        /// string.
        /// </summary>
        public class Compare_Alphabetical : IComparer<string>
        {
            public int Compare(string str1, string str2)
            {
                return string.Compare(str1, str2);
            }

        }
        /// <summary>
        /// Orders by length only, so strings of equal length such as "arm" and "leg" compare as 0;
        /// a null argument throws when its Length is read.
        /// </summary>
        public class Compare_StringLength : IComparer<string>
        {

            public int Compare(string str1, string str2)
            {
                int intA = str1.Length;
                int intB = str2.Length;
                if (intA > intB) return 1;
                else if (intA < intB) return -1;
                else return 0; // strings are the same length
            }

        }

    }
}
