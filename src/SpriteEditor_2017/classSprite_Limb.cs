using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static classMath3;

namespace SpriteEditor_2017
{
    public class classSprite_Limb
    {
        #region Construction
        // The New function must be used instead of the 1st constructor.
        // This is because the constructor does not allow you to send back a reference to the 
        // already existing instance, if a limb with the given name already exists.
        public static classSprite_Limb New(string name, ref classSprite Sprite, Bitmap bmp)
        {
            // If there already is a limb by that name in the given sprite, return reference to it.
            classSprite_Limb sprite_Limb = (classSprite_Limb)Sprite.cAT_Limbs.Search(name);
            // A duplicate name returns the existing limb, and the given bitmap is ignored.
            if (sprite_Limb != null)
            {
                if (classSprite.ShowErrorMessages) MessageBox.Show("Name of limb must be unique.  This sprite already has a limb named :" + name);
                return sprite_Limb;
            }

            // The private constructor adds the new limb to the sprite's tree and list itself.
            return new classSprite_Limb(name, ref Sprite, bmp);
        }
        public static classSprite_Limb New(string name, ref classSprite Sprite)
        {
            if (Sprite != null)
            {
                // If there already is a limb by that name in the given sprite, return reference to it.
                classSprite_Limb sprite_Limb = (classSprite_Limb)Sprite.cAT_Limbs.Search(name);
                if (sprite_Limb != null)
                {
                    if (classSprite.ShowErrorMessages) MessageBox.Show("Name of limb must be unique.  This sprite already has a limb named :" + name);
                    return sprite_Limb;
                }
            }

            return new classSprite_Limb(name, ref Sprite);

        }
        private classSprite_Limb(string name, ref classSprite Sprite, Bitmap bmp)
        {
            // Set reference.
            cSprite = Sprite;

            // Load name.  This is the name used by cAT_Limbs.  
            strLimbName = name;

            // Load the first image from the given bitmap
            classSprite_Limb_Images cLimbImages = new classSprite_Limb_Images();
            // This array is replaced inside GenerateFirstQuadrantImages; here it only carries the
            // base bitmap at slot 0.
            cLimbImages.bmpImages = new Bitmap[cSprite.NumImagesPerQuadrant * 4];
            cLimbImages.bmpImages[0] = bmp;
            lstImages.Add(cLimbImages);
            // The default list is found by its name too, as ListImages_Add's lists are.
            object objCLimbImages = cLimbImages;
            cAT_LimbImages.Insert(ref objCLimbImages, cLimbImages.Name);

            // Fill rest of first quadrant.
            GenerateFirstQuadrantImages();

            // Sprite's lists and trees point to this limb.
            object objThis = this;
            Sprite.cAT_Limbs.Insert(ref objThis, name);
            Sprite.lstLimbs.Add(this);
        }
        private classSprite_Limb(string name, ref classSprite Sprite)
        {
            // Set reference.
            cSprite = Sprite;

            // Load name.  This is the name used by cAT_Limbs.  
            strLimbName = name;

            // Create the image list.
            classSprite_Limb_Images cLimbImages = new classSprite_Limb_Images();
            lstImages.Add(cLimbImages);
            // The default list is found by its name too, as ListImages_Add's lists are.
            object objCLimbImages = cLimbImages;
            cAT_LimbImages.Insert(ref objCLimbImages, cLimbImages.Name);

            // Create the array.
            lstImages[intImageList_Index].bmpImages = new Bitmap[((cSprite != null) ? cSprite.NumImagesPerQuadrant : classSpriteMaker.conNumImagesPerQuadrant) * 4];

            // Sprite's lists and trees point to this limb.
            if (Sprite != null)
            {
                cSprite.lstLimbs.Add(this);
                object objThis = this;
                Sprite.cAT_Limbs.Insert(ref objThis, name);
            }
        }
        public void ListImages_Add(string strName, Bitmap bmp)
        {
            // The new image list for this limb.
            classSprite_Limb_Images cLimbImages = new classSprite_Limb_Images();
            cLimbImages.Name = strName;
            object objCLimbImages = cLimbImages;
            // This list is registered in the name tree before its images are built. It is added to
            // lstImages last, so its position is lstImages.Count - 1 at the time of the call.
            cAT_LimbImages.Insert(ref objCLimbImages, cLimbImages.Name);


            // Create the array.
            cLimbImages.bmpImages = new Bitmap[4 * cSprite.NumImagesPerQuadrant];
            cLimbImages.bmpImages[0] = bmp;

            // Fill rest of first quadrant.
            GenerateFirstQuadrantImages(ref cLimbImages, cSprite.NumImagesPerQuadrant);

            // Add the new image list to the list of image lists
            lstImages.Add(cLimbImages);

        }
        #endregion
        #region  Private Variables
        public const string conDefaultLimbImageName = "default";

        private double dblDrawAngle = 0;
        private Point _ptDrawCenter; 
        private Bitmap _bmpDraw;
        private string strLimbName = "";
        #endregion
        #region Public Access -- Primary
        public classSprite cSprite = null;
        #endregion

        #region Public Access -- Constants and flags
        private bool bolSetDrawPosition = false;
        public bool SetDrawPosition
        {
            get { return bolSetDrawPosition; }
            set { bolSetDrawPosition = value; }
        }
        private bool bolDisplayPosition = false;
        public bool DisplayPosition
        {
            get { return bolDisplayPosition; }
            set { bolDisplayPosition = value; }
        }
        #endregion

        #region Public Access -- Images
        public int intImageList_Index = 0;
        public List<classSprite_Limb_Images> lstImages = new List<classSprite_Limb_Images>();
        public classAlphaNumTree cAT_LimbImages = new classAlphaNumTree();
        public class classSprite_Limb_Images
        {
            public string Name = conDefaultLimbImageName;
            public Bitmap[] bmpImages = null;

        }
        public static void GenerateFirstQuadrantImages(ref classSprite_Limb_Images cLimbImages, int intNumImagesPerQuadrant)
        {
            GenerateFirstQuadrantImages(ref cLimbImages, intNumImagesPerQuadrant, null);
        }
        public static void GenerateFirstQuadrantImages(ref classSprite_Limb_Images cLimbImages, int intNumImagesPerQuadrant, EventHandler eventHandler)
        {
            // Create the image rotator, if it does not already exists.
            if (classMath3.classRotateImage.instance == null) new classMath3.classRotateImage();

            // Each limb image needs to fill every index of the first quadrant.
            // The other quadrants are created on demand in GetImage.
            Bitmap bmp = cLimbImages.bmpImages[0];
            // The top-left pixel is taken as the background colour. Each rotated copy is made
            // transparent again, because rotation brings in new corner pixels.
            bmp.MakeTransparent(bmp.GetPixel(0, 0));

            // Fill this list item's image array.
            cLimbImages.bmpImages = new Bitmap[4 * intNumImagesPerQuadrant];
            cLimbImages.bmpImages[0] = bmp;
            // Slot i holds the base image turned by i*PI/(2*N). With N = 8 the slots step by PI/16
            // up to 7*PI/16; slot 8 (PI/2) belongs to the second quadrant.
            double angle = Math.PI / (2d * intNumImagesPerQuadrant);
            for (int index = 1; index < intNumImagesPerQuadrant; index++)
            {
                if (eventHandler != null)
                {
                    object obj = new object();
                    // The handler fires once per generated image, N-1 times in all, so a caller
                    // can advance a progress display.
                    eventHandler(obj, new System.EventArgs());
                }
                cLimbImages.bmpImages[index] = classMath3.classRotateImage.instance.rotateImage(cLimbImages.bmpImages[0], index * angle);
                cLimbImages.bmpImages[index].MakeTransparent(cLimbImages.bmpImages[index].GetPixel(0, 0));
            }
        }

        private void GenerateFirstQuadrantImages()
        {
            classSprite_Limb_Images cLimbImages = lstImages[0];
            GenerateFirstQuadrantImages(ref cLimbImages, cSprite.NumImagesPerQuadrant);
        }
        public void Image_SetNew(Bitmap bmp)
        {
            Image_SetNew(bmp, intImageList_Index);
        }
        public void Image_SetNew(Bitmap bmp, int intImageIndex)
        {
            // Save the image
            bmp.MakeTransparent(bmp.GetPixel(0, 0));

            // Create a new image list
            lstImages[intImageIndex].bmpImages = new Bitmap[cSprite.NumImagesPerQuadrant * 4];
            lstImages[intImageIndex].bmpImages[0] = bmp;
            // Generate the rotated images for first quadrant
            classSprite_Limb.classSprite_Limb_Images cLimbImages = lstImages[intImageIndex];
            GenerateFirstQuadrantImages(ref cLimbImages, cSprite.NumImagesPerQuadrant);
        }
        public void Image_SetNew(Bitmap[] bmpArray, string strName)
        {
            // Find item with the same name.
            classSprite_Limb_Images cLimbImages = (classSprite_Limb_Images)cAT_LimbImages.Search(strName);
            // A name that is not found gives a null list here.
            Image_SetNew(bmpArray, ref cLimbImages);
        }
        public void Image_SetNew(Bitmap[] bmpArray, int intImageIndex)
        {
            // Check that bmpArray contains the right number of images.
            if (bmpArray.Length != cSprite.NumImagesPerQuadrant * 4)
            {
                // Array.Resize pads a short array with nulls and cuts a long one. Null slots past
                // the first quadrant are rebuilt by GetImage; null first-quadrant slots are not.
                Array.Resize<Bitmap>(ref bmpArray, cSprite.NumImagesPerQuadrant * 4);
            }

            lstImages[intImageIndex].bmpImages = bmpArray;
        }
        public void Image_SetNew(Bitmap[] bmpArray, ref classSprite_Limb_Images cLimbImages)
        {
            // Check that bmpArray contains the right number of images.
            if (bmpArray.Length != cSprite.NumImagesPerQuadrant * 4)
            {
                Array.Resize<Bitmap>(ref bmpArray, cSprite.NumImagesPerQuadrant * 4);
            }

            cLimbImages.bmpImages = bmpArray;
        }
        public string Name
        {
            get { return strLimbName; }
            set
            {
                classSprite_Limb limb_Collision = (classSprite_Limb)cSprite.cAT_Limbs.Search(value);
                // Finding itself under the new name is a no-op with no message. Any other match
                // keeps the old name.
                if (limb_Collision != null)
                {
                    if ((limb_Collision != this) && classSprite.ShowErrorMessages)
                        MessageBox.Show("Cannot change limb's name to " + value + " because a limb by that name already exists.");
                    return;
                }
                /// Change name of limb.
                strLimbName = value;
                

                /// Change name in tree.
                // Get the nodes.
                List<classAlphaNumTree.classTraversalReport_Record> lstTraversal = cSprite.cAT_Limbs.TraverseTree_InOrder();

                // Reset the tree.  InOrder traverse is sorted.
                cSprite.cAT_Limbs = new classAlphaNumTree();
                for (int index = 0; index < lstTraversal.Count; index++)
                {
                    classAlphaNumTree.classTraversalReport_Record cRecord = lstTraversal[index];
                    classSprite_Limb limb = (classSprite_Limb)cRecord.data;
                    cSprite.cAT_Limbs.Insert(ref cRecord.data, limb.Name);
                }
            }
        }
        public double DrawAngle
        {
            get { return dblDrawAngle; }
            set
            {
                dblDrawAngle = value;
                // Every angle change also fetches the matching image, possibly building and
                // caching a rotated copy.
                bmpDraw = GetImage(dblDrawAngle);
            }

        }
        public Bitmap GetImage(double dblAngle)
        {
            // Returns a bitmap of the current image for the given angle,
            // using the current image list.
            int intIndex = getIndexFromRadian(dblAngle);
            return GetImage(intIndex, intImageList_Index);
        }
        public Bitmap GetImage(double dblAngle, int intImageListIndex)
        {
            // Returns a bitmap of the current image for the given angle,
            // using the given image list.
            int intIndex = getIndexFromRadian(dblAngle);
            return GetImage(intIndex, intImageListIndex);
        }
        /// <summary>
        /// The index must lie in 0 to 4*N-1. Indices of N and above are filled lazily from the
        /// first quadrant.
        /// </summary>
        public Bitmap GetImage(int index, int intImageListIndex)
        {
            // For use when rapidly rotating the image.

            if (index < cSprite.NumImagesPerQuadrant)
            {
                // First quadrant
                return lstImages[intImageListIndex].bmpImages[index];
            }
            else if (index < 2 * cSprite.NumImagesPerQuadrant)
            {
                // Second quadrant
                // Return if the limb has been rotated
                if (lstImages[intImageListIndex].bmpImages[index] == null)
                {
                    // The modulo gives the matching first-quadrant slot. With 8 per quadrant,
                    // index 11 reuses slot 3 and turns it by a further quarter turn. The
                    // first-quadrant slot must already be filled, or the Bitmap copy fails.
                    int intIndex_FirstQuad = index % cSprite.NumImagesPerQuadrant;
                    lstImages[intImageListIndex].bmpImages[index] = new Bitmap(lstImages[intImageListIndex].bmpImages[intIndex_FirstQuad]);
                    // The copy is rotated, not the source, so the first-quadrant image stays
                    // usable for every other quadrant. The result is cached in its slot, so each
                    // image is built only once per array.
                    lstImages[intImageListIndex].bmpImages[index].RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
                return lstImages[intImageListIndex].bmpImages[index];
            }
            else if (index < 3 * cSprite.NumImagesPerQuadrant)
            {
                // 3rd quadrant
                // Return if the limb has been rotated
                if (lstImages[intImageListIndex].bmpImages[index] == null)
                {
                    int intIndex_FirstQuad = index % cSprite.NumImagesPerQuadrant;
                    lstImages[intImageListIndex].bmpImages[index] = new Bitmap(lstImages[intImageListIndex].bmpImages[intIndex_FirstQuad]);
                    // A half turn of the matching first-quadrant image covers the third quadrant.
                    // The cached copy stays until the array is replaced.
                    lstImages[intImageListIndex].bmpImages[index].RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
                return lstImages[intImageListIndex].bmpImages[index];
            }
            else
            {
                // 4th quadrant
                // Return if the limb has been rotated
                if (lstImages[intImageListIndex].bmpImages[index] == null)
                {
                    int intIndex_FirstQuad = index % cSprite.NumImagesPerQuadrant;
                    lstImages[intImageListIndex].bmpImages[index] = new Bitmap(lstImages[intImageListIndex].bmpImages[intIndex_FirstQuad]);
                    // Rotate90 is used here and Rotate270 for the second quadrant. Each pairs with
                    // its quadrant, so swapping them would mirror the limb's direction in both.
                    lstImages[intImageListIndex].bmpImages[index].RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                return lstImages[intImageListIndex].bmpImages[index];
            }



        }
        private int getIndexFromRadian(double radian)
        {
            // make angle greater then 0
            while (radian < 0)
                radian += (2 * Math.PI);

            // make angle less than 2PI
            while (radian > 2 * Math.PI)
                radian -= (2 * Math.PI);

            // Step size is a quarter turn split into NumImagesPerQuadrant slices. With 8 per
            // quadrant the step is PI/16, so an angle of PI/2 maps to index 8, the first slot of
            // the second quadrant. The modulo folds an angle of exactly 2*PI back to index 0,
            // since the loop above leaves 2*PI itself unchanged. The modulo uses the current
            // list's array length, not that of the list passed to GetImage.
            return (int)(radian / (Math.PI / (2d * cSprite.NumImagesPerQuadrant)) % lstImages[intImageList_Index].bmpImages.Length);

        }
        #endregion
        #region Public Access -- Other
        public Point ptDrawCenter 
        {
            get { return _ptDrawCenter; }
            set { _ptDrawCenter = value; }
        }
        public int ptDrawCenter_X 
        {
            get { return _ptDrawCenter.X; }
            set { _ptDrawCenter.X = value; }
        }
        public int ptDrawCenter_Y 
        {
            get { return _ptDrawCenter.Y; }
            set { _ptDrawCenter.Y = value; }
        }
        public Bitmap bmpDraw 
        {
            get { return _bmpDraw; }
            set { _bmpDraw = value; }
        }
        // These two structures hold the actual hinge.
        // Hinges must be between two limbs.
        // One limb is the master, one is the slave.
        private classSprite_Hinge cHinge = null;
        public classSprite_Hinge Hinge
        {
            get { return cHinge; }
            set { cHinge = value; }
        }
        public List<classSprite_Hinge> lstHinge_Slaves = new List<classSprite_Hinge>();
        /// <summary>
        /// The slave's hinge must already exist; it is added to this limb's slaves and pointed back
        /// at this limb as master. The slave also takes this sprite.
        /// </summary>
        public void Slave_Add(ref classSprite_Limb cSlave_Limb)
        {
            // Some basic stuff.
            lstHinge_Slaves.Add(cSlave_Limb.cHinge);
            cSlave_Limb.cSprite = this.cSprite;
            cSlave_Limb.cHinge.cSprite = this.cSprite;

            // Link master and slave
            cSlave_Limb.cHinge.Limb_Master = this;
        }
        #endregion
    }
    public class classSprite_Hinge
    {
        #region Construction
        /// <summary>
        /// Only the sprite and the two limbs are stored here; neither limb's Hinge or slave list is
        /// set.
        /// </summary>
        public classSprite_Hinge(ref classSprite Sprite, ref classSprite_Limb limb_Slave, ref classSprite_Limb limb_Master)
        {
            cSprite = Sprite;
            cLimb_Master = limb_Master;
            cLimb_Slave = limb_Slave;
        }
        #endregion
        #region PublicAccess -- Storage
        public const string conHingeNameExtension = "_Hinge";

        // One limb is the master; one is the slave.
        private classSprite_Limb cLimb_Master;
        public classSprite cSprite = null;
        private classRadialCoordinate cRad = new classRadialCoordinate();
        /// <summary>
        /// Angle and SlaveContact_MagnitudeFactor share one radial coordinate as its angle and
        /// magnitude.
        /// </summary>
        public double Angle
        {
            get { return this.cRad.Radians; }
            set { this.cRad.Radians = value; }
        }
        public double SlaveContact_MagnitudeFactor
        {
            get { return this.cRad.Magnitude; }
            set { this.cRad.Magnitude = value; }
        }
        public classContact Contact = new classContact();
        private classSprite_Limb cLimb_Slave = null;
        public classSprite_Limb Limb_Master
        {
            get { return cLimb_Master; }
            set { cLimb_Master = value; }
        }
        public classSprite_Limb Limb_Slave
        {
            get { return cLimb_Slave; }
            set { cLimb_Slave = value; }
        }
        #endregion

    }
    public class classContact
    {
        #region Public Access -- Contact Point location
        private classRadialCoordinate cRad_Master = new classRadialCoordinate();
        private classRadialCoordinate cRad_Slave = new classRadialCoordinate();
        public classRadialCoordinate Master 
        {
            get { return cRad_Master; }
            set { cRad_Master = value; }
        }
        public classRadialCoordinate Slave 
        {
            get { return cRad_Slave; }
            set { cRad_Slave = value; }
        }
        #endregion

    }
}
