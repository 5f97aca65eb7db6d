/*
 * Builds paths with PathMaker, both through the callback form CreatePathList and through an
 * instance, then checks element kinds and signed areas from CurveConverter. It also covers copying
 * and validation, conversion to polylines and Bézier point lists and back, walking with callbacks,
 * nearest-point search and joining of open pieces. Areas are compared with tolerances because arcs
 * and circles come out as Bézier approximations. Each test builds its own paths, so no state is
 * shared between them.
 */
using CadMath2D.Path;
using static CadMath2D.Curves.CurveConverter;

namespace CadMath2D.Tests;

public class PathTests
{
    [Fact]
    public void BuildsPaths()
    {
        var path = PathMaker.CreatePathList(m =>
        {
            m.BeginPath(P(0, 0));
            m.AddLine(P(2, 0));
            m.AddLine(P(2, 2));
            m.AddBezier(P(1, 3), P(1, 3), P(0, 2));
            m.EndPath(true);
        });
        // The two consecutive AddLine calls land in a single LinePathElement holding both points,
        // so there are 4 elements rather than 5.
        Assert.Equal(4, path.Count);
        Assert.IsType<StartPathElement>(path[0]);
        Assert.Equal(2, Assert.IsType<LinePathElement>(path[1]).Points.Count);
        Assert.Equal(3, Assert.IsType<BezierPathElement>(path[2]).Points.Count);
        Assert.True(Assert.IsType<EndPathElement>(path[3]).IsClosed);
        // A 2 × 2 square and the cap over (2,2)-(0,2): -∫(y - 2) dx = 18·B(2, 4) = 0.9.
        Assert.Equal(4 + 0.9, SignedArea(path), 0.002);

        // A 4 × 2 rectangle has area 8, and each of the four rounded corners removes 0.25·(1 -
        // π/4), giving 8 - 0.25·(4 - π) in total.
        Assert.Equal(8 - (4 - Math.PI) * 0.25, SignedArea(PathMaker.CreatePathList(m => m.AddRoundRect(new CadRect(4, 2, 0, 0), 0.5, 0.5))), 0.002);
        // The expected 2π equals π·2·1, the area of an ellipse with semi-axes 2 and 2·0.5. The 30°
        // turn does not change the area.
        Assert.Equal(Math.PI * 2, SignedArea(PathMaker.CreatePathList(m => m.AddCircle(P(3, 3), 2, 0.5, 30))), 0.002);
        // A positive 90° sweep of radius 1 gives +π/4. A -270° sweep runs clockwise, so its area
        // is negative, -3π/4.
        Assert.Equal(Math.PI / 4, SignedArea(PathMaker.CreatePathList(m => m.AddFan(P(0, 0), 1, 0, 90))), 0.002);
        Assert.Equal(-3 * Math.PI / 4, SignedArea(PathMaker.CreatePathList(m => m.AddFan(P(0, 0), 1, 0, -270))), 0.01);
        // Adding a line before any BeginPath throws.
        Assert.Throws<Exception>(() => PathMaker.CreatePathList(m => m.AddLine(P(1, 1))));

        // The open polyline gives start, line and end. The appended path adds its 4 elements.
        // GetPathList still ends the unfinished last path, marked open, so the total is 3 + 4 + 3.
        var maker = new PathMaker();
        maker.AddPolyline([P(0, 0), P(1, 0), P(1, 1)], false);
        maker.AddPathElements(path);
        maker.BeginPath(P(5, 5));
        maker.AddLine(P(6, 5));
        var all = maker.GetPathList();
        Assert.Equal(3 + 4 + 3, all.Count);
        Assert.False(Assert.IsType<EndPathElement>(all[^1]).IsClosed);
    }

    [Theory]
    [InlineData(ArcDirection.Left, Math.PI / 4)]
    [InlineData(ArcDirection.Right, 1 - Math.PI / 4)]
    [InlineData(ArcDirection.LeftLarge, 1 + 3 * Math.PI / 4)]
    [InlineData(ArcDirection.RightLarge, -3 * Math.PI / 4)]
    public void AddArcTakesEachDirection(ArcDirection dir, double area)
    {
        // From (0,0) by (1,0) and a unit arc to (0,1), closed back to (0,0): a quarter about (0,0),
        // the corner left by a quarter about (1,1), the unit square and 3/4 about (1,1), or 3/4
        // about (0,0) clockwise. The Béziers of a 135° arc stray more than those of 90°.
        var path = PathMaker.CreatePathList(m =>
        {
            m.BeginPath(P(0, 0));
            m.AddLine(P(1, 0));
            m.AddArc(1, P(0, 1), dir);
            m.EndPath(true);
        });
        Assert.Equal(area, SignedArea(path), 0.01);
    }

    [Fact]
    public void PathElementsCopyCheckAndTransform()
    {
        var path = PathMaker.CreatePathList(m =>
        {
            m.BeginPath(P(0, 0));
            m.AddLine(P(2, 0));
            m.AddBezier(P(3, 1), P(3, 2), P(2, 3));
            m.EndPath(false);
        });
        // Offsetting every element of the copy by 10 leaves the original's points where they were,
        // so the copy shares no points with the source.
        var copy = PathHelper.CreateCopy(path);
        foreach (var e in copy) e.Transform(TransformMatrix.CreateOffsetMatrix(10, 0));
        Assertions.Near(12, 3, ((BezierPathElement)copy[2]).Points[2]);
        Assertions.Near(2, 3, ((BezierPathElement)path[2]).Points[2]);
        Assertions.Near(10, 0, ((StartPathElement)copy[0]).P);
        Assert.All(copy, e => Assert.True(e.IsValid()));
        // IsValid rejects NaN and infinite coordinates, and also a line element with no points.
        Assert.False(new StartPathElement(P(double.NaN, 0)).IsValid());
        Assert.False(new LinePathElement().IsValid());
        var bad = new BezierPathElement();
        bad.AddCurve(P(0, 0), P(1, double.PositiveInfinity), P(2, 2));
        Assert.False(bad.IsValid());
    }

    [Fact]
    public void ConvertsPaths()
    {
        var square = PathMaker.CreatePathList(m => m.AddPolyline([P(0, 0), P(4, 0), P(4, 4), P(0, 4)], true));
        // The closed square becomes one list of 5 points whose last point repeats the start.
        var poly = Assert.Single(PathConverter.PathToPolylineList(square, 8));
        Assert.Equal(5, poly.Count);
        Assertions.Near(0, 0, poly[^1]);
        // Each side becomes a cubic with three points after the first, so 1 + 4·3 = 13 points.
        // bz[3] ends the first side and bz[12] returns to the start.
        var bz = Assert.Single(PathConverter.PathToBezierList(square));
        Assert.Equal(13, bz.Count);
        Assertions.Near(4, 0, bz[3]);
        Assertions.Near(0, 0, bz[12]);

        // Straight Béziers come back as lines, curved ones as Béziers; a loop is closed.
        var back = PathConverter.BezierListToPath([bz, [P(0, 0), P(0, 1), P(2, 1), P(2, 0)]]);
        Assert.Equal(3 + 3, back.Count);
        Assert.Equal(4, Assert.IsType<LinePathElement>(back[1]).Points.Count);
        Assert.True(Assert.IsType<EndPathElement>(back[2]).IsClosed);
        Assert.IsType<BezierPathElement>(back[4]);
        Assert.False(Assert.IsType<EndPathElement>(back[5]).IsClosed);

        // A 4 × 4 square with a 2 × 2 hole: one polygon of area 12.
        var holed = PathMaker.CreatePathList(m =>
        {
            m.AddPolyline([P(0, 0), P(4, 0), P(4, 4), P(0, 4)], true);
            m.AddPolyline([P(1, 1), P(1, 3), P(3, 3), P(3, 1)], true);
        });
        // The hole runs clockwise against the anticlockwise outer square, and the merged polygon
        // keeps area 16 - 4 = 12.
        Assert.Equal(12, PolylineHelper.MeasureArea(PathConverter.PathToSinglePolygon(holed, 8)), 9);
    }

    /// <summary>
    /// Each callback logs a letter and the x of its end point, so the log shows the order of the
    /// walk. Every callback returns true, so the walk runs to the end.
    /// </summary>
    sealed class Counter : PathHelper.IPathWalker
    {
        public List<string> Log = [];
        public bool OnInitialize() => true;
        public bool OnStart(CadPoint p) { Log.Add($"S{p.X}"); return true; }
        public bool OnLine(CadPoint current, CadPoint next) { Log.Add($"L{next.X}"); return true; }
        public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3) { Log.Add($"B{p3.X}"); return true; }
        public bool OnEnd(CadPoint current, CadPoint start, bool isClosed) { Log.Add($"E{current.X}>{start.X}{(isClosed ? "c" : "")}"); return true; }
    }

    [Fact]
    public void QueriesPaths()
    {
        var path = PathMaker.CreatePathList(m =>
        {
            m.BeginPath(P(0, 0));
            m.AddLine(P(2, 0));
            m.AddBezier(P(3, 1), P(3, 2), P(2, 3));
            m.EndPath(true);
        });
        var walker = new Counter();
        Assert.True(PathHelper.WalkPath(path, walker));
        // The end entry shows the current x of 2, the start x of 0 and the closed mark.
        Assert.Equal(["S0", "L2", "B2", "E2>0c"], walker.Log);
        var lines = 0;
        // The line callback returns false on its first call, which stops the walk, so WalkPath
        // returns false and only one line is counted.
        Assert.False(path.WalkPath(null, (a, b) => { lines++; return false; }, (a, b, c, d) => true));
        Assert.Equal(1, lines);

        // Nearest to (1, -1) is (1, 0) on the first (straight) segment.
        var near = PathHelper.GetNearPoint(path, P(1, -1));
        Assertions.Near(1, 0, near.Item1!.P);
        Assert.Equal(0, near.Item1.Index);
        Assert.Equal(10, near.Item2.Count);

        // Four pieces: two join into (0,0)-(1,0)-(1,1)-(2,1), reversing one; a closed one stands alone.
        var a = new PathHelper.OpenShapeElement(P(0, 0), P(1, 0), "a");
        var b = new PathHelper.OpenShapeElement(P(1, 1), P(1, 0), "b");
        var c = new PathHelper.OpenShapeElement(P(1, 1), P(2, 1), "c");
        var d = new PathHelper.OpenShapeElement(P(5, 5), P(5, 5), "d");
        var groups = PathHelper.GetConnectedElementsList([a, b, c, d], 1e-9);
        Assert.Equal(2, groups.Count);
        var chain = Assert.Single(groups, g => g.Count == 3);
        Assert.Equal(["a", "b", "c"], chain.Select(x => (string)x.Element));
        Assert.True(b.Reverse);
        Assertions.Near(1, 1, b.ElementEnd);
        Assert.Contains(groups, g => g.Count == 1 && (string)g[0].Element == "d");
    }
}
