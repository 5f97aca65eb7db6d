/*
 * Tests the fillet, chamfer, corner and offset helpers. Fillets, chamfers and corners edit the
 * line, arc and polyline parameters passed in, trimming or extending them to the new joint, with
 * pick points choosing which part of each shape is kept. Each test therefore checks both the
 * returned shape and the edited inputs. A corner that cannot be made must return false and leave
 * its inputs as they were. Offsets are checked by area, by known points and by distance from the
 * centre.
 */
using CadMath2D.Curves;
using CadMath2D.Parameters;
using CadMath2D.Path;

namespace CadMath2D.Tests;

public class FilletCornerOffsetTests
{
    /// <summary>
    /// Returns the point r from c at deg degrees on a circle of flatness 1.
    /// </summary>
    static CadPoint At(CadPoint c, double r, double deg) => CadPoint.Pole(c, r, 1, deg * Math.PI / 180);

    static double Deg(double x, double y) => CadMath.RadToDeg360(Math.Atan2(y, x));

    [Fact]
    public void FilletsBetweenLinesAndArcs()
    {
        // Radius 1 between the axes on the side of (1, 1): centre (1, 1), from (0, 1) to (1, 0).
        var l1 = new LineParameter(0, 0, 5, 0);
        var l2 = new LineParameter(0, 0, 0, 5);
        var f = FilletHelper.CreateFillet(l1, l2, P(1, 1), 1);
        Assertions.Near(1, 1, f.P0);
        // The fillet starts at 180°, which is (0, 1) seen from (1, 1), and sweeps 90°
        // anticlockwise to 270°, which is (1, 0).
        Assert.Equal((180.0, 90.0), (Math.Round(f.StartAngle, 9), Math.Round(f.SweepAngle, 9)));
        // Each line's end at the corner moves to its tangent point, and its far end stays.
        Assertions.Near(1, 0, l1.P0);
        Assertions.Near(5, 0, l1.P1);
        Assertions.Near(0, 1, l2.P0);

        // Radius 1 between the x axis and the lower half of the circle of radius 2 about (0, 3),
        // on the left: centre (-√5, 1), touching the line at (-√5, 0) and the circle 3 from its centre.
        var line = new LineParameter(-5, 0, 5, 0);
        var arc = new ArcParameter(P(0, 3), 2, 180, 180);
        // The pick (-4, 0) keeps the line's left part. A centre at height 1 and at distance 2 + 1
        // = 3 from (0, 3) gives x² = 9 - 4 = 5.
        var la = FilletHelper.CreateFillet(line, P(-4, 0), arc, P(-2, 3), P(-2, 0.5), 1);
        Assertions.Near(-Math.Sqrt(5), 1, la.P0);
        Assert.Equal(1, la.Radius, 9);
        // The arc is touched on the line of centres, two thirds of the way out: its radius 2 over
        // the distance 3.
        var touch = P(0, 3) + (P(-Math.Sqrt(5), 1) - P(0, 3)) * (2.0 / 3);
        Assertions.Near(-5, 0, line.P0);
        Assertions.Near(-Math.Sqrt(5), 0, line.P1);
        Assertions.Near(touch.X, touch.Y, arc.GetEndPoint());
        Assertions.Near(-2, 3, arc.GetStartPoint());
        foreach (var end in new[] { la.GetStartPoint(), la.GetEndPoint() })
            Assert.True(CadPoint.PointEQ(end, touch) || CadPoint.PointEQ(end, P(-Math.Sqrt(5), 0)), $"{end}");

        // Radius 1 between the arcs of radius 5 about (0, 0) (40°..90°, picked at 85°) and about
        // (8, 0) (90°..150°, picked at 120°): centre (4, √20), 6 from both centres.
        var a1 = new ArcParameter(P(0, 0), 5, 40, 50);
        var a2 = new ArcParameter(P(8, 0), 5, 90, 60);
        // By symmetry x = 4, and 16 + y² = 36 gives y = √20. a1 keeps 90° and now starts at about
        // 48.19°. a2 keeps 90° and now ends at about 131.81°.
        var aa = FilletHelper.CreateFillet(a1, At(P(0, 0), 5, 85), a2, At(P(8, 0), 5, 120), P(4, 3), 1);
        Assertions.Near(4, Math.Sqrt(20), aa.P0);
        Assert.Equal(Deg(4, Math.Sqrt(20)), a1.StartAngle, 6);
        Assert.Equal(90 - Deg(4, Math.Sqrt(20)), a1.SweepAngle, 6);
        Assert.Equal(90, a2.StartAngle, 6);
        Assert.Equal(Deg(-4, Math.Sqrt(20)) - 90, a2.SweepAngle, 6);
    }

    [Fact]
    public void TheArcArcFilletTouchesBothArcsOnThePickedSide()
    {
        var a1 = new ArcParameter(P(0, 0), 5, 270, 180);
        var a2 = new ArcParameter(P(8, 0), 5, 90, 180);
        // a1 is the right half of its circle and a2 the left half of its own. The tangent points
        // lie toward each centre, at about 228.19° and 311.81°, so the sweep is 83.62°, twice
        // 311.81 - 270.
        var f = FilletHelper.CreateFillet(a1, P(0, 5), a2, P(8, 5), P(4, 4), 1);
        Assertions.Near(4, Math.Sqrt(20), f.P0);
        Assert.Equal(Deg(-4, -Math.Sqrt(20)), f.StartAngle, 4);
        Assert.Equal(2 * (Deg(4, -Math.Sqrt(20)) - 270), f.SweepAngle, 4);
    }

    [Fact]
    public void Chamfers()
    {
        // Through (1, 1) at right angles to the bisector: x + y = 2.
        var l1 = new LineParameter(0, 0, 5, 0);
        var l2 = new LineParameter(0, 0, 0, 5);
        // x + y = 2 meets the axes at (2, 0) and (0, 2), and each line now starts there.
        var c = ChamferHelper.MakeChamfer(l1, l2, P(1, 1));
        Assertions.Near(2, 0, c.P0);
        Assertions.Near(0, 2, c.P1);
        Assertions.Near(2, 0, l1.P0);
        Assertions.Near(0, 2, l2.P0);

        var m1 = new LineParameter(0, 0, 5, 0);
        var m2 = new LineParameter(0, 5, 0, 0);
        // The chamfer runs 1 along m1 and 2 along m2 from the corner. m2 runs toward the corner,
        // so its P1 is the end that moves.
        var d = ChamferHelper.MakeChamfer(m1, 1, m2, 2, P(1, 1));
        Assertions.Near(1, 0, d.P0);
        Assertions.Near(0, 2, d.P1);
        Assertions.Near(1, 0, m1.P0);
        Assertions.Near(0, 2, m2.P1);
        Assert.Null(ChamferHelper.MakeChamfer(new LineParameter(0, 0, 1, 0), new LineParameter(0, 1, 1, 1), P(1, 1)));
    }

    [Fact]
    public void Corners()
    {
        var l1 = new LineParameter(0, 0, 2, 0);
        var l2 = new LineParameter(5, 1, 5, 3);
        // l1 is lengthened to x = 5 and l2 down to y = 0, and both meet at (5, 0).
        Assert.True(CornerHelper.MakeLineLineCorner(l1, P(1, 0), l2, P(5, 2)));
        Assertions.Near(5, 0, l1.P1);
        Assertions.Near(5, 0, l2.P0);
        Assert.False(CornerHelper.MakeLineLineCorner(new LineParameter(0, 0, 1, 0), P(0, 0), new LineParameter(0, 1, 1, 1), P(0, 1)));

        // The line y = 3 and the arc of radius 5 from 60° to 120° meet at (-4, 3) and (4, 3).
        var line = new LineParameter(-1, 3, 1, 3);
        var arc = new OvalArcParameter(P(0, 0), 5, 1, 0, 60, 30);
        // (4, 3) lies at about 36.87°, before the start of 60°. The arc's start is pulled back to
        // it, its end (0, 5) stays, and the line's right end reaches it.
        Assert.True(CornerHelper.MakeLineArcCorner(line, P(0.5, 3), arc, At(P(0, 0), 5, 70)));
        Assertions.Near(-1, 3, line.P0);
        Assertions.Near(4, 3, line.P1);
        Assertions.Near(4, 3, arc.GetStartPoint());
        Assertions.Near(0, 5, arc.GetEndPoint());

        // Arcs of radius 5 about (0, 0) and (8, 0) cross at (4, 3): both are cut back to it.
        var b1 = new OvalArcParameter(P(0, 0), 5, 1, 0, 0, 60);
        var b2 = new OvalArcParameter(P(8, 0), 5, 1, 0, 90, 60);
        // b1 keeps its start and ends at about 36.87°. b2 keeps its start (8, 5) and ends at (4,
        // 3), about 143.13° about (8, 0).
        Assert.True(CornerHelper.MakeArcArcCorner(b1, At(P(0, 0), 5, 10), b2, At(P(8, 0), 5, 120)));
        Assertions.Near(5, 0, b1.GetStartPoint());
        Assertions.Near(4, 3, b1.GetEndPoint());
        Assertions.Near(4, 3, b2.GetEndPoint());
        Assertions.Near(8, 5, b2.GetStartPoint());

        var m = new LineParameter(0, 0, 2, 0);
        var poly = new PolylineParameter([P(5, 1), P(5, 3), P(7, 3)], false);
        // The polyline's first point slides from (5, 1) down to (5, 0).
        Assert.True(CornerHelper.MakeLinePolylineCorner(m, P(1, 0), poly, P(5, 2)));
        Assertions.Near(5, 0, m.P1);
        Assertions.Near(5, 0, poly.Points[0]);

        var q1 = new PolylineParameter([P(0, 2), P(0, 0), P(2, 0)], false);
        var q2 = new PolylineParameter([P(5, 1), P(5, 3), P(7, 3)], false);
        Assert.True(CornerHelper.MakePolylinePolylineCorner(q1, P(1, 0), q2, P(5, 2)));
        Assertions.Near(5, 0, q1.Points[^1]);
        Assertions.Near(0, 2, q1.Points[0]);
        Assertions.Near(5, 0, q2.Points[0]);

        // The end of (-6,6), (-6,3), (-5.5,3) reaches the circle of radius 5 at (-4, 3); the arc 60°..120° reaches it too.
        var pl = new PolylineParameter([P(-6, 6), P(-6, 3), P(-5.5, 3)], false);
        var pa = new OvalArcParameter(P(0, 0), 5, 1, 0, 60, 60);
        // The last side is lengthened along y = 3, and the arc's end moves from 120° to about
        // 143.13°.
        Assert.True(CornerHelper.MakePolylineArcCorner(pl, P(-5.8, 3), pa, At(P(0, 0), 5, 110)));
        Assertions.Near(-4, 3, pl.Points[^1]);
        Assertions.Near(-4, 3, pa.GetEndPoint());
        Assert.Equal(60, pa.StartAngle, 9);
    }

    [Fact]
    public void ACornerThatCannotBeMadeLeavesTheShapesAsTheyWere()
    {
        // The ellipse of semi-axes 4 and 2 tilted by 30° about the origin meets neither y = 10 nor
        // the circle of radius 3 about (20, 0).
        var line = new LineParameter(0, 10, 1, 10);
        var arc = new OvalArcParameter(P(0, 0), 4, 0.5, 30, 10, 60);
        Assert.False(CornerHelper.MakeLineArcCorner(line, P(0.5, 10), arc, P(3, 2)));
        Assertions.Near(0, 10, line.P0);
        Assertions.Near(1, 10, line.P1);
        Assert.Equal((0.0, 0.0, 0.5, 30.0), (arc.P0.X, arc.P0.Y, arc.Flatness, arc.Angle));

        var arc2 = new OvalArcParameter(P(20, 0), 3, 1, 0, 90, 90);
        Assert.False(CornerHelper.MakeArcArcCorner(arc, P(3, 2), arc2, P(20, 3)));
        Assert.Equal((0.0, 0.0, 0.5, 30.0), (arc.P0.X, arc.P0.Y, arc.Flatness, arc.Angle));
        Assertions.Near(20, 3, arc2.GetStartPoint());
        Assertions.Near(17, 0, arc2.GetEndPoint());
    }

    [Fact]
    public void CornersOfATwoPointPolylinePastItsEnd()
    {
        var m = new LineParameter(0, 0, 4, 0);
        var poly = new PolylineParameter([P(6, 6), P(6, 2)], false);
        // The last point moves past (6, 2) to (6, 0), and the polyline keeps two points.
        Assert.True(CornerHelper.MakeLinePolylineCorner(m, P(2, 0), poly, P(6, 4)));
        Assertions.Near(6, 0, m.P1);
        Assertions.Near(6, 0, poly.Points[1]);

        // The line through the origin at 5° meets the circle of radius 5 at 5° and 185°; the arc
        // 0°..300° hit at 290° is nearer its end, yet that end is no crossing: its start goes back to 185°.
        var u = CadPoint.Pole(5 * Math.PI / 180);
        var pl = new PolylineParameter([u * -7, u * 7], false);
        var arc = new OvalArcParameter(P(0, 0), 5, 1, 0, 0, 300);
        Assert.True(CornerHelper.MakePolylineArcCorner(pl, u * -6, arc, At(P(0, 0), 5, 290)));
        Assert.Equal(2, pl.Points.Count);
        Assertions.Near(-7 * u.X, -7 * u.Y, pl.Points[0]);
        Assertions.Near(-5 * u.X, -5 * u.Y, pl.Points[1]);
        // 185° + 115° = 300°, so the arc's end is unchanged, and the polyline's second point now
        // lies at -5u.
        Assert.Equal((185.0, 115.0), (Math.Round(arc.StartAngle, 9), Math.Round(arc.SweepAngle, 9)));
    }

    [Fact]
    public void AnArcIsExtendedAtTheEndNearerTheNewPoint()
    {
        // The corner (4, 3) lies past the end of 0°..30°.
        var b1 = new OvalArcParameter(P(0, 0), 5, 1, 0, 0, 30);
        var b2 = new OvalArcParameter(P(8, 0), 5, 1, 0, 90, 60);
        Assert.True(CornerHelper.MakeArcArcCorner(b1, At(P(0, 0), 5, 10), b2, At(P(8, 0), 5, 120)));
        // The sweep grows from 30° to about 36.87°.
        Assert.Equal(0, b1.StartAngle, 6);
        Assert.Equal(Deg(4, 3), b1.SweepAngle, 6);

        // The tangent point at 48.19° lies before the start of 50°..90°.
        var a1 = new ArcParameter(P(0, 0), 5, 50, 40);
        var a2 = new ArcParameter(P(8, 0), 5, 90, 60);
        // The start is pulled back from 50° to about 48.19°, giving the same arc as the 40°..90°
        // case.
        FilletHelper.CreateFillet(a1, At(P(0, 0), 5, 85), a2, At(P(8, 0), 5, 120), P(4, 3), 1);
        Assert.Equal(Deg(4, Math.Sqrt(20)), a1.StartAngle, 6);
        Assert.Equal(90 - Deg(4, Math.Sqrt(20)), a1.SweepAngle, 6);
    }

    [Fact]
    public void LineArcCornerOfACircularArcTurnedByAnAngle()
    {
        // Radius 5, Angle 30°, start 0°, sweep 60°: geometrically 30°..90°.
        var line = new LineParameter(0, 3, 2, 3);
        var arc = new OvalArcParameter(P(0, 0), 5, 1, 30, 0, 60);
        // The pick at 60° falls inside the turned arc, and its start moves to (4, 3), at about
        // 36.87°.
        Assert.True(CornerHelper.MakeLineArcCorner(line, P(1, 3), arc, At(P(0, 0), 5, 60)));
        Assertions.Near(4, 3, line.P1);
        Assertions.Near(4, 3, arc.GetStartPoint());
        Assertions.Near(0, 5, arc.GetEndPoint());
    }

    [Fact]
    public void ArcArcCornerOfACircularArcTurnedByAnAngle()
    {
        // Radius 5, Angle 30°, start 330°, sweep 30°: geometrically 0°..30°.
        var a1 = new OvalArcParameter(P(0, 0), 5, 1, 30, 330, 30);
        var a2 = new OvalArcParameter(P(8, 0), 5, 1, 0, 90, 60);
        Assert.True(CornerHelper.MakeArcArcCorner(a1, At(P(0, 0), 5, 10), a2, At(P(8, 0), 5, 120)));
        Assertions.Near(5, 0, a1.GetStartPoint());
        Assertions.Near(4, 3, a1.GetEndPoint());
    }

    [Fact]
    public void Offsets()
    {
        // Travel runs along +x, so its right side is -y.
        var l = OffsetHelper.OffsetLine(P(0, 0), P(4, 0), 1);      // to the right of travel
        Assertions.Near(0, -1, l.P0);
        Assertions.Near(4, -1, l.P1);

        // The square runs anticlockwise, so right of travel is outward. The result is a 4 by 4
        // square of area 16, with the mitred corner (-1, -1).
        var sq = OffsetHelper.OffsetPolyline([P(0, 0), P(2, 0), P(2, 2), P(0, 2)], true, 1, false);
        Assert.Equal(4, sq.Count);
        Assert.Equal(16, PolylineHelper.MeasureArea(sq), 9);
        Assert.Contains(sq, p => CadPoint.PointEQ(p, P(-1, -1)));
        var open = OffsetHelper.OffsetPolyline([P(0, 0), P(2, 0), P(2, 2)], false, 1, false);
        Assert.Equal(3, open.Count);
        Assertions.Near(3, -1, open[1]);
        // The bevel cuts the corner 1 away from (2, 0).
        var bevel = OffsetHelper.OffsetPolyline([P(0, 0), P(2, 0), P(2, 2)], false, 1, true);
        Assert.Equal(4, bevel.Count);
        Assertions.Near(1 + Math.Sqrt(2), -1, bevel[1]);
        Assertions.Near(3, 1 - Math.Sqrt(2), bevel[2]);

        // The quarter circle of radius 1 from (1, 0) to (0, 1) offset outwards by 1.
        var q = CurveConverter.ArcToBezier3(P(0, 0), 1, 1, 0, 0, 90);
        var k = q[1].Y;
        // The simple form moves the ends (1, 0) and (0, 1) out to (2, 0) and (0, 2).
        var simple = OffsetHelper.OffsetBezier3Simple(q, 1);
        Assertions.Near(2, 0, simple[0]);
        Assertions.Near(2, k + Math.Sqrt(2) - 1, simple[1]);
        Assertions.Near(0, 2, simple[3]);
        // The full form may return several cubics, and each midpoint must round to radius 2 at one
        // decimal place.
        var off = OffsetHelper.OffsetBezier3(q, 1);
        Assertions.Near(2, 0, off[0]);
        Assertions.Near(0, 2, off[^1]);
        for (var i = 0; i + 3 < off.Count; i += 3)
            Assert.Equal(2, Beziers.GetBezier3Point(off[i], off[i + 1], off[i + 2], off[i + 3], 0.5).Hypot(), 1);

        var circle = PathMaker.CreatePathList(m => m.AddCircle(P(0, 0), 1, 1, 0));
        // Offsetting the unit circle path by 1 should give radius 2, and every flattened point
        // must lie within 0.05 of it.
        var ring = OffsetHelper.OffsetPath(circle, 1);
        var pts = PathConverter.PathToPolylineList(ring, 8).SelectMany(x => x).ToList();
        Assert.NotEmpty(pts);
        Assert.All(pts, p => Assert.InRange(p.Hypot(), 1.95, 2.05));
    }
}
