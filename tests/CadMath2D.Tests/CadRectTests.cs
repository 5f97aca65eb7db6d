/*
 * Checks CadRect construction, corners, moving, scaling, growing and rotated bounds, and its
 * containment and intersection tests.
 */
namespace CadMath2D.Tests;

public class CadRectTests
{
    [Fact]
    public void BuildsMovesAndComparesRectangles()
    {
        var r = new CadRect(new CadPoint(5, 1), new CadPoint(2, 4));   // sorted into 2..5 × 1..4
        Assert.Equal((2.0, 1.0, 5.0, 4.0), (r.Left, r.Bottom, r.Right, r.Top));
        Assertions.Near(3.5, 2.5, r.Center());
        Assertions.Near(2, 4, r.TopLeft());
        Assert.Equal(3, r.Width());

        // Centre and size give 10 ± 4/2 across and 10 ± 2/2 up.
        var c = new CadRect(new CadPoint(10, 10), new CadSize(4, 2));
        Assert.Equal((8.0, 9.0, 12.0, 11.0), (c.Left, c.Bottom, c.Right, c.Top));

        var moved = r.OffsetRect(1, -1);
        Assert.Equal((3.0, 0.0, 6.0, 3.0), (moved.Left, moved.Bottom, moved.Right, moved.Top));
        Assert.Equal(2, r.Left);                // OffsetRect leaves r alone

        var m = r.Copy();
        // In x, 2..5 times -1 gives 5..2, sorted to -5..-2; in y, 1..4 times 2 gives 2..8.
        m.Magnify(new CadPoint(0, 0), -1, 2);   // mirrored in x, sorted again
        Assert.Equal((-5.0, 2.0, -2.0, 8.0), (m.Left, m.Bottom, m.Right, m.Top));

        var s = r.Copy();
        // Spread grows the rectangle just enough to take in (7, 0); Inflate then moves every side
        // out by 1.
        s.Spread(new CadPoint(7, 0));
        Assert.Equal((2.0, 0.0, 7.0, 4.0), (s.Left, s.Bottom, s.Right, s.Top));
        s.Inflate(1, 1);
        Assert.Equal((1.0, -1.0, 8.0, 5.0), (s.Left, s.Bottom, s.Right, s.Top));

        // The square -1..1 turned by 45° about its centre is bounded by ±√2.
        var rot = new CadRect(-1, -1, 1, 1).SpreadRectByRotate(new CadPoint(0, 0), Math.PI / 4);
        Assert.Equal(Math.Sqrt(2), rot.Right, 9);
        Assert.Equal(-Math.Sqrt(2), rot.Bottom, 9);

        Assert.True(r.Contains(new CadPoint(5, 4)));                 // edges count
        Assert.False(r.Contains(new CadPoint(5.1, 4)));
        Assert.True(r.Contains(new CadRect(3, 2, 4, 3)));
        Assert.True(r.IsIntersect(new CadRect(5, 4, 6, 6)));         // touching corner
        Assert.False(r.IsIntersect(new CadRect(6, 0, 7, 1)));
        // (6, 2) is 1 beyond the right edge x = 5, within the reach of 1.5; (8, 2) is 3 beyond it.
        Assert.True(r.IsIntersect(new CadPoint(6, 2), 1.5));
        Assert.False(r.IsIntersect(new CadPoint(8, 2), 1.5));
        // A zero width makes the rectangle empty without making it null.
        Assert.True(new CadRect(1, 1, 1, 3).IsEmpty());
        Assert.False(new CadRect(1, 1, 1, 3).IsNull());

        var b = CadRect.GetBounds([new(1, 5), new(-2, 3), new(4, -1)]);
        Assert.Equal((-2.0, -1.0, 4.0, 5.0), (b.Left, b.Bottom, b.Right, b.Top));
        // No points give no bounds, so an empty list throws.
        Assert.Throws<ArgumentException>(() => CadRect.GetBounds([]));
    }
}
