namespace CadMath2D.Tests;

public class CadPointHelperTests
{
    [Fact]
    public void PointsAgainstLinesAndAngles()
    {
        var p0 = new CadPoint(0, 0);
        var p1 = new CadPoint(4, 0);
        Assert.True(CadPointHelper.IsPointOnLine(p0, p1, new CadPoint(2, 0)));
        Assert.True(CadPointHelper.IsPointOnLine(p0, p1, new CadPoint(4, 0)));
        Assert.False(CadPointHelper.IsPointOnLine(p0, p1, new CadPoint(5, 0)));
        Assert.False(CadPointHelper.IsPointOnLine(p0, p1, new CadPoint(2, 0.1)));
        Assert.Equal(0.75, CadPointHelper.GetPointParameter(p0, p1, new CadPoint(3, 7)), 12);
        Assertions.Near(1, 0, CadPointHelper.GetPointByParameter(p0, p1, 0.25));

        // From the x axis to the line y = x is +45°, the other way round -45°.
        Assert.Equal(Math.PI / 4, CadPointHelper.GetAngle(p0, p1, p0, new CadPoint(1, 1)), 12);
        Assert.Equal(-Math.PI / 4, CadPointHelper.GetAngle(new CadPoint(1, 1), p0, p1, p0), 12);
        Assert.Equal(Math.PI / 2, CadPointHelper.GetAngle(new CadPoint(1, 1), new CadPoint(2, 1), new CadPoint(1, 3)), 12);
        // Parallel and opposite directions, whose unit vectors' dot product rounds past ±1.
        Assert.Equal(0, CadPointHelper.GetAngle(p0, new CadPoint(1, 5), p0, new CadPoint(2, 10)), 12);
        Assert.Equal(Math.PI, Math.Abs(CadPointHelper.GetAngle(p0, new CadPoint(1, 5), p0, new CadPoint(-2, -10))), 12);

        Assert.True(CadPointHelper.PtInTriangle(p0, p1, new CadPoint(0, 4), new CadPoint(1, 1)));
        Assert.True(CadPointHelper.PtInTriangle(p0, new CadPoint(0, 4), p1, new CadPoint(1, 1)));
        Assert.False(CadPointHelper.PtInTriangle(p0, p1, new CadPoint(0, 4), new CadPoint(3, 3)));

        var c = CadPointHelper.ToComplex(new CadPoint(1, 2)) * new Complex(0, 1);   // turned by 90°
        Assertions.Near(-2, 1, CadPointHelper.ToCadPoint(c));
    }

    [Fact]
    public void GetMidLineGivesTheBisectors()
    {
        var o = new CadPoint(0, 0);
        var x = new CadPoint(2, 0);
        var y = new CadPoint(0, 2);
        var both = CadPointHelper.GetMidLine(o, x, o, y);
        Assertions.Near(0, 0, both[0]);
        Assertions.Near(1, 1, both[1]);
        Assertions.Near(1, -1, both[2]);

        // The bisector on the side of (-1, 3) is the line y = -x.
        var one = CadPointHelper.GetMidLine(o, x, o, y, new CadPoint(-1, 3));
        Assert.Equal(2, one.Length);
        Assert.Equal(0, one[1].X + one[1].Y, 9);

        // Parallel lines give the middle line, pairing the ends that face each other.
        var par = CadPointHelper.GetMidLine(new CadPoint(0, 0), new CadPoint(10, 0), new CadPoint(10, 2), new CadPoint(0, 2));
        Assertions.Near(0, 1, par[0]);
        Assertions.Near(10, 1, par[1]);
    }

    [Fact]
    public void RefitsRectanglesAfterScalingAndTransforming()
    {
        // 2 × 1 turned by 90° spans 1 across and 2 up; scaled (3, 2) it spans 3 across and 4 up.
        var r = CadPointHelper.MagnifyRotatedRectangle(2, 1, 90, 3, 2);
        Assert.Equal(4, r.Width, 9);
        Assert.Equal(3, r.Height, 9);
        Assert.Equal(90, r.AngleDeg, 9);

        // A unit square at 45° stretched by 2 in x: the width edge (√2, √½), area 2.
        var t = CadPointHelper.TransformedRectangle(1, 1, 45, new Matrix2D(2, 0, 0, 1));
        Assert.Equal(Math.Sqrt(2.5), t.Width, 9);
        Assert.Equal(2 / Math.Sqrt(2.5), t.Height, 9);
        Assert.Equal(Math.Atan(0.5) * 180 / Math.PI, t.AngleDeg, 9);
    }
}
