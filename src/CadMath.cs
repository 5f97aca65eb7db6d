using System;

namespace CadMath2D;

/// <summary>
/// Tolerant comparisons and angle helpers shared by the whole library.
/// </summary>
public static class CadMath
{
    /// <summary>
    /// Tolerance of the Float comparisons.
    /// </summary>
    public const double COMPARE_EPSILON = 1e-6;

    /// <summary>
    /// π/2
    /// </summary>
    public const double HalfPI = Math.PI / 2;

    /// <summary>
    /// |a - b| ≤ eps
    /// </summary>
    public static bool FloatEQ(double a, double b, double eps = COMPARE_EPSILON) => Math.Abs(a - b) <= eps;

    /// <summary>
    /// a &lt; b - eps
    /// </summary>
    public static bool FloatLT(double a, double b) => a < b - COMPARE_EPSILON;

    /// <summary>
    /// a ≤ b + eps
    /// </summary>
    public static bool FloatLE(double a, double b) => a <= b + COMPARE_EPSILON;

    /// <summary>
    /// a ≥ b - eps
    /// </summary>
    public static bool FloatGE(double a, double b) => a >= b - COMPARE_EPSILON;

    /// <summary>
    /// a &gt; b + eps
    /// </summary>
    public static bool FloatGT(double a, double b) => a > b + COMPARE_EPSILON;

    public static double DegToRad(double deg) => deg / 180d * Math.PI;

    public static double RadToDeg(double rad) => 180d * rad / Math.PI;

    /// <summary>
    /// Radians to degrees in 0 ≤ result &lt; 360.
    /// </summary>
    public static double RadToDeg360(double rad) => NormalizeAngle360(RadToDeg(rad));

    /// <summary>
    /// Brings an angle in degrees into 0 ≤ result &lt; 360; NaN and infinity give NaN.
    /// </summary>
    public static double NormalizeAngle360(double deg)
    {
        var a = deg % 360;
        if (a < 0) a += 360;
        return a >= 360 ? 0 : a;
    }

    /// <summary>
    /// Tests if deg lies in the anticlockwise range from min to max (ends included), wrapping past 0 when max &lt; min.
    /// </summary>
    public static bool IsAngleContained(double min, double max, double deg)
    {
        min = NormalizeAngle360(min);
        max = NormalizeAngle360(max);
        deg = NormalizeAngle360(deg);
        if (min <= max) return FloatGE(deg, min) && FloatLE(deg, max);
        return FloatGE(deg, min) || FloatLE(deg, max);
    }

    /// <summary>
    /// Tests if deg lies on the arc from start sweeping by sweep (ends included, a negative sweep is clockwise).
    /// </summary>
    public static bool IsAngleContainedInArc(double start, double sweep, double deg)
    {
        if (FloatGE(Math.Abs(sweep), 360)) return true;
        if (sweep < 0)
        {
            start += sweep;
            sweep = -sweep;
        }
        var d = NormalizeAngle360(deg - start);
        return FloatLE(d, sweep) || FloatEQ(d, 360);
    }

    /// <summary>
    /// The anticlockwise angle from b to a, in 0 ≤ result &lt; 360.
    /// </summary>
    public static double SubtractAngleDeg(double a, double b) => NormalizeAngle360(a - b);

    /// <summary>
    /// Normalizes the start and sweep pair: a clockwise sweep is turned into the same arc anticlockwise.
    /// </summary>
    /// <returns>true if the arc was reversed.</returns>
    public static bool NormalizeArcAngle(ref double start, ref double sweep)
    {
        if (FloatLT(sweep, 0))
        {
            start = NormalizeAngle360(start + sweep);
            sweep = NormalizeAngle360(-sweep);
            return true;
        }
        start = NormalizeAngle360(start);
        sweep = NormalizeAngle360(sweep);
        return false;
    }
}
