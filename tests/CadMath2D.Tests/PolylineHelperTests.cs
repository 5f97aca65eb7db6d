/*
 * Checks PolylineHelper on two shared shapes, an anticlockwise L-shaped hexagon and a 2 × 2
 * square. The tests cover measures, regular polygon creation, orientation and convexity,
 * point-in-shape tests, nearest and crossing searches, splitting, removal of degenerate points,
 * hole merging, joining of runs and triangulation. L and Square are static and read by several
 * tests, so edits are made only on copies or on lists built locally.
 */
namespace CadMath2D.Tests;

public class PolylineHelperTests
{
    // The L of area 10·4 + 4·6 = 64, anticlockwise.
    static readonly List<CadPoint> L = [P(0, 0), P(10, 0), P(10, 4), P(4, 4), P(4, 10), P(0, 10)];
    static readonly List<CadPoint> Square = [P(0, 0), P(2, 0), P(2, 2), P(0, 2)];

    [Fact]
    public void PolygonMeasuresAndShape()
    {
        // The 3-4-5 right triangle has inradius (3 + 4 - 5) / 2 = 1, so its incentre is (1, 1).
        Assertions.Near(1, 1, PolylineHelper.GetIncenterPoint(P(0, 0), P(4, 0), P(0, 3)));
        Assertions.Near(1, 1, PolylineHelper.GetCenterOfPoints(Square));
        Assert.Equal(64, PolylineHelper.MeasureArea(L), 9);
        // Open, the three drawn sides sum to 6. Closed, the fourth side adds 2 more, giving 8.
        Assert.Equal(6, PolylineHelper.MeasureLengh(Square, false), 9);
        Assert.Equal(8, PolylineHelper.MeasureLengh(Square, true), 9);

        // In vertex mode the corners lie at distance 1, so the second one is at (0, 1). In side
        // mode the sides lie at distance 1, so a corner is at (1, 1). In bottom mode the bottom
        // side starts at the given point and is 1 long.
        var diamond = PolylineHelper.CreatePolygon(4, P(0, 0), 1, 0, "vertex");
        Assertions.Near(0, 1, diamond[1]);
        var side = PolylineHelper.CreatePolygon(4, P(0, 0), 1, 0, "side");      // sides 1 from the centre
        Assertions.Near(1, 1, side[0]);
        var bottom = PolylineHelper.CreatePolygon(4, P(0, 0), 1, 0, "bottom");  // the bottom side from (0,0), 1 long
        Assertions.Near(0, 0, bottom[0]);
        Assertions.Near(1, 0, bottom[1]);
        Assertions.Near(1, 1, bottom[2]);

        Assert.True(PolylineHelper.IsPolygonLeft(L));
        Assert.False(PolylineHelper.IsPolygonLeft(Enumerable.Reverse(L).ToList()));
        Assert.True(PolylineHelper.IsConvexPolygon(Square));
        // L is not convex because of its inner corner at (4, 4).
        Assert.False(PolylineHelper.IsConvexPolygon(L));

        // Clockwise with a point in the middle of a side: turned anticlockwise, the point dropped.
        var n = PolylineHelper.CreateNormalizedPolygon([P(0, 0), P(0, 2), P(2, 2), P(2, 1), P(2, 0)], true);
        Assert.Equal(4, n.Count);
        Assert.True(PolylineHelper.IsPolygonLeft(n));
        // The copy holds separate point objects, so Set on it leaves the shared Square unchanged.
        var copy = PolylineHelper.CopyPoints(Square);
        copy[0].Set(5, 5);
        Assertions.Near(0, 0, Square[0]);
        var seen = new List<int>();
        // Returning false at index 2 stops the enumeration, and EnumPoints reports false.
        Assert.False(Square.EnumPoints(true, (a, b, i) => { seen.Add(i); return i < 2; }));
        Assert.Equal([0, 1, 2], seen);
    }

    [Fact]
    public void PointsAgainstPolylines()
    {
        Assert.True(PolylineHelper.IsPointOnLines(Square, P(2, 1), false));
        // (0, 1) lies only on the closing side from (0, 2) to (0, 0), so it counts only when the
        // run is closed.
        Assert.True(PolylineHelper.IsPointOnLines(Square, P(0, 1), true));
        Assert.False(PolylineHelper.IsPointOnLines(Square, P(0, 1), false));
        Assert.True(PolylineHelper.PointInPolygon(L, P(2, 8)));
        // (6, 6) lies in the notch cut out of the L.
        Assert.False(PolylineHelper.PointInPolygon(L, P(6, 6)));
        Assert.True(PolylineHelper.PointInPolygon(L, P(10, 2)));      // on the boundary
        Assert.True(PolylineHelper.PointInConvexPolygon(Square, P(1, 1)));
        Assert.False(PolylineHelper.PointInConvexPolygon(Square, P(3, 1)));

        List<CadPoint> dup = [P(0, 0), P(0, 0), P(1, 0), P(1, 1), P(1, 1)];
        // The first segment of nonzero length starts at index 1 and the last at index 2. A list of
        // only equal points has none, so the result is null.
        Assert.Equal(1, PolylineHelper.GetFirstValidSegment(dup)!.Index);
        Assert.Equal(2, PolylineHelper.GetLastValidSegment(dup)!.Index);
        Assert.Null(PolylineHelper.GetFirstValidSegment([P(1, 1), P(1, 1)]));

        // (-1, 1) is nearest to (0, 1) on the closing segment, index 3, at distance 1.
        var near = PolylineHelper.GetNearPointOnSegment(Square, true, P(-1, 1))!;
        Assert.Equal(3, near.Index);
        Assertions.Near(0, 1, near.P);
        Assert.Equal(1, near.Distance, 9);
        // (2, 1) on segment 1, the right side, is where the horizontal through (0.5, 1) meets the
        // square on the +x side.
        var hit = PolylineHelper.GetNearCrossPointOnSegment(Square, true, P(0.5, 1), P(1, 0))!;
        Assert.Equal(1, hit.Index);
        Assertions.Near(2, 1, hit.P);
        Assert.Equal(2, PolylineHelper.GetNearIndex(Square, P(3, 3)));
    }

    [Fact]
    public void EditsPolylines()
    {
        List<CadPoint> open = [P(0, 0), P(2, 0), P(2, 2)];
        // Splitting at (1, 0) gives two runs that share that point. A point off the polyline
        // yields no runs.
        var parts = PolylineHelper.SplitPolyline(open, false, P(1, 0));
        Assert.Equal(2, parts.Count);
        Assert.Equal(2, parts[0].Count);
        Assertions.Near(1, 0, parts[0][1]);
        Assert.Equal(3, parts[1].Count);
        Assertions.Near(1, 0, parts[1][0]);
        Assert.Empty(PolylineHelper.SplitPolyline(open, false, P(1, 1)));
        // A closed square split at (1, 0) becomes one open run from (1, 0) round to (1, 0).
        var loop = Assert.Single(PolylineHelper.SplitPolyline(Square, true, P(1, 0)));
        Assert.Equal(6, loop.Count);
        Assertions.Near(1, 0, loop[0]);
        Assertions.Near(2, 0, loop[1]);
        Assertions.Near(1, 0, loop[5]);

        // The duplicate start and the collinear point (1, 0) both go, leaving 3 points. With the
        // extra flag one point more remains.
        var d = new List<CadPoint> { P(0, 0), P(0, 0), P(1, 0), P(2, 0), P(2, 2) };
        PolylineHelper.Degenerate(d, false);
        Assert.Equal(3, d.Count);
        var c = new List<CadPoint> { P(0, 0), P(0, 0), P(1, 0), P(2, 0), P(2, 2) };
        PolylineHelper.Degenerate(c, false, true);
        Assert.Equal(4, c.Count);

        // A 4 × 4 square with a 2 × 2 hole becomes one polygon of area 12.
        List<CadPoint> outer = [P(0, 0), P(4, 0), P(4, 4), P(0, 4)];
        List<CadPoint> hole = [P(1, 1), P(1, 3), P(3, 3), P(3, 1)];
        Assert.Equal(12, PolylineHelper.MeasureArea(PolylineHelper.PolygonsToSinglePolygon([outer, hole])), 9);

        // Runs that share ends, in either direction, are joined; a run apart stays alone.
        var joined = PolylineHelper.GetConnectedLines([[P(0, 0), P(1, 0)], [P(2, 0), P(1, 0)], [P(5, 5), P(6, 5)]], 1e-9);
        Assert.Equal(2, joined.Count);
        Assertions.Near(0, 0, joined[0][0]);
        Assertions.Near(2, 0, joined[0][^1]);
    }

    [Fact]
    public void SplittingAtAVertexOrTheEndLeavesNoEmptySegment()
    {
        List<CadPoint> open = [P(0, 0), P(2, 0), P(2, 2)];
        // Splitting at the vertex (2, 0) leaves a 2-point second run with no zero-length segment.
        // Splitting at the end point returns the polyline whole.
        var atVertex = PolylineHelper.SplitPolyline(open, false, P(2, 0));
        Assert.Equal(2, atVertex.Count);
        Assert.Equal(2, atVertex[1].Count);
        Assertions.Near(2, 0, atVertex[1][0]);
        Assertions.Near(2, 2, atVertex[1][1]);
        var atEnd = Assert.Single(PolylineHelper.SplitPolyline(open, false, P(2, 2)));
        Assert.Equal(3, atEnd.Count);
    }

    [Fact]
    public void Triangulates()
    {
        // The 6-corner L gives 6 - 2 = 4 triangles whose areas sum to 64. Each centroid lying
        // inside the L shows that no triangle spans the notch.
        var tris = PolylineHelper.ConvertPolygonToTriangle(L);
        Assert.Equal(4, tris.Count);
        Assert.Equal(64, tris.Sum(t => PolylineHelper.MeasureArea([t.P0, t.P1, t.P2])), 9);
        foreach (var t in tris)
            Assert.True(PolylineHelper.PointInPolygon(L, PolylineHelper.GetCenterOfPoints([t.P0, t.P1, t.P2])));

        // The two triangles of a square are joined back into the square.
        var quads = PolylineHelper.ConvertTriangleAndRectangle(PolylineHelper.ConvertPolygonToTriangle(Square));
        var quad = Assert.Single(quads);
        Assert.Equal(4, quad.Length);
        Assert.Equal(4, PolylineHelper.MeasureArea(quad), 9);
    }
}
