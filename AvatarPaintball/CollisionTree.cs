/*
 * Spatial quadtree for 2D polygons. Add pushes each polygon down to the deepest quadrant whose
 * rectangle fully contains its bounding box, and GetPolys collects polygons whose bounding boxes
 * overlap a query rectangle. Child trees are created lazily on first use, and each gets a depth
 * budget one less than its parent. A polygon that straddles a quadrant split stays at the level
 * above, so queries check each level's own list before descending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRANOVAN.XNA.Drawing.UI;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class CollsionTree
    {
        private enum ChildLocs
        {
            UpperLeft = 0,
            UpperRight = 1,
            LowerLeft = 2,
            LowerRight = 3
        }

        private List<Polygon2D> Nodes = new List<Polygon2D>();

        private RectangleF Bounds;
        private RectangleF[] ChildBounds = new RectangleF[4];

        private CollsionTree[] Children = new CollsionTree[4];

        private int MaxDepth;

        public CollsionTree(RectangleF bounds, int maxDepth)
        {
            this.MaxDepth = maxDepth;
            this.Bounds = bounds;

            // Splits Bounds into four equal quadrants indexed by ChildLocs; e.g. bounds
            // (0,0,100,100) give UpperRight (50,0,50,50) and LowerLeft (0,50,50,50).
            ChildBounds[(int)ChildLocs.UpperLeft] = new RectangleF(Bounds.Left, Bounds.Top, Bounds.Width / 2f, Bounds.Height / 2f);
            ChildBounds[(int)ChildLocs.UpperRight] = new RectangleF((Bounds.Left + Bounds.Width / 2f), Bounds.Top, Bounds.Width / 2f, Bounds.Height / 2f);
            ChildBounds[(int)ChildLocs.LowerLeft] = new RectangleF(Bounds.Left, (Bounds.Top + Bounds.Height / 2f), Bounds.Width / 2f, Bounds.Height / 2f);
            ChildBounds[(int)ChildLocs.LowerRight] = new RectangleF(Bounds.Left + Bounds.Width / 2f, Bounds.Top + Bounds.Height / 2f, Bounds.Width / 2f, Bounds.Height / 2f);

        }

        public void Add(Polygon2D poly)
        {

            // At MaxDepth 0 no children are made, so every polygon reaching this level is stored
            // here.
            if (MaxDepth > 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    RectangleF child = ChildBounds[i];
                    // The first quadrant that fully contains the box wins, and the method returns
                    // so that each Add stores the polygon in exactly one node.
                    if (child.Contains(poly.BoundingBox))
                    {
                        if (Children[i] == null)
                            Children[i] = new CollsionTree(ChildBounds[i], MaxDepth - 1);

                        Children[i].Add(poly);
                        return;
                    }
                }
            }


            //if we get to here then node added here as can't fit in child nodes
            Nodes.Add(poly);

        }

        public void GetPolys(RectangleF rect, List<Polygon2D> polys)
        {
            // Results are appended to the caller's list and never cleared here, so the caller must
            // clear it between queries if it wants fresh results.
            if (rect.IntersectsWith(this.Bounds))
            {
                for (int i = 0; i < Nodes.Count; ++i)
                    if (Nodes[i].BoundingBox.IntersectsWith(rect))
                        polys.Add(Nodes[i]);

                for (int i = 0; i < 4; i++)
                {
                    if (Children[i] != null)
                    {
                        RectangleF child = ChildBounds[i];
                        if (child.IntersectsWith(rect))
                            Children[i].GetPolys(rect, polys);
                    }
                }

            }

        }
    }
}
