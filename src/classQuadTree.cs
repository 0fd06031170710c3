/*
 * Stores objects at 2D points in a region quadtree and finds them by rectangle, or by a point with
 * a tolerance. classQuadTree wraps one root classQuadTreeCorner that covers the given range, and
 * it guards Insert, rectangle Search, Clear and TraverseQuadTree with a single-count semaphore.
 * Each corner is either a leaf whose list holds zero or more items sharing one exact point, or a
 * divided node with four children. Inserting a different point into a non-empty leaf moves its
 * items and the new one down into four equal quarters. Searches descend only into children whose
 * rectangles intersect the search area, and traversal returns the stored items sorted by
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using System.Threading;

public class classQuadTree
{
    /// <summary>
    /// Holds this so it can be passed by ref to the corner constructor, since this cannot be passed
    /// by ref in a class; every corner keeps the same tree reference.
    /// </summary>
    private classQuadTree cMe;
    /// <summary>
    /// Comes from the root corner's rectangle, which Clear leaves unchanged.
    /// </summary>
    public RectangleF Range { get { return cQuad.rec; } }
    /// <summary>
    /// The count starts at 0 and the constructor releases it once, so at most one caller at a time
    /// is inside Insert, Search(RectangleF), Clear or TraverseQuadTree.
    /// </summary>
    private Semaphore semQuadTreeBusy = new Semaphore(0, 1);

    public classQuadTreeCorner cQuad = null;
    /// <summary>
    /// Half-width and half-height of the box that Search(PointF) builds around a point; both start
    /// at 0.
    /// </summary>
    private SizeF szSearchVariance = new SizeF();

    /// <summary>
    /// The values index cCorners, and Data_Set tries children in this order, so a point on a shared
    /// edge goes to the earliest one.
    /// </summary>
    public enum enuCorners { TL=0, TR=1, BL=2, BR=3};

    public classQuadTree(RectangleF RectangleF)
    {
        cMe = this;
        semQuadTreeBusy.Release();

        cQuad = new classQuadTreeCorner(RectangleF, ref cMe);
    }

    public void Clear()
    {
        SemSet();
        this.cQuad.Clear();
        semRelease();
    }

    public bool Insert(PointF ptf, ref object data)
    {
        SemSet();

        classQuadTreeData cdata = new classQuadTreeData(ptf, ref data);
        
        // True when the item ended up in some leaf; a point that lies in none of the children may
        // be left unstored, giving false.
        bool bolRetVal=this.cQuad.Data_Set(ref cdata);

        semRelease();

        return bolRetVal;
    }

    public float SearchVariance_X
    {
        get
        {
            return this.szSearchVariance.Width;
        }
        set
        {
            this.szSearchVariance.Width=value;
        }
    }
    public float SearchVariance_Y
    {
        get
        {
            return this.szSearchVariance.Height;
        }
        set
        {
            this.szSearchVariance.Height=value;
        }
    }
    public List<classQuadTreeData> Search(PointF ptf)
    {
        // The null check and the box are built without the semaphore; locking happens only inside
        // Search(RectangleF).
        if (this.cQuad == null)
            return null;
            
        // Example: variance X=5, Y=2 around (10,10) gives the box from (5,8) to (15,12). Leaf
        // tests include the edges, so a point exactly 5 across still matches. With both variances
        // at 0, only items at exactly that point are found.
        RectangleF recF = new RectangleF(ptf.X-szSearchVariance.Width,ptf.Y-szSearchVariance.Height,szSearchVariance.Width*2,szSearchVariance.Height*2);

        return this.Search(recF);
    }

    public List<classQuadTreeData> Search(RectangleF recFSearch)
    {
        // Blocks until no other caller is inside; the semaphore is not reentrant, so the locked
        // methods must not call one another.
        SemSet();

        List<classQuadTreeData> lstRetVal = new List<classQuadTreeData>();

        this.cQuad.Data_Get(recFSearch, ref lstRetVal);

        semRelease();

        return lstRetVal;
    }

    public List<classQuadTreeData> TraverseQuadTree()
    {
        List<classQuadTreeData> lstRetVal = new List<classQuadTreeData>();

        SemSet();
        if(this.cQuad!=null)
            cQuad.TraverseQuadTree(ref lstRetVal);
        semRelease();

        // Sorting runs on the local list after the lock is released; OrderBy is stable, so items
        // at the same point keep their traversal order.
        var result = lstRetVal.OrderBy(num => num, new Compare_Alphabetical());

        lstRetVal=result.ToList();


        return lstRetVal;
    }

    private void SemSet()
    {
        semQuadTreeBusy.WaitOne();
    }
    private void semRelease()
    {
       semQuadTreeBusy.Release();
    }
    
    public static bool RectanglesIntersect(RectangleF rec1, RectangleF rec2)
    {
        // The containment tests take equal edges, so identical rectangles and rectangles sharing
        // an edge while overlapping count; rectangles that only touch along an edge do not. A
        // zero-sized area, such as a point search with both variances at 0, counts where it lies
        // inside the other or on its edge.
        bool dis1 = rec1.Left >= rec2.Left && rec1.Right <= rec2.Right;
        bool dis2 = rec1.Left <= rec2.Left && rec1.Right >= rec2.Right;
        bool dis3 = rec1.Left < rec2.Left && rec1.Right > rec2.Left;
        bool dis4 = rec1.Left < rec2.Right && rec1.Right > rec2.Right;

        // dis1 and dis2 cover one X span lying within or covering the other, while dis3 and dis4
        // cover rec1 crossing rec2's left or right edge; the Y tests repeat this with top and
        // bottom.
        bool disX = dis1 || dis2 || dis3 || dis4;

        bool dis5 = rec1.Top >= rec2.Top && rec1.Bottom <= rec2.Bottom;
        bool dis6 = rec1.Top <= rec2.Top && rec1.Bottom >= rec2.Bottom;
        bool dis7 = rec1.Top < rec2.Top && rec1.Bottom > rec2.Top;
        bool dis8 = rec1.Top < rec2.Bottom && rec1.Bottom > rec2.Bottom;

        bool disY = dis5 || dis6 || dis7 || dis8;

        return disY && disX;
    }

    public class Compare_Alphabetical : IComparer<classQuadTreeData>
    {
        /// <summary>
        /// Pads to eight integer and seven fractional digits; for example (3.5, 12) becomes
        /// 00000003.5000000:00000012.0000000, with the decimal separator taken from the current
        /// culture. For non-negative values below 100000000, the strings then sort by X first, then
        /// Y.
        /// </summary>
        static string strFormat="00000000.0000000";
        public int Compare(classQuadTreeData cData1, classQuadTreeData cData2)
        {
            var n1 = cData1.ptf.X.ToString(strFormat)+":"+cData1.ptf.Y.ToString(strFormat);
            var n2 = cData2.ptf.X.ToString(strFormat)+":"+cData2.ptf.Y.ToString(strFormat);
            return string.Compare(n1, n2);
        }
    }

    public class classQuadTreeCorner
    {
        public classQuadTreeCorner[] cCorners = new classQuadTreeCorner[4];
        private bool bolDivided = false;
        public RectangleF rec = new RectangleF();
        public classQuadTree cTree = null;
        /// <summary>
        /// All items in a leaf share the point of lstData[0], which Data_Get and Data_Set rely on;
        /// a divided node keeps this list empty.
        /// </summary>
        private List<classQuadTreeData> lstData = new List<classQuadTreeData>();

        public classQuadTreeCorner(RectangleF RectangleF, ref classQuadTree Tree)
        {
            this.rec = RectangleF;
            this.cTree = Tree;
        }

        public void Clear()
        {
            // Children and items are dropped but rec is kept, so the cleared node covers the same
            // area.
            this.cCorners = new classQuadTreeCorner[4];
            this.lstData = new List<classQuadTreeData>();
            this.bolDivided = false;
        }

        public void TraverseQuadTree(ref List<classQuadTreeData> lstRetVal)
        {
            if(this.lstData.Count>0)
            {
                for (int a = 0; a < lstData.Count; a++)
                    lstRetVal.Add(lstData[a]);
            }
            else
            {
                // Children exist only after a split, and all four are created together, so
                // checking cCorners[0] is enough.
                if(this.cCorners[0]!=null)
                {
                    for (int a = 0; a < 4; a++)
                    {
                        this.cCorners[a].TraverseQuadTree(ref lstRetVal);
                    }
                }
            }
        }

        public void Data_Get(RectangleF recFSearch, ref List<classQuadTreeData> lstRetVal)
        {
            if (this.lstData.Count > 0)
            {
                // Only the first item is tested because every item in a leaf has the same point; a
                // match adds the whole list.
                PointF ptf = this.lstData[0].ptf;

                if (ptf.X >= recFSearch.Left && ptf.X <= recFSearch.Right && ptf.Y >= recFSearch.Top && ptf.Y <= recFSearch.Bottom)
                {
                    for (int a = 0; a < lstData.Count; a++)
                        lstRetVal.Add(lstData[a]);
                }
                else
                {
                    //Not in range
                }
            }
            else
            {
                if (this.cCorners[0] != null)
                {
                    for (int a = 0; a < 4; a++)
                    {
                        classQuadTreeCorner cCorner = this.cCorners[a];
                        // Children outside the search area are skipped; the leaf's point test
                        // still decides which items are added.
                        if(classQuadTree.RectanglesIntersect(cCorner.rec,recFSearch))    
                        {
                            cCorner.Data_Get(recFSearch,ref lstRetVal);
                        }
                    }
                }
            }
        }

        public bool Data_Set(ref classQuadTreeData data)
        {
            bool bolAdded = false;

            List<classQuadTreeData> lstTemp = new List<classQuadTreeData>();
            // The new item goes first, so an empty undivided node stores lstTemp[0], which is the
            // new item.
            lstTemp.Add(data);

            if (this.lstData.Count > 0)
            {
                // The same exact point stacks without splitting, so any number of items can share
                // one point.
                if (this.lstData[0].ptf.X == data.ptf.X && this.lstData[0].ptf.Y == data.ptf.Y)
                {
                    //Hit the exact same cell
                    lstData.Add(data);
                    return true;
                }

                //Already in a divided and needs to be divided more because it has more that one piece of data in it.
                //Take all the data and distribute it amongst the children.
                while(this.lstData.Count>0)
                {
                    // Each existing item joins lstTemp after the new one; emptying lstData keeps
                    // the rule that divided nodes hold no items.
                    classQuadTreeData cDat=this.lstData[0];
                    lstTemp.Add(cDat);
                    this.lstData.Remove(this.lstData[0]);
                }
                //Now should be empty.

                this.bolDivided = true;

                // Example: for rec (0,0,100,100) the quarters are TL (0,0,50,50), TR (50,0,50,50),
                // BL (0,50,50,50) and BR (50,50,50,50).
                float flWidth = this.rec.Width/2;
                float flHeight = this.rec.Height/2;

                //Top Left, "TL"
                RectangleF recTL = new RectangleF(this.rec.Left,this.rec.Top,flWidth,flHeight);
                this.cCorners[(int)enuCorners.TL] = new classQuadTreeCorner(recTL,ref cTree);

                //Top Right, "TR"
                RectangleF recTR = new RectangleF(this.rec.Left+flWidth,this.rec.Top,flWidth,flHeight);
                this.cCorners[(int)enuCorners.TR] = new classQuadTreeCorner(recTR,ref cTree);

                //Bottom Left, "BL"
                RectangleF recBL = new RectangleF(this.rec.Left,this.rec.Top+flHeight,flWidth,flHeight);
                this.cCorners[(int)enuCorners.BL] = new classQuadTreeCorner(recBL,ref cTree);
                
                //Bottom Right, "BR"
                RectangleF recBR = new RectangleF(this.rec.Left+flWidth,this.rec.Top+flHeight,flWidth,flHeight);
                this.cCorners[(int)enuCorners.BR] = new classQuadTreeCorner(recBR,ref cTree);
            }

            if (this.bolDivided)
            {
                //Divided area, so pass data down to appropriate children
                for (int a = 0; a < lstTemp.Count; a++)
                {
                    for (int b=0; b<4; b++)
                    {
                        // With (10,10) stored and (60,20) inserted, (60,20) goes to TR and (10,10)
                        // goes to TL. The edges are inclusive, so (50,10) fits both TL and TR, and
                        // break keeps it in TL only.
                        if(PointFInRectangleF(lstTemp[a].ptf,this.cCorners[b].rec))
                        {
                            classQuadTreeData cData = lstTemp[a];
                            bool bolRetVal = this.cCorners[b].Data_Set(ref cData);
                            // True if any item from lstTemp, the new one or a moved one, was
                            // stored somewhere below.
                            bolAdded |= bolRetVal;
                            break;
                        }
                    }
                }
            }
            else
            {
                //Not divided, so just add the data.
                this.lstData.Add(lstTemp[0]);
                // An empty undivided node accepts the item without checking its point against rec.
                bolAdded = true;
            }

            return bolAdded;
        }

        private bool PointFInRectangleF(PointF ptf, RectangleF rec)
        {
            // Inclusive on all four edges, matching the leaf test in Data_Get.
            return (ptf.X>=rec.Left && ptf.X<=rec.Right && ptf.Y>=rec.Top && ptf.Y<=rec.Bottom);
        }
    }

    public class classQuadTreeData
    {
        public PointF ptf;
        public object Data;
        public classQuadTreeData(PointF PointF,ref object data)
        {
            ptf = PointF;
            // Copies the reference, so Data points to the same object as the caller's variable.
            Data = data;
        }
    }
}
