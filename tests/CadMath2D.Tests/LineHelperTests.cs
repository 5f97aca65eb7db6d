/*
 * Checks LineHelper's point-on-line queries, endpoint editing, splitting and merging of collinear
 * segments against hand-worked coordinates on the x-axis. Most cases build fresh points, but
 * `line` is read by the GetExtendPoint checks before SetPointKeepPhase edits it in place, so that
 * order matters.
 */
using CadMath2D.Parameters;

namespace CadMath2D.Tests;

public class LineHelperTests
{
    [Fact]
    public void PointsOnLinesAndEditing()
    {
        var p0 = new CadPoint(0, 0);
        var p1 = new CadPoint(4, 0);
        // Parameter 0.25 along (0,0)-(4,2) gives (0 + 0.25·4, 0 + 0.25·2) = (1, 0.5).
        Assertions.Near(1, 0.5, LineHelper.GetLinePointByParameter(p0, new CadPoint(4, 2), 0.25));
        // (1, 3) drops onto the segment at x = 1, while (5, 3) would drop at x = 5, past the end
        // at 4, so the test expects null there.
        Assertions.Near(1, 0, LineHelper.GetNearPointOnLine(p0, p1, new CadPoint(1, 3)));
        Assert.Null(LineHelper.GetNearPointOnLine(p0, p1, new CadPoint(5, 3)));

        var line = new LineParameter(p0, p1);
        // Both extensions start at (1, 0). Aiming at (3, 0) reaches the end (4, 0), and aiming at
        // (0.5, 0) reaches the start (0, 0).
        Assertions.Near(4, 0, LineHelper.GetExtendPoint(new CadPoint(1, 0), line, new CadPoint(3, 0)));
        Assertions.Near(0, 0, LineHelper.GetExtendPoint(new CadPoint(1, 0), line, new CadPoint(0.5, 0)));

        // The test expects P0 to take the new value (-1, 0) and P1 to stay at (4, 0), even though
        // the point passed matches P1.
        LineHelper.SetPointKeepPhase(line, new CadPoint(4, 0), new CadPoint(-1, 0));
        Assertions.Near(-1, 0, line.P0);
        Assertions.Near(4, 0, line.P1);

        var split = LineHelper.SplitLine(p0, p1, new CadPoint(1, 0));
        Assertions.Near(1, 0, split[0]!.P1);
        Assertions.Near(1, 0, split[1]!.P0);
        // Splitting at the start point yields a null first piece rather than a zero-length line.
        Assert.Null(LineHelper.SplitLine(p0, p1, p0)[0]);
    }

    [Fact]
    public void CombinesOverlappingLines()
    {
        // Both segments lie on y = 0, so each case reads as four x values.
        LineParameter? Combine(double a, double b, double c, double d, bool exclude = false) =>
            LineHelper.CombineOverlapLines(new CadPoint(a, 0), new CadPoint(b, 0), new CadPoint(c, 0), new CadPoint(d, 0), exclude);

        var l = Combine(0, 4, 2, 6);
        Assertions.Near(0, 0, l!.P0);
        Assertions.Near(6, 0, l.P1);
        // The result is still ordered from -2 to 6, although the second segment runs backwards.
        l = Combine(0, 4, 6, -2);               // reversed and covering both ends
        Assertions.Near(-2, 0, l!.P0);
        Assertions.Near(6, 0, l.P1);
        l = Combine(0, 4, 1, 3);
        Assertions.Near(4, 0, l!.P1);
        // Segments that only touch at x = 4 merge unless the exclude flag is set.
        Assert.NotNull(Combine(0, 4, 4, 6));    // touching ends
        Assert.Null(Combine(0, 4, 4, 6, true));
        Assert.Null(Combine(0, 4, 5, 7));
        // This segment is parallel at y = 1 but not collinear, so nothing merges.
        Assert.Null(LineHelper.CombineOverlapLines(new CadPoint(0, 0), new CadPoint(4, 0), new CadPoint(1, 1), new CadPoint(3, 1), false));

        // The third segment bridges the other two, so all three merge into slot 0 and the other
        // slots become null.
        var lines = new List<LineParameter?> { new(0, 0, 2, 0), new(5, 0, 7, 0), new(1, 0, 6, 0) };
        Assert.Equal([0, 0, 0], LineHelper.CombineOverlapLines(lines, false));
        Assertions.Near(0, 0, lines[0]!.P0);
        Assertions.Near(7, 0, lines[0]!.P1);
        Assert.Null(lines[1]);
        Assert.Null(lines[2]);
    }
}
