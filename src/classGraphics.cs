/*
 * Builds and stores pre-rotated copies of a bitmap so a sprite can be drawn at any angle by
 * picking a ready image instead of rotating it at draw time. classRotatedImages keeps 4×N bitmaps:
 * N are computed by per-pixel rotation at evenly spaced angles inside a quarter turn, and the
 * other three quarters are exact 90-degree turns of those. The same list is filled in one of three
 * ways: by rotateImage from an original, by load from a file, or one slot at a time through
 * SetImage with GetImage filling later quarters on demand. save writes only the first N images,
 * and load rebuilds the remaining three quarters from them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


public class classGraphics
{
    #region Constructor
    /// <summary>
    /// Every new classGraphics overwrites this static, so it refers to the most recently
    /// constructed one.
    /// </summary>
    public static classGraphics instance;
    private classMath3 cMath = new classMath3();
    public classGraphics()
    {
        instance = this;
    }
    #endregion

    public static System.Drawing.Point ptZero = new System.Drawing.Point(0, 0);

    /// <summary>
    /// Index i in the first quarter holds the original turned by i × π/(2N); index i+N, i+2N and
    /// i+3N hold the same picture turned by a further whole number of right angles, so the list
    /// covers a full circle in 4N equal steps.
    /// </summary>
    public class classRotatedImages
    {
        /// <summary>
        /// Only the name-only constructor assigns this static; the other two constructors leave it
        /// untouched.
        /// </summary>
        public static classRotatedImages instance;

        /// <summary>
        /// Used by the bitmap-only constructor; 16 per quarter gives 64 images, one every 5.625
        /// degrees.
        /// </summary>
        public const int conStandardNumberOfImagesPerQuadrant = 16;
        private string strImageName;
        private string strFilename;
        private System.Collections.Generic.List<Bitmap> lstImages = new List<Bitmap>();
        private int[] intQuadrants = new int[4];

        private Bitmap bmpOriginal_ = null;
        private int _NumImagesPerQuadrant = -1;

        #region Constructors
        public classRotatedImages(string strName)
        {
            ImageName = strName;
            instance = this;
        }
        /// <summary>
        /// Stores the bitmap and the count but builds no rotated images, so the list stays empty
        /// until resetImages or SetImage fills it.
        /// </summary>
        public classRotatedImages(Bitmap bmpImage)
        {
            bmpOriginal_ = bmpImage;
            NumImagesPerQuadrant = conStandardNumberOfImagesPerQuadrant;
        }
        /// <summary>
        /// The colour of the top-left pixel of the given bitmap is taken as the background, and
        /// pixels of that colour are left out of every rotated copy.
        /// </summary>
        public classRotatedImages(string strName, Bitmap bmpImage, int intNumImagePerQuadrant)
        {
            bmpOriginal_ = bmpImage;
            strImageName = strName;
            NumImagesPerQuadrant = intNumImagePerQuadrant;
            lstImages = rotateImage(bmpOriginal_, intNumImagePerQuadrant, bmpImage.GetPixel(0, 0));
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Both accessors copy, so a caller who edits or disposes the returned or passed bitmap
        /// does not touch the stored original.
        /// </summary>
        public Bitmap Original
        {
            get
            {
                return new Bitmap(bmpOriginal_);
            }
            set
            {
                bmpOriginal_ = new Bitmap(value);
            }
        }
        public string ImageName
        {
            get
            {
                return strImageName;
            }
            set
            {
                strImageName = value;
            }
        }
        public string Filename
        {
            get
            {
                return strFilename;
            }
            set
            {
                strFilename = value;
            }
        }
        public int NumImagesPerQuadrant
        {
            get { return _NumImagesPerQuadrant; }
            // List.Capacity throws if set below Count, so the new capacity is never less than the
            // number of images already held.
            set { _NumImagesPerQuadrant = value; lstImages.Capacity = Math.Max(_NumImagesPerQuadrant, lstImages.Count); }
        }
        public List<Bitmap> Images
        {
            get { return lstImages; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Rebuilds all 4N images from the original, treating black as the background colour to
        /// drop.
        /// </summary>
        public void resetImages()
        {
            lstImages = rotateImage(bmpOriginal_, NumImagesPerQuadrant, Color.Black);
        }
        /// <summary>
        /// Wraps the angle into 0..2π, then divides by the step of π/(2N); with N = 16 an angle of
        /// −π/2 becomes 3π/2, giving 48, and 48 % 64 stays 48, while exactly 2π gives 64 % 64 = 0.
        /// The list must be non-empty for the modulo to give an index.
        /// </summary>
        private int getIndexFromRadian(double radian)
        {
            while (radian < 0)
                radian += Math.PI * 2;
            while (radian > Math.PI * 2)
                radian -= Math.PI * 2;
            return (int)((radian / ((Math.PI / 2.0) / NumImagesPerQuadrant)) % lstImages.Count);
        }
        public Bitmap Image(double radian)
        {
            return Image(getIndexFromRadian(radian));
        }
        /// <summary>
        /// Plain lookup with no lazy filling, so a slot GetImage has not yet filled may still be
        /// null here.
        /// </summary>
        public Bitmap Image(int index)
        {
            return lstImages[index];
        }
        /// <summary>
        /// Tries base00001.rif, base00002.rif and so on, and returns the first name not present in
        /// the current directory. The returned name has no directory part, so FileStream later
        /// resolves it against that same current directory.
        /// </summary>
        private string getGenericFilename(string strBaseFilename)
        {
            string strFile = "filename.rif";
            string strStoragePath = System.IO.Directory.GetCurrentDirectory();
            int i = 0;
            do
            {
                i++;
                strFile = strBaseFilename + i.ToString("00000") + ".rif";
            } while (System.IO.File.Exists(System.IO.Path.Combine(strStoragePath, strFile)));
            return strFile;
        }
        public void save()
        {
            save(strFilename);
        }
        /// <summary>
        /// Writes a length-prefixed name string, then N as an Int32, then one length-prefixed PNG
        /// per first-quarter slot. Slots from N upward are never written because load recreates
        /// them by turning these.
        /// </summary>
        public void save(string strFilename)
        {
            if (strFilename == null)
                strFilename = getGenericFilename(strImageName);
            System.IO.FileStream strm = new System.IO.FileStream(strFilename, System.IO.FileMode.Create);
            System.IO.BinaryWriter bin = new System.IO.BinaryWriter(strm);
            bin.Write(strImageName ?? string.Empty);
            bin.Write(NumImagesPerQuadrant);
            // Reads lstImages[0..N−1] directly, so the list must hold at least N entries, even if
            // some are null.
            for (int i = 0; i < NumImagesPerQuadrant; i++)
                writeBitmap(bin, lstImages[i]);
            bin.Flush();
            strm.Close();
        }
        public void load()
        {
            load(strFilename);
        }
        /// <summary>
        /// Reads the layout written by save. Each stored image goes to slot i, and turned copies go
        /// to i+3N, i+2N and i+N in the same order rotateImage uses, so a loaded set indexes the
        /// same way as a freshly built one.
        /// </summary>
        public void load(string filename)
        {
            System.IO.FileStream strm = new System.IO.FileStream(filename, System.IO.FileMode.Open);
            System.IO.BinaryReader bin = new System.IO.BinaryReader(strm);
            strImageName = bin.ReadString();
            NumImagesPerQuadrant = bin.ReadInt32();
            lstImages.Clear();
            // Sized for all four quarters up front. Slots are filled only for images actually
            // read, so a null slot remains null in every quarter.
            Bitmap[] newImages2 = new Bitmap[4 * NumImagesPerQuadrant];
            for (int i = 0; i < NumImagesPerQuadrant; i++)
            {
                Bitmap bitmap = readBitmap(bin);
                // A slot saved empty stays empty, in all four quadrants.
                if (bitmap == null) continue;
                newImages2[i] = new Bitmap(bitmap);
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                newImages2[i + 3 * NumImagesPerQuadrant] = new Bitmap(bitmap);
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                newImages2[i + 2 * NumImagesPerQuadrant] = new Bitmap(bitmap);
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                newImages2[i + NumImagesPerQuadrant] = new Bitmap(bitmap);
            }
            lstImages = newImages2.ToList();
            strm.Close();
        }
        /// <summary>
        /// Accepts only first-quarter indexes and pads the list with nulls up to the index, so
        /// slots can be set in any order. Indexes of N or more are silently ignored.
        /// </summary>
        public void SetImage(int index, Bitmap bmp)
        {
            if (index < NumImagesPerQuadrant)
            {
                while (!(index < lstImages.Count))
                    lstImages.Add(null);
                lstImages[index] = bmp;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// A zero length marks an empty slot; otherwise the PNG byte count precedes the bytes,
        /// which is what readBitmap expects.
        /// </summary>
        private static void writeBitmap(System.IO.BinaryWriter bin, Bitmap bmp)
        {
            if (bmp == null)
            {
                bin.Write(0);
                return;
            }
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                bin.Write((int)ms.Length);
                bin.Write(ms.ToArray());
            }
        }
        /// <summary>
        /// A length of zero or less reads back as null.
        /// </summary>
        private static Bitmap readBitmap(System.IO.BinaryReader bin)
        {
            int length = bin.ReadInt32();
            if (length <= 0)
                return null;
            byte[] data = bin.ReadBytes(length);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
            using (Bitmap bmp = new Bitmap(ms))
            {
                // A GDI+ Bitmap decoded from a stream needs that stream for its lifetime, so a
                // copy is returned, letting the stream and the temporary bitmap be disposed.
                return new Bitmap(bmp);
            }
        }
        /// <summary>
        /// First-quarter slots are returned as stored. In a later quarter a null slot is filled
        /// once from the matching first-quarter image turned 90, 180 or 270 degrees, then cached in
        /// the list. The list must already be long enough for the index, and the source slot must
        /// be non-null.
        /// </summary>
        public Bitmap GetImage(int index)
        {
            if (index < NumImagesPerQuadrant)
            {
                return lstImages[index];
            }
            else if (index < 2 * NumImagesPerQuadrant)
            {
                if (lstImages[index] == null)
                {
                    int i_1 = index % NumImagesPerQuadrant;
                    lstImages[index] = new Bitmap(lstImages[i_1]);
                    lstImages[index].RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                return lstImages[index];
            }
            else if (index < 3 * NumImagesPerQuadrant)
            {
                if (lstImages[index] == null)
                {
                    int i_2 = index % NumImagesPerQuadrant;
                    lstImages[index] = new Bitmap(lstImages[i_2]);
                    lstImages[index].RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
                return lstImages[index];
            }
            else
            {
                if (lstImages[index] == null)
                {
                    int i_3 = index % NumImagesPerQuadrant;
                    lstImages[index] = new Bitmap(lstImages[i_3]);
                    lstImages[index].RotateFlip(RotateFlipType.Rotate270FlipNone);

                }
                return lstImages[index];
            }
        }
        /// <summary>
        /// Builds all 4N images. Each first-quarter image is turned by 90 degrees three times, and
        /// the copies go to i+3N, i+2N and i+N in that order.
        /// </summary>
        private List<Bitmap> rotateImage(Bitmap bmpIn, int intNumPerQuadrant, Color clrTransparent)
        {
            Bitmap[] newImages = new Bitmap[4 * intNumPerQuadrant];
            // With N = 16 the step is π/32, so slot 5 is the original turned by 5π/32.
            double dblBaseAngle = Math.PI / (2 * intNumPerQuadrant);

            for (int i = 0; i < intNumPerQuadrant; i++)
            {
                Bitmap bitmap;
                bitmap = rotateImage(bmpIn, i * dblBaseAngle, clrTransparent);
                newImages[i] = new Bitmap(bitmap);
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                newImages[i + 3 * intNumPerQuadrant] = new Bitmap(bitmap);
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                newImages[i + 2 * intNumPerQuadrant] = new Bitmap(bitmap);
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                newImages[i + intNumPerQuadrant] = new Bitmap(bitmap);
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                //rotate the image once more to make sure a 360
                //degree rotation will equal the original image
                bitmap.Dispose();
            }
            List<Bitmap> newImages2 = new List<Bitmap>(newImages);
            return newImages2;
        }
        /// <summary>
        /// Works in two passes. First it rotates the four corners to size a canvas. Then, for each
        /// canvas pixel, it rotates back to the source and samples it, so every output pixel gets
        /// exactly one sample and no holes appear. The result is cropped to the pixels actually
        /// copied.
        /// </summary>
        public Bitmap rotateImage(Bitmap bmpInput, double dblRadians, Color clrTransparent)
        {
            // Centre of rotation, using integer division, so a 101-pixel width centres at 50.
            classMath3.myPointF ptMax = new classMath3.myPointF(bmpInput.Width / 2, bmpInput.Height / 2);
            Point[] corners = new Point[4];

            { //start corners[0]
                classMath3.myPointF ptA = new classMath3.myPointF(0, 0);
                classMath3.myPointF ptB = new classMath3.myPointF(ptA.X - ptMax.X, ptA.Y - ptMax.Y);
                classMath3.classRadialCoordinate clsX = new classMath3.classRadialCoordinate(ptB);
                // Corners are turned by minus the angle, matching the back-rotation by plus the
                // angle in the sampling loop below.
                clsX.Radians -= dblRadians;
                corners[0] = classMath3.instance.AddTwoPoints(ptMax, clsX.toPointF());
            } //end corners[0]
            { //start corners[1]
                classMath3.myPointF ptA = new classMath3.myPointF(bmpInput.Width - 1, 0);
                classMath3.myPointF ptB = new classMath3.myPointF(ptA.X - ptMax.X, ptA.Y - ptMax.Y);
                classMath3.classRadialCoordinate clsX = new classMath3.classRadialCoordinate(ptB);
                clsX.Radians -= dblRadians;
                corners[1] = classMath3.instance.AddTwoPoints(ptMax, clsX.toPointF());
            } //end corners[1]
            { //start corners[2]
                classMath3.myPointF ptA = new classMath3.myPointF(bmpInput.Width - 1, bmpInput.Height - 1);
                classMath3.myPointF ptB = new classMath3.myPointF(ptA.X - ptMax.X, ptA.Y - ptMax.Y);
                classMath3.classRadialCoordinate clsX = new classMath3.classRadialCoordinate(ptB);
                clsX.Radians -= dblRadians;
                corners[2] = classMath3.instance.AddTwoPoints(ptMax, clsX.toPointF());
            } //end corners[2]
            { //start corners[3]
                classMath3.myPointF ptA = new classMath3.myPointF(0, bmpInput.Height - 1);
                classMath3.myPointF ptB = new classMath3.myPointF(ptA.X - ptMax.X, ptA.Y - ptMax.Y);
                classMath3.classRadialCoordinate clsX = new classMath3.classRadialCoordinate(ptB);
                clsX.Radians -= dblRadians;
                corners[3] = classMath3.instance.AddTwoPoints(ptMax, clsX.toPointF());
            } //end corners[3]

            // Starting values for the min/max search; the first corner compared replaces them
            // whenever its coordinates lie between them.
            int intXMin = (int)Math.Pow(2, 16);
            int intXMax = -1 * 64;
            int intYMin = (int)Math.Pow(2, 16);
            int intYMax = -1 * 64;
            for (int i = 0; i < corners.Length; i++)
            {
                if (corners[i].X > intXMax)
                    intXMax = corners[i].X;
                if (corners[i].X < intXMin)
                    intXMin = corners[i].X;
                if (corners[i].Y > intYMax)
                    intYMax = corners[i].Y;
                if (corners[i].Y < intYMin)
                    intYMin = corners[i].Y;

            }
            System.Drawing.Size sizBig = new System.Drawing.Size(0, 0);
            // The corners are the first and last pixels, both included.
            sizBig.Width = intXMax - intXMin + 1;
            sizBig.Height = intYMax - intYMin + 1;
            Bitmap bmpBig = new Bitmap(sizBig.Width, sizBig.Height);
            Point ptBmpBigCenter = new Point(sizBig.Width / 2, sizBig.Height / 2);
            // After the white fill below, this is read back from the canvas centre, so it equals
            // the fill colour and every canvas pixel passes the check in the sampling loop.
            Color clrPutInBig = Color.LimeGreen;

            // plot the image in the bmpBig with rotated locations, then match the rotated corners to strip off the extra pixels.
            bool blnHasDataInMe = false;
            Point ptStart = new Point(bmpBig.Width, bmpBig.Height);
            Point ptEnd = new Point();
            using (Graphics gr = Graphics.FromImage(bmpBig))
            {
                System.Drawing.Point ptOffset = new Point(intXMin, intYMin);
                for (int i = 0; i < corners.Length; i++)
                {
                    corners[i] = classMath3.instance.SubTwoPoints(corners[i], ptOffset);
                }
                gr.FillRectangle(Brushes.White, new Rectangle(new Point(0, 0), sizBig));
                clrPutInBig = bmpBig.GetPixel(ptBmpBigCenter.X, ptBmpBigCenter.Y);
                Point pt = new Point(0, 0);
                // Iterates over the destination rather than the source, so each canvas pixel is
                // mapped back through the inverse rotation.
                for (int x = 0; x < bmpBig.Width; x++)
                {
                    pt.X = x;
                    for (int y = 0; y < bmpBig.Height; y++)
                    {
                        pt.Y = y;
                        Color clrGrab = bmpBig.GetPixel(pt.X, pt.Y);
                        if (clrGrab == clrPutInBig)
                        {
                            classMath3.classRadialCoordinate rcPt = new classMath3.classRadialCoordinate(ptBmpBigCenter, pt);
                            // Adding the angle undoes the corner rotation, giving the source point
                            // that lands on this canvas pixel.
                            classMath3.classRadialCoordinate rcNew = new classMath3.classRadialCoordinate(rcPt.Radians + dblRadians, rcPt.Magnitude);
                            System.Drawing.Point ptNew = rcNew.toPoint();
                            System.Drawing.Point ptOriginal = new System.Drawing.Point((int)ptMax.X + ptNew.X, (int)ptMax.Y + ptNew.Y);
                            if (ptOriginal.X >= 0 && ptOriginal.X < bmpInput.Width && ptOriginal.Y >= 0 && ptOriginal.Y < bmpInput.Height)
                            {

                                Color clrInBig = bmpInput.GetPixel(ptOriginal.X, ptOriginal.Y);
                                // Only red, green and blue are compared, so a pixel matching the
                                // background colour is skipped whatever its alpha.
                                if (clrInBig.R != clrTransparent.R || clrInBig.G != clrTransparent.G || clrInBig.B != clrTransparent.B)
                                {
                                    bmpBig.SetPixel(pt.X, pt.Y, clrInBig);
                                    blnHasDataInMe = true;

                                    // Grows a box around every copied pixel; this box, not the
                                    // rotated corners, sets the final crop.
                                    if (pt.X < ptStart.X)
                                        ptStart.X = pt.X;
                                    if (pt.X > ptEnd.X)
                                        ptEnd.X = pt.X;
                                    if (pt.Y < ptStart.Y)
                                        ptStart.Y = pt.Y;
                                    if (pt.Y > ptEnd.Y)
                                        ptEnd.Y = pt.Y;
                                }
                            }
                        }
                    }
                }
            }

            // A picture of nothing but the transparent colour leaves one transparent pixel.
            if (!blnHasDataInMe) ptStart = ptEnd;
            // The box from ptStart to ptEnd holds both end rows and columns.
            System.Drawing.Size sizFinal = new Size(ptEnd.X - ptStart.X + 1, ptEnd.Y - ptStart.Y + 1);
            Bitmap bmpFinal = new Bitmap(sizFinal.Width, sizFinal.Height);

            //make bad pixels transparent
            bmpBig.MakeTransparent(bmpBig.GetPixel(0, 0));

            //truncate the rect
            Rectangle rctTite = new Rectangle(ptStart, sizFinal);
            Rectangle rctPaste = new Rectangle(new Point(0, 0), sizFinal);
            // Before the copy, every pixel whose colour matches the canvas top-left pixel has been
            // made transparent. That is normally the white fill, which also clears any copied
            // pixel of that exact colour.
            using (Graphics gg = Graphics.FromImage(bmpFinal))
            {
                // Copies only the rectangle from ptStart to ptEnd into the origin of a bitmap of
                // exactly that size.
                gg.DrawImage(bmpBig, rctPaste, rctTite, GraphicsUnit.Pixel);
            }
            // The canvas is disposed here; the returned bitmap belongs to the caller.
            bmpBig.Dispose();
            return bmpFinal;
        }
        #endregion
    }
}
