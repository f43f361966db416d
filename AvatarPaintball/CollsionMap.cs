/*
 * Keeps a list of 2D polygons and a spatial tree over the same polygons, so rectangle queries go
 * through the tree while point tests scan the list. The list passed to the constructor is stored,
 * not copied, and AddPolygon updates both structures together.
 */
using System;
using System.Collections.Generic;
using DRANOVAN.XNA.Drawing.Drawing2D;
using DRANOVAN.XNA.Drawing;
using Microsoft.Xna.Framework;

namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public class CollsionMap
    {
        List<Polygon2D> _polys;

        CollsionTree _collsionTree;

        public CollsionMap(RectangleF bounds, int maxDepth, List<Polygon2D> polys)
        {
            _polys = polys;
            
            _collsionTree = new CollsionTree(bounds, maxDepth);
            foreach (var p in _polys)
            {
                _collsionTree.Add(p);
            }
        }

        public IList<Polygon2D> CollsionPolygons
        {
            get 
            {
                return _polys;
            }
        }

        public void GetIntersectingPolys(RectangleF rect, List<Polygon2D> polys)
        {
            _collsionTree.GetPolys(rect, polys);
        }

        public void AddPolygon(Polygon2D poly)
        {
            _polys.Add(poly);
            _collsionTree.Add(poly);
        }

        /// <summary>
        /// Maps the 3D point onto the X/Z plane. A point is contained only when it is at or above Y
        /// = 0 and outside every polygon, so the polygons act as blocked areas.
        /// </summary>
        public bool Contains(Vector3 point)
        {
            if (point.Y < 0)
                return false;

            Vector2 v2 = new Vector2(point.X, point.Z);
            for (int i = 0; i < _polys.Count; i++)
            {
                // The first polygon that holds the point ends the scan with false.
                if (_polys[i].Contains(v2))
                    return false;
            }

            return true;
        }
    }
}
