/*
 * Checks the Bézier helpers (walking, evaluating, splitting, bounding, nearest point and splitting
 * at turns) and CurveConverter's conversions between arcs, ovals, ellipses, cardinal splines and
 * cubic Béziers. Bézier chains are flat lists in which neighbouring cubics share an end, so n
 * segments take 3n + 1 points. Converted pieces are checked by evaluating them at t = 0.5 with Mid
 * and measuring their distance from the intended centre, and arc chains are checked with
 * AssertChain.
 */
using CadMath2D.Curves;
using CadMath2D.Parameters;
using static CadMath2D.Curves.CurveConverter;

namespace CadMath2D.Tests;

public class CurveTests
{
    // The Bézier (0,0), (0,1), (2,1), (2,0): x = 6t² - 4t³, y = 3t(1 - t).
    static readonly CadPoint[] Arch = [P(0, 0), P(0, 1), P(2, 1), P(2, 0)];

    /// <summary>
    /// Segment k of a chain starts at index 3k.
    /// </summary>
    static CadPoint Mid(IReadOnlyList<CadPoint> b, int i = 0) => Beziers.GetBezier3Point(b[i], b[i + 1], b[i + 2], b[i + 3], 0.5);

    [Fact]
    public void BezierCurves()
    {
        var seen = new List<int>();
        // Seven points hold two segments, and returning false at index 0 stops the walk with
        // false. Two points hold no segment, so the callback never runs and the result is true.
        Assert.False(Beziers.EnumBezier3Points([.. Arch, P(3, 1), P(4, 1), P(4, 0)], (a, b, c, d, i) => { seen.Add(i); return false; }));
        Assert.Equal([0], seen);
        Assert.True(Beziers.EnumBezier3Points([P(0, 0), P(1, 1)], (a, b, c, d, i) => false));

        // At t = 0.5 the quadratic is 0.25·(0,0) + 0.5·(1,2) + 0.25·(2,0) = (1, 1), which is q[1].
        var q = Beziers.CreateBezier2(P(0, 0), P(1, 2), P(2, 0), 2, true);
        Assert.Equal(3, q.Count);
        Assertions.Near(1, 1, q[1]);
        // Four points without the end give t = 0, 0.25, 0.5 and 0.75, so c[2] is the top.
        var c = Beziers.CreateBezier3(Arch[0], Arch[1], Arch[2], Arch[3], 4, false);
        Assert.Equal(4, c.Count);
        Assertions.Near(1, 0.75, c[2]);
        // At t = 0.25, x = 6/16 - 4/64 and y = 3·0.25·0.75 = 9/16.
        Assertions.Near(6 / 16.0 - 4 / 64.0, 9 / 16.0, Beziers.GetBezier3Point(Arch[0], Arch[1], Arch[2], Arch[3], 0.25));
        Assert.Equal(0.75, Beziers.GetBezier3Value(0, 1, 1, 0, 0.5), 12);

        // The split gives two cubics sharing (1, 0.75), and (0, 0.5) is the midpoint of the first
        // control leg.
        var s = BezierHelper.SplitBezier3(Arch[0], Arch[1], Arch[2], Arch[3], 0.5);
        CadPoint[] halves = [P(0, 0), P(0, 0.5), P(0.5, 0.75), P(1, 0.75), P(1.5, 0.75), P(2, 0.5), P(2, 0)];
        for (var i = 0; i < 7; i++) Assertions.Near(halves[i].X, halves[i].Y, s[i]);
        Assert.True(BezierHelper.IsBezierStraightLine(P(0, 0), P(1, 0), P(2, 0), P(3, 0)));
        Assert.False(BezierHelper.IsBezierStraightLine(Arch[0], Arch[1], Arch[2], Arch[3]));

        // The box follows the curve, whose top is 0.75, not the control points at y = 1. The
        // second segment of the two dips to -0.75.
        var e = BezierHelper.GetBezier3Extent(Arch[0], Arch[1], Arch[2], Arch[3]);
        Assert.Equal((0.0, 0.0, 2.0, 0.75), (e.Left, e.Bottom, e.Right, Math.Round(e.Top, 9)));
        List<CadPoint> two = [.. Arch, P(2, -1), P(4, -1), P(4, 0)];
        var e2 = BezierHelper.GetBezier3Extent(two);
        Assert.Equal((0.0, -0.75, 4.0, 0.75), (e2.Left, Math.Round(e2.Bottom, 9), e2.Right, Math.Round(e2.Top, 9)));
        Assert.Throws<ArgumentException>(() => BezierHelper.GetBezier3Extent([P(0, 0)]));

        // The nearest point is the top at t = 0.5, and Item2 is its distance, 5 - 0.75 = 4.25.
        Assert.Equal(0.5, BezierHelper.GetNearBezier3ParametricValue(Arch[0], Arch[1], Arch[2], Arch[3], P(1, 5)), 6);
        var near = BezierHelper.GetNearPointOnBezier(Arch[0], Arch[1], Arch[2], Arch[3], P(1, 5));
        Assertions.Near(1, 0.75, near.Item1);
        Assert.Equal(4.25, near.Item2, 6);
        // Index 2 is the control point (2, 1), 0.2 from (2, 1.2). Index 3 is the shared end (2, 0)
        // that starts the second segment.
        Assert.Equal(2, BezierHelper.GetNearBezier3Index(two, P(2, 1.2), true));
        Assert.Equal(3, BezierHelper.GetNearBezier3Index(two, P(2, 1.2), false));
        // (3, -5) is nearest the bottom of the second segment, at t = 0.5, and Index is that
        // segment's first point.
        var seg = BezierHelper.GetNearBezier3PointOnSegment(two, P(3, -5));
        Assert.Equal(3, seg.Index);
        Assert.Equal(0.5, seg.T, 6);
        Assertions.Near(3, -0.75, seg.P);

        // The S (0,0), (1,1), (1,-1), (2,0) turns at its middle (1, 0); the arch is convex already.
        var conv = BezierHelper.GetConvexBezier3Curves(P(0, 0), P(1, 1), P(1, -1), P(2, 0));
        // The S splits at its turning point conv[3] into two cubics (7 points), while the arch
        // stays one cubic.
        Assert.Equal(7, conv.Count);
        Assertions.Near(1, 0, conv[3]);
        Assert.Equal(4, BezierHelper.GetConvexBezier3Curves(Arch[0], Arch[1], Arch[2], Arch[3]).Count);
    }

    [Fact]
    public void ArcsAndCirclesToBeziers()
    {
        // The sign picks the side, and a sweep of -180 already counts as large.
        Assert.Equal(ArcDirection.Left, GetArcDirection(90));
        Assert.Equal(ArcDirection.Right, GetArcDirection(-90));
        Assert.Equal(ArcDirection.LeftLarge, GetArcDirection(270));
        Assert.Equal(ArcDirection.RightLarge, GetArcDirection(-180));

        // (1,0) to (0,1) with radius 1: about (0,0) the short way anticlockwise, about (1,1) clockwise.
        var k = 4.0 / 3 * (Math.Sqrt(2) - 1);
        // Given its ends, the converter returns only the inner control points, so the test adds
        // the ends back before evaluating.
        var left = ArcToBezier3(P(1, 0), P(0, 1), 1, ArcDirection.Left);
        Assertions.Near(1, k, left[0]);
        Assertions.Near(k, 1, left[1]);
        Assert.Equal(1, Mid([P(1, 0), left[0], left[1], P(0, 1)]).Hypot(), 3);
        var right = ArcToBezier3(P(1, 0), P(0, 1), 1, ArcDirection.Right);
        Assert.Equal(1, (Mid([P(1, 0), right[0], right[1], P(0, 1)]) - P(1, 1)).Hypot(), 3);
        // The ends are farther apart than the diameter 2, so there is no arc.
        Assert.Empty(ArcToBezier3(P(0, 0), P(4, 0), 1, ArcDirection.Left));

        // The long ways: 270° about (1, 1) through (1 + √½, 1 + √½), and about (0, 0) through (-√½, -√½).
        var s = Math.Sqrt(0.5);
        var ll = ArcToBezier3(P(1, 0), P(0, 1), 1, ArcDirection.LeftLarge);
        // Five points are two cubics' inner controls with the shared point ll[2] between them.
        Assert.Equal(5, ll.Length);
        Assertions.Near(1 + s, 1 + s, ll[2]);
        Assert.Equal(1, (Mid([P(1, 0), ll[0], ll[1], ll[2]]) - P(1, 1)).Hypot(), 3);
        var rl = ArcToBezier3(P(1, 0), P(0, 1), 1, ArcDirection.RightLarge);
        Assertions.Near(-s, -s, rl[2]);
        Assert.Equal(1, Mid([rl[2], rl[3], rl[4], P(0, 1)]).Hypot(), 3);

        // The oval 2 across 1 up turned by 90° about (1, 1), from 0° to 90°: (1, 3) to (0, 1).
        var oa = ArcToBezier3(P(1, 1), 2, 0.5, 90, 0, 90);
        Assert.Equal(4, oa.Length);
        Assertions.Near(1, 3, oa[0]);
        Assertions.Near(0, 1, oa[3]);
        // TranslatePoint, given the oval's centre, flatness and turn, must put the midpoint at the
        // radius 2.
        Assert.Equal(2, CircleHelper.TranslatePoint(P(1, 1), 0.5, 90, Mid(oa), false).Hypot(), 3);
        // The same from given ends by AddArc's overload.
        var ob = ArcToBezier3(P(1, 3), P(0, 1), 2, 0.5, 90, ArcDirection.Left);
        Assertions.Near(oa[1].X, oa[1].Y, ob[0]);
        Assertions.Near(oa[2].X, oa[2].Y, ob[1]);
        // A sweep of -270 takes three cubics, 3·3 + 1 = 7 points.
        Assert.Equal(7, ArcToBezier3(P(1, 1), 2, 0.5, 90, 0, -270).Length);

        // A full circle is four cubics, 13 points, closing on the start (1, 3).
        var circle = CircleToBezier3(P(1, 1), 2, 0.5, 90);
        Assert.Equal(13, circle.Length);
        Assertions.Near(1, 3, circle[0]);
        Assertions.Near(1, 3, circle[12]);
        for (var i = 0; i < 12; i += 3)
            Assert.Equal(2, CircleHelper.TranslatePoint(P(1, 1), 0.5, 90, Mid(circle, i), false).Hypot(), 3);
    }

    /// <summary>
    /// Each arc must end where the next one starts, to 5 places, and a closed chain also runs from
    /// the last arc back to the first.
    /// </summary>
    static void AssertChain(IReadOnlyList<ArcParameter> arcs, bool closed)
    {
        for (var i = 0; i + 1 < arcs.Count; i++)
            Assertions.Near(arcs[i + 1].GetStartPoint().X, arcs[i + 1].GetStartPoint().Y, arcs[i].GetEndPoint(), 5);
        if (closed)
            Assertions.Near(arcs[0].GetStartPoint().X, arcs[0].GetStartPoint().Y, arcs[^1].GetEndPoint(), 5);
    }

    [Fact]
    public void EllipsesToArcs()
    {
        // x²/4 + y² = 1: four arcs through (2,0), (0,1), (-2,0), (0,-1), joined end to end.
        var four = ApproximateEllipseBy4Arcs(P(0, 0), 2, 0.5);
        Assert.Equal(4, four.Length);
        AssertChain(four, true);
        CadPoint[] axes = [P(2, 0), P(0, 1), P(-2, 0), P(0, -1)];
        for (var i = 0; i < 4; i++)
            Assert.True(CircleHelper.IsPointOnArc(four[i].P0, four[i].Radius, 1, 0, four[i].StartAngle, four[i].SweepAngle, axes[i]), $"{axes[i]} not on {four[i]}");

        // A tolerance of 0.01 needs more than four arcs. Their sweeps add to one turn, and each
        // midpoint stays within 3% of the ellipse equation.
        var many = ApproximateEllipseByArcs(P(0, 0), 2, 0.5, 0.01);
        Assert.True(many.Count > 4);
        AssertChain(many, true);
        Assert.Equal(360, many.Sum(a => a.SweepAngle), 6);
        foreach (var a in many)
        {
            var mid = CadPoint.Pole(a.P0, a.Radius, 1, (a.StartAngle + a.SweepAngle / 2) * Math.PI / 180);
            Assert.InRange(mid.X * mid.X / 4 + mid.Y * mid.Y, 0.97, 1.03);
        }
    }

    [Fact]
    public void SplinesToBeziers()
    {
        List<CadPoint> pts = [P(0, 0), P(1, 1), P(2, 0)];
        // Open: 2 segments; the end tangents use the end point itself as the missing neighbour.
        var open = SplineToBezier(pts, 0.5, false);
        Assert.Equal(7, open.Count);
        Assertions.Near(0 + 0.5 * 1 / 3.0, 0 + 0.5 * 1 / 3.0, open[1]);
        Assertions.Near(1 - 0.5 * 2 / 3.0, 1, open[2]);
        Assertions.Near(2, 0, open[6]);
        // Closed: 3 segments back to the start, the neighbours wrapping.
        var closed = SplineToBezier(pts, 0.5, true);
        // The first tangent wraps to p2, so closed[1] = p0 + 0.5·(p1 - p2)/3 = (-1/6, 1/6).
        Assert.Equal(10, closed.Count);
        Assertions.Near(0 + 0.5 * (1 - 2) / 3.0, 0 + 0.5 * (1 - 0) / 3.0, closed[1]);
        Assertions.Near(0, 0, closed[9]);
        // With two points both tangents lie along the segment, so the cubic is straight. A single
        // point gives no segment.
        var two = SplineToBezier([P(0, 0), P(3, 0)], 0.5, false);
        Assert.True(BezierHelper.IsBezierStraightLine(two[0], two[1], two[2], two[3]));
        Assert.Empty(SplineToBezier([P(0, 0)], 0.5, false));
    }

    [Fact]
    public void BeziersToArcs()
    {
        // The arch becomes arcs joined end to end from (0,0) to (2,0), each within 0.05 of the curve.
        var arcs = Bezier3ToArcs(Arch[0], Arch[1], Arch[2], Arch[3]);
        Assert.True(arcs.Count >= 2);
        AssertChain(arcs, false);
        Assertions.Near(0, 0, arcs[0].GetStartPoint(), 5);
        Assertions.Near(2, 0, arcs[^1].GetEndPoint(), 5);
        foreach (var a in arcs)
        {
            var mid = CadPoint.Pole(a.P0, a.Radius, 1, (a.StartAngle + a.SweepAngle / 2) * Math.PI / 180);
            Assert.True(BezierHelper.GetNearPointOnBezier(Arch[0], Arch[1], Arch[2], Arch[3], mid).Item2 <= 0.05);
        }

        // A quarter circle is one arc; a straight Bézier becomes flat arcs along it.
        var quarter = ArcToBezier3(P(0, 0), 1, 1, 0, 0, 90);
        var one = Assert.Single(Bezier3ToArcs(quarter));
        Assert.Equal(1, one.Radius, 3);
        var flat = Bezier3ToArcs(P(0, 0), P(1, 0), P(2, 0), P(3, 0));
        Assert.NotEmpty(flat);
        AssertChain(flat, false);
        Assertions.Near(3, 0, flat[^1].GetEndPoint(), 5);

        // The list overload walks both segments and ends at (4, 0).
        var both = Bezier3ToArcs([.. Arch, P(2, -1), P(4, -1), P(4, 0)]);
        AssertChain(both, false);
        Assertions.Near(4, 0, both[^1].GetEndPoint(), 5);
    }
}
