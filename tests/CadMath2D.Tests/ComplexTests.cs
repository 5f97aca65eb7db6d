/*
 * Checks Complex arithmetic, conjugate, scaling by a real, norm, argument and Polar against
 * hand-worked values. Exact results are compared as (Re, Im) tuples, and results that pass through
 * division or trigonometry are compared to 12 decimal places.
 */
namespace CadMath2D.Tests;

public class ComplexTests
{
    [Fact]
    public void ArithmeticAndPolarForm()
    {
        var a = new Complex(1, 2);
        var b = new Complex(3, 4);
        var sum = a + b;
        Assert.Equal((4.0, 6.0), (sum.Re, sum.Im));
        var diff = a - b;
        Assert.Equal((-2.0, -2.0), (diff.Re, diff.Im));
        var prod = a * b;                       // (1+2i)(3+4i) = -5 + 10i
        Assert.Equal((-5.0, 10.0), (prod.Re, prod.Im));
        // Division by 3 + 4i multiplies by its conjugate: (-5 + 10i)(3 - 4i) = 25 + 50i, then
        // divides by |b|² = 25.
        var quot = prod / b;                    // back to 1 + 2i
        Assert.Equal(1, quot.Re, 12);
        Assert.Equal(2, quot.Im, 12);
        var neg = -a;
        Assert.Equal((-1.0, -2.0), (neg.Re, neg.Im));
        var conj = a.Conj();
        Assert.Equal((1.0, -2.0), (conj.Re, conj.Im));
        var half = b / 2;
        Assert.Equal((1.5, 2.0), (half.Re, half.Im));
        var twice = b * 2;
        Assert.Equal((6.0, 8.0), (twice.Re, twice.Im));

        Assert.Equal(5, b.Norm(), 12);
        Assert.Equal(Math.PI * 3 / 4, new Complex(-1, 1).Arg(), 12);
        var p = Complex.Polar(2, Math.PI / 6);  // 2(cos 30° + i sin 30°)
        Assert.Equal(Math.Sqrt(3), p.Re, 12);
        Assert.Equal(1, p.Im, 12);
    }
}
