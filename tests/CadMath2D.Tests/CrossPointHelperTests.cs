/*
 * Exercises CrossPointHelper's crossing routines for every pairing of line, polyline, circle or
 * oval, cardinal spline, cubic Bézier and path, plus the spline helpers they use. Expected points
 * are worked by hand, with the arch's level crossings derived in ArchX. AssertPoints compares them
 * with the results as unordered sets within a tolerance: 1e-9 for straight cases, and 1e-6 or 1e-3
 * once curves are involved.
 */
using CadMath2D.Curves;
using CadMath2D.Path;
using static CadMath2D.CrossPointHelper;

namespace CadMath2D.Tests;

public class CrossPointHelperTests
{
    static readonly List<CadPoint> Square = [P(0, 0), P(2, 0), P(2, 2), P(0, 2)];

    // The Bézier (0,0), (0,1), (2,1), (2,0): x = 6t² - 4t³, y = 3t(1 - t).
    static readonly CadPoint[] Arch = [P(0, 0), P(0, 1), P(2, 1), P(2, 0)];
    // Where the arch meets y = 0.5: 3t(1 - t) = 0.5, t = (1 ∓ √(1/3)) / 2.
    static readonly double ArchX = 6 * Math.Pow((1 - Math.Sqrt(1.0 / 3)) / 2, 2) - 4 * Math.Pow((1 - Math.Sqrt(1.0 / 3)) / 2, 3);

    /// <summary>
    /// The counts must match, and every expected point must lie within precision of some actual
    /// point. Order is ignored.
    /// </summary>
    static void AssertPoints(IEnumerable<CadPoint> actual, double precision, params CadPoint[] expected)
    {
        var list = actual.ToList();
        Assert.Equal(expected.Length, list.Count);
        foreach (var e in expected)
            Assert.True(list.Any(a => CadPoint.PointEQ(a, e, precision)), $"{e} not in {string.Join(", ", list)}");
    }

    static void AssertPoints(IEnumerable<CrossPoint> actual, double precision, params CadPoint[] expected) =>
        AssertPoints(actual.Select(c => c.P), precision, expected);

    [Fact]
    public void CrossingsOfLinesPolylinesCirclesAndOvals()
    {
        // The square's diagonals meet at (1, 1), inside both segments.
        var cp = GetCrossPoint(P(0, 0), P(2, 2), P(0, 2), P(2, 0));
        Assertions.Near(1, 1, cp.P);
        Assert.Equal(CrossPointFlag.OnLine1And2, cp.Flag);
        // (0,0)-(0.5,0.5) stops short of (1, 1), so only the second segment holds it. Moving the
        // second segment along x + y = 2 to (3,-1)-(2,0) leaves the crossing past both ends, and
        // horizontal parallels give None.
        Assert.Equal(CrossPointFlag.OnLine2, GetCrossPoint(P(0, 0), P(0.5, 0.5), P(0, 2), P(2, 0)).Flag);
        Assert.Equal(CrossPointFlag.NotOnLine, GetCrossPoint(P(0, 0), P(0.5, 0.5), P(3, -1), P(2, 0)).Flag);
        Assert.Equal(CrossPointFlag.None, GetCrossPoint(P(0, 0), P(1, 0), P(0, 1), P(1, 1)).Flag);
        // The crossing (1, 0) lies a quarter of the way along both segments: along 0..4 in x and
        // along -1..3 in y. Parallel lines give null.
        var par = GetCrossParameter(P(0, 0), P(4, 0), P(1, -1), P(1, 3))!;
        Assert.Equal((0.25, 0.25), (par.T1, par.T2));
        Assert.Null(GetCrossParameter(P(0, 0), P(1, 0), P(0, 1), P(1, 1)));
        // The foot of (5, 2) on the x axis is (5, 0), past the end (4, 0).
        var perp = GetPerpPoint(P(0, 0), P(4, 0), P(5, 2));
        Assertions.Near(5, 0, perp.P);
        Assert.False(perp.IsOnLine);

        AssertPoints(GetLinePolylineCrossPoint(P(1, -1), P(1, 3), Square, true), 1e-9, P(1, 0), P(1, 2));
        // The oval 1 across and 2 up is crossed by the x axis at (±1, 0), both within the segment.
        var oc = GetLineCircleCrossPoint(P(-2, 0), P(2, 0), P(0, 0), 2, 0.5, 90);
        AssertPoints(oc, 1e-9, P(-1, 0), P(1, 0));
        Assert.All(oc, c => Assert.Equal(CrossPointFlag.OnLine1And2, c.Flag));
        // The line y = 5 touches the circle of radius 5 at (0, 5), and that point is expected
        // once.
        AssertPoints(GetLineCircleCrossPoint(P(0, 5), P(1, 5), P(0, 0), 5), 1e-9, P(0, 5));

        var other = new List<CadPoint> { P(1, 1), P(3, 1), P(3, 3), P(1, 3) };
        AssertPoints(GetPolylinePolylineCrossPoint(Square, true, other, true), 1e-9, P(2, 1), P(1, 2));
        // The unit circle also meets the lines of the bottom and left sides at (-1, 0) and (0,
        // -1), but those lie off the sides.
        AssertPoints(GetPolylineCircleCrossPoint(Square, true, P(0, 0), 1, 1, 0), 1e-9, P(1, 0), P(0, 1));
        // Radius 1 with centres 1 apart gives the common chord x = 0.5, y = ±√(1 - 0.25). Centres
        // 2 apart touch once at (1, 0), and centres 3 apart do not meet.
        AssertPoints(GetCircleCircleCrossPoint(P(0, 0), 1, P(1, 0), 1), 1e-9, P(0.5, Math.Sqrt(3) / 2), P(0.5, -Math.Sqrt(3) / 2));
        AssertPoints(GetCircleCircleCrossPoint(P(0, 0), 1, P(2, 0), 1), 1e-9, P(1, 0));
        Assert.Empty(GetCircleCircleCrossPoint(P(0, 0), 1, P(3, 0), 1));

        // x²/4 + y² = 1 and x² + y²/4 = 1 meet where x² = y² = 4/5.
        var s = 2 / Math.Sqrt(5);
        var ovals = OvalOvalCross(P(0, 0), 2, 0.5, 0, P(0, 0), 2, 0.5, 90);
        AssertPoints(ovals, 1e-6, P(s, s), P(-s, s), P(s, -s), P(-s, -s));
        // Only cp, flagged OnLine1And2, passes the filter, so the single point (1, 1) comes back.
        Assert.Equal([P(1, 1)], ConvertCrossPoints([cp, new CrossPoint(P(3, 3), CrossPointFlag.NotOnLine)], c => c.Flag == CrossPointFlag.OnLine1And2), new PointComparer());
    }

    /// <summary>
    /// Equality uses PointEQ's tolerance, which no per-point hash could respect. Every hash is
    /// therefore 0, and each comparison falls to Equals.
    /// </summary>
    sealed class PointComparer : IEqualityComparer<CadPoint>
    {
        public bool Equals(CadPoint? a, CadPoint? b) => CadPoint.PointEQ(a!, b!);
        public int GetHashCode(CadPoint p) => 0;
    }

    [Fact]
    public void AParallelEndSegmentOfAnOpenPolylineIsNoCrossing()
    {
        List<CadPoint> open = [P(0, 0), P(2, 0), P(2, 2)];
        // x = 1 crosses the first side at (1, 0). The last side lies on x = 2, parallel to it, and
        // must add nothing, whether tested as a line or as a polyline.
        AssertPoints(GetLinePolylineCrossPoint(P(1, -1), P(1, 3), open, false), 1e-9, P(1, 0));
        AssertPoints(GetPolylinePolylineCrossPoint([P(1, -1), P(1, 3)], false, open, false), 1e-9, P(1, 0));
    }

    [Fact]
    public void ATwoPointOpenPolylineIsExtendedPastBothEnds()
    {
        AssertPoints(GetLinePolylineCrossPoint(P(2, -1), P(2, 1), [P(0, 0), P(2, 0)], false), 1e-9, P(2, 0));
        // (-1, 0) lies before the first point (0, 0). It counts only because a two-point open
        // polyline is taken past both of its ends.
        AssertPoints(GetPolylineCircleCrossPoint([P(0, 0), P(1, 0)], false, P(0, 0), 1, 1, 0), 1e-9, P(-1, 0), P(1, 0));
    }

    [Fact]
    public void CircleAgainstOvalKeepsTheRootsAfterAnInvalidOne()
    {
        // x² + y² = 1 and x²/4 + (y + 1.5)² = 1: y² + 4y + 2 = 0, y = √2 - 2, x = ±√(1 - y²).
        var y = Math.Sqrt(2) - 2;
        var x = Math.Sqrt(1 - y * y);
        // The other root, y = -2 - √2 ≈ -3.41, makes 1 - y² negative and has no real x. The two
        // points of the valid root must still come back.
        AssertPoints(OvalOvalCross(P(0, 0), 1, 1, 0, P(0, -1.5), 2, 0.5, 0), 1e-6, P(x, y), P(-x, y));
    }

    [Fact]
    public void CrossingsWithSplinesAndBeziers()
    {
        List<CadPoint> spline = [P(0, 0), P(1, 1), P(2, 0)];
        // The spline is symmetric about x = 1; y = 0.5 meets it twice, at x and 2 - x.
        var ls = GetLineSplineCrossPoint(P(-1, 0.5), P(3, 0.5), spline, 0.5, false);
        Assert.Equal(2, ls.Count);
        Assert.All(ls, c => Assert.Equal(0.5, c.P.Y, 9));
        Assert.Equal(2, ls[0].P.X + ls[1].P.X, 9);
        // Each crossing must lie on the spline, with its nearest spline point within 1e-6 of it.
        foreach (var c in ls)
            Assert.Equal(0, (SplineHelper.GetNearCardinalSplinePointOnSegment(spline, false, 0.5, c.P)!.P - c.P).Hypot(), 6);
        AssertPoints(GetPolylineSplineCrossPoint([P(-1, 0.5), P(3, 0.5)], false, spline, 0.5, false), 1e-9, ls[0].P, ls[1].P);
        // The unit circle about (0, 0) is left once, on the rising side.
        var cs = Assert.Single(GetCircleSplineCrossPoint(P(0, 0), 1, 1, 0, spline, 0.5, false));
        Assert.Equal(1, cs.P.Hypot(), 6);
        Assert.True(cs.P.X > 0 && cs.P.X < 1);
        Assert.Equal(0, (SplineHelper.GetNearCardinalSplinePointOnSegment(spline, false, 0.5, cs.P)!.P - cs.P).Hypot(), 6);
        // The spline mirrored in y = 0.5 crosses it at the same two points.
        AssertPoints(GetSplineSplineCrossPoint(spline, 0.5, false, [P(0, 1), P(1, 0), P(2, 1)], 0.5, false), 1e-3, ls[0].P, ls[1].P);

        AssertPoints(GetLineBezierCrossPoint(P(1, -1), P(1, 3), Arch), 1e-9, P(1, 0.75));
        // All real roots come back, the callers keep those with both parameters in 0..1.
        var prm = Assert.Single(GetLineBezierCrossParameters(P(1, -1), P(1, 1), Arch[0], Arch[1], Arch[2], Arch[3]), c => c.T2 >= 0 && c.T2 <= 1);
        Assertions.Near(1, 0.75, prm.P);
        Assert.Equal(0.875, prm.T1, 9);
        Assert.Equal(0.5, prm.T2, 9);
        AssertPoints(GetPolylineBezierCrossPoint([P(-1, 0.5), P(3, 0.5)], false, Arch), 1e-9, P(ArchX, 0.5), P(2 - ArchX, 0.5));
        // The circle of radius 0.8 about (1, 0) holds the arch's top (1, 0.75) but not its ends: two crossings.
        var cb = GetCircleBezierCrossPoint(P(1, 0), 0.8, 1, 0, Arch);
        Assert.Equal(2, cb.Count);
        // Each crossing must be 0.8 from the centre and lie on the arch.
        foreach (var c in cb)
        {
            Assert.Equal(0.8, (c.P - P(1, 0)).Hypot(), 9);
            Assert.Equal(0, (BezierHelper.GetNearPointOnBezier(Arch[0], Arch[1], Arch[2], Arch[3], c.P).Item1 - c.P).Hypot(), 6);
        }
        // The arch mirrored in y = 0.5 crosses it on y = 0.5.
        CadPoint[] mirrored = [P(0, 1), P(0, 0), P(2, 0), P(2, 1)];
        AssertPoints(GetBezierBezierCrossPoint(Arch, mirrored), 1e-3, P(ArchX, 0.5), P(2 - ArchX, 0.5));
        AssertPoints(GetSplineBezierCrossPoint([P(-1, 0.5), P(3, 0.5)], 0.5, false, Arch), 1e-3, P(ArchX, 0.5), P(2 - ArchX, 0.5));
    }

    [Fact]
    public void CrossingsWithPaths()
    {
        var square = PathMaker.CreatePathList(m => m.AddPolyline(Square, true));
        AssertPoints(GetLinePathCrossPoint(P(1, -1), P(1, 3), square), 1e-9, P(1, 0), P(1, 2));
        AssertPoints(GetPolylinePathCrossPoint([P(1, -1), P(1, 3)], false, square), 1e-9, P(1, 0), P(1, 2));
        var band = PathMaker.CreatePathList(m => m.AddPolyline([P(-1, 0.5), P(3, 0.5)], false));
        AssertPoints(GetBezierPathCrossPoint(Arch, band), 1e-6, P(ArchX, 0.5), P(2 - ArchX, 0.5));
        // A turn of 45° leaves a circle of flatness 1 unchanged.
        var circle = PathMaker.CreatePathList(m => m.AddCircle(P(0, 0), 1, 1, 45));
        AssertPoints(GetPathPathCrossPoint(square, circle), 1e-3, P(1, 0), P(0, 1));
    }

    [Fact]
    public void CrossingsWithAPathLieOnThePath()
    {
        // The unit circle also meets the lines of the bottom and left sides at (-1, 0) and (0, -1), off the square.
        var square = PathMaker.CreatePathList(m => m.AddPolyline(Square, true));
        AssertPoints(GetCirclePathCrossPoint(P(0, 0), 1, 1, 0, square), 1e-9, P(1, 0), P(0, 1));
        var half = PathMaker.CreatePathList(m => m.AddPolyline([P(0, 0.5), P(1, 0.5)], false));
        // This segment ends at x = 1, so only the left crossing, near x ≈ 0.23, falls on it.
        AssertPoints(GetBezierPathCrossPoint(Arch, half), 1e-6, P(ArchX, 0.5));
    }

    [Fact]
    public void TheClosingSideOfAPathIsTestedLikeTheOthers()
    {
        // The square is built side by side, so the side from (0, 2) back to (0, 0) comes only from
        // EndPath(true).
        var square = PathMaker.CreatePathList(m =>
        {
            m.BeginPath(P(0, 0));
            m.AddLine(P(2, 0));
            m.AddLine(P(2, 2));
            m.AddLine(P(0, 2));
            m.EndPath(true);
        });
        // The line is not clipped to its given ends. In the second call, (2, 1) lies past (1, 1)
        // and still counts, and (0, 1) lies on the closing side.
        Assert.Empty(GetLinePathCrossPoint(P(-1, 3), P(1, 3), square));
        AssertPoints(GetLinePathCrossPoint(P(-1, 1), P(1, 1), square), 1e-9, P(0, 1), P(2, 1));
    }

    [Fact]
    public void CardinalSplines()
    {
        // Each segment runs from p1 to p2 and agrees with its Bézier form.
        CadPoint[] c = [P(0, 0), P(1, 2), P(3, 3), P(4, 1)];
        Assertions.Near(1, 2, Splines.GetCardinalSplinePoint(c[0], c[1], c[2], c[3], 0, 0.5));
        Assertions.Near(3, 3, Splines.GetCardinalSplinePoint(c[0], c[1], c[2], c[3], 1, 0.5));
        // Four open points give three Bézier segments. bz[3..6] is the second one, from c[1] to
        // c[2], the same span the point form evaluates.
        var bz = CurveConverter.SplineToBezier(c, 0.5, false);
        Assertions.Near(Beziers.GetBezier3Point(bz[3], bz[4], bz[5], bz[6], 0.3).X, Beziers.GetBezier3Point(bz[3], bz[4], bz[5], bz[6], 0.3).Y,
            Splines.GetCardinalSplinePoint(c[0], c[1], c[2], c[3], 0.3, 0.5), 9);
        Assert.Equal(2.5, Splines.GetCardinalSpline(2, 2, 3, 3, 0.5, 0), 12);

        var open = new List<string>();
        // In the open case, each end point serves as its own missing neighbour, giving 0012 and
        // 1233. The callback never stops the walk, so the result is true.
        Assert.True(c.EnumSplinePoints(false, (a, b, d, e, i) => { open.Add($"{i}:{c.IndexOf(a)}{c.IndexOf(b)}{c.IndexOf(d)}{c.IndexOf(e)}"); return true; }));
        Assert.Equal(["0:0012", "1:0123", "2:1233"], open);
        var closed = new List<string>();
        // In the closed case the neighbours wrap, giving 3012 and 1230. The callback returns false
        // at index 2, so segment 3 is never visited and the result is false.
        Assert.False(Splines.EnumSplinePoints(c, true, (a, b, d, e, i) => { closed.Add($"{i}:{c.IndexOf(a)}{c.IndexOf(b)}{c.IndexOf(d)}{c.IndexOf(e)}"); return i < 2; }));
        Assert.Equal(["0:3012", "1:0123", "2:1230"], closed);

        // (0,0), (1,1), (2,0) at tension 0.5 is level at (1, 1) and bounded by 0..2 × 0..1.
        List<CadPoint> arch = [P(0, 0), P(1, 1), P(2, 0)];
        var near = SplineHelper.GetNearCardinalSplinePointOnSegment(arch, false, 0.5, P(1, 3))!;
        Assertions.Near(1, 1, near.P);
        // With doubled ends every tangent runs along (0,0)-(2,0), so the segment stays on that
        // line. (1, 5) is nearest its middle, at parameter 0.5.
        Assert.Equal(0.5, SplineHelper.GetNearCardinalSplineParametricValue(P(0, 0), P(0, 0), P(2, 0), P(2, 0), P(1, 5), 0), 6);
        var ext = SplineHelper.GetCardinalSplineExtent(arch, false, 0.5);
        // The box follows the curve itself, and the computed sides are rounded to 9 places.
        Assert.Equal((0.0, 0.0, 2.0, 1.0), (ext.Left, ext.Bottom, Math.Round(ext.Right, 9), Math.Round(ext.Top, 9)));
    }
}
