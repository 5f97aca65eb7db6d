using CadMath2D.Hatching;
using CadMath2D.Parameters;

namespace CadMath2D.Tests;

public class HatchingTests
{
    // A 4 × 4 square with a 2 × 2 hole.
    static readonly List<List<CadPoint>> Frame =
        [[P(0, 0), P(4, 0), P(4, 4), P(0, 4)], [P(1, 1), P(1, 3), P(3, 3), P(3, 1)]];

    static double Length(IEnumerable<LineParameter> lines) => lines.Sum(l => (l.P1 - l.P0).Hypot());

    [Fact]
    public void HatchesWithParallelLines()
    {
        // Lines y = 0.5, 1.5, 2.5, 3.5, cut by the hole on the middle two.
        var lines = new SimpleHatching(Frame, P(0, 0.5), 0).CreateHatching(1);
        Assert.Equal(6, lines.Count);
        Assert.Equal(4 + 2 + 2 + 4, Length(lines), 9);
        Assert.Equal([0.5, 1.5, 2.5, 3.5], lines.Select(l => Math.Round(l.P0.Y, 9)).Distinct().Order());
        Assert.All(lines, l => Assert.Equal(l.P0.Y, l.P1.Y, 9));
        Assert.Contains(lines, l => CadPoint.PointEQ(l.P0, P(3, 1.5)) && CadPoint.PointEQ(l.P1, P(4, 1.5)) || CadPoint.PointEQ(l.P1, P(3, 1.5)) && CadPoint.PointEQ(l.P0, P(4, 1.5)));

        // At 90° the lines run up x = 0.5 .. 3.5 from (0.5, 0); with the offset 0.25 they move to x = 0.25 ...
        var vertical = new SimpleHatching(Frame, P(0.5, 0), 90).CreateHatching(1, 0.25);
        Assert.All(vertical, l => Assert.Equal(l.P0.X, l.P1.X, 9));
        Assert.Equal([0.25, 1.25, 2.25, 3.25], vertical.Select(l => Math.Round(l.P0.X, 9)).Distinct().Order());
        Assert.Equal(4 + 2 + 2 + 4, Length(vertical), 9);
    }

    [Fact]
    public void HatchesWithALinePattern()
    {
        // Dashes of length 1 every 2 along x, rows 1 apart from (0.5, 0.5).
        var h = new PatternHatching(Frame, [new LineParameter(0, 0, 1, 0)]);
        var dashes = h.CreateHatching(P(0.5, 0.5), P(2, 0), P(0, 1));
        // Rows 0.5 and 3.5 hold two whole dashes; rows 1.5 and 2.5 a half dash each side of the hole.
        Assert.Equal(2 + 2 + 1 + 1, Length(dashes), 9);
        Assert.Contains(dashes, l => CadPoint.PointEQ(l.P0, P(0.5, 1.5)) && CadPoint.PointEQ(l.P1, P(1, 1.5)));
        Assert.Contains(dashes, l => CadPoint.PointEQ(l.P0, P(3, 2.5)) && CadPoint.PointEQ(l.P1, P(3.5, 2.5)));
        Assert.All(dashes, l => Assert.True(l.P0.X >= 0 && l.P1.X <= 4));
        Assert.Empty(h.CreateHatching(P(0, 0), P(1, 0), P(2, 0)));
    }

    [Fact]
    public void ADashThatStartsOrEndsOnTheBoundaryLeavesNoEmptyLine()
    {
        // From (0, 0.5) the dashes 0..1 and 2..3 start on or lie inside the left side; 4..5 starts on the right.
        var dashes = new PatternHatching([Frame[0]], [new LineParameter(0, 0, 1, 0)]).CreateHatching(P(0, 0.5), P(2, 0), P(0, 1));
        Assert.Equal(8, dashes.Count);
        Assert.All(dashes, l => Assert.Equal(1, (l.P1 - l.P0).Hypot(), 9));
    }
}
