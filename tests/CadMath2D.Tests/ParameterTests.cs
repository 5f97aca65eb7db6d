using CadMath2D.Parameters;

namespace CadMath2D.Tests;

public class ParameterTests
{
    [Fact]
    public void FigureParametersMoveAndCopy()
    {
        var line = new LineParameter(0, 0, 2, 0);
        var copy = line.Copy();
        line.Offset(new CadPoint(1, 1));
        Assertions.Near(0, 0, copy.P0);         // the copy is independent
        line.Rotate(new CadPoint(1, 1), Math.PI / 2);
        Assertions.Near(1, 3, line.P1);
        line.Scale(new CadPoint(1, 1), 2, 3);
        Assertions.Near(1, 7, line.P1);
        line.Transform(TransformMatrix.CreateOffsetMatrix(-1, 0));
        Assertions.Near(0, 7, line.P1);
        Assertions.Near(1, 0, LineParameter.GetCrossPoint(new LineParameter(0, 0, 2, 0), new LineParameter(1, -1, 1, 1)).P);

        var arc = new ArcParameter(new CadPoint(1, 1), 2, 30, -90);   // 300°..30° anticlockwise
        Assertions.Near(1 + Math.Sqrt(3), 2, arc.GetStartPoint());
        Assert.True(arc.Normalize());
        Assert.Equal((300.0, 90.0), (arc.StartAngle, arc.SweepAngle));
        Assertions.Near(1 + Math.Sqrt(3), 2, arc.GetEndPoint());

        // An oval arc of radius 2, flatness 0.5, from 0° to 90° of its own frame, turned by 90°:
        // it runs from (0, 2) to (-1, 0).
        var oa = new OvalArcParameter(new CadPoint(0, 0), 2, 0.5, 0, 0, 90);
        oa.Rotate(new CadPoint(0, 0), Math.PI / 2);
        Assertions.Near(0, 2, oa.GetStartPoint());
        Assertions.Near(-1, 0, oa.GetEndPoint());
        // A skew moves each point by its y.
        oa.Transform(TransformMatrix.CreateShearMatrix(Math.PI / 4, TransformMatrix.ShearType.Slant, false));
        Assertions.Near(2, 2, oa.GetStartPoint());
        Assertions.Near(-1, 0, oa.GetEndPoint());

        // A circle of radius 1 scaled (2, 1) is an oval 2 across and 1 up.
        var oval = new OvalParameter(new CadPoint(1, 0), 1, 1, 0);
        oval.Scale(new CadPoint(0, 0), 2, 1);
        Assertions.Near(2, 0, oval.P0);
        Assert.Equal((2.0, 0.5), (oval.Radius, oval.Flatness));
        // An oval turned by 90° is normalised into the same oval at 0°.
        var tall = new OvalParameter(new CadPoint(0, 0), 2, 0.5, 90);
        tall.Normalize();
        Assert.Equal((1.0, 2.0, 0.0), (tall.Radius, tall.Flatness, tall.Angle));

        var bezier = new BezierParameter();
        bezier.AddPoint(new CadPoint(0, 0));
        bezier.AddPoint(new CadPoint(3, 0));
        bezier.AddCurve(new CadPoint(4, 1), new CadPoint(4, 2), new CadPoint(3, 3));
        Assert.Equal(7, bezier.Points.Count);
        Assertions.Near(3, 3, bezier.Copy().Points[6]);

        var poly = new PolylineParameter([new(0, 0), new(1, 1)], true);
        var polyCopy = poly.Copy();
        poly.Points[0].Set(5, 5);
        Assertions.Near(0, 0, polyCopy.Points[0]);
        Assert.True(polyCopy.IsClosed);
    }

    [Fact]
    public void ScalingAnOvalTiltedBy90KeepsItsAxes()
    {
        // Radius 2, flatness 0.5 at 90°: 1 across and 2 up; scaled (3, 1): 3 across and 2 up.
        var oval = new OvalParameter(new CadPoint(0, 0), 2, 0.5, 90);
        oval.Scale(new CadPoint(0, 0), 3, 1);
        var along = oval.Radius;
        var across = oval.Radius * oval.Flatness;
        var upright = Math.Abs(Math.Sin(oval.Angle * Math.PI / 180)) > 0.5;
        Assert.Equal(3, upright ? across : along, 9);
        Assert.Equal(2, upright ? along : across, 9);

        // The arc from (0, 2) to (-1, 0) on that oval goes to (0, 2) and (-3, 0).
        var arc = new OvalArcParameter(new CadPoint(0, 0), 2, 0.5, 90, 0, 90);
        arc.Scale(new CadPoint(0, 0), 3, 1);
        Assertions.Near(0, 2, arc.GetStartPoint());
        Assertions.Near(-3, 0, arc.GetEndPoint());
    }
}
