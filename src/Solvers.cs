using System;
using DotNetMatrix;

namespace CadMath2D;

/// <summary>
/// Collection of equation solvers.
/// </summary>
public static class Solvers
{
    /// <summary>
    /// Solve quadratic equation such as ax^2 + bx + c = 0.
    /// </summary>
    /// <param name="a">Quadratic coefficient</param>
    /// <param name="b">Linear coefficient</param>
    /// <param name="c">Intercept</param>
    /// <returns>If no solve, return empty, else return 1 or 2 points array.</returns>
    public static double[] QuadEq(double a, double b, double c)
    {
        if (CadMath.FloatEQ(a, 0))
        {
            return CadMath.FloatEQ(b, 0) ? [] : [-c/b];
        }

        var b1 = b / a;
        var c1 = c / a;
        var d = b1 * b1 - 4 * c1;

        if (CadMath.FloatEQ(d, 0))
        {
            return [-0.5 * b1];
        }

        if (d < 0)
        {
            return [];
        }

        d = Math.Sqrt(d);
        var s1 = b1 < 0 ? -0.5 * (b1 - d) : -0.5 * (b1 + d);
        var s2 = c1 / s1;

        return s1 > s2 ? [s2, s1] : [s1, s2];
    }

    public static Complex[] QuadEqC(double a, double b, double c)
    {
        if (!CadMath.FloatEQ(a, 0))
        {
            var b1 = b / a;
            var c1 = c / a;
            if (CadMath.FloatEQ(c1, 0))
            {
                return [new(0, 0), new(-b1, 0)];
            }

            b1 /= 2;

            var d = b1*b1 - c1;
            if (CadMath.FloatEQ(d, 0))
            {
                return [new(-b1, 0)];
            }

            if (d > 0)
            {
                Complex[] re =
                [
                    new(b1 > 0 ? -b1 - Math.Sqrt(d) : -b1 + Math.Sqrt(d), 0),
                    null!
                ];
                re[1] = new(c1/re[0].Re, 0);
                return re;
            }

            Complex[] re2 =
            [
                new(-b1, Math.Sqrt(-d)),
                null!
            ];
            re2[1] = new(-b1, -re2[0].Im);
            return re2;
        }

        return CadMath.FloatEQ(b, 0) ? [] : [new(-c/b, 0)];
    }

    /// <summary>
    /// Solve  a[0] x^n + a[1] x^(n-1) + ... + a[n] = 0
    /// </summary>
    /// <param name="a">Polynomial coefficients, highest degree first</param>
    /// <returns>Solved values included complex.</returns>
    public static Complex[] SolveEq(double[] a)
    {
        var n1 = a.Length;
        double[] coeffs = [];

        // Skip leading zero coefficients
        for (var i = 0; i < n1; i++)
        {
            if (CadMath.FloatEQ(a[i], 0)) continue;
            coeffs = new double[n1-i];
            for (var j = i; j < n1; j++) coeffs[j-i] = a[j];
            break;
        }

        if (coeffs.Length < 2)
        {
            return [];
        }
        if (coeffs.Length == 2)
        {
            if (CadMath.FloatEQ(coeffs[0], 0))
            {
                return [];
            }

            return [new(-coeffs[1] / coeffs[0], 0)];
        }

        if (coeffs.Length == 3)
        {
            return QuadEqC(coeffs[0], coeffs[1], coeffs[2]);
        }

        var g = new GeneralMatrix(coeffs.Length-1, coeffs.Length-1, 0.0);
        for (var j = 1; j < coeffs.Length; j++)
        {
            g.SetElement(0, j-1, -coeffs[j]/coeffs[0]);
        }

        for (var j = 0; j < coeffs.Length-2; j++)
        {
            g.SetElement(j+1, j, 1.0);
        }

        var eigen = g.Eigen();
        Complex[] roots = new Complex[eigen.RealEigenvalues.Length];
        for (var j = 0; j < roots.Length; j++)
        {
            roots[j] = new(eigen.RealEigenvalues[j], eigen.ImagEigenvalues[j]);
        }

        return roots;
    }

    /// <summary>
    /// Solve a[0] x^n + a[1] x^(n-1) + ... + a[n] = 0 using Newton's method
    /// </summary>
    /// <remarks>Always return one value.</remarks>
    /// <param name="a">Polynomial coefficients, highest degree first</param>
    /// <param name="startValue">Default x value</param>
    /// <param name="epsilon">Distance tolerance</param>
    /// <param name="nMax">Loop-count max</param>
    /// <returns>Solved value</returns>
    public static double NewtonEq(double[] a, double startValue, double epsilon=1e-5, int nMax=50)
    {
        var n2 = a.Length-1;
        var d = startValue;
        var n = nMax;
        var re = d;

        for (;n > 0; n--)
        {
            var fx = 0.0;
            for (var i = 0; i <= n2; i++)
            {
                fx = fx * d + a[i];
            }

            var dfx = 0.0;
            for (var i = 0; i < n2; i++)
            {
                dfx = dfx * d + (n2-i) * a[i];
            }

            re = d - fx / dfx;
            if (CadMath.FloatEQ(d, re, epsilon))
            {
                break;
            }
            d = re;
        }

        return re;
    }

    /// <summary>
    /// Multi-variable Newton's method.
    /// </summary>
    /// <param name="x0">Initial values</param>
    /// <param name="f">Equations</param>
    /// <param name="df">Differential equation by xi</param>
    /// <param name="epsilon">Distance tolerance</param>
    /// <param name="nMax">Loop count max</param>
    /// <returns>If not reached more than nMax loop count and change distance compare previous between initial was less than epsilon, return solution array, else return null.</returns>
    /// <exception cref="ArgumentException">x0, f, df dimension are not identical, then throw this exception.</exception>
    public static double[]? NewtonEqN(double[] x0, Func<double[], double>[] f, Func<double[], double>[] df, double epsilon=1e-5, int nMax=50)
    {
        var len = x0.Length;
        var len1 = f.Length;
        var len2 = df.Length;

        if (len != len1 || len*len != len2)
        {
            throw new ArgumentException($"Illegal dimension x0:{len},f:{len1},df:{len2}");
        }

        var n = nMax;
        var x1 = new GeneralMatrix(x0, len);
        var f1 = new GeneralMatrix(len, 1);
        var d = new GeneralMatrix(len, len, 0.0);

        while (n > 0)
        {
            var cols = x1.ColumnPackedCopy;
            for (var r = 0; r < len; r++)
            {
                f1.SetElement(r, 0, f[r](cols));
                for (var c = 0; c < len; c++)
                {
                    d.SetElement(r, c, df[r*len+c](cols));
                }
            }

            var delta = d.Inverse()*f1;

            x1 = x1.Subtract(delta);
            var flag = true;
            for (var i = 0; i < len; i++)
            {
                flag = flag && CadMath.FloatEQ(delta.GetElement(i, 0), 0, epsilon);
            }

            if (flag)
            {
                return x1.ColumnPackedCopy;
            }

            n--;
        }

        return null;
    }
}
