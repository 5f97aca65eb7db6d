namespace CadMath2D;

public static class TrimHelper3
{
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
    cps.Sort((a, b) =>
    {
      return (a.Item1 + da(a.Item2)).CompareTo(b.Item1 + da(b.Item2));
    });

    var hitIndex = cps.FindIndex(x => x.Item3 == VertexFlag.Hit);
    var diss = double.MaxValue;
    var disp = double.MaxValue;
    if (hitIndex > 0) {
      diss = (sp - points[sindex]).Hypot();
      var prev = cps[hitIndex - 1];
      for (var i = prev.Item1; i < sindex; i++)
        diss += (points[i] - points[i + 1]).Hypot();
      diss -= prev.Item2 * (points[prev.Item1 + 1] - points[prev.Item1]).Hypot();
    }
    if (hitIndex < cps.Count - 1) {
      disp = (sp - points[sindex + 1]).Hypot();
      var next = cps[hitIndex + 1];
      for (var i = sindex + 1; i < next.Item1 + 1; i++)
        disp += (points[i] - points[i + 1]).Hypot();
      disp -= (1 - next.Item2) * (points[next.Item1 + 1] - points[next.Item1]).Hypot();
    }

    var ret = new Parameters.PolylineParameter();
    int resultIndex;
    if (disp < diss) {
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

    var n = src.Copy();
    var f = n.Normalize();
    var angles = new List<(double, VertexFlag)>();
    foreach (var p in crosses) {
      var temp = p.Copy();
      var theta = CadMath.DegToRad(n.Angle);
      temp.Offset(-n.P0);
      temp.Rotate(-theta);
      temp.Magnify(1.0 * n.Flatness, 1.0);
      var cr = CadMath.NormalizeAngle360(CadMath.RadToDeg(temp.GetAngle()) - n.StartAngle);
      angles.Add((cr, VertexFlag.Cross));
    }

    var temp1 = hit.Copy();
    {
      var theta = CadMath.DegToRad(n.Angle);
      temp1.Offset(-n.P0);
      temp1.Rotate(-theta);
      temp1.Magnify(1.0 * n.Flatness, 1.0);
    }
    var an = CadMath.NormalizeAngle360(CadMath.RadToDeg(temp1.GetAngle()) - n.StartAngle);
    angles.Add((an, VertexFlag.Hit));
    angles.Sort((a, b) =>
    {
      return Math.Sign(a.Item1 - b.Item1);
    });
    if (angles[angles.Count - 1].Item1 > n.SweepAngle)
      angles.Insert(0, (angles[angles.Count - 1].Item1 - 360, VertexFlag.Cross));

    angles.Insert(0, (-360, VertexFlag.Vertex));
    angles.Add((360, VertexFlag.Vertex));
    var hitIndex = angles.FindIndex(it => it.Item2 == VertexFlag.Hit);
    if (hitIndex < 0)
      return null;

    var prevDif = an - angles[hitIndex - 1].Item1;
    int ret;
    if (angles[hitIndex + 1].Item2 != VertexFlag.Vertex && angles[hitIndex + 1].Item1 - an < prevDif) {
      n.SweepAngle = CadMath.NormalizeAngle360(angles[hitIndex + 1].Item1);
      ret = 1;
    } else {
      n.StartAngle = CadMath.NormalizeAngle360(n.StartAngle + angles[hitIndex - 1].Item1);
      n.SweepAngle = CadMath.NormalizeAngle360(n.SweepAngle - angles[hitIndex - 1].Item1);
      ret = 0;
    }
    if (f) {
      n.StartAngle = CadMath.NormalizeAngle360(n.StartAngle + n.SweepAngle);
      n.SweepAngle = -n.SweepAngle;
      ret = ret == 0 ? 1 : 0;
    }
    return new Tuple<Parameters.OvalArcParameter, int>(n, ret);
  }

  internal static double da(double t)
  {
    return t;
  }
}
