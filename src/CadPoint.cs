using System;

namespace CadMath2D;

/// <summary>
/// A mutable 2D point or vector. The operators return new points; the void methods change this one.
/// </summary>
public class CadPoint
{
    public double X, Y;

    /// <summary>
    /// The origin.
    /// </summary>
    public CadPoint() { }

    public CadPoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public CadPoint Copy() => new(X, Y);

    public void Set(CadPoint p) => Set(p.X, p.Y);

    public void Set(double x, double y)
    {
        X = x;
        Y = y;
    }

    public static CadPoint operator +(CadPoint a, CadPoint b) => new(a.X + b.X, a.Y + b.Y);
    public static CadPoint operator -(CadPoint a, CadPoint b) => new(a.X - b.X, a.Y - b.Y);
    public static CadPoint operator -(CadPoint a) => new(-a.X, -a.Y);
    public static CadPoint operator *(CadPoint a, double m) => new(a.X * m, a.Y * m);
    public static CadPoint operator /(CadPoint a, double m) => new(a.X / m, a.Y / m);

    /// <summary>
    /// Inner product.
    /// </summary>
    public static double Dot(CadPoint a, CadPoint b) => a.X * b.X + a.Y * b.Y;

    /// <summary>
    /// Outer product: positive when b is anticlockwise of a.
    /// </summary>
    public static double Cross(CadPoint a, CadPoint b) => a.X * b.Y - a.Y * b.X;

    public static bool PointEQ(CadPoint a, CadPoint b) => CadMath.FloatEQ(a.X, b.X) && CadMath.FloatEQ(a.Y, b.Y);

    public static bool PointEQ(CadPoint a, CadPoint b, double eps) => CadMath.FloatEQ(a.X, b.X, eps) && CadMath.FloatEQ(a.Y, b.Y, eps);

    /// <summary>
    /// Unit vector at the angle rad.
    /// </summary>
    public static CadPoint Pole(double rad) => new(Math.Cos(rad), Math.Sin(rad));

    public static CadPoint Pole(double r, double rad) => new(r * Math.Cos(rad), r * Math.Sin(rad));

    /// <summary>
    /// Point of the untilted oval about center at the parameter angle rad.
    /// </summary>
    public static CadPoint Pole(CadPoint center, double r, double flatness, double rad) => new(center.X + r * Math.Cos(rad), center.Y + r * flatness * Math.Sin(rad));

    public void Offset(CadPoint d)
    {
        X += d.X;
        Y += d.Y;
    }

    /// <summary>
    /// Rotates anticlockwise about the origin.
    /// </summary>
    public void Rotate(double rad)
    {
        var cos = Math.Cos(rad);
        var sin = Math.Sin(rad);
        Set(X * cos - Y * sin, X * sin + Y * cos);
    }

    public void Rotate(CadPoint center, double rad)
    {
        var cx = center.X;
        var cy = center.Y;
        Set(X - cx, Y - cy);
        Rotate(rad);
        Set(X + cx, Y + cy);
    }

    /// <summary>
    /// (x, y) → (-y, x)
    /// </summary>
    public void Rotate90() => Set(-Y, X);

    /// <summary>
    /// (x, y) → (y, -x)
    /// </summary>
    public void RotateM90() => Set(Y, -X);

    public void Magnify(double m) => Magnify(m, m);

    public void Magnify(double mx, double my) => Set(X * mx, Y * my);

    public void Magnify(CadPoint center, double mx, double my) => Set(center.X + (X - center.X) * mx, center.Y + (Y - center.Y) * my);

    /// <summary>
    /// Normalizes to length 1; a zero vector stays zero.
    /// </summary>
    public void Unit()
    {
        var h = Hypot();
        if (h > 0) Set(X / h, Y / h);
    }

    public CadPoint RotatePoint(double rad)
    {
        var p = Copy();
        p.Rotate(rad);
        return p;
    }

    public CadPoint RotatePoint(CadPoint center, double rad)
    {
        var p = Copy();
        p.Rotate(center, rad);
        return p;
    }

    public CadPoint Rotate90Point() => new(-Y, X);

    public CadPoint UnitPoint()
    {
        var p = Copy();
        p.Unit();
        return p;
    }

    public double Hypot() => Math.Sqrt(X * X + Y * Y);

    /// <summary>
    /// atan2(Y, X) in radians, -π..π
    /// </summary>
    public double GetAngle() => Math.Atan2(Y, X);

    /// <summary>
    /// The angle in degrees, 0 ≤ a &lt; 360
    /// </summary>
    public double GetAngle360() => CadMath.RadToDeg360(GetAngle());

    public bool IsZero() => CadMath.FloatEQ(X, 0) && CadMath.FloatEQ(Y, 0);

    public bool IsFinite() => double.IsFinite(X) && double.IsFinite(Y);

    public Complex ToComplex() => new(X, Y);

    public override string ToString() => $"({X}, {Y})";
}
