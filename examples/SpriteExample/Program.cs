using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SpriteEditor_2017;

namespace SpriteExample
{
    /// <summary>
    /// Builds a small sprite with one animation of two frames, saves it, loads it back and writes
    /// each frame, as draw_Animation_Frame draws it, to a PNG named after the frame.
    /// </summary>
    class Program
    {
        // A filled ellipse in the colour on a white background, which the sprite makes transparent.
        static Bitmap Picture(int w, int h, Color clr)
        {
            Bitmap bmp = new Bitmap(w + 2, h + 2);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Brush br = new SolidBrush(clr))
            {
                g.Clear(Color.White);
                g.FillEllipse(br, 1, 1, w, h);
            }
            return bmp;
        }

        // The joint lies at (xm, ym) from the master's centre; the limb's centre at (xs, ys) from the joint.
        static void AddLimb(classSprite cSprite, string strName, string strMaster, Bitmap bmp, double xm, double ym, double xs, double ys)
        {
            classSprite_Limb cMaster = (classSprite_Limb)cSprite.cAT_Limbs.Search(strMaster);
            cSprite.Limb_New(strName, bmp, ref cMaster, strName + classSprite_Hinge.conHingeNameExtension);
            classSprite_Limb cLimb = (classSprite_Limb)cSprite.cAT_Limbs.Search(strName);
            cLimb.Hinge.Contact.Master = new classMath3.classRadialCoordinate(new classMath3.myPointF(xm, ym));
            cLimb.Hinge.Contact.Slave = new classMath3.classRadialCoordinate(new classMath3.myPointF(xs, ys));
        }

        static void Main(string[] args)
        {
            string strDir = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            classSpriteMaker cMaker = new classSpriteMaker();

            classSprite cSprite = cMaker.New("Robot");
            cSprite.NumImagesPerQuadrant = 8;
            AddLimb(cSprite, "Body", cSprite.cLimb_Master.Name, Picture(30, 50, Color.SteelBlue), 0, 0, 0, 0);
            AddLimb(cSprite, "Head", "Body", Picture(24, 24, Color.Goldenrod), 0, -25, 0, -12);
            AddLimb(cSprite, "Arm", "Body", Picture(10, 30, Color.IndianRed), 15, -20, 0, 15);
            AddLimb(cSprite, "Forearm", "Arm", Picture(8, 26, Color.DarkOrange), 0, 15, 0, 13);

            // The first animation made after the limbs draws them all, in the order they were added.
            cSprite.Animation_Delete(classSprite.conDefaultAnimationName);
            classAnimation cWave = cSprite.Animation_New("Wave");
            cWave.Frame_Add(0);
            cWave.lstFrames[0].getData("Arm").Angle = Math.PI * 0.75;
            cWave.lstFrames[0].getData("Forearm").Angle = Math.PI * 0.25;
            cWave.lstFrames[1].getData("Arm").Angle = Math.PI * 0.5;
            cWave.lstFrames[1].getData("Head").Angle = -Math.PI / 8;

            string strFile = Path.Combine(strDir, "robot");
            cMaker.Save(ref cSprite, ref strFile);
            classSprite cLoaded = cMaker.Load(strFile);
            Console.WriteLine(strFile + ": " + cLoaded.lstLimbs.Count + " limbs, " + cLoaded.lstAnimations.Count + " animation");

            classSpriteData cData = new classSpriteData();
            cData.cAnimationData.cSprite = cLoaded;
            foreach (classAnimation cAnimation in cLoaded.lstAnimations)
            {
                cData.cAnimationData.cAnimation = cAnimation;
                for (int intFrame = 0; intFrame < cAnimation.lstFrames.Count; intFrame++)
                {
                    cData.cAnimationData.intFrameIndex = intFrame;
                    Bitmap bmp = cLoaded.draw_Animation_Frame(ref cData);
                    string strPng = Path.Combine(strDir, cAnimation.Name + "_" + intFrame + ".png");
                    bmp.Save(strPng, ImageFormat.Png);
                    Console.WriteLine(strPng + ": " + bmp.Width + " x " + bmp.Height);
                }
            }
        }
    }
}
