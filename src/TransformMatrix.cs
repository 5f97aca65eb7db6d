using System;
using System.Linq;

namespace CadMath2D;

/// <summary>
/// Extend matrix for 2D geometry
/// </summary>
public class TransformMatrix
{
    /// <summary>
    /// [1] Scaling / [2] Rotate and Skewing
    /// </summary>
    public double A = 1, B;
    /// <summary>
    /// [3] Rotate and Skewing / [4] Scaling
    /// </summary>
    public double C, D = 1;
    /// <summary>
    /// [5] dx / [6] dy
    /// </summary>
    public double Tx, Ty;

    /// <summary>
    /// When use constructor w/o argument, this property regard as identity.
    /// </summary>
    public bool IsIdentity => A is 1 && B is 0 && C is 0 && D is 1 && Tx is 0 && Ty is 0;

    /// <summary>
    /// Default constructor.  All matrix is identity.
    /// </summary>
    public TransformMatrix()
    { }

    /// <summary>
    /// Constructs from 6 elements.
    /// </summary>
    /// <param name="a"><c>[1]</c>Scaling</param>
    /// <param name="b"><c>[2]</c>Rotate and Skewing</param>
    /// <param name="c"><c>[3]</c>Rotate and Skewing</param>
    /// <param name="d"><c>[4]</c>Scaling</param>
    /// <param name="tx"><c>[5]</c>X offset</param>
    /// <param name="ty"><c>[6]</c>Y offset</param>
    public TransformMatrix(double a, double b, double c, double d, double tx, double ty)
    {
        A = a;
        B = b;
        C = c;
        D = d;
        Tx = tx;
        Ty = ty;
    }

    /// <summary>
    /// Make a copy of this instance.
    /// </summary>
    /// <returns>New instance.</returns>
    public TransformMatrix Copy()
    {
        return new(A, B, C, D, Tx, Ty);
    }

    /// <summary>
    /// Set this transform matrix as identity.
    /// </summary>
    public void Reset()
    {
        A = 1;
        B = 0;
        C = 0;
        D = 1;
        Tx = 0;
        Ty = 0;
    }

    /// <summary>
    /// Set this matrix from 6 elements.
    /// </summary>
    /// <param name="a"><c>[1]</c>Scaling</param>
    /// <param name="b"><c>[2]</c>Rotate and Skewing</param>
    /// <param name="c"><c>[3]</c>Rotate and Skewing</param>
    /// <param name="d"><c>[4]</c>Scaling</param>
    /// <param name="tx"><c>[5]</c>X offset</param>
    /// <param name="ty"><c>[6]</c>Y offset</param>
    public void Set(double a, double b, double c, double d, double tx, double ty)
    {
        A = a;
        B = b;
        C = c;
        D = d;
        Tx = tx;
        Ty = ty;
    }

    /// <summary>
    /// Combine 6 elements to this matrix.
    /// </summary>
    /// <param name="a"><c>[1]</c>Scaling</param>
    /// <param name="b"><c>[2]</c>Rotate and Skewing</param>
    /// <param name="c"><c>[3]</c>Rotate and Skewing</param>
    /// <param name="d"><c>[4]</c>Scaling</param>
    /// <param name="tx"><c>[5]</c>X offset</param>
    /// <param name="ty"><c>[6]</c>Y offset</param>
    public void Transform(double a, double b, double c, double d, double tx, double ty)
    {
        var e = a * A + b * C;
        var f = a * B + b * D;

        var g = c * A + d * C;
        var h = c * B + d * D;

        var i = a * Tx + b * Ty + tx;
        var j = c * Tx + d * Ty + ty;

        A = e;
        B = f;

        C = g;
        D = h;

        Tx = i;
        Ty = j;
    }

    /// <summary>
    /// Combine offsetting matrix to this matrix.
    ///
    ///  [ 1 0 x ]
    ///  [ 0 1 y ]
    /// </summary>
    /// <param name="x">X offset</param>
    /// <param name="y">Y offset</param>
    public void Translate(double x, double y)
    {
        Tx += x;
        Ty += y;
    }

    /// <summary>
    /// Combine scaling matrix to this matrix.
    ///
    ///  [ sx 0 0 ]
    ///  [ 0 sy 0 ]
    /// </summary>
    /// <param name="sx">Scale ratio of X</param>
    /// <param name="sy">Scale ratio of Y</param>
    public void Scale(double sx, double sy)
    {
        A *= sx;
        B *= sx;
        Tx *= sx;

        C *= sy;
        D *= sy;
        Ty *= sy;
    }

    /// <summary>
    /// Combine rotate matrix to this matrix using anti-clockwise rotation.
    ///
    ///  [ cos -sin 0 ]
    ///  [ sin  cos 0 ]
    /// </summary>
    /// <param name="rad">[rad] to rotate</param>
    public void Rotate(double rad)
    {
        var cos = Math.Cos(rad);
        var sin = Math.Sin(rad);

        var a = A * cos - C * sin;
        var b = B * cos - D * sin;
        var c = A * sin + C * cos;
        var d = B * sin + D * cos;
        var tx = Tx * cos - Ty * sin;
        var ty = Tx * sin + Ty * cos;
        A = a;
        B = b;
        C = c;
        D = d;
        Tx = tx;
        Ty = ty;
    }

    /// <summary>
    /// Converts to Matrix2D instance.
    /// </summary>
    /// <returns>Converted instance.</returns>
    public Matrix2D ToMatrix2D()
    {
        return new(A, B, C, D);
    }

    /// <summary>
    /// Sum each elements.
    /// </summary>
    /// <param name="m1">#1 instance.</param>
    /// <param name="m2">#2 instance.</param>
    /// <returns>Sum instance.</returns>
    public static TransformMatrix operator +(TransformMatrix m1, TransformMatrix m2)
    {
        return new(m1.A + m2.A,
                   m1.B + m2.B,
                   m1.C + m2.C,
                   m1.D + m2.D,
                   m1.Tx + m2.Tx,
                   m1.Ty + m2.Ty);
    }

    /// <summary>
    /// Subtract each elements.
    /// </summary>
    /// <param name="m1">#1 instance.</param>
    /// <param name="m2">#2 instance.</param>
    /// <returns>Difference instance.</returns>
    public static TransformMatrix operator -(TransformMatrix m1, TransformMatrix m2)
    {
        return new(m1.A - m2.A,
                   m1.B - m2.B,
                   m1.C - m2.C,
                   m1.D - m2.D,
                   m1.Tx - m2.Tx,
                   m1.Ty - m2.Ty);
    }

    /// <summary>
    /// Super impose #1 into #2. [ResultMatrix] = [#1]×[#2] 
    /// </summary>
    /// <param name="m1">#1 instance.</param>
    /// <param name="m2">#2 instance.</param>
    /// <returns>Super impose instance.</returns>
    public static TransformMatrix operator *(TransformMatrix m1, TransformMatrix m2)
    {
        return new(m1.A * m2.A + m1.B * m2.C,
                   m1.A * m2.B + m1.B * m2.D,
                   m1.C * m2.A + m1.D * m2.C,
                   m1.C * m2.B + m1.D * m2.D,
                   m1.A * m2.Tx + m1.B * m2.Ty + m1.Tx,
                   m1.C * m2.Tx + m1.D * m2.Ty + m1.Ty);
    }

    /// <summary>
    /// Transform a point using this matrix.
    /// </summary>
    /// <param name="m">Transform matrix.</param>
    /// <param name="p">Base point.</param>
    /// <returns>Transformed point.</returns>
    public static CadPoint operator *(TransformMatrix m, CadPoint p)
    {
        return new(m.A * p.X + m.B * p.Y + m.Tx,
                   m.C * p.X + m.D * p.Y + m.Ty);
    }

    /// <summary>
    /// Convert to readable string.
    /// </summary>
    /// <returns>Readable string.</returns>
    public override string ToString()
    {
        return $"{A} {B} {C} {D} {Tx} {Ty}";
    }

    /// <summary>
    /// Create offsetting matrix.
    /// </summary>
    /// <param name="dx">X offset</param>
    /// <param name="dy">Y offset</param>
    /// <returns>Created instance.</returns>
    public static TransformMatrix CreateOffsetMatrix(double dx, double dy)
    {
        return new(1, 0, 0, 1, dx, dy);
    }

    /// <summary>
    /// Create scaling matrix.
    /// </summary>
    /// <param name="mx">Scale ratio of X</param>
    /// <param name="my">Scale ratio of Y</param>
    /// <returns>Created instance.</returns>
    public static TransformMatrix CreateScaleMatrix(double mx, double my)
    {
        return new(mx, 0, 0, my, 0, 0);
    }

    /// <summary>
    /// Create scaling matrix.
    /// </summary>
    /// <param name="p0">Base point to scale</param>
    /// <param name="mx">Scale ratio of X</param>
    /// <param name="my">Scale ratio of Y</param>
    /// <returns>Created instance.</returns>
    public static TransformMatrix CreateScaleMatrix(CadPoint p0, double mx, double my)
    {
        return new(mx, 0, 0, my, -mx * p0.X + p0.X, -my * p0.Y + p0.Y);
    }

    /// <summary>
    /// Create rotate matrix.
    /// </summary>
    /// <param name="rad">[rad] to rotate</param>
    /// <returns>Created instance.</returns>
    public static TransformMatrix CreateRotateMatrix(double rad)
    {
        var cos = Math.Cos(rad);
        var sin = Math.Sin(rad);
        return new(cos, -sin, sin, cos, 0, 0);
    }

    /// <summary>
    /// Create rotate matrix.
    /// </summary>
    /// <param name="p0">Base point to rotate</param>
    /// <param name="rad">[rad] to rotate</param>
    /// <returns>Created instance.</returns>
    public static TransformMatrix CreateRotateMatrix(CadPoint p0, double rad)
    {
        var cos = Math.Cos(rad);
        var sin = Math.Sin(rad);
        return new(cos, -sin, sin, cos, p0.X - p0.X * cos + p0.Y * sin, p0.Y - p0.X * sin - p0.Y * cos);
    }

    /// <summary>
    /// Create shearing matrix.
    /// </summary>
    /// <param name="rad">[rad] to shear</param>
    /// <param name="shearType"><see cref="ShearType"/></param>
    /// <param name="keepBasisLength">true:keep distance of basis, false:keep length of basis elements.</param>
    /// <returns>Created instance.</returns>
    public static TransformMatrix CreateShearMatrix(double rad, ShearType shearType, bool keepBasisLength)
    {
        var tan = Math.Tan(rad);
        var pk = keepBasisLength ? 1 / Math.Sqrt(1 + tan*tan) : 1;

        return shearType switch
        {
            // Shearing along y
            ShearType.Slant => new(1, tan * pk, 0, 1 * pk, 0, 0),
            // shearing along x
            ShearType.Skew => new(pk * 1, 0, pk * tan, 1, 0, 0),
            // Isometric view
            ShearType.Isometric => new(pk, -pk, pk * tan, pk * tan, 0, 0),
            _ => new(1, tan, -tan, 1, 0, 0)
        };
    }

    /// <summary>
    /// Specifies shear aspect.
    /// </summary>
    public enum ShearType
    {
        /// <summary>
        /// Shearing along y direction.
        /// </summary>
        Slant,
        /// <summary>
        /// Shearing along x direction.
        /// </summary>
        Skew,
        /// <summary>
        /// Isometric view.
        /// </summary>
        Isometric
    }
}
