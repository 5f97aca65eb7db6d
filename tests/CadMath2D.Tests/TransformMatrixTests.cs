namespace CadMath2D.Tests;

public class TransformMatrixTests
{
    [Fact]
    public void ComposesAndAppliesTransforms()
    {
        // Scale by 2, then rotate by 90°, then move by (1, 0): (1, 0) → (2, 0) → (0, 2) → (1, 2).
        var m = new TransformMatrix();
        Assert.True(m.IsIdentity);
        m.Scale(2, 2);
        m.Rotate(Math.PI / 2);
        m.Translate(1, 0);
        Assertions.Near(1, 2, m * new CadPoint(1, 0));

        // The same through the factories and the product: the right-hand matrix acts first.
        var m2 = TransformMatrix.CreateOffsetMatrix(1, 0) * TransformMatrix.CreateRotateMatrix(Math.PI / 2) * TransformMatrix.CreateScaleMatrix(2, 2);
        Assertions.Near(1, 2, m2 * new CadPoint(1, 0));

        // Rotation by 90° about (1, 1) takes (2, 1) to (1, 2); scaling by 3 about (1, 1) takes (2, 2) to (4, 4).
        Assertions.Near(1, 2, TransformMatrix.CreateRotateMatrix(new CadPoint(1, 1), Math.PI / 2) * new CadPoint(2, 1));
        Assertions.Near(4, 4, TransformMatrix.CreateScaleMatrix(new CadPoint(1, 1), 3, 3) * new CadPoint(2, 2));

        // Transform(a..ty) applies the given matrix after this one.
        var m3 = TransformMatrix.CreateOffsetMatrix(1, 1);
        m3.Transform(0, -1, 1, 0, 0, 0);        // then rotate by 90°
        Assertions.Near(-1, 2, m3 * new CadPoint(1, 0));

        // A slant of 45° moves (0, 1) to (1, 1); a skew of 45° moves (1, 0) to (1, 1).
        Assertions.Near(1, 1, TransformMatrix.CreateShearMatrix(Math.PI / 4, TransformMatrix.ShearType.Slant, false) * new CadPoint(0, 1));
        Assertions.Near(1, 1, TransformMatrix.CreateShearMatrix(Math.PI / 4, TransformMatrix.ShearType.Skew, false) * new CadPoint(1, 0));

        var r = TransformMatrix.CreateRotateMatrix(Math.PI / 2).ToMatrix2D();
        Assertions.Near(0, 1, r * new CadPoint(1, 0));
    }
}
