/*
 * Defines the element kinds that a path list is built from, read in order by PathHelper.WalkPath.
 * A start element sets the current point, line elements hold successive segment end points, cubic
 * elements hold (control, control, end) triples, and an end element marks the figure open or
 * closed. Each kind can copy itself point by point, report whether all its points are finite, and
 * transform its points in place by a matrix.
 */
namespace CadMath2D.Path;

public class StartPathElement : IPathElement
{
  public CadPoint P;

  public StartPathElement(CadPoint p)
  {
    P = p;
  }
  public IPathElement Copy()
  {
    return new StartPathElement(P.Copy());
  }
  public bool IsValid()
  {
    return P.IsFinite();
  }

  public void Transform(TransformMatrix m)
  {
    P.Set(m * P);
  }
}

public class LinePathElement : IPathElement
{
  /// <summary>
  /// Each point is the end of a line drawn from the previous one; the first starts at the path's
  /// current point.
  /// </summary>
  public List<CadPoint> Points {
    get { return mPoints; }
  }
  private List<CadPoint> mPoints = new List<CadPoint>();

  public void AddLine(CadPoint p)
  {
    mPoints.Add(p);
  }

  public void AddPoints(IReadOnlyList<CadPoint> points)
  {
    mPoints.AddRange(points);
  }

  public void Clear()
  {
    mPoints.Clear();
  }

  public IPathElement Copy()
  {
    var ret = new LinePathElement();
    foreach (var p in Points)
      ret.AddLine(p.Copy());
    return ret;
  }

  public bool IsValid()
  {
    // An element with no points counts as invalid, as does any non-finite point.
    if (Points.Count == 0)
      return false;
    foreach (var p in Points) {
      if (!p.IsFinite())
        return false;
    }
    return true;
  }

  public void Transform(TransformMatrix m)
  {
    foreach (var p in Points)
      p.Set(m * p);
  }
}

public class EndPathElement : IPathElement
{
  public bool IsClosed;

  public EndPathElement(bool isClosed)
  {
    IsClosed = isClosed;
  }
  public IPathElement Copy()
  {
    return new EndPathElement(IsClosed);
  }
  public bool IsValid()
  {
    return true;
  }
  /// <summary>
  /// Holds no points, so a transform has nothing to change.
  /// </summary>
  public void Transform(TransformMatrix m)
  {
  }
}

public class BezierPathElement : IPathElement
{
  public List<CadPoint> Points {
    get { return mPoints; }
  }
  private List<CadPoint> mPoints = new List<CadPoint>();
  /// <summary>
  /// Points are stored flat, three per curve: two control points, then the end point; WalkPath
  /// reads them in steps of three.
  /// </summary>
  public void AddCurve(CadPoint p1, CadPoint p2, CadPoint p3)
  {
    mPoints.Add(p1);
    mPoints.Add(p2);
    mPoints.Add(p3);
  }

  public void Clear()
  {
    mPoints.Clear();
  }

  public IPathElement Copy()
  {
    var ret = new BezierPathElement();
    foreach (var p in Points)
      ret.mPoints.Add(p.Copy());
    return ret;
  }

  public bool IsValid()
  {
    if (Points.Count == 0)
      return false;
    foreach (var p in Points) {
      if (!p.IsFinite())
        return false;
    }
    return true;
  }

  public void Transform(TransformMatrix m)
  {
    foreach (var p in Points)
      p.Set(m * p);
  }
}
