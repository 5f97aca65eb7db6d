/*
 * Checks three polygon Boolean implementations against areas worked out by hand. BooleanOperation
 * and BooleanOperation2 take point lists and return lists of polygons, which are summed through
 * MeasureArea. BooleanOperation3 takes paths built by PathMaker, and its results are measured
 * through Assertions.SignedArea. The fixtures are the 2 x 2 squares A and B, which overlap in a
 * unit square, and C, which shares edges with A.
 */
using CadMath2D.Path;

namespace CadMath2D.Tests;

public class BooleanOperationTests
{
    static List<CadPoint> Rect(double x0, double y0, double x1, double y1) => [P(x0, y0), P(x1, y0), P(x1, y1), P(x0, y1)];

    /// <summary>
    /// Sums the area of every returned polygon, so a result split into pieces is measured as a
    /// whole; no pieces gives 0.
    /// </summary>
    static double Area(IEnumerable<IReadOnlyList<CadPoint>> polygons) => polygons.Sum(PolylineHelper.MeasureArea);

    static readonly List<CadPoint> A = Rect(0, 0, 2, 2);
    static readonly List<CadPoint> B = Rect(1, 1, 3, 3);
    // C shares part of A's bottom and top edges.
    static readonly List<CadPoint> C = Rect(1, 0, 3, 2);

    [Fact]
    public void PolygonBooleanOperations()
    {
        // A and B overlap in 1..2 x 1..2. And is 1, Or is 4 + 4 - 1 = 7, Sub is 4 - 1 = 3 either
        // way round, and Xor is 7 - 1 = 6.
        Assert.Equal(1, Area(BooleanOperation.DoBooleanOperation(A, B, BooleanOperation.Operation.And)), 9);
        Assert.Equal(7, Area(BooleanOperation.DoBooleanOperation(A, B, BooleanOperation.Operation.Or)), 9);
        Assert.Equal(3, Area(BooleanOperation.DoBooleanOperation(A, B, BooleanOperation.Operation.Sub)), 9);
        Assert.Equal(3, Area(BooleanOperation.DoBooleanOperation(B, A, BooleanOperation.Operation.Sub)), 9);
        Assert.Equal(6, Area(BooleanOperation.DoBooleanOperation(A, B, BooleanOperation.Operation.Xor)), 9);
        // Squares that do not meet have no common part, so And yields no polygon at all.
        Assert.Empty(BooleanOperation.DoBooleanOperation(A, Rect(5, 5, 6, 6), BooleanOperation.Operation.And));
        // The difference keeps the part of A outside B: the L (0,0),(2,0),(2,1),(1,1),(1,2),(0,2).
        var sub = Assert.Single(BooleanOperation.DoBooleanOperation(A, B, BooleanOperation.Operation.Sub));
        // (0.5, 1.5) lies in the L and (1.5, 1.5) in the removed corner.
        Assert.True(PolylineHelper.PointInPolygon(sub, P(0.5, 1.5)));
        Assert.False(PolylineHelper.PointInPolygon(sub, P(1.5, 1.5)));
    }

    [Fact]
    public void PolygonsWithOverlappingEdges()
    {
        // A and C overlap in the strip 1..2 x 0..2 of area 2, whose bottom and top lie on edges of
        // both squares. Or is 8 - 2 = 6 and Xor is 6 - 2 = 4.
        var and = Assert.Single(BooleanOperation.DoBooleanOperation(A, C, BooleanOperation.Operation.And));
        Assert.Equal(2, PolylineHelper.MeasureArea(and), 9);
        Assert.True(PolylineHelper.PointInPolygon(and, P(1.5, 1)));
        Assert.Equal(6, Area(BooleanOperation.DoBooleanOperation(A, C, BooleanOperation.Operation.Or)), 9);
        Assert.Equal(4, Area(BooleanOperation.DoBooleanOperation(A, C, BooleanOperation.Operation.Xor)), 9);

        var and2 = Assert.Single(BooleanOperation2.DoBooleanOperation(A, C, BooleanOperation2.Operation.And));
        Assert.Equal(2, PolylineHelper.MeasureArea(and2), 9);
    }

    [Fact]
    public void PolygonBooleanOperationsAndXorOfMany()
    {
        Assert.Equal(1, Area(BooleanOperation2.DoBooleanOperation(A, B, BooleanOperation2.Operation.And)), 9);
        Assert.Equal(7, Area(BooleanOperation2.DoBooleanOperation(A, B, BooleanOperation2.Operation.Or)), 9);
        Assert.Equal(3, Area(BooleanOperation2.DoBooleanOperation(A, B, BooleanOperation2.Operation.Sub)), 9);
        Assert.Equal(3, Area(BooleanOperation2.DoBooleanOperation(B, A, BooleanOperation2.Operation.Sub)), 9);
        Assert.Equal(6, Area(BooleanOperation2.DoBooleanOperation(A, B, BooleanOperation2.Operation.Xor)), 9);

        // A 4 × 4 square, a 2 × 2 hole in it and a square apart: 12 + 1.
        var many = BooleanOperation2.DoXorOperation([Rect(0, 0, 4, 4), Rect(1, 1, 3, 3), Rect(10, 10, 11, 11)]);
        Assert.Equal(13, Area(many), 9);
        // Two unit squares meeting at (1, 1), drawn as one outline, and a square apart: three pieces.
        List<CadPoint> pinched = [P(1, 1), P(2, 1), P(2, 2), P(1, 2), P(1, 1), P(0, 1), P(0, 0), P(1, 0)];
        // The outline passes (1, 1) twice; its two squares add 1 + 1, and the far square adds 1.
        Assert.Equal(3, Area(BooleanOperation2.DoXorOperation([pinched, Rect(5, 5, 6, 6)])), 9);
        // Xor of a square with an identical one cancels to nothing.
        Assert.Empty(BooleanOperation2.DoXorOperation([A, Rect(0, 0, 2, 2)]));
    }

    static List<IPathElement> Path(List<CadPoint> polygon) => PathMaker.CreatePathList(m => m.AddPolyline(polygon, true));

    /// <summary>
    /// The sign depends on which way the result loops run, so only the size is compared.
    /// </summary>
    static double PathArea(List<IPathElement> path) => Math.Abs(Assertions.SignedArea(path));

    [Fact]
    public void PathBooleanOperations()
    {
        // The same squares given as paths must give the same areas as the point-list tests: 1, 7,
        // 3, 3 and 6.
        Assert.Equal(1, PathArea(BooleanOperation3.DoBooleanOperation(Path(A), Path(B), BooleanOperation3.Operation.And)), 6);
        Assert.Equal(7, PathArea(BooleanOperation3.DoBooleanOperation(Path(A), Path(B), BooleanOperation3.Operation.Or)), 6);
        Assert.Equal(3, PathArea(BooleanOperation3.DoBooleanOperation(Path(A), Path(B), BooleanOperation3.Operation.Sub)), 6);
        Assert.Equal(3, PathArea(BooleanOperation3.DoBooleanOperation(Path(B), Path(A), BooleanOperation3.Operation.Sub)), 6);
        Assert.Equal(6, PathArea(BooleanOperation3.DoBooleanOperation(Path(A), Path(B), BooleanOperation3.Operation.Xor)), 6);
    }

    [Fact]
    public void PathsSharingAnEdge()
    {
        // U lies in T and shares T's side x = 3 and part of its side x + y = 3: the union is T.
        var t = Path([P(3, 0), P(3, 4), P(0, 3)]);
        var u = Path([P(2, 1), P(3, 0), P(3, 4)]);
        // T has area 6 by the shoelace sum (12 + 9 - 9) / 2, so the union takes nothing from U
        // beyond T.
        Assert.Equal(6, PathArea(BooleanOperation3.DoBooleanOperation(t, u, BooleanOperation3.Operation.Or)), 6);
    }

    [Theory]
    [InlineData(1.0)]
    [InlineData(10.0)]
    public void PathBooleanOperationsOnSmallCircles(double r)
    {
        // Two circles of radius r centred r apart: the lens is (2π/3 - √3/2) r².
        var a = PathMaker.CreatePathList(m => m.AddCircle(P(0, 0), r, 1, 0));
        var b = PathMaker.CreatePathList(m => m.AddCircle(P(r, 0), r, 1, 0));
        var lens = (2 * Math.PI / 3 - Math.Sqrt(3) / 2) * r * r;
        var disc = Math.PI * r * r;
        // The tolerance grows with r², so the same relative error is allowed at r = 1 and at r =
        // 10. At r = 1 the lens is about 1.2284 and the disc 3.1416.
        Assert.Equal(lens, PathArea(BooleanOperation3.DoBooleanOperation(a, b, BooleanOperation3.Operation.And)), 0.01 * r * r);
        Assert.Equal(2 * disc - lens, PathArea(BooleanOperation3.DoBooleanOperation(a, b, BooleanOperation3.Operation.Or)), 0.01 * r * r);
        // Each circle minus the lens is about 1.9132 at r = 1, whichever circle is subtracted.
        Assert.Equal(disc - lens, PathArea(BooleanOperation3.DoBooleanOperation(a, b, BooleanOperation3.Operation.Sub)), 0.01 * r * r);
        Assert.Equal(disc - lens, PathArea(BooleanOperation3.DoBooleanOperation(b, a, BooleanOperation3.Operation.Sub)), 0.01 * r * r);
    }
}
