// Stand-in for the DotNetMatrix library's GeneralMatrix: only the members that src/Solvers.cs calls,
// handing the work (inverse, product, eigenvalues) to MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;

namespace DotNetMatrix;

/// <summary>
/// A real matrix of rows x cols.
/// </summary>
public class GeneralMatrix
{
    private readonly Matrix<double> m;

    private GeneralMatrix(Matrix<double> matrix)
    {
        m = matrix;
    }

    public GeneralMatrix(int rows, int cols) : this(Matrix<double>.Build.Dense(rows, cols)) { }

    public GeneralMatrix(int rows, int cols, double fill) : this(Matrix<double>.Build.Dense(rows, cols, fill)) { }

    /// <summary>
    /// Builds the matrix from its elements packed column by column.
    /// </summary>
    public GeneralMatrix(double[] columnPacked, int rows) : this(Matrix<double>.Build.Dense(rows, columnPacked.Length / rows, (double[])columnPacked.Clone())) { }

    public double[] ColumnPackedCopy => m.ToColumnMajorArray();

    public double GetElement(int r, int c) => m[r, c];

    public void SetElement(int r, int c, double v) => m[r, c] = v;

    public GeneralMatrix Inverse() => new(m.Inverse());

    public GeneralMatrix Subtract(GeneralMatrix b) => new(m - b.m);

    public static GeneralMatrix operator *(GeneralMatrix a, GeneralMatrix b) => new(a.m * b.m);

    public EigenvalueDecomposition Eigen() => new(m);
}
