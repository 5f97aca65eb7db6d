using CadMath2D.Path;

namespace CadMath2D.Tests;

static class Assertions
{
    public static CadPoint P(double x, double y) => new(x, y);

    // The area that a path's loops enclose, signed: anticlockwise loops count positive, a loop
    // turned the other way is a hole.
    public static double SignedArea(IReadOnlyList<IPathElement> path) => PathConverter.PathToPolylineList(path, 64).Sum(l =>
        Enumerable.Range(0, l.Count).Sum(i => CadPoint.Cross(l[i], l[(i + 1) % l.Count])) / 2);

    public static void Near(double x, double y, CadPoint? p, int precision = 6)
    {
        Assert.NotNull(p);
        Assert.True(Math.Abs(p.X - x) < Math.Pow(10, -precision) && Math.Abs(p.Y - y) < Math.Pow(10, -precision),
            $"expected ({x}, {y}), got {p}");
    }
}
