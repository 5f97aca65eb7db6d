/*
 * Checks CircleHelper on circles, arcs and ovals. An oval is given by a centre, a radius, a
 * flatness that scales its second axis, and a tilt in degrees. The tangency helpers measure
 * touching and passing through directly, so each test accepts whatever solutions the helper finds
 * as long as every one meets its constraints. TranslatePoint maps points into an oval's own frame,
 * where the oval is a circle of its radius about the origin.
 */
using CadMath2D.Parameters;

namespace CadMath2D.Tests;

public class CircleHelperTests
{
    /// <summary>
    /// Distance from c to the line through a and b: the cross product is the parallelogram's area,
    /// which is divided by the base length.
    /// </summary>
    static double DistanceToLine(CadPoint c, CadPoint a, CadPoint b) => Math.Abs(CadPoint.Cross(b - a, c - a)) / (b - a).Hypot();

    static void TouchesLine(CircleParameter c, CadPoint a, CadPoint b) =>
        Assert.Equal(c.Radius, DistanceToLine(c.P0, a, b), 6);

    static void TouchesCircle(CircleParameter c, CadPoint center, double radius)
    {
        var d = (c.P0 - center).Hypot();
        // Two circles touch from outside when their centres are r1 + r2 apart, and from inside
        // when they are |r1 - r2| apart.
        Assert.True(Math.Abs(d - (c.Radius + radius)) < 1e-6 || Math.Abs(d - Math.Abs(c.Radius - radius)) < 1e-6,
            $"{c} does not touch the circle at {center} of radius {radius}");
    }

    static void PassesThrough(CircleParameter c, CadPoint p) => Assert.Equal(c.Radius, (c.P0 - p).Hypot(), 6);

    [Fact]
    public void PointsAgainstCirclesOvalsAndArcs()
    {
        // The oval at (1, 1) of radius 2, flatness 0.5, turned by 90°: 1 across and 2 up.
        var q = CircleHelper.TranslatePoint(P(1, 1), 0.5, 90, P(1, 3), false);
        Assertions.Near(2, 0, q);
        Assertions.Near(1, 3, CircleHelper.TranslatePoint(P(1, 1), 0.5, 90, q, true));
        // The oval spans x 0..2 and y -1..3, so (1, 2.9) is inside and (2.5, 1) is not.
        Assert.True(CircleHelper.IsPointContained(P(1, 1), 2, 0.5, 90, P(1, 2.9)));
        Assert.False(CircleHelper.IsPointContained(P(1, 1), 2, 0.5, 90, P(2.5, 1)));
        // (0.6, 0.8) lies on the unit circle, so the rim counts as contained; (0.8, 0.8) is about
        // 1.13 out.
        Assert.True(CircleHelper.IsPointContained(P(0, 0), 1, P(0.6, 0.8)));
        Assert.False(CircleHelper.IsPointContained(P(0, 0), 1, P(0.8, 0.8)));
        Assert.True(CircleHelper.IsPointOnCircle(P(1, 1), 2, 0.5, 90, P(0, 1)));
        // The 45° point is on the arc 0..90 and the 135° point is not, though both lie on the
        // circle.
        Assert.True(CircleHelper.IsPointOnArc(P(0, 0), 1, 1, 0, 0, 90, P(Math.Sqrt(0.5), Math.Sqrt(0.5))));
        Assert.False(CircleHelper.IsPointOnArc(P(0, 0), 1, 1, 0, 0, 90, P(-Math.Sqrt(0.5), Math.Sqrt(0.5))));
        Assert.True(CircleHelper.IsPointContainedInArcAngle(P(0, 0), 1, 0, 300, 90, P(1, -0.1)));

        var circles = new List<CircleParameter> { new(P(0, 0), 1), new(P(5, 0), 1) };
        // (4.5, 0) is 0.5 from the second circle's rim and 3.5 from the first's; an empty list
        // gives -1.
        Assert.Equal(1, CircleHelper.GetNearCircle(circles, P(4.5, 0)));
        Assert.Equal(-1, CircleHelper.GetNearCircle([], P(4.5, 0)));
        var arcs = new List<ArcParameter> { new(P(0, 0), 1, 0, 90), new(P(0, 0), 2, 0, 90) };
        // (1.5, 1.5) is about 2.12 from the centre, so it is 0.12 from the radius-2 arc and 1.12
        // from the radius-1 arc.
        Assert.Equal(1, CircleHelper.GetNearArc(arcs, P(1.5, 1.5)));

        var near = CircleHelper.GetNearPointOnCircle(P(0, 0), 2, 1, 0, P(3, 4))!;
        // The nearest rim point is (3, 4) scaled to radius 2, which is (1.2, 1.6), and the
        // distance is 5 - 2 = 3.
        Assertions.Near(1.2, 1.6, near.Item1);
        Assert.Equal(3, near.Item2, 9);
        // The oval 2 across and 1 up: from (0, 3) the nearest point is its top.
        var nearOval = CircleHelper.GetNearPointOnCircle(P(0, 0), 2, 0.5, 0, P(0, 3))!;
        Assertions.Near(0, 1, nearOval.Item1);
        var onArc = CircleHelper.GetNearPointOnArc(P(0, 0), 1, 1, 0, 180, 90, P(3, 4))!;
        Assertions.Near(-0.6, -0.8, onArc.Item1);
        Assert.Equal(6, onArc.Item2, 9);
    }

    [Fact]
    public void APointInsideACircleIsNotOnIt()
    {
        Assert.False(CircleHelper.IsPointOnCircle(P(0, 0), 1, 1, 0, P(0, 0)));
        Assert.False(CircleHelper.IsPointOnArc(P(0, 0), 1, 1, 0, 0, 90, P(0.5, 0.5)));
    }

    [Fact]
    public void GetNearArcFindsNoArcAsMinusOne()
    {
        Assert.Equal(-1, CircleHelper.GetNearArc([], P(1, 1)));
        // (-1, -1) lies at 225°, outside the 0..90 arc's range, and gives -1 as the empty list
        // does.
        Assert.Equal(-1, CircleHelper.GetNearArc([new(P(0, 0), 1, 0, 90)], P(-1, -1)));
    }

    [Fact]
    public void EditsArcsAndMakesArcPoints()
    {
        // (0, 1) sits at 90°, so the half arc 0..180 splits into two quarter arcs.
        var split = CircleHelper.SplitArc(P(0, 0), 1, 1, 0, 0, 180, P(0, 1));
        Assert.Equal((0.0, 90.0), (split[0].StartAngle, split[0].SweepAngle));
        Assert.Equal((90.0, 90.0), (split[1].StartAngle, split[1].SweepAngle));
        var splitOval = CircleHelper.SplitArc(P(0, 0), 2, 0.5, 0, 0, 180, P(0, 1));
        Assertions.Near(0, 1, splitOval[0].GetEndPoint());
        // (0, -1) is at 270°, off the arc, and the first piece comes back null.
        Assert.Null(CircleHelper.SplitArc(P(0, 0), 1, 1, 0, 0, 180, P(0, -1))[0]);

        // 0..90 and 60..150 overlap and merge into 0..150. 0..90 and 120..150 leave a gap and give
        // null, and arcs that only touch at 90° give null when the last argument is true.
        var combined = CircleHelper.CombineOverlapArcs(P(0, 0), 1, 0, 90, P(0, 0), 1, 60, 90, false)!;
        Assert.Equal((0.0, 150.0), (combined.StartAngle, combined.SweepAngle));
        Assert.Null(CircleHelper.CombineOverlapArcs(P(0, 0), 1, 0, 90, P(0, 0), 1, 120, 30, false));
        Assert.Null(CircleHelper.CombineOverlapArcs(P(0, 0), 1, 0, 90, P(0, 0), 1, 90, 30, true));
        var list = new List<ArcParameter> { new(P(0, 0), 1, 0, 90), new(P(0, 0), 1, 200, 40), new(P(0, 0), 1, 80, 130) };
        // The third arc, 80..210, bridges the other two. With 0..90 it gives 0..210, which
        // overlaps 200..240, so all three merge into list[0] and the returned list holds 0 for
        // each.
        Assert.Equal([0, 0, 0], CircleHelper.CombineOverlapArcs(list, false));
        Assert.Equal((0.0, 240.0), (list[0].StartAngle, list[0].SweepAngle));

        // Radius 10 within 0.1: a quarter in n parts strays 10(1 - cos(π/4n)), over 0.1 for n = 5, under for 6.
        Assert.Equal(6, CircleHelper.GetQuadrantDivision(10, 0.1, 100));

        // The last argument counts parts per full turn. 8 gives steps of 45°, so a quarter yields
        // 0°, 45° and 90°.
        var pts = CircleHelper.CreateArcPoints(P(0, 0), 1, 1, 0, 0, 90, 8);
        Assert.Equal(3, pts.Count);
        Assertions.Near(Math.Sqrt(0.5), Math.Sqrt(0.5), pts[1]);
        // A sweep of 100° in steps of 90° is centred: 0°, 5°, 95°, 100°.
        var off = CircleHelper.CreateArcPoints(P(0, 0), 1, 1, 0, 0, 100, 4);
        Assert.Equal(4, off.Count);
        // The 10° left over past one 90° step is split evenly, 5° at each end.
        Assertions.Near(Math.Cos(5 * Math.PI / 180), Math.Sin(5 * Math.PI / 180), off[1]);
    }

    [Fact]
    public void CreateArcPointsAddsTheEndOnce()
    {
        var pts = CircleHelper.CreateArcPoints(P(0, 0), 1, 1, 0, 0, 90, 4);
        Assert.Equal(2, pts.Count);
        Assertions.Near(1, 0, pts[0]);
        Assertions.Near(0, 1, pts[1]);
    }

    [Fact]
    public void MakesCirclesAndArcsFromPoints()
    {
        var c = CircleHelper.CreateCircleFrom3P(P(1, 0), P(0, 1), P(-1, 0))!;
        Assertions.Near(0, 0, c.P0);
        Assert.Equal(1, c.Radius, 9);
        Assert.Null(CircleHelper.CreateCircleFrom3P(P(0, 0), P(1, 1), P(2, 2)));

        // The chord is 2 long, so the centres lie √(2 - 1) = 1 to either side of its middle (1,
        // 0).
        var two = CircleHelper.CreateCircleFrom2PAndRadius(P(0, 0), P(2, 0), Math.Sqrt(2));
        Assert.Equal(2, two.Length);
        Assert.Contains(two, x => CadPoint.PointEQ(x.P0, P(1, 1)));
        Assert.Contains(two, x => CadPoint.PointEQ(x.P0, P(1, -1)));
        // Radius 0.5 is shorter than half the chord, so no circle fits.
        Assert.Empty(CircleHelper.CreateCircleFrom2PAndRadius(P(0, 0), P(2, 0), 0.5));

        // From (1, 0) to (-1, 0) by way of (0, 1) anticlockwise, by way of (0, -1) clockwise;
        // from (1, 0) to (0, 1) by way of (-1, 0) the long way round.
        var arc = CircleHelper.CreateArcFrom3P(P(1, 0), P(-1, 0), P(0, 1))!;
        Assertions.Near(0, 0, arc.P0);
        Assert.Equal((0.0, 180.0), (arc.StartAngle, arc.SweepAngle));
        var cw = CircleHelper.CreateArcFrom3P(P(1, 0), P(-1, 0), P(0, -1))!;
        Assert.Equal(-180, cw.SweepAngle, 9);
        Assert.Equal(-270, CircleHelper.CreateArcFrom3P(P(1, 0), P(0, 1), P(-1, 0))!.SweepAngle, 9);

        // Four arcs of radius √2 from (0,0) to (2,0): the short and long way about each centre.
        var arcs = CircleHelper.CreateArcFrom2PAndRadius(P(0, 0), P(2, 0), Math.Sqrt(2));
        Assert.Equal(4, arcs.Length);
        foreach (var a in arcs)
        {
            Assertions.Near(0, 0, a.GetStartPoint());
            Assertions.Near(2, 0, a.GetEndPoint());
        }
        Assert.Equal([90.0, 90.0, 270.0, 270.0], arcs.Select(a => Math.Round(Math.Abs(a.SweepAngle), 6)).Order());
    }

    [Fact]
    public void TangentCirclesToLinesCirclesAndPoints()
    {
        var o = P(0, 0);
        var x = P(4, 0);
        var y = P(0, 3);

        // A radius-1 circle tangent to both axes has its centre at (±1, ±1), one in each quadrant.
        var r1 = CircleHelper.GetTangentialCircles(o, x, o, y, 1.0);
        Assert.Equal(4, r1.Length);
        Assert.Contains(r1, c => CadPoint.PointEQ(c.P0, P(-1, 1)));
        foreach (var c in r1) { TouchesLine(c, o, x); TouchesLine(c, o, y); }

        // Through (1, 2) and tangent to both axes: centre (r, r) with r = 1 or 5.
        var r2 = CircleHelper.GetTangentialCircles(o, x, o, y, P(1, 2));
        // From (r - 1)² + (r - 2)² = r² comes r² - 6r + 5 = 0, so r = 1 or 5.
        Assert.Equal([1.0, 5.0], r2.Select(c => Math.Round(c.Radius, 9)).Order());
        foreach (var c in r2) { TouchesLine(c, o, x); TouchesLine(c, o, y); PassesThrough(c, P(1, 2)); }

        var r3 = CircleHelper.GetTangentialCircles(o, x, P(1, 3), 1, 1.0);
        Assert.NotEmpty(r3);
        foreach (var c in r3) { TouchesLine(c, o, x); TouchesCircle(c, P(1, 3), 1); Assert.Equal(1, c.Radius, 9); }

        var r5 = CircleHelper.GetTangentialCircles(o, 1, P(4, 0), 1, 1.5);
        Assert.NotEmpty(r5);
        foreach (var c in r5) { TouchesCircle(c, o, 1); TouchesCircle(c, P(4, 0), 1); }

        var r6 = CircleHelper.GetTangentialCircles(o, 1, P(5, 0), 2, P(2, 3));
        Assert.NotEmpty(r6);
        foreach (var c in r6) { TouchesCircle(c, o, 1); TouchesCircle(c, P(5, 0), 2); PassesThrough(c, P(2, 3)); }

        // The 3-4-5 triangle: the incircle (1, 1) of radius 1 and three excircles.
        var r7 = CircleHelper.GetTangentialCircles(o, x, o, y, x, y);
        Assert.Equal(4, r7.Length);
        Assert.Contains(r7, c => CadPoint.PointEQ(c.P0, P(1, 1)) && CadMath.FloatEQ(c.Radius, 1));
        foreach (var c in r7) { TouchesLine(c, o, x); TouchesLine(c, o, y); TouchesLine(c, x, y); }

        var r8 = CircleHelper.GetTangentialCircles(o, x, o, y, P(5, 5), 1);
        Assert.NotEmpty(r8);
        foreach (var c in r8) { TouchesLine(c, o, x); TouchesLine(c, o, y); TouchesCircle(c, P(5, 5), 1); }

        var r9 = CircleHelper.GetTangentialCircles(o, x, P(0, 4), 1, P(5, 3), 1);
        Assert.NotEmpty(r9);
        foreach (var c in r9) { TouchesLine(c, o, x); TouchesCircle(c, P(0, 4), 1); TouchesCircle(c, P(5, 3), 1); }

        var r10 = CircleHelper.GetTangentialCircles(o, 1, P(6, 0), 1, P(2, 5), 1);
        Assert.NotEmpty(r10);
        foreach (var c in r10) { TouchesCircle(c, o, 1); TouchesCircle(c, P(6, 0), 1); TouchesCircle(c, P(2, 5), 1); }

        // The ellipse in the parallelogram (0,0), (4,0), (5,2), (1,2) touches its sides at their middles.
        var e = CircleHelper.GetTangentialEllipse(o, x, P(1, 2))!;
        // The ellipse's P0, Radius, Flatness and Angle take the same oval form that the other
        // helpers use, so IsPointOnCircle can test the four side midpoints.
        foreach (var t in new[] { P(2, 0), P(3, 2), P(0.5, 1), P(4.5, 1) })
            Assert.True(CircleHelper.IsPointOnCircle(e.P0, e.Radius, e.Flatness, e.Angle, t), $"{t} is not on {e.P0} {e.Radius} {e.Flatness} {e.Angle}");
    }

    [Fact]
    public void TangentCirclesToALineACircleAndAPoint()
    {
        var a = P(0, 0);
        var b = P(4, 1);
        var r = CircleHelper.GetTangentialCircles(a, b, P(3, 4), 1, P(0, 2));
        Assert.NotEmpty(r);
        foreach (var c in r) { TouchesLine(c, a, b); TouchesCircle(c, P(3, 4), 1); PassesThrough(c, P(0, 2)); }
    }

    [Fact]
    public void TangentLinesAndPoints()
    {
        // From (2, 0) the unit circle is touched at (0.5, ±√3/2).
        var t = CircleHelper.GetCircleTangentPoint(P(0, 0), 1, 1, 0, P(2, 0));
        // Tangent points seen from a point d away lie at x = r²/d = 0.5 and y = ±√(1 - 0.25).
        Assert.Equal(2, t.Count);
        Assert.Contains(t, p => CadPoint.PointEQ(p, P(0.5, Math.Sqrt(3) / 2)));
        Assert.Contains(t, p => CadPoint.PointEQ(p, P(0.5, -Math.Sqrt(3) / 2)));
        Assert.Empty(CircleHelper.GetCircleTangentPoint(P(0, 0), 1, 1, 0, P(0.5, 0)));
        // Horizontal tangents of the oval 2 across and 1 up touch it at (0, ±1).
        var h = CircleHelper.GetCircleTangentPoint(P(0, 0), 2, 0.5, 0, 0.0);
        Assert.Contains(h, p => CadPoint.PointEQ(p, P(0, 1)));
        Assert.Contains(h, p => CadPoint.PointEQ(p, P(0, -1)));

        // Feet of the normals from (3, 2) on the oval x²/4 + y² = 1.
        var feet = CircleHelper.GetCircleOrthogonalPoint(P(0, 0), 2, 0.5, 0, P(3, 2));
        Assert.NotEmpty(feet);
        foreach (var f in feet)
        {
            // Each foot lies on x²/4 + y² = 1, and the line to (3, 2) is parallel to the oval's
            // normal (x/4, y) there, so their cross product is 0.
            Assert.Equal(1, f.X * f.X / 4 + f.Y * f.Y, 6);
            Assert.Equal(0, CadPoint.Cross(P(3, 2) - f, P(f.X / 4, f.Y)), 6);
        }

        AssertCommonTangents(P(0, 0), 1, 1, 0, P(6, 1), 2, 0.5, 0);
    }

    [Fact]
    public void TangentLinesOfACircleWithAnAngleAndATiltedOval()
    {
        // Tilting a circle by 30° turns it onto itself, so only the oval's 45° tilt changes the
        // tangents.
        AssertCommonTangents(P(0, 0), 1, 1, 30, P(6, 1), 2, 0.5, 45);
    }

    static void AssertCommonTangents(CadPoint c1, double r1, double f1, double a1, CadPoint c2, double r2, double f2, double a2)
    {
        var lines = CircleHelper.GetTangentialLine(c1, r1, f1, a1, c2, r2, f2, a2);
        // Two ovals that lie apart have four common tangents: two outer ones and two that cross
        // between them.
        Assert.Equal(4, lines.Length);
        foreach (var l in lines)
        {
            // In each oval's own frame, where it is a circle, the line lies the radius off its centre.
            foreach (var (c, r, f, a) in new[] { (c1, r1, f1, a1), (c2, r2, f2, a2) })
            {
                // Both ends are mapped into the oval's frame. The map is affine, so the line stays
                // a line and tangency is kept.
                var p0 = CircleHelper.TranslatePoint(c, f, a, l.P0, false);
                var p1 = CircleHelper.TranslatePoint(c, f, a, l.P1, false);
                Assert.Equal(r, DistanceToLine(P(0, 0), p0, p1), 6);
            }
        }
    }
}
