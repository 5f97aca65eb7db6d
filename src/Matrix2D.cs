/*
 * A 2x2 matrix with product, transpose and inverse, and its action on a point taken as a column
 * vector.
 */
namespace CadMath2D;

/// <summary>
/// 2x2 matrix, row-major: [A11 A12; A21 A22].
/// </summary>
public class Matrix2D
{
    public double A11, A12, A21, A22;

    public Matrix2D(double a11, double a12, double a21, double a22)
    {
        A11 = a11;
        A12 = a12;
        A21 = a21;
        A22 = a22;
    }

    private double Determinant => A11 * A22 - A12 * A21;

    /// <summary>
    /// The determinant is not 0.
    /// </summary>
    public bool IsInvertible => !CadMath.FloatEQ(Determinant, 0);

    public Matrix2D InvertedMatrix()
    {
        var d = Determinant;
        // Adjugate over the determinant: [2 0; 0 4] has determinant 8 and inverse [0.5 0; 0 0.25].
        return new(A22 / d, -A12 / d, -A21 / d, A11 / d);
    }

    public Matrix2D TransposedMatrix() => new(A11, A21, A12, A22);

    public static Matrix2D operator *(Matrix2D m1, Matrix2D m2)
    {
        return new(m1.A11 * m2.A11 + m1.A12 * m2.A21,
                   m1.A11 * m2.A12 + m1.A12 * m2.A22,
                   m1.A21 * m2.A11 + m1.A22 * m2.A21,
                   m1.A21 * m2.A12 + m1.A22 * m2.A22);
    }

    /// <summary>
    /// Row times column: [0 -1; 1 0] sends (1, 0) to (0, 1), a quarter turn anticlockwise.
    /// </summary>
    public static CadPoint operator *(Matrix2D m, CadPoint p) => new(m.A11 * p.X + m.A12 * p.Y, m.A21 * p.X + m.A22 * p.Y);
}
