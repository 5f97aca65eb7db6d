namespace CadMath2D.Path;

/// <summary>
/// An element of a path: its start, lines, Bézier curves or end.
/// </summary>
public interface IPathElement
{
  IPathElement Copy();
  bool IsValid();
  void Transform(TransformMatrix m);
}
