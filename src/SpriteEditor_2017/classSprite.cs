/*
 * Holds per-sprite drawing state and per-frame limb settings. classSpriteData keeps two
 * classDrawData slots and flips between them with moveData, so cDrawData_current can be filled
 * while cDrawData_old still holds the previous result. classAnimationData names the sprite,
 * animation and frame to draw, with a scale and an angle. classAnimation_Frame_LimbData stores one
 * limb's angle, contact factor, draw center and chosen image list, and its two list properties
 * keep the list index and list name in step. The Copy methods duplicate plain values but share
 * referenced objects such as bitmaps, limbs, frames and trees.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace SpriteEditor_2017
{
    public class classSpriteData
    {

        public class classDrawData
        {
            public Bitmap bmp; 
            // Thread thread safe : Current Frame Bitmap to Draw
            public classAnimation_Frame cFrame;
            // List of Limb positions on the Canvas correct Relative to the current Master Limb
            public classAlphaNumTree cAT_LimbPositions;
            public classQuadTree cQT_LimbPositions;
            // Thread thread safe : This is pixel position on the canvas of the Transition Limb, must be public readable
            public Point ptTransition;
             /// <summary>
             /// The copy shares the same bitmap, frame and both position trees by reference, so
             /// drawing into cCopy.bmp changes the original's bitmap too; only ptTransition is a
             /// separate value.
             /// </summary>
             public classSpriteData.classDrawData Copy()
             {
                 classSpriteData.classDrawData cCopy = new classDrawData();
                 cCopy.bmp = this.bmp;
                 cCopy.cAT_LimbPositions = this.cAT_LimbPositions;
                 cCopy.cFrame = this.cFrame;
                 cCopy.cQT_LimbPositions = this.cQT_LimbPositions;
                 cCopy.ptTransition = new Point(ptTransition.X, ptTransition.Y);
                 return cCopy;
             }
        }
        public class classAnimationData
        {
            public int intFrameIndex = 0;
            public string filename;
            public classSprite cSprite;
            public classAnimation cAnimation;
            public double dblDrawSizeFactor = 1;
            public double dblDrawAngle = 0;
            /// <summary>
            /// The sprite and animation are shared with the original; only the index, file name,
            /// scale and angle are separate values.
            /// </summary>
            public classSpriteData.classAnimationData Copy()
            {
                classSpriteData.classAnimationData cCopy = new classAnimationData();
                cCopy.cAnimation = cAnimation;
                cCopy.cSprite = cSprite;
                cCopy.dblDrawAngle = dblDrawAngle;
                cCopy.dblDrawSizeFactor = dblDrawSizeFactor;
                cCopy.filename = filename;
                cCopy.intFrameIndex = intFrameIndex;
                return cCopy;
            }
        }
        public Point pt;
         /// <summary>
         /// Always 0 or 1; it picks the current slot, and the other slot is the old one.
         /// </summary>
         private int intIndex = 0;
        
        /// <summary>
        /// Both slots are filled in the constructor, so neither property returns null unless a
        /// caller stores null through cDrawData_current.
        /// </summary>
        private classDrawData[] cDrawData = new classDrawData[2] ;
        public classDrawData cDrawData_current {get { return cDrawData[intIndex]; } set { cDrawData[intIndex]= value; } }
        /// <summary>
        /// With intIndex 1 this reads slot (1+1)%2 = 0, and with intIndex 0 it reads slot 1.
        /// </summary>
        public classDrawData cDrawData_old { get { return cDrawData[(intIndex+1)%2]; } }
        public classAnimationData cAnimationData = new classAnimationData();

        public classSpriteData()
        {
           
            cDrawData[0] = new classDrawData();
            cDrawData[1] = new classDrawData();
        }
        /// <summary>
        /// After a call the old current slot becomes cDrawData_old, and the former old slot becomes
        /// current for the next round of filling.
        /// </summary>
        public void moveData()
        {
            // this method is used for controlling the "back layer and front layer" in a thread safe manner.
            intIndex = (intIndex + 1) % 2;
        }
    }

    //! each image needs a list for the EACH quadant, that list is drawn along with the current angle to simulate a 3D look
    public class classAnimation_Frame_LimbData
    {
        public classSprite_Limb Limb;
        private Double dblSlaveContactMagnitude_Factor = 1;
        private Double dblAngle = 0;
        public Double SlaveContactMagnitude_Factor { get { return dblSlaveContactMagnitude_Factor; } set { dblSlaveContactMagnitude_Factor = value; } }
        public Double Angle { get { return dblAngle; } set { dblAngle = value; } }
        public Point ptDrawCenter=new Point ();
        private int intImageList_Index = 0;
        private String strImageList_Name = "default";
        
        public Int32 ImageList_Index 
        {
            get{ return intImageList_Index; }
            // Limb must already be set, and the value must index into Limb.lstImages or the list
            // lookup throws; setting the current value again skips the lookup.
            set
            {
                if ( intImageList_Index != value)
                {
                    intImageList_Index = value;
                    strImageList_Name = Limb.lstImages[intImageList_Index].Name;
                }

            }
        }
        public String ImageList_Name { get { return strImageList_Name; }
            // Limb must be set before a new name is given. If no list has that name, the stored
            // name changes but the index keeps its previous value.
            set
            {
                if ( String.Compare(strImageList_Name, value)!=0)
                {
                    strImageList_Name = value;
                    resetImageListIndex_byName();
                }
            }
        }
        /// <summary>
        /// Scans Limb.lstImages in order and keeps the first list whose name matches exactly, so
        /// with duplicate names the lowest index wins.
        /// </summary>
        public void resetImageListIndex_byName()
        {
            for (Int32 intListIndex = 0; intListIndex < this.Limb.lstImages.Count; intListIndex++)
                if (String.Compare(strImageList_Name, this.Limb.lstImages[intListIndex].Name)==0) 
                {
                    intImageList_Index = intListIndex;  
                    return;
                }
            
        }
        /// <summary>
        /// Writes the private index and name fields directly, so the copy skips the setters'
        /// lookups and keeps the same pair even if Limb's lists have changed since.
        /// </summary>
        public classAnimation_Frame_LimbData Copy()
        {
            classAnimation_Frame_LimbData cCopy = new classAnimation_Frame_LimbData();
            cCopy.SlaveContactMagnitude_Factor = SlaveContactMagnitude_Factor;
            cCopy.Angle = Angle;
            cCopy.ptDrawCenter.X = ptDrawCenter.X;
            cCopy.ptDrawCenter.Y = ptDrawCenter.Y;
            cCopy.Limb = Limb;
            cCopy.intImageList_Index = this.intImageList_Index;
            cCopy.strImageList_Name = this.strImageList_Name;
            return cCopy;
        }
    }

}
