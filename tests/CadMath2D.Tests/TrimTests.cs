/*
 * Runs the trimming, splitting, extending and clipping helpers on small figures whose crossing
 * points can be worked out by hand. The split and extend helpers take a callback that supplies the
 * crossings, so each test returns fixed points or builds them with AtX or CrossPointHelper. A
 * split yields a selected piece plus a remaining list. An extend yields the new figure plus an end
 * marker, 0 for the start and 1 for the end. A clip yields the kept pieces. Arc angles are in
 * degrees and are rounded to 9 places before they are compared.
 */
using CadMath2D.Parameters;

namespace CadMath2D.Tests;

public class TrimTests
{
    // The crossings of a-b, extended, with the vertical x = c.
    static IReadOnlyList<CadPoint> AtX(CadPoint a, CadPoint b, params double[] xs) =>
        xs.Select(x => CrossPointHelper.GetCrossPoint(a, b, P(x, 0), P(x, 1))).Where(c => c.Flag != CrossPointHelper.CrossPointFlag.None).Select(c => c.P).ToList();

    [Fact]
    public void EnvelopeByRectTrimsLinesAtTheirCrossingsInsideTheRectangle()
    {
        // The end of the x axis beyond the vertical x = 5 lies in the rectangle and goes.
        List<LineParameter> lines = [new(0, 0, 10, 0), new(5, -5, 5, 5)];
        // middleErase is false here. Each result carries Index, the position of its source line in
        // the input list, so the two lines are found by that index rather than by their order.
        var r = TrimHelper.EnvelopeByRect(lines, new CadRect(3, -1, 12, 1), false);
        Assert.Equal(2, r.Count);
        var l0 = Assert.Single(r, x => x.Index == 0);
        Assertions.Near(0, 0, l0.P0);
        Assertions.Near(5, 0, l0.P1);
        var l1 = Assert.Single(r, x => x.Index == 1);
        Assertions.Near(5, 5, l1.P1);

        // With middleErase the middle of x = 5 between the two horizontals goes.
        List<LineParameter> three = [new(0, 0, 10, 0), new(0, 2, 10, 2), new(5, -5, 5, 5)];
        // The rectangle 4..6 by -1..3 holds the vertical's crossings with both horizontals, at y =
        // 0 and y = 2, so the stretch between them is cut out of the vertical.
        var m = TrimHelper.EnvelopeByRect(three, new CadRect(4, -1, 6, 3), true);
        var pieces = m.Where(x => x.Index == 2).ToList();
        Assert.Equal(2, pieces.Count);
        // The order of the pieces is not fixed, so each one is looked for with Contains.
        Assert.Contains(pieces, x => CadPoint.PointEQ(x.P0, P(5, -5)) && CadPoint.PointEQ(x.P1, P(5, 0)));
        Assert.Contains(pieces, x => CadPoint.PointEQ(x.P0, P(5, 2)) && CadPoint.PointEQ(x.P1, P(5, 5)));
    }

    [Fact]
    public void SplitsFiguresAtTheCrossingsAroundTheHit()
    {
        // The callback also returns (12, 0), which lies beyond the segment. The hit at (5, 0)
        // falls between the crossings at 2 and 8, so the piece 2..8 is selected and RemainList
        // holds two other pieces.
        var line = TrimHelper2.SplitLine(new LineParameter(0, 0, 10, 0), P(5, 0), true, (a, b) => [P(2, 0), P(8, 0), P(12, 0)]);
        var sel = Assert.IsType<LineParameter>(line.Select);
        Assertions.Near(2, 0, sel.P0);
        Assertions.Near(8, 0, sel.P1);
        Assert.Equal(2, line.RemainList.Count);
        // The callback yields no crossings here and the hit lies off the line, and Select comes
        // back null.
        Assert.Null(TrimHelper2.SplitLine(new LineParameter(0, 0, 10, 0), P(5, 1), true, (a, b) => []).Select);

        // (0,0)-(10,0)-(10,10) crossed by x = 5 and y = 5, hit at (10, 2).
        var poly = new PolylineParameter([P(0, 0), P(10, 0), P(10, 10)], false);
        // The callback takes a pair of points a, b and returns their crossings with x = 5 and y =
        // 5, and the c => true filter accepts every one.
        var sp = TrimHelper2.SplitPolyline(poly, P(10, 2), true, (a, b) =>
            CrossPointHelper.ConvertCrossPoints(
                CrossPointHelper.GetLinePolylineCrossPoint(a, b, [P(5, -1), P(5, 11)], false)
                    .Concat(CrossPointHelper.GetLinePolylineCrossPoint(a, b, [P(-1, 5), P(11, 5)], false)).ToList(),
                c => true));
        var selp = Assert.IsType<PolylineParameter>(sp.Select);
        // The hit at (10, 2) lies between the crossings (5, 0) and (10, 5), so the selected piece
        // keeps the corner (10, 0) between them, and the parts before and after remain.
        Assert.Equal(3, selp.Points.Count);
        Assertions.Near(5, 0, selp.Points[0]);
        Assertions.Near(10, 0, selp.Points[1]);
        Assertions.Near(10, 5, selp.Points[2]);
        Assert.Equal(2, sp.RemainList.Count);

        // The Bézier arch split by x = 1 at a hit on its left half.
        var bz = new BezierParameter([P(0, 0), P(0, 1), P(2, 1), P(2, 0)]);
        // At t = 0.5 the arch is at x = (3·2 + 2)/8 = 1 and y = (3 + 3)/8 = 0.75, which is the cut
        // point. The hit (0.5, 0.5) lies on the first half, so that half becomes Select.
        var sb = TrimHelper2.SplitBezier(bz, P(0.5, 0.5), false, (a, b, c, d) => [P(1, 0.75)]);
        var selb = Assert.IsType<BezierParameter>(sb.Select);
        Assertions.Near(0, 0, selb.Points[0]);
        Assertions.Near(1, 0.75, selb.Points[^1], 4);
        var restb = Assert.IsType<BezierParameter>(Assert.Single(sb.RemainList));
        Assertions.Near(2, 0, restb.Points[^1]);

        // The unit circle cut at 0° and 90°, hit at 180°: the hit keeps 90°..360°.
        var sc = TrimHelper2.SplitCircle(new OvalParameter(P(0, 0), 1, 1, 0), P(-1, 0), true, o => [P(1, 0), P(0, 1)]);
        // Crossings at 0° and 90° split the circle into 0°..90° and 90°..360°. The hit at 180°
        // lies in the second piece, so it is selected with start 90 and sweep 270.
        var arc = Assert.IsType<OvalArcParameter>(sc.Select);
        Assert.Equal((90.0, 270.0), (Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9)));
        var rest = Assert.IsType<OvalArcParameter>(Assert.Single(sc.RemainList));
        Assert.Equal((0.0, 90.0), (Math.Round(rest.StartAngle, 9), Math.Round(rest.SweepAngle, 9)));
    }

    [Fact]
    public void SplitArcDropsCrossingsBeyondTheArc()
    {
        // The arc 0°..180° with crossings at 90°, 270°, 300° and the hit at 120°.
        var src = new OvalArcParameter(P(0, 0), 1, 1, 0, 0, 180);
        CadPoint At(double deg) => CadPoint.Pole(deg * Math.PI / 180);
        // The crossings at 270° and 300° fall outside the 0°..180° sweep, which leaves 90° as the
        // only cut. The hit at 120° then selects 90°..180°, and 0°..90° remains.
        var r = TrimHelper2.SplitArc(src, At(120), true, a => [At(90), At(270), At(300)]);
        var sel = Assert.IsType<OvalArcParameter>(r.Select);
        Assert.Equal((90.0, 90.0), (Math.Round(sel.StartAngle, 9), Math.Round(sel.SweepAngle, 9)));
        var rest = Assert.IsType<OvalArcParameter>(Assert.Single(r.RemainList));
        Assert.Equal((0.0, 90.0), (Math.Round(rest.StartAngle, 9), Math.Round(rest.SweepAngle, 9)));
    }

    [Fact]
    public void ExtendsFiguresToABoundary()
    {
        // AtX gives crossings at x = -20 and x = 14. The end (10, 0) moves out to (14, 0), and
        // Item2 is 1.
        var l = TrimHelper3.ExtendLine(new LineParameter(0, 0, 10, 0), P(8, 0), (a, b) => AtX(a, b, -20, 14))!;
        Assertions.Near(0, 0, l.Item1.P0);
        Assertions.Near(14, 0, l.Item1.P1);
        Assert.Equal(1, l.Item2);
        // The boundary nearer the hit is taken.
        var l2 = TrimHelper3.ExtendLine(new LineParameter(0, 0, 10, 0), P(-5, 0), (a, b) => AtX(a, b, -20, 14))!;
        // The hit at (-5, 0) lies before the start, so P0 moves to (-20, 0) and Item2 is 0.
        Assertions.Near(-20, 0, l2.Item1.P0);
        Assert.Equal(0, l2.Item2);

        // (0,0)-(4,0)-(4,4) picked near its start is extended back to x = -20.
        var pl = TrimHelper3.ExtendPolyline(new PolylineParameter([P(0, 0), P(4, 0), P(4, 4)], false), P(0.5, 0),
            (a, b) => AtX(a, b, -20))!;
        // Item2 0 marks the start as the end that was extended. The first point becomes (-20, 0)
        // and the last stays at (4, 4).
        Assert.Equal(0, pl.Item2);
        Assertions.Near(-20, 0, pl.Item1.Points[0]);
        Assertions.Near(4, 4, pl.Item1.Points[^1]);

        // The arc 0°..90° picked near its end reaches the crossing at 120°.
        var a = TrimHelper3.ExtendArc(new OvalArcParameter(P(0, 0), 1, 1, 0, 0, 90), CadPoint.Pole(80 * Math.PI / 180),
            o => [CadPoint.Pole(120 * Math.PI / 180), CadPoint.Pole(300 * Math.PI / 180)])!;
        // The end grows from 90° to the 120° crossing, so the start stays at 0 and the sweep
        // becomes 120. The 300° crossing is not used.
        Assert.Equal(1, a.Item2);
        Assert.Equal((0.0, 120.0), (Math.Round(a.Item1.StartAngle, 9), Math.Round(a.Item1.SweepAngle, 9)));
    }

    [Fact]
    public void ExtendPolylineCountsCrossingsOnTheExtensions()
    {
        var r = TrimHelper3.ExtendPolyline(new PolylineParameter([P(0, 0), P(10, 0)], false), P(1, 0), (a, b) => AtX(a, b, -20, 14))!;
        // From the hit (1, 0) the boundary x = 14 is 13 away and x = -20 is 21 away, so the end is
        // extended. The point count stays 2 because the last point is moved rather than a vertex
        // added.
        Assert.Equal(1, r.Item2);
        Assert.Equal(2, r.Item1.Points.Count);
        Assertions.Near(0, 0, r.Item1.Points[0]);
        Assertions.Near(14, 0, r.Item1.Points[1]);
        // Hit at (3, 0), the boundary x = -5 lies 8 along the start extension against 11 past the end.
        var s = TrimHelper3.ExtendPolyline(new PolylineParameter([P(0, 0), P(10, 0)], false), P(3, 0), (a, b) => AtX(a, b, -5, 14))!;
        // Only the start moves, to (-5, 0), and the end stays at (10, 0).
        Assert.Equal(0, s.Item2);
        Assert.Equal(2, s.Item1.Points.Count);
        Assertions.Near(-5, 0, s.Item1.Points[0]);
        Assertions.Near(10, 0, s.Item1.Points[1]);
    }

    [Fact]
    public void ExtendArcTakesNoEndMarkerForACrossing()
    {
        // Radius 5, 0°..300°, crossings at 5° and 185°: the hit at 290° is 105° past 185° and the
        // arc's end is no crossing, so the start goes back to 185°.
        var a = TrimHelper3.ExtendArc(new OvalArcParameter(P(0, 0), 5, 1, 0, 0, 300), CadPoint.Pole(5, 290 * Math.PI / 180),
            o => [CadPoint.Pole(5, 5 * Math.PI / 180), CadPoint.Pole(5, 185 * Math.PI / 180)])!;
        // With the start moved to 185°, a sweep of 115 still reaches the old end at 300°.
        Assert.Equal(0, a.Item2);
        Assert.Equal((185.0, 115.0), (Math.Round(a.Item1.StartAngle, 9), Math.Round(a.Item1.SweepAngle, 9)));
    }

    [Fact]
    public void ClipsByAPolygon()
    {
        List<CadPoint> box = [P(3, -1), P(7, -1), P(7, 1), P(3, 1)];
        // With the last argument false, only the part inside the box is kept: (3, 0)-(7, 0).
        var inside = Assert.Single(ClippingHelper.ClipLine(P(0, 0), P(10, 0), box, false));
        Assertions.Near(3, 0, inside.P0);
        Assertions.Near(7, 0, inside.P1);
        // With the flag true, the two outside parts 0..3 and 7..10 are kept instead, in order
        // along the line.
        var outside = ClippingHelper.ClipLine(P(0, 0), P(10, 0), box, true);
        Assert.Equal(2, outside.Count);
        Assertions.Near(3, 0, outside[0].P1);
        Assertions.Near(7, 0, outside[1].P0);

        // The polyline enters the box at (5, 0) and leaves it at (10, 5), which gives one run that
        // keeps the corner (10, 0).
        var runs = ClippingHelper.ClipPolyline([P(0, 0), P(10, 0), P(10, 10)], false, [P(5, -1), P(11, -1), P(11, 5), P(5, 5)], false);
        var run = Assert.Single(runs);
        Assertions.Near(5, 0, run[0]);
        Assertions.Near(10, 0, run[1]);
        Assertions.Near(10, 5, run[^1]);

        // The upper half of the unit circle kept in the square (0,0)-(2,2) is its first quarter.
        var arcs = ClippingHelper.ClipOvalArc(new OvalArcParameter(P(0, 0), 1, 1, 0, 0, 180), true, [P(0, 0), P(2, 0), P(2, 2), P(0, 2)], false);
        var q = Assert.Single(arcs);
        Assertions.Near(1, 0, q.GetStartPoint());
        Assertions.Near(0, 1, q.GetEndPoint());
        // An oval 2 across and 1 up, its upper half cut by x = 1: outside the box is 0°..60°.
        var oval = ClippingHelper.ClipOvalArc(new OvalArcParameter(P(0, 0), 2, 0.5, 0, 0, 180), false, [P(-3, -3), P(1, -3), P(1, 3), P(-3, 3)], true);
        var o = Assert.Single(oval);
        Assertions.Near(2, 0, o.GetStartPoint());
        Assertions.Near(1, Math.Sqrt(0.75), o.GetEndPoint());

        // The Bézier arch kept left of x = 1 ends at its top (1, 0.75).
        // The clockwise arc from 90° back to 0° against x = 0.5: kept inside is 0°..60°, outside 60°..90°.
        var cw = new OvalArcParameter(P(0, 0), 1, 1, 0, 90, -90);
        List<CadPoint> right = [P(0.5, -2), P(2, -2), P(2, 2), P(0.5, 2)];
        // The source runs clockwise with sweep -90, but both results come back with positive
        // sweeps measured from their lower angle.
        var cin = Assert.Single(ClippingHelper.ClipOvalArc(cw, false, right, false));
        Assert.Equal((0.0, 60.0), (Math.Round(cin.StartAngle, 9), Math.Round(cin.SweepAngle, 9)));
        var cout = Assert.Single(ClippingHelper.ClipOvalArc(cw, false, right, true));
        Assert.Equal((60.0, 30.0), (Math.Round(cout.StartAngle, 9), Math.Round(cout.SweepAngle, 9)));

        // The kept piece comes back as a list of control points, from the arch's start to the cut
        // point.
        var bz = ClippingHelper.ClipBezier([P(0, 0), P(0, 1), P(2, 1), P(2, 0)], [P(-1, -1), P(1, -1), P(1, 2), P(-1, 2)], false);
        var b = Assert.Single(bz);
        Assertions.Near(0, 0, b[0]);
        Assertions.Near(1, 0.75, b[^1]);
    }

    [Fact]
    public void ClipPolylineJoinsTheRunsAcrossTheStartOnlyWhenTheStartIsKept()
    {
        List<CadPoint> l = [P(0, 0), P(10, 0), P(10, 4), P(4, 4), P(4, 10), P(0, 10)];
        // The closed outline starts at (4, 6) on the L's edge. It goes into the notch, re-enters
        // at (6, 4), runs inside past (8, 2) to (8, 4), and goes outside until (4, 8). The closing
        // stretch (4, 8)-(2, 8)-(4, 6) ends at the start vertex, where the next edge lies outside.
        // That stretch is therefore not joined to the first run, and the result is two runs of
        // three points each.
        var runs = ClippingHelper.ClipPolyline([P(4, 6), P(8, 2), P(8, 8), P(2, 8)], true, l, false);
        Assert.Equal(2, runs.Count);
        var a = Assert.Single(runs, r => r.Count == 3 && CadPoint.PointEQ(r[0], P(6, 4)));
        Assertions.Near(8, 2, a[1]);
        Assertions.Near(8, 4, a[2]);
        var b = Assert.Single(runs, r => r.Count == 3 && CadPoint.PointEQ(r[0], P(4, 8)));
        Assertions.Near(2, 8, b[1]);
        Assertions.Near(4, 6, b[2]);
    }
}
