// Stand-in for the DotNetMatrix library's eigenvalue decomposition: only the members that
// src/Solvers.cs calls, handing the work to MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;

namespace DotNetMatrix;

/// <summary>
/// The eigenvalues of a general real square matrix, split into real and imaginary parts.
/// </summary>
public class EigenvalueDecomposition
{
    public double[] RealEigenvalues { get; }
    public double[] ImagEigenvalues { get; }

    public EigenvalueDecomposition(Matrix<double> m)
    {
        var values = m.Evd().EigenValues;
        RealEigenvalues = values.Select(v => v.Real).ToArray();
        ImagEigenvalues = values.Select(v => v.Imaginary).ToArray();
    }
}
