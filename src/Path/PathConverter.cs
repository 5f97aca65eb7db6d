/*
 * Converts between path element lists and two flat point forms by passing callbacks to
 * PathHelper.WalkPath. The first form is polylines, where cubic curves are sampled into points.
 * The second is cubic control lists laid out as a start point followed by (control, control, end)
 * triples, which BezierListToPath turns back into path elements. Each walk keeps one open point
 * list: the first segment after a start creates it, and the end callback hands it to the result. A
 * figure therefore reaches the output only once an end element finishes it.
 */
namespace CadMath2D.Path;

public static class PathConverter
{
  public static List<List<CadPoint>> PathToPolylineList(IReadOnlyList<IPathElement> path,
      int div)
  {
    var curves = new List<List<CadPoint>>();
    List<CadPoint>? pts = null;
    PathHelper.WalkPath(path,
        p => { return true; },
        (p0, p1) =>
        {
          // Created on the first segment, so a start element with no segments after it yields no
          // polyline, and the end callback skips it.
          if (pts == null)
            pts = new List<CadPoint>() { p0.Copy() };

          pts.Add(p1.Copy());
          return true;
        }, (p0, p1, p2, p3) =>
        {
          if (pts == null)
            pts = new List<CadPoint>() { p0.Copy() };
          // A curve whose two control points both give zero cross product with the chord p0→p3 is
          // emitted as its end point alone instead of div samples.
          var temp = p3 - p0;
          if (CadMath.FloatEQ(CadPoint.Cross(p1 - p0, temp), 0) &&
              CadMath.FloatEQ(CadPoint.Cross(p2 - p3, temp), 0)) {
            pts.Add(p3.Copy());
            return true;
          }

          var plist = Curves.Beziers.CreateBezier3(p0, p1, p2, p3, div, true);
          // Index 0 of the sampled curve is skipped because it repeats the current point already
          // in the list.
          for (int i = 1; i < plist.Count; i++)
            pts.Add(plist[i]);

          return true;
        }, (p0, p1, isClosed) =>
        {
          if (pts == null)
            return true;

          if (pts.Count > 0) {
            // Here p1 is the figure's start point, so a closed figure gets it appended again to
            // close the ring.
            if (isClosed)
              pts.Add(p1.Copy());
            curves.Add(pts);
          }
          pts = null;
          return true;
        });

    return curves;
  }

  public static List<List<CadPoint>> PathToBezierList(IReadOnlyList<IPathElement> path)
  {
    var curves = new List<List<CadPoint>>();
    List<CadPoint>? pts = null;
    PathHelper.WalkPath(path,
        p => true,
        (p0, p1) =>
        {
          if (pts == null)
            pts = new List<CadPoint>() { p0.Copy() };
          // A line becomes a cubic with controls at its own two ends: (0,0)→(1,0) gives
          // (0,0),(0,0),(1,0),(1,0).
          pts.Add(p0.Copy());
          pts.Add(p1.Copy());
          pts.Add(p1.Copy());
          return true;
        }, (p0, p1, p2, p3) =>
        {
          if (pts == null)
            pts = new List<CadPoint>() { p0.Copy() };
          pts.Add(p1.Copy());
          pts.Add(p2.Copy());
          pts.Add(p3.Copy());
          return true;
        }, (p0, p1, isClosed) =>
        {
          if (pts == null)
            return true;
          if (pts.Count > 0) {
            if (isClosed) {
              // Closing adds the same kind of straight cubic from the current point back to the
              // start, so the list's first and last points coincide.
              pts.Add(p0.Copy());
              pts.Add(p1.Copy());
              pts.Add(p1.Copy());
            }
            curves.Add(pts);
          }
          pts = null;
          return true;
        });
    return curves;
  }

  public static List<IPathElement> BezierListToPath(
      IReadOnlyList<IReadOnlyList<CadPoint>> srcBezierList)
  {
    return PathMaker.CreatePathList(m =>
    {
      foreach (var cp in srcBezierList) {
        // Fewer than four points cannot hold a start plus one triple, so such lists are dropped.
        if (cp.Count <= 3)
          continue;

        m.BeginPath(cp[0]);
        Curves.Beziers.EnumBezier3Points(cp, (p0, p1, p2, p3, index) =>
        {
          if (Curves.BezierHelper.IsBezierStraightLine(p0, p1, p2, p3))
            m.AddLine(p3);
          else
            m.AddBezier(p1, p2, p3);
          return true;
        });

        // Equal first and last points close only lists with more than one segment; a single cubic
        // whose ends meet stays open.
        var isClose = CadPoint.PointEQ(cp[0], cp.Last()) && cp.Count > 4;
        m.EndPath(isClose);
      }
    });
  }

  public static List<CadPoint> PathToSinglePolygon(IReadOnlyList<IPathElement> pathElementList,
      int div, CancellationToken? cancelToken = default, Action<string>? processMessageAction = null)
  {
    // Curves are flattened with div first, then merged; the cancellation token and message
    // callback go straight to PolygonsToSinglePolygon.
    return PolylineHelper.PolygonsToSinglePolygon(PathToPolylineList(pathElementList, div),
        cancelToken, processMessageAction);
  }
}
