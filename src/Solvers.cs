using System;
using DotNetMatrix;

namespace CadMath2D;

/// <summary>
/// Collection of equation sovler.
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
        var b2 = b1 < 0 ? -0.5 * (b1 - d) : -0.5 * (b1 + d);
        var s1 = b2;
        var s2 = c1 / b2;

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
    /// <returns>Sovled values included complex.</returns>
    public static Complex[] SolveEq(double[] a)
    {
        var n1 = a.Length;
        double[] v2 = [];

        // Skip leading zero coefficients
        for (var i = 0; i < n1; i++)
        {
            if (CadMath.FloatEQ(a[i], 0)) continue;
            v2 = new double[n1-i];
            for (var j = i; j < n1; j++) v2[j-i] = a[j];
            break;
        }

        if (v2.Length < 2)
        {
            return [];
        }
        if (v2.Length == 2)
        {
            if (CadMath.FloatEQ(v2[0], 0))
            {
                return [];
            }

            return [new(-v2[1] / v2[0], 0)];
        }

        if (v2.Length == 3)
        {
            return QuadEqC(v2[0], v2[1], v2[2]);
        }

        var g = new GeneralMatrix(v2.Length-1, v2.Length-1, 0.0);
        for (var j = 1; j < v2.Length; j++)
        {
            g.SetElement(0, j-1, -v2[j]/v2[0]);
        }

        for (var j = 0; j < v2.Length-2; j++)
        {
            g.SetElement(j+1, j, 1.0);
        }

        var v3 = g.Eigen();
        Complex[] v4 = new Complex[v3.RealEigenvalues.Length];
        for (var j = 0; j < v4.Length; j++)
        {
            v4[j] = new(v3.RealEigenvalues[j], v3.ImagEigenvalues[j]);
        }

        return v4;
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
            var v1 = 0.0;
            for (var i = 0; i <= n2; i++)
            {
                v1 = v1 * d + a[i];
            }

            var v3 = 0.0;
            for (var i = 0; i < n2; i++)
            {
                v3 = v3 * d + (double)(n2-i) * a[i];
            }

            re = d - v1 / v3;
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

            var v1 = d.Inverse()*f1;

            x1 = x1.Subtract(v1);
            var flag = true;
            for (var i = 0; i < len; i++)
            {
                flag = flag && CadMath.FloatEQ(v1.GetElement(i, 0), 0, epsilon);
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
