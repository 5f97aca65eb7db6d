namespace CadMath2D.Tests;

static class Assertions
{
    public static void Near(double x, double y, CadPoint? p, int precision = 6)
    {
        Assert.NotNull(p);
        Assert.True(Math.Abs(p.X - x) < Math.Pow(10, -precision) && Math.Abs(p.Y - y) < Math.Pow(10, -precision),
            $"expected ({x}, {y}), got {p}");
    }
}
