/*
 * Checks the 2D polygon, segment and circle tests, the 3D segment-to-plane test and the collision
 * map. Each test uses small shapes whose answers can be worked out by hand, comparing exact
 * vectors or parameters to four decimal places.
 */
using System.Collections.Generic;
using DRANOVAN.XNA.Drawing;
using DRANOVAN.XNA.Drawing.Drawing2D;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// The 2D and 3D geometry that walls, paintballs and spawn points rest on.
    /// </summary>
    public class GeometryTests
    {
        // As Environment builds its polygons: the first vertex repeated at the end.
        private static Polygon2D Square(float left, float top, float size)
        {
            return new Polygon2D(new List<Vector2>
            {
                new Vector2(left, top), new Vector2(left + size, top), new Vector2(left + size, top + size),
                new Vector2(left, top + size), new Vector2(left, top)
            });
        }

        [Fact]
        public void PolygonTellsInsideFromOutsideAndPointsToTheNearestEdgeFromBoth()
        {
            Polygon2D square = Square(0, 0, 10);

            // (5,1) lies inside the 10-unit square, (5,-1) just outside its top edge and (12,12)
            // beyond its far corner.
            Assert.True(square.Contains(new Vector2(5, 1)));
            Assert.False(square.Contains(new Vector2(5, -1)));
            Assert.False(square.Contains(new Vector2(12, 12)));

            // The vector runs from the point to the nearest edge, whether the point is inside or
            // outside. (5,1) is 1 below the top edge, giving (0,-1), and (5,-1) gives (0,1).
            // (12,12) is nearest the corner (10,10), giving (-2,-2), and a point on a vertex gives
            // zero.
            Assert.Equal(new Vector2(0, -1), square.ShortestVectorTo(new Vector2(5, 1)));
            Assert.Equal(new Vector2(0, 1), square.ShortestVectorTo(new Vector2(5, -1)));
            Assert.Equal(new Vector2(-2, -2), square.ShortestVectorTo(new Vector2(12, 12)));
            Assert.Equal(new Vector2(0, 0), square.ShortestVectorTo(new Vector2(0, 0)));
        }

        [Fact]
        public void SegmentReportsTheWallItCrossesAndWhereAlongItself()
        {
            Polygon2D square = Square(0, 0, 10);
            List<Polygon2D.IntersectionData> hits = new List<Polygon2D.IntersectionData>();

            // The segment from (5,5) to (15,5) crosses the right edge x = 10 at (10,5), which is
            // (10-5)/(15-5) = 0.5 along the segment. That point is also halfway along the edge, so
            // this case does not tell the two parameters apart.
            square.ParametricIntersections(new LineF2D(new Vector2(5, 5), new Vector2(15, 5)), hits);

            Polygon2D.IntersectionData hit = Assert.Single(hits);
            Assert.Equal(0.5f, hit.TargetT, 4);
            // The hit reports the crossed edge as a line from (10,0) to (10,10), in vertex order.
            Assert.Equal(new Vector2(10, 0), hit.Line.Start);
            Assert.Equal(new Vector2(10, 10), hit.Line.End);

            hits.Clear();
            // A segment wholly inside the square crosses no edge, so nothing is added to the list.
            square.ParametricIntersections(new LineF2D(new Vector2(2, 2), new Vector2(8, 8)), hits);
            Assert.Empty(hits);
        }

        [Fact]
        public void SegmentMeetsACircleOnEntryAndExitOnlyWhereItReachesIt()
        {
            Circle target = new Circle(new Vector2(5, 0), 1);
            float t1, t2;

            // With centre (5,0) and radius 1, the segment from x 0 to x 10 enters at x 4 (t 0.4)
            // and leaves at x 6 (t 0.6).
            Assert.True(new LineF2D(new Vector2(0, 0), new Vector2(10, 0)).Intersects(target, out t1, out t2));
            Assert.Equal(0.4f, t1, 4);
            Assert.Equal(0.6f, t2, 4);

            // Starting inside: one crossing, the other reported as -1.
            Assert.True(new LineF2D(new Vector2(5, 0), new Vector2(10, 0)).Intersects(target, out t1, out t2));
            // From (5,0) to (10,0) the length is 5, so the exit at x 6 is at (6-5)/5 = 0.2.
            Assert.Equal(0.2f, t1, 4);
            Assert.Equal(-1f, t2);

            // One segment stops at x 3, short of the circle; the other runs at y 2, beyond the
            // radius.
            Assert.False(new LineF2D(new Vector2(0, 0), new Vector2(3, 0)).Intersects(target, out t1, out t2));
            Assert.False(new LineF2D(new Vector2(0, 2), new Vector2(10, 2)).Intersects(target, out t1, out t2));
        }

        [Fact]
        public void SegmentMeetsTheGroundPlaneWithAUsableParameterEvenWhenItStopsShort()
        {
            Plane ground = PlaneTools.Create(Vector3.Zero, Vector3.Up);
            float t;
            bool hit;

            // y falls from 1 to -1 along the segment, so it reaches 0 at t 0.5, the point (2,0,0).
            Assert.True(new LineF3D(new Vector3(0, 1, 0), new Vector3(4, -1, 0)).Intersect(ground, out t, out hit));
            Assert.Equal(0.5f, t, 4);
            Assert.Equal(new Vector3(2, 0, 0), new LineF3D(new Vector3(0, 1, 0), new Vector3(4, -1, 0)).GetValue(t));

            // Here y = 3 - 2t reaches 0 at t 1.5, past the segment's end. The call returns false
            // yet still sets hit and t, so a caller can tell where the line would meet the ground.
            Assert.False(new LineF3D(new Vector3(0, 3, 0), new Vector3(0, 1, 0)).Intersect(ground, out t, out hit));
            Assert.True(hit);
            Assert.Equal(1.5f, t, 4);

            // Parallel to the ground at y 1 there is no meeting at all, so hit is false too.
            Assert.False(new LineF3D(new Vector3(0, 1, 0), new Vector3(5, 1, 0)).Intersect(ground, out t, out hit));
            Assert.False(hit);
        }

        [Fact]
        public void CollisionMapFindsOnlyThePolygonsNearTheQuery()
        {
            Polygon2D nearCorner = Square(60, 60, 4);
            Polygon2D farCorner = Square(-60, -60, 4);
            Polygon2D acrossTheMiddle = Square(-5, -5, 10);
            // The three squares lie near one corner, near the opposite corner and across the
            // centre of the 200 by 200 area.
            CollsionMap map = new CollsionMap(new RectangleF(-100, -100, 200, 200), 7,
                new List<Polygon2D> { nearCorner, farCorner, acrossTheMiddle });
            List<Polygon2D> found = new List<Polygon2D>();

            // A query box returns only the polygons it overlaps: 59..61 overlaps the square at
            // 60..64, and -1..1 overlaps the one at -5..5.
            map.GetIntersectingPolys(new RectangleF(59, 59, 2, 2), found);
            Assert.Equal(new[] { nearCorner }, found);

            found.Clear();
            map.GetIntersectingPolys(new RectangleF(-1, -1, 2, 2), found);
            Assert.Equal(new[] { acrossTheMiddle }, found);

            // Contains is false inside a polygon's footprint and true on open ground at height 0.
            // It is false at height -1 even in the open.
            Assert.False(map.Contains(new Vector3(62, 0, 62)));
            Assert.True(map.Contains(new Vector3(20, 0, 20)));
            Assert.False(map.Contains(new Vector3(20, -1, 20)));
        }
    }
}
