/*
 * Utilities over path element lists and over loose open shapes. WalkPath is the shared traversal:
 * it tracks the figure's start point and current point, passes each segment to a callback, and
 * stops as soon as a callback returns false. PathConverter and the IPathWalker overload build on
 * it, and GetNearPoint searches the cubic form that PathConverter produces from it.
 * GetConnectedElementsList groups open shapes whose end points meet within an epsilon into chains,
 * setting an element's Reverse flag when the chain must run through it backward.
 */
using CadMath2D.Curves;

namespace CadMath2D.Path;

public static class PathHelper
{
  /// <summary>
  /// An open shape known by its two end points; Reverse means the chain runs through it from End to
  /// Start, and ElementStart and ElementEnd give the ends in chain order.
  /// </summary>
  public class OpenShapeElement
  {
    public CadPoint Start;

    public CadPoint End;

    public object Element;

    public bool Reverse;

    public OpenShapeElement(CadPoint start, CadPoint end, object element)
    {
      Start = start;
      End = end;
      Element = element;
      Reverse = false;
    }

    public CadPoint ElementStart {
      get { return Reverse ? End : Start; }
    }

    public CadPoint ElementEnd {
      get { return Reverse ? Start : End; }
    }
  }

  public static List<IPathElement> CreateCopy(IReadOnlyList<IPathElement> src)
  {
    var ret = new List<IPathElement>();
    foreach (var item in src)
      ret.Add(item.Copy());
    return ret;
  }

  /// <summary>
  /// Converts the path to cubic lists and asks each list for its nearest segment point, keeping the
  /// closest by Euclidean distance. It returns that point with the control list it lies on, or null
  /// with an empty list when no list yields a point.
  /// </summary>
  public static Tuple<BezierHelper.Bezier3SegmentPoint?, List<CadPoint>> GetNearPoint(
      IReadOnlyList<IPathElement> path, CadPoint p)
  {
    var dis = double.MaxValue;
    BezierHelper.Bezier3SegmentPoint? ret = null;
    List<CadPoint>? cps = new List<CadPoint>();
    var list = PathConverter.PathToBezierList(path);
    foreach (var pt in list) {
      var np = BezierHelper.GetNearBezier3PointOnSegment(pt, p);

      if (np == null)
        continue;
      var temp = (np.P - p).Hypot();
      if (temp < dis) {
        dis = temp;
        ret = np;
        cps = pt;
      }
    }
    return Tuple.Create(ret, cps);
  }

  public static bool WalkPath(this IReadOnlyList<IPathElement> path, Func<CadPoint, bool>? startAction,
      Func<CadPoint, CadPoint, bool> lineAction,
      Func<CadPoint, CadPoint, CadPoint, CadPoint, bool> bezierAction,
      Func<CadPoint, CadPoint, bool, bool>? endAction = null)
  {
    // Segments met before any start element are drawn from this default point.
    var start = new CadPoint();
    var current = new CadPoint();

    foreach (var pathItem in path) {
      var startPathItem = pathItem as StartPathElement;
      if (startPathItem != null) {
        current = startPathItem.P;
        start = current;
        if (startAction != null) {
          if (!startAction(current))
            return false;
        }
        continue;
      }
      var linePathItem = pathItem as LinePathElement;
      if (linePathItem != null) {
        foreach (var next in linePathItem.Points) {
          if (!lineAction(current, next))
            return false;
          current = next;
        }
        continue;
      }
      var bezierPathItem = pathItem as BezierPathElement;
      if (bezierPathItem != null) {
        // Elements with fewer than three points are skipped; otherwise points are read as
        // (control, control, end) triples, and each end becomes the new current point.
        if (bezierPathItem.Points.Count <= 0)
          continue;
        var count = bezierPathItem.Points.Count;
        if (count <= 2)
          continue;
        for (var index = 0; index < count; index += 3) {
          var next = bezierPathItem.Points[index + 2];
          if (!bezierAction(current, bezierPathItem.Points[index],
                bezierPathItem.Points[index + 1],
                bezierPathItem.Points[index + 2]))
            return false;
          current = next;
        }
        continue;
      }
      var endPathItem = pathItem as EndPathElement;
      if (endPathItem != null) {
        if (endAction == null)
          continue;
        // The callback gets the current point and the figure's start, so a closed figure can add
        // its closing segment; the current point is not reset here.
        if (!endAction(current, start, endPathItem.IsClosed))
          return false;
      }
    }
    return true;
  }

  public interface IPathWalker
  {
    bool OnInitialize();
    bool OnStart(CadPoint p);
    bool OnLine(CadPoint current, CadPoint next);
    bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3);
    bool OnEnd(CadPoint current, CadPoint start, bool IsClosed);
  }

  public static bool WalkPath(IReadOnlyList<IPathElement> path, IPathWalker listener)
  {
    // OnInitialize runs once before any element; returning false aborts the walk without visiting
    // the path.
    if (!listener.OnInitialize())
      return false;
    return WalkPath(path,
        p => { return listener.OnStart(p); },
        (p0, p1) => { return listener.OnLine(p0, p1); },
        (p0, p1, p2, p3) => { return listener.OnBezier(p0, p1, p2, p3); },
        (p0, p1, isClose) => { return listener.OnEnd(p0, p1, isClose); }
    );
  }

  public static List<List<OpenShapeElement>> GetConnectedElementsList(
      IReadOnlyList<OpenShapeElement> elements, double epsilon)
  {
    var ret = new List<List<OpenShapeElement>>();
    // The list is copied so slots can be set to null as they are used, but the elements are
    // shared, so Reverse flags set below change the caller's objects.
    var temp = elements.ToList();
    // Elements whose own ends meet become one-element groups first and are removed from further
    // chaining.
    GetSelfConnectedElementsList(ret, temp, epsilon);
    for (var start = 0; start < temp.Count; start++) {
      var ope = temp[start];
      if (ope == null)
        continue;
      temp[start] = null;
      var startPoint = ope.Start;
      var endPoint = ope.End;
      var list = new List<OpenShapeElement>() { ope };
      bool stay;
      do {
        stay = false;
        // Scanning from start + 1 is enough: every earlier slot is already null, taken either as a
        // seed or into a chain.
        for (var i = start + 1; i < temp.Count; i++) {
          ope = temp[i];
          if (ope == null)
            continue;

          // Four tests run in order: append by start, prepend by end, append reversed, prepend
          // reversed, and the scan restarts after any match. Example: A (0,0)-(1,0), B
          // (1,1)-(1,0), C (1,1)-(0,0). A is the seed; B matches end to end and is appended
          // reversed, so the end becomes (1,1). C's start matches and it is appended, so the end
          // becomes (0,0), the chain start, and the result is [A, B reversed, C].
          if (CadPoint.PointEQ(endPoint, ope.Start, epsilon)) {
            temp[i] = null;
            endPoint = ope.End;
            list.Add(ope);
            stay = true;
            break;
          }
          if (CadPoint.PointEQ(startPoint, ope.End, epsilon)) {
            temp[i] = null;
            startPoint = ope.Start;
            list.Insert(0, ope);
            stay = true;
            break;
          }
          if (CadPoint.PointEQ(endPoint, ope.End, epsilon)) {
            temp[i] = null;
            ope.Reverse = true;
            endPoint = ope.Start;
            list.Add(ope);
            stay = true;
            break;
          }
          if (CadPoint.PointEQ(startPoint, ope.Start, epsilon)) {
            temp[i] = null;
            ope.Reverse = true;
            startPoint = ope.End;
            list.Insert(0, ope);
            stay = true;
            break;
          }
        }
      }
      while (stay && !CadPoint.PointEQ(startPoint, endPoint, epsilon));
      ret.Add(list);
    }

    return ret;
  }


  private static void GetSelfConnectedElementsList(List<List<OpenShapeElement>> ret,
      List<OpenShapeElement> srcList, double epsilon)
  {
    for (var i = 0; i < srcList.Count; i++) {
      var check = srcList[i];
      if (check == null)
        continue;
      if (CadPoint.PointEQ(check.Start, check.End, epsilon)) {
        ret.Add(new List<OpenShapeElement>() { check });
        srcList[i] = null;
      }
    }
  }
}
