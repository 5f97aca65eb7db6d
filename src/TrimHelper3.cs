/*
 * Computes new geometry for a line, an open polyline or an oval arc so that it ends at an
 * intersection chosen relative to a picked hit point; a caller-supplied function reports the
 * intersection points. Each method places the hit and the crossings on one ordering along the
 * shape: a projection, a segment index plus parameter, or an angle from the arc start. It then
 * picks a neighbouring crossing and returns the new shape together with which end moved (for the
 * polyline, that end's point index). It returns null when nothing crosses.
 */
namespace CadMath2D;

public static class TrimHelper3
{
  /// <summary>
  /// Vertex marks the ±360 sentinels in ExtendArc, Cross an intersection, and Hit the picked point.
  /// </summary>
  enum VertexFlag
  {
    Vertex,
    Cross,
    Hit,
  }

  public static Tuple<Parameters.LineParameter, int>? ExtendLine(Parameters.LineParameter src,
      CadPoint hit, Func<CadPoint, CadPoint, IReadOnlyList<CadPoint>> func)
  {
    var cps = func(src.P0, src.P1);
    if (cps.Count == 0)
      return null;
    var index = PolylineHelper.GetNearIndex(cps, hit);
    if (index < 0)
      return null;
    var sp = cps[index];
    var dir = hit - sp;
    // Projections of both ends onto the direction from crossing sp toward hit decide which end sp
    // replaces. Example: P0 (0,0), P1 (5,0), crossing (8,0), hit (4,0) give dir (-4,0), dis0 32
    // and dis1 12, so the result is (0,0)-(8,0), and 1 reports that P1 moved.
    var dis0 = CadPoint.Dot(src.P0 - sp, dir);
    var dis1 = CadPoint.Dot(src.P1 - sp, dir);
    if (!CadMath.FloatLT(dis0, dis1))
      return new Tuple<Parameters.LineParameter, int>(new Parameters.LineParameter(src.P0, sp), 1);
    return new Tuple<Parameters.LineParameter, int>(new Parameters.LineParameter(sp, src.P1), 0);
  }
  public static Tuple<Parameters.PolylineParameter, int>? ExtendPolyline(
      Parameters.PolylineParameter src, CadPoint hit,
      Func<CadPoint, CadPoint, IReadOnlyList<CadPoint>> func)
  {
    if (src.IsClosed)
      return null;

    var points = src.Points.ToList();
    PolylineHelper.Degenerate(points, false, false);
    if (points.Count < 2)
      return null;
    // The hit is located as segment index sindex plus parameter dis along that segment.
    var npoint = PolylineHelper.GetNearPointOnSegment(points, false, hit);
    if (npoint == null)
      return null;
    var sindex = npoint.Index;
    var sp = npoint.P;
    var dis = CadPointHelper.GetPointParameter(points[sindex], points[(sindex + 1) % points.Count],
        sp);

    var cps = new List<(int, double, VertexFlag)>();
    PolylineHelper.EnumPoints(points, false, (p0, p1, index) =>
    {
      foreach (var cp in func(p0, p1)) {
        var f = CadPointHelper.GetPointParameter(p0, p1, cp);
        // A crossing counts within [0,1) of its segment. The first segment also accepts parameters
        // below 0 and the last above 1, so crossings past either open end can extend the polyline.
        if ((index == 0 && CadMath.FloatLT(f, 1))
            || (index == points.Count - 2 && CadMath.FloatGE(f, 0))
            || (CadMath.FloatGE(f, 0) && CadMath.FloatLT(f, 1)))
          cps.Add((index, f, VertexFlag.Cross));
      }
      return true;
    });
    if (cps.Count == 0)
      return null;

    cps.Add((sindex, dis, VertexFlag.Hit));
    // Segment index plus parameter orders every entry along the polyline: a hit at 0.5 on segment
    // 1 sorts at 1.5, and a crossing on segment 0 at -0.2 sorts before the start.
    cps.Sort((a, b) =>
    {
      return (a.Item1 + a.Item2).CompareTo(b.Item1 + b.Item2);
    });

    var hitIndex = cps.FindIndex(x => x.Item3 == VertexFlag.Hit);
    var distPrev = double.MaxValue;
    var distNext = double.MaxValue;
    // Distances to the neighbouring crossings are measured along the polyline: the hit's offset
    // within its segment, plus whole segments, minus the part of the crossing's segment before it.
    // A side with no neighbour stays at MaxValue.
    if (hitIndex > 0) {
      distPrev = (sp - points[sindex]).Hypot();
      var prev = cps[hitIndex - 1];
      for (var i = prev.Item1; i < sindex; i++)
        distPrev += (points[i] - points[i + 1]).Hypot();
      distPrev -= prev.Item2 * (points[prev.Item1 + 1] - points[prev.Item1]).Hypot();
    }
    if (hitIndex < cps.Count - 1) {
      distNext = (sp - points[sindex + 1]).Hypot();
      var next = cps[hitIndex + 1];
      for (var i = sindex + 1; i < next.Item1 + 1; i++)
        distNext += (points[i] - points[i + 1]).Hypot();
      distNext -= (1 - next.Item2) * (points[next.Item1 + 1] - points[next.Item1]).Hypot();
    }

    var ret = new Parameters.PolylineParameter();
    int resultIndex;
    // The nearer crossing wins, and ties go to the previous one. A next crossing ends the polyline
    // there and reports its last index; a previous one starts it there and reports index 0.
    if (distNext < distPrev) {
      var item1 = cps[hitIndex + 1];
      for (var i = 0; i <= item1.Item1; i++)
        ret.Points.Add(points[i].Copy());

      ret.Points.Add(LineHelper.GetLinePointByParameter(points[item1.Item1],
          points[item1.Item1 + 1], item1.Item2));
      resultIndex = ret.Points.Count - 1;
    } else {
      var item0 = cps[hitIndex - 1];
      ret.Points.Add(LineHelper.GetLinePointByParameter(points[item0.Item1],
          points[item0.Item1 + 1], item0.Item2));
      for (var i = item0.Item1 + 1; i < points.Count; i++)
        ret.Points.Add(points[i].Copy());
      resultIndex = 0;
    }
    PolylineHelper.Degenerate(ret.Points, false, false);
    return new Tuple<Parameters.PolylineParameter, int>(ret, resultIndex);
  }

  public static Tuple<Parameters.OvalArcParameter, int>? ExtendArc(Parameters.OvalArcParameter src,
      CadPoint hit, Func<Parameters.OvalArcParameter, IReadOnlyList<CadPoint>> func)
  {
    var crosses = func(src);
    if (crosses.Count == 0)
      return null;

    var arc = src.Copy();
    // Normalize reports whether the copy was reversed; angles are worked in the normalized form
    // and converted back at the end.
    var reversed = arc.Normalize();
    var angles = new List<(double, VertexFlag)>();
    foreach (var p in crosses) {
      // Each crossing is moved into the arc's own frame (centred, unrotated, rescaled by Flatness)
      // and measured as an angle from StartAngle.
      var temp = p.Copy();
      var theta = CadMath.DegToRad(arc.Angle);
      temp.Offset(-arc.P0);
      temp.Rotate(-theta);
      temp.Magnify(arc.Flatness, 1.0);
      var cr = CadMath.NormalizeAngle360(CadMath.RadToDeg(temp.GetAngle()) - arc.StartAngle);
      angles.Add((cr, VertexFlag.Cross));
    }

    var temp1 = hit.Copy();
    {
      var theta = CadMath.DegToRad(arc.Angle);
      temp1.Offset(-arc.P0);
      temp1.Rotate(-theta);
      temp1.Magnify(arc.Flatness, 1.0);
    }
    var hitAngle = CadMath.NormalizeAngle360(CadMath.RadToDeg(temp1.GetAngle()) - arc.StartAngle);
    angles.Add((hitAngle, VertexFlag.Hit));
    angles.Sort((a, b) =>
    {
      return Math.Sign(a.Item1 - b.Item1);
    });
    // A crossing past the swept range also gets a copy 360 degrees lower at the front, so it can
    // serve as the crossing before the start.
    if (angles[angles.Count - 1].Item1 > arc.SweepAngle)
      angles.Insert(0, (angles[angles.Count - 1].Item1 - 360, VertexFlag.Cross));

    // The sentinels guarantee an entry on both sides of the hit.
    angles.Insert(0, (-360, VertexFlag.Vertex));
    angles.Add((360, VertexFlag.Vertex));
    var hitIndex = angles.FindIndex(it => it.Item2 == VertexFlag.Hit);
    if (hitIndex < 0)
      return null;

    var prevDif = hitAngle - angles[hitIndex - 1].Item1;
    int ret;
    // Example: start 0, sweep 90, crossing at 120, hit at 80. Since 120 > 90, -240 is added,
    // giving [-360, -240, 80 hit, 120, 360]. The next gap of 40 beats the previous gap of 320, so
    // the sweep becomes 120 and 1 reports that the end moved.
    if (angles[hitIndex + 1].Item2 != VertexFlag.Vertex && angles[hitIndex + 1].Item1 - hitAngle < prevDif) {
      arc.SweepAngle = CadMath.NormalizeAngle360(angles[hitIndex + 1].Item1);
      ret = 1;
    } else {
      arc.StartAngle = CadMath.NormalizeAngle360(arc.StartAngle + angles[hitIndex - 1].Item1);
      arc.SweepAngle = CadMath.NormalizeAngle360(arc.SweepAngle - angles[hitIndex - 1].Item1);
      ret = 0;
    }
    // Undoing the normalization swaps start and end, so the reported end is swapped too.
    if (reversed) {
      arc.StartAngle = CadMath.NormalizeAngle360(arc.StartAngle + arc.SweepAngle);
      arc.SweepAngle = -arc.SweepAngle;
      ret = ret == 0 ? 1 : 0;
    }
    return new Tuple<Parameters.OvalArcParameter, int>(arc, ret);
  }
}
