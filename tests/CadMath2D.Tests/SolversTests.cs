/*
 * Checks the polynomial solvers against cases whose roots can be worked out by hand: SolveEq gives
 * roots of any degree as complex pairs, QuadEq and QuadEqC solve quadratics, NewtonEq finds one
 * real root and NewtonEqN solves a system. Coefficients are passed highest power first, as the
 * quartic and x³ - 2 cases show. Each test stands alone and compares results to a fixed number of
 * decimal places.
 */
namespace CadMath2D.Tests;

public class SolversTests
{
    [Fact]
    public void SolveEqFindsRealAndComplexRootsOfAQuartic()
    {
        // (x - 1)(x + 2)(x² + 4) = x⁴ + x³ + 2x² + 4x - 8: roots 1, -2, 2i, -2i.
        var roots = Solvers.SolveEq([1, 1, 2, 4, -8]);
        Assert.Equal(4, roots.Length);
        // The test relies on no order from SolveEq, so roots are sorted by real part and then
        // imaginary part: -2 comes first, then the pair at real 0 with -2i before 2i, then 1.
        var sorted = roots.OrderBy(r => r.Re).ThenBy(r => r.Im).ToArray();
        (double Re, double Im)[] expected = [(-2, 0), (0, -2), (0, 2), (1, 0)];
        for (var i = 0; i < 4; i++)
        {
            Assert.Equal(expected[i].Re, sorted[i].Re, 9);
            Assert.Equal(expected[i].Im, sorted[i].Im, 9);
        }
    }

    [Fact]
    public void SolveEqSkipsLeadingZerosAndSolvesLowDegrees()
    {
        // [0, 0, 2, -5] is 2x - 5 once the leading zeros are dropped, so its single root is 2.5.
        Assert.Equal(2.5, Assert.Single(Solvers.SolveEq([0, 0, 2, -5])).Re, 12);
        var quad = Solvers.SolveEq([0, 1, 0, 1]);   // x² + 1
        Assert.Equal(2, quad.Length);
        Assert.Equal(0, quad[0].Re, 12);
        // Only the size of the imaginary part is checked, so either sign of the root is accepted.
        Assert.Equal(1, Math.Abs(quad[0].Im), 12);
        // [0, 0, 3] reduces to the constant 3, which has no root, so the result is empty rather
        // than an error.
        Assert.Empty(Solvers.SolveEq([0, 0, 3]));
    }

    [Fact]
    public void QuadEqAndNewtonEq()
    {
        // x² + x - 6 = (x + 3)(x - 2), and the array comparison also fixes the order: -3 and then
        // 2.
        Assert.Equal([-3, 2], Solvers.QuadEq(1, 1, -6));
        // QuadEq returns real roots only, so x² + 1 gives none.
        Assert.Empty(Solvers.QuadEq(1, 0, 1));
        // With a = 0 this is the linear equation 2x + 1 = 0.
        Assert.Equal(-0.5, Assert.Single(Solvers.QuadEq(0, 2, 1)));
        // x³ - 2 = 0 from 1: the cube root of 2.
        Assert.Equal(Math.Cbrt(2), Solvers.NewtonEq([1, 0, 0, -2], 1, 1e-12), 9);
    }

    [Fact]
    public void NewtonEqNSolvesATwoByTwoSystem()
    {
        // x² + y² = 4 and x = y, from (1, 2): x = y = √2.
        Func<double[], double>[] f = [v => v[0] * v[0] + v[1] * v[1] - 4, v => v[0] - v[1]];
        // df holds the Jacobian row by row: ∂f0/∂x, ∂f0/∂y, ∂f1/∂x, ∂f1/∂y. Its length is
        // therefore the square of the length of f.
        Func<double[], double>[] df = [v => 2 * v[0], v => 2 * v[1], v => 1, v => -1];
        var x = Solvers.NewtonEqN([1, 2], f, df, 1e-12);
        Assert.NotNull(x);
        Assert.Equal(Math.Sqrt(2), x[0], 9);
        Assert.Equal(Math.Sqrt(2), x[1], 9);
    }

    [Fact]
    public void NewtonEqNRejectsMismatchedDimensions()
    {
        Func<double[], double>[] f = [v => v[0], v => v[1]];
        Func<double[], double>[] df = [v => 1, v => 0, v => 0];
        // Three derivatives cannot fill the 2×2 Jacobian that two functions need, so
        // ArgumentException is expected.
        Assert.Throws<ArgumentException>(() => Solvers.NewtonEqN([1, 2], f, df));
    }

    [Fact]
    public void QuadEqCSolvesSmallCoefficientsInProportion()
    {
        // 1e-3 x² - 3e-3 x + 2e-7 = 0 is x² - 3x + 2e-4 = 0: x = (3 ± √(9 - 8e-4)) / 2.
        var roots = Solvers.QuadEqC(1e-3, -3e-3, 2e-7).Select(r => r.Re).Order().ToArray();
        // The small root, about 6.667e-5, is the difference of 3 and √(9 - 8e-4) ≈ 2.999867
        // halved, so it is held to 12 places.
        Assert.Equal((3 - Math.Sqrt(9 - 8e-4)) / 2, roots[0], 12);
        Assert.Equal((3 + Math.Sqrt(9 - 8e-4)) / 2, roots[1], 9);
    }
}
