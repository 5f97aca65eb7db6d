/*
 * Geometry routines for circles, ellipses and arcs in a 2D CAD model: point tests, nearest points,
 * arc splitting and merging, polyline sampling, circles built from points, and circles or lines
 * tangent to given lines, circles and points. An ellipse is given by a center, a radius along its
 * own X axis, a flatness that scales its Y axis, and a rotation in degrees. TranslatePoint maps
 * points into a frame where such an ellipse becomes an axis-aligned circle of that radius, and
 * many methods solve there and map the result back. The tangent-circle overloads first move and
 * rotate the inputs so that a line or the line between centers lies on the X axis. They then solve
 * quadratics or higher polynomials through Solvers.QuadEq or Solvers.SolveEq and turn the centers
 * back. Arc angles are in degrees, while GetAngle results and Rotate arguments are in radians.
 */
namespace CadMath2D;

using CadMath2D.Parameters;

public static class CircleHelper {
  /// <summary>
  /// With back false, p moves into the ellipse's local frame: subtract the center, undo the
  /// rotation, then divide Y by flatness so the ellipse becomes a circle of its radius. With back
  /// true, the inverse steps run in reverse order. Example: center (10, 0), flatness 0.5, angle 0
  /// and p (12, 1) give (2, 2), at distance 2.83. The forward direction divides by flatness, so it
  /// needs a nonzero flatness. Both branches change p.Copy() and never p itself.
  /// </summary>
  public static CadPoint TranslatePoint(CadPoint center, double flatness, double angleDeg, CadPoint p, bool back) {
    if (back) {
      var q = p.Copy();
      q.Y *= flatness;
      q.Rotate(CadMath.DegToRad(angleDeg));
      q.Offset(center);
      return q;
    } else {
      var q = p.Copy();
      q.Offset(-center);
      q.Rotate(-CadMath.DegToRad(angleDeg));
      q.Y /= flatness;
      return q;
    }
  }
  /// <summary>
  /// Plain-circle test: true when p lies inside or on the circle, within the tolerance of
  /// CadMath.FloatLE.
  /// </summary>
  public static bool IsPointContained(CadPoint center, double radius, CadPoint p) {
    return CadMath.FloatLE((center - p).Hypot(), radius);
  }
  /// <summary>
  /// The point is mapped into the circle frame of TranslatePoint, where the ellipse has the given
  /// radius, and the distance is compared there.
  /// </summary>
  public static bool IsPointContained(CadPoint center, double radius, double flatness, double angleDeg, CadPoint p) {
    return CadMath.FloatLE(TranslatePoint(center, flatness, angleDeg, p, false).Hypot(), radius);
  }
  /// <summary>
  /// Uses the same circle frame, so the FloatEQ tolerance applies to the local distance, not to the
  /// world distance.
  /// </summary>
  public static bool IsPointOnCircle(CadPoint center, double radius, double flatness, double angleDeg, CadPoint p) {
    return CadMath.FloatEQ(TranslatePoint(center, flatness, angleDeg, p, false).Hypot(), radius);
  }
  /// <summary>
  /// Both tests are needed: the angle test alone would accept any point on the rays that pass
  /// through the arc's span.
  /// </summary>
  public static bool IsPointOnArc(CadPoint center, double radius, double flatness, double angleDeg, double startDeg, double sweepDeg, CadPoint p) {
    if (!IsPointOnCircle(center, radius, flatness, angleDeg, p)) return false;
    return IsPointContainedInArcAngle(center, flatness, angleDeg, startDeg, sweepDeg, p);
  }
  public static bool IsPointContainedInArcAngle(CadPoint center, double flatness, double angleDeg, double startDeg, double sweepDeg, CadPoint p) {
    var q = p - center;
    var a = CadMath.DegToRad(angleDeg);
    q.Rotate(-a);
    // For a positive flatness, multiplying X by flatness gives the same direction as dividing Y by
    // it. The angle therefore matches the one TranslatePoint would give, without a division, and
    // GetAngle360 returns it in degrees for IsAngleContainedInArc.
    q.X *= flatness;
    var qa = q.GetAngle360();
    return CadMath.IsAngleContainedInArc(startDeg, sweepDeg, qa);
  }
  /// <summary>移動量を最小限にする円を求める</summary>
  public static int GetNearCircle(IReadOnlyList<CircleParameter> circles, CadPoint p) {
    // The distance to each circle's outline is |radius − distance from its center|, which is how
    // far p must move to lie on it. The strict comparison keeps the first index on ties, and an
    // empty list returns -1.
    var d = double.MaxValue;
    var k = -1;
    for (int i = 0; i < circles.Count; i++) {
      if (d > System.Math.Abs(circles[i].Radius - (circles[i].P0 - p).Hypot())) {
        d = System.Math.Abs(circles[i].Radius - (circles[i].P0 - p).Hypot());
        k = i;
      }
    }
    return k;
  }
  public static OvalArcParameter[] SplitArc(CadPoint p0, double radius, double flatness, double angleDeg, double startAngle, double sweepAngle, CadPoint p) {
    // p is mapped into the circle frame so its angle can be compared with startAngle and
    // sweepAngle. If that angle is outside the arc, both slots stay null. A piece whose sweep is
    // about zero, because p sits on the start or end, also stays null, so the caller must check
    // each slot.
    var arcs = new OvalArcParameter[2];
    var a = TranslatePoint(p0, flatness, angleDeg, p, false).GetAngle360();
    if (CadMath.IsAngleContainedInArc(startAngle, sweepAngle, a) == false) return arcs;
    // Positive sweep example: start 30, sweep 120 and p at 90 give sweep1 60, then a second piece
    // starting at 90 with sweep 60.
    if (sweepAngle >= 0) {
      var sweep1 = CadMath.NormalizeAngle360(a - startAngle);
      var sweep2 = CadMath.NormalizeAngle360(sweepAngle - sweep1);
      var start2 = CadMath.NormalizeAngle360(startAngle + sweep1);
      if (CadMath.FloatEQ(sweep1, 0) == false) arcs[0] = new OvalArcParameter(p0, radius, flatness, angleDeg, startAngle, sweep1);
      if (CadMath.FloatEQ(sweep2, 0) == false) arcs[1] = new OvalArcParameter(p0, radius, flatness, angleDeg, start2, sweep2);
    } else {
      // A negative sweep keeps both pieces negative. Example: start 90, sweep -120 and p at 30
      // give sweep1 -60, sweep2 -(-60 + 120) = -60 and start2 30.
      var sweep1 = -CadMath.NormalizeAngle360(startAngle - a);
      var sweep2 = -CadMath.NormalizeAngle360(sweep1 - sweepAngle);
      var start2 = CadMath.NormalizeAngle360(startAngle + sweep1);
      if (CadMath.FloatEQ(sweep1, 0) == false) arcs[0] = new OvalArcParameter(p0, radius, flatness, angleDeg, startAngle, sweep1);
      if (CadMath.FloatEQ(sweep2, 0) == false) arcs[1] = new OvalArcParameter(p0, radius, flatness, angleDeg, start2, sweep2);
    }
    return arcs;
  }
  public static ArcParameter[] SplitArc(CadPoint p0, double radius, double startAngle, double sweepAngle, CadPoint p) {
    var arcs = new ArcParameter[2];
    // Reuses the ellipse version with flatness 1 and rotation 0, then copies each non-null piece
    // into an ArcParameter; null slots stay null.
    var ovalArcs = SplitArc(p0, radius, 1, 0, startAngle, sweepAngle, p);
    if (ovalArcs[0] != null) arcs[0] = new ArcParameter(ovalArcs[0].P0, ovalArcs[0].Radius, ovalArcs[0].StartAngle, ovalArcs[0].SweepAngle);
    if (ovalArcs[1] != null) arcs[1] = new ArcParameter(ovalArcs[1].P0, ovalArcs[1].Radius, ovalArcs[1].StartAngle, ovalArcs[1].SweepAngle);
    return arcs;
  }
  public static ArcParameter? CombineOverlapArcs(CadPoint p1, double r1, double start1, double sweep1, CadPoint p2, double r2, double start2, double sweep2, bool excludeEndPoints) {
    // Only arcs on the same circle, with equal center and radius within tolerance, can merge;
    // otherwise the result is null. A NaN sweep stands for a full circle here, so merging with one
    // gives a full circle.
    if (CadPoint.PointEQ(p1, p2) == false || CadMath.FloatEQ(r1, r2) == false) return null;
    if (double.IsNaN(sweep1) || double.IsNaN(sweep2)) return new ArcParameter(p1, r1, 0, double.NaN);
    // NormalizeArcAngle rewrites each start and sweep pair in place. Only the first arc's returned
    // flag is kept, so CreateCombinedArc gives the merged arc the first arc's direction.
    var reversed = CadMath.NormalizeArcAngle(ref start1, ref sweep1);
    CadMath.NormalizeArcAngle(ref start2, ref sweep2);
    var end1 = CadMath.NormalizeAngle360(start1 + sweep1);
    var end2 = CadMath.NormalizeAngle360(start2 + sweep2);
    // When endpoints count, arcs that only touch end to start merge here: start 0 sweep 90 and
    // start 90 sweep 45 give start 0 sweep 135. With excludeEndPoints true this step is skipped.
    // CombineArcs then rejects the same pair, because it ignores a start that falls exactly on the
    // other arc's end, so the result is null.
    if (excludeEndPoints == false) {
      if (CadMath.FloatEQ(end1, start2)) {
        var s = sweep1 + sweep2;
        // A combined sweep of 360 or more is returned as the full circle, start 0 with a NaN
        // sweep.
        if (CadMath.FloatGE(s, 360)) return CreateCombinedArc(p1, r1, 0, double.NaN, false);
        return CreateCombinedArc(p1, r1, start1, s, reversed);
      } else if (CadMath.FloatEQ(end2, start1)) {
        var s = sweep1 + sweep2;
        if (CadMath.FloatGE(s, 360)) return CreateCombinedArc(p1, r1, 0, double.NaN, false);
        return CreateCombinedArc(p1, r1, start2, s, reversed);
      }
    }
    // Each arc is tried as the base, because CombineArcs only detects the second arc starting or
    // ending inside the first.
    var t = CombineArcs(start1, sweep1, start2, sweep2);
    if (t.sweep != 0) return CreateCombinedArc(p1, r1, t.start, t.sweep, reversed);
    var t2 = CombineArcs(start2, sweep2, start1, sweep1);
    if (t2.sweep != 0) return CreateCombinedArc(p1, r1, t2.start, t2.sweep, reversed);
    return null;
  }
  public static int[] CombineOverlapArcs(List<ArcParameter> arcs, bool excludeEndPoints) {
    // Merges overlapping or touching arcs of the list in place, and absorbed entries are set to
    // null, so callers must expect null items afterwards. For each index the returned array holds
    // -1 if the arc was untouched, the absorbing index if it was merged away, or its own index if
    // the arc grew.
    var mergedWith = new int[arcs.Count];
    for(int i = 0; i < mergedWith.Length; i++) mergedWith[i] = -1;
    for (int i = 0; i < arcs.Count - 1; i++) {
      var a1 = arcs[i];
      if (a1 != null) {
        bool m;
        // The scan over later arcs repeats until nothing merges, because a widened a1 may now
        // overlap arcs it missed earlier. Example: arcs start 0 sweep 90, start 150 sweep 60, and
        // start 80 sweep 80. The second arc is skipped at first, the third widens a1 to sweep 160,
        // and the next pass picks up the second, ending at sweep 210.
        do {
          m = false;
          for (int j = i + 1; j < arcs.Count; j++) {
            var a2 = arcs[j];
            if (a2 != null) {
              var combine = CombineOverlapArcs(a1.P0, a1.Radius, a1.StartAngle, a1.SweepAngle, a2.P0, a2.Radius, a2.StartAngle, a2.SweepAngle, excludeEndPoints);
              if (combine != null) {
                a1 = combine;
                arcs[j] = null!;
                m = true;
                mergedWith[j] = i;
              }
            }
          }
        } while (m);
        // A reference comparison: a1 differs from the stored arc only if at least one merge
        // produced a new ArcParameter.
        if (arcs[i] != a1) {
          arcs[i] = a1;
          mergedWith[i] = i;
        }
      }
    }
    return mergedWith;
  }
  /// <summary>楕円の最近点とその距離を取得</summary>
  public static Tuple<CadPoint, double>? GetNearPointOnCircle(CadPoint p0, double radius, double flatness, double angleDeg, CadPoint p) {
    // Candidates are the feet of the normals from p, taken from GetCircleOrthogonalPoint. The
    // nearest one is returned with its distance, or null when there are no candidates.
    var ns = GetCircleOrthogonalPoint(p0, radius, flatness, angleDeg, p);
    double d = double.MaxValue;
    CadPoint? k = null;
    foreach (var n in ns) {
      var c = (n - p).Hypot();
      if (c < d) {
        d = c;
        k = n;
      }
    }
    if (k == null) return null;
    return new Tuple<CadPoint, double>(k, d);
  }
  /// <summary>円弧の最近点とその距離を取得</summary>
  public static Tuple<CadPoint, double>? GetNearPointOnArc(CadPoint p0, double radius, double flatness, double angleDeg, double startAngle, double sweepAngle, CadPoint p) {
    var ns = GetCircleOrthogonalPoint(p0, radius, flatness, angleDeg, p);
    // Feet whose circle-frame angle lies outside the arc are dropped. The arc's end points are not
    // added as candidates, so the result is null when no foot falls inside the span.
    ns.RemoveAll(it => {
      var t = TranslatePoint(p0, flatness, angleDeg, it, false).GetAngle360();
      return CadMath.IsAngleContainedInArc(startAngle, sweepAngle, t) == false;
    });
    double d = double.MaxValue;
    CadPoint? k = null;
    foreach (var n in ns) {
      var c = (n - p).Hypot();
      if (c < d) {
        d = c;
        k = n;
      }
    }
    if (k == null) return null;
    return new Tuple<CadPoint, double>(k, d);
  }
  /// <summary>移動量を最小限にする円弧を求める</summary>
  public static int GetNearArc(IReadOnlyList<ArcParameter> arcs, CadPoint p) {
    var d = double.MaxValue;
    int k = -1;
    for (int i = 0; i < arcs.Count; i++) {
      // Only arcs whose angular span contains the direction from the center to p qualify. Among
      // them the smallest |distance − radius| wins, with the first index kept on ties and -1 when
      // no arc qualifies.
      var a = (p - arcs[i].P0).GetAngle360();
      if (CadMath.IsAngleContainedInArc(arcs[i].StartAngle, arcs[i].SweepAngle, a)) {
        var c = System.Math.Abs((p - arcs[i].P0).Hypot() - arcs[i].Radius);
        if (c < d) {
          k = i;
          d = c;
        }
      }
    }
    return k;
  }
  /// <summary>許容誤差divError以内に収まる1/4円の分割数を求める</summary>
  public static int GetQuadrantDivision(double radius, double divError, int maxDiv) {
    // A divError of 0 returns maxDiv at once, and a maxDiv below 2 returns 1.
    if (divError == 0) return maxDiv;
    var div = 1;
    var q = double.MaxValue;
    // Finds the smallest count of chords per quarter circle whose sagitta, r(1 − cos(step/2)), is
    // within divError, starting at 2 and stopping at maxDiv. Example with radius 100 and divError
    // 1: 2 gives 7.6, 3 gives 3.4, 4 gives 1.92, 5 gives 1.23 and 6 gives 0.86, so 6 is returned.
    while (q > divError && div < maxDiv) {
      ++div;
      var stepRad = CadMath.HalfPI / div;
      q = radius * (1 - System.Math.Cos(stepRad * 0.5));
    }
    return div;
  }
  /// <summary>楕円円弧を折れ線に置き換えるポイントを求める</summary>
  public static List<CadPoint> CreateArcPoints(CadPoint p0, double radius, double flatness, double angleDeg, double startAngle, double sweepAngle, int div) {
    List<CadPoint> points = new List<CadPoint>();
    if (CadMath.FloatEQ(sweepAngle, 0)) return points;
    // div is the count of segments a full 360° would use, so step is in degrees.
    var step = 360.0 / div;
    double start, sweep;
    // A negative sweep is sampled forward from its end, and the list is reversed at the end so the
    // first point still lies at startAngle.
    if (sweepAngle >= 0) {
      start = startAngle;
      sweep = sweepAngle;
    } else {
      start = startAngle + sweepAngle;
      sweep = -sweepAngle;
    }
    double k = 0;
    // Half of the leftover beyond whole steps goes to each end, so the regular samples sit
    // centered in the span. Example: div 36 gives a step of 10. A sweep of 25 leaves 5, so t is
    // 2.5, and the samples fall at 0, 2.5, 12.5, 22.5 and then at the end, 25.
    var t = sweep % step * 0.5;
    if (CadMath.FloatEQ(t, 0) == false) {
      var e = CadPoint.Pole(p0, radius, flatness, CadMath.DegToRad(start));
      e.Rotate(p0, CadMath.DegToRad(angleDeg));
      points.Add(e);
      k += t;
    }
    // Each sample is taken on the unrotated ellipse by CadPoint.Pole and then rotated by angleDeg
    // about the center.
    while (CadMath.FloatLE(k, sweep)) {
      var e = CadPoint.Pole(p0, radius, flatness, CadMath.DegToRad(start + k));
      e.Rotate(p0, CadMath.DegToRad(angleDeg));
      points.Add(e);
      k += step;
    }
    // The exact end is added unless the last regular sample already hit it. For a sweep of 30 with
    // step 10, t is 0, the samples 0, 10, 20 and 30 reach the end, and nothing is added.
    if (CadMath.FloatEQ(k - step, sweep) == false) {
      var e = CadPoint.Pole(p0, radius, flatness, CadMath.DegToRad(start + sweep));
      e.Rotate(p0, CadMath.DegToRad(angleDeg));
      points.Add(e);
    }
    if (sweepAngle < 0) points.Reverse();
    return points;
  }
  /// <summary>3点から円を作る</summary>
  public static CircleParameter? CreateCircleFrom3P(CadPoint p0, CadPoint p1, CadPoint p2) {
    CadPoint center;
    // If two consecutive points coincide, the result is the circle that has the other two points
    // as its diameter. If p0 and p2 coincide, the general formula runs and f is zero, so null is
    // returned.
    if (CadPoint.PointEQ(p0, p1)) {
      center = (p1 + p2) / 2;
    } else if (CadPoint.PointEQ(p1, p2)) {
      center = (p0 + p1) / 2;
    } else {
      var a = p0 - p1;
      var b = p1 - p2;
      var c = p2 - p0;
      // f is twice the signed area determinant of the triangle; it is zero for collinear points,
      // which have no circumcircle.
      var f = 2 * (p0.X * b.Y + p1.X * c.Y + p2.X * a.Y);
      if (CadMath.FloatEQ(f, 0)) return null;
      var p0v = CadPoint.Dot(p0, p0);
      var p1v = CadPoint.Dot(p1, p1);
      var p2v = CadPoint.Dot(p2, p2);
      // The weighted sum of edge vectors holds the circumcenter numerators with x and y exchanged
      // and the new x negated; RotateM90 turns that into the center. The radius is then measured
      // from p0.
      center = (b * p0v + c * p1v + a * p2v) / f;
      center.RotateM90();
    }
    return new CircleParameter(center, (p0 - center).Hypot());
  }
  /// <summary>指定した半径の円で2点を通る円を求める</summary>
  public static CircleParameter[] CreateCircleFrom2PAndRadius(CadPoint p0, CadPoint p1, double radius) {
    CadPoint c = p0 - p1;
    // k is the squared distance from the chord midpoint to each center: r² minus half the chord
    // squared. Example with p0 (0, 0), p1 (6, 0) and radius 5: k = 25 − 9 = 16, so the centers lie
    // 4 from (3, 0) along the perpendicular, at (3, 4) and (3, −4). A negative k, a chord longer
    // than the diameter, gives no circle, and a zero k gives one circle centered on the midpoint.
    double k = radius * radius - CadPoint.Dot(c, c) / 4;
    if (CadMath.FloatLT(k, 0)) return Array.Empty<CircleParameter>();
    var u = c.UnitPoint();
    // Coincident points have no chord direction, so the X axis is used and the centers end up a
    // radius above and below the point.
    if (u.IsZero()) u = new CadPoint(1, 0);
    if (CadMath.FloatEQ(k, 0)) return new CircleParameter[] { new CircleParameter((p0 + p1) / 2, radius) };
    u *= System.Math.Sqrt(k);
    u.Rotate(CadMath.HalfPI);
    return new CircleParameter[] { new CircleParameter(u + (p0 + p1) / 2, radius), new CircleParameter(-u + (p0 + p1) / 2, radius) };
  }
  /// <summary>3点から円弧を作る（円弧の3点めは開始点から終点に向かう方向にある）</summary>
  public static ArcParameter? CreateArcFrom3P(CadPoint p1, CadPoint p2, CadPoint p3) {
    CadPoint a = p1 - p2;
    CadPoint b = p2 - p3;
    CadPoint c = p3 - p1;
    // d is zero for collinear points, and also when p1 equals p2, and then no arc is made.
    var d = 2 * (p1.X * b.Y + p2.X * c.Y + p3.X * a.Y);
    if (CadMath.FloatEQ(d, 0)) return null;
    var p1v = CadPoint.Dot(p1, p1);
    var p2v = CadPoint.Dot(p2, p2);
    var p3v = CadPoint.Dot(p3, p3);
    var center = (b * p1v + c * p2v + a * p3v) / d;
    center.RotateM90();
    var e = p1 - center;
    var f = p2 - center;
    double start = e.GetAngle360();
    double c1 = f.GetAngle360();
    // The arc runs from p1 to p2 through the side where p3 lies: c is p3 relative to p1, rotated
    // so that the direction from p2 to p1 lies on +X, and the sign of its Y sets the sweep's sign.
    // Example with p1 (1, 0), p2 (−1, 0) and p3 (0, 1): the center is (0, 0), the start 0 and the
    // end 180. c.Y is 1, so the sweep is +180 through 90; with p3 at (0, −1) it would be −180.
    double h = a.GetAngle();
    c.Rotate(-h);
    double ds;
    if (c.Y < 0) {
      ds = -CadMath.NormalizeAngle360(start - c1 + 360);
    } else {
      ds = CadMath.NormalizeAngle360(c1 - start + 360);
    }
    return new ArcParameter(center, (p1 - center).Hypot(), start, ds);
  }
  /// <summary>指定した半径の円弧で2点を通る円を求める</summary>
  public static ArcParameter[] CreateArcFrom2PAndRadius(CadPoint p0, CadPoint p1, double radius) {
    CadPoint c = p0 - p1;
    // Uses the same chord test as CreateCircleFrom2PAndRadius: k is the squared distance from
    // midpoint to center.
    double k = radius * radius - CadPoint.Dot(c, c) / 4;
    if (CadMath.FloatLT(k, 0)) return Array.Empty<ArcParameter>();
    var h = c.UnitPoint();
    // Coincident points give two full circles through p0, centered at p0 ± (radius, 0), one with
    // sweep 360 and one with −360.
    if (h.IsZero()) {
      h = new CadPoint(1, 0);
      return new ArcParameter[] { new ArcParameter(p0 + h * radius, radius, 0, 360), new ArcParameter(p0 - h * radius, radius, 0, -360) };
    }
    // A chord equal to the diameter gives two half circles centered on the midpoint, one per
    // direction, both starting at p0.
    if (CadMath.FloatEQ(k, 0)) {
      var fc = (p0 + p1) / 2;
      var fs = (p0 - fc).GetAngle360();
      return new ArcParameter[] { new ArcParameter((p0 + p1) / 2, radius, fs, -180), new ArcParameter((p0 + p1) / 2, radius, fs, 180) };
    }
    h *= System.Math.Sqrt(k);
    h.Rotate(CadMath.HalfPI);
    var p2 = h + (p0 + p1) / 2;
    var p3 = -h + (p0 + p1) / 2;
    double p2c = (p0 - p2).GetAngle360();
    double p2m = (p1 - p2).GetAngle360();
    double p3c = (p0 - p3).GetAngle360();
    double p3m = (p1 - p3).GetAngle360();
    // Each center gets a negative and a positive sweep from p0 to p1, and the two add up to 360 in
    // size. Entries 0 and 1 are mirror images across the chord, as are entries 2 and 3, so each
    // pair has the same arc length.
    var d1 = -CadMath.NormalizeAngle360(p2c - p2m + 360);
    var d2 = CadMath.NormalizeAngle360(p2m - p2c + 360);
    var d3 = -CadMath.NormalizeAngle360(p3c - p3m + 360);
    var d4 = CadMath.NormalizeAngle360(p3m - p3c + 360);
    return new ArcParameter[] {
        new ArcParameter(h + (p0 + p1) / 2, radius, p2c, d1),
        new ArcParameter(-h + (p0 + p1) / 2, radius, p3c, d4),
        new ArcParameter(-h + (p0 + p1) / 2, radius, p3c, d3),
        new ArcParameter(h + (p0 + p1) / 2, radius, p2c, d2),
      };
  }
  /// <summary>直線(p11, p12)と(p21, p22)への接線の円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22, double radius) {
    // The GetMidLine result is used as a shared point, mids[0], and two directions toward mids[1]
    // and mids[2]. Fewer than three points gives no circle.
    var mids = CadPointHelper.GetMidLine(p11, p12, p21, p22);
    if (mids.Length < 3) return Array.Empty<CircleParameter>();
    var m10 = (mids[1] - mids[0]).UnitPoint();
    var m20 = (mids[2] - mids[0]).UnitPoint();
    var lu = (p12 - p11).UnitPoint();
    // For a unit direction m from mids[0], Cross(m, lu) is the sine of its angle to the first
    // line. A center at distance radius/sine along m therefore lies radius away from that line; at
    // 45° the distance is radius·1.414. Each direction is used both ways, giving four centers.
    var denom1 = CadPoint.Cross(m10, lu);
    var denom2 = CadPoint.Cross(m20, lu);
    return new CircleParameter[] {
        new CircleParameter( m10 *  radius / denom1 + mids[0], radius),
        new CircleParameter(-m10 *  radius / denom1 + mids[0], radius),
        new CircleParameter( m20 *  radius / denom2 + mids[0], radius),
        new CircleParameter(-m20 *  radius / denom2 + mids[0], radius),
      };
  }
  /// <summary>線分(p11, p12)と(p21, p22)への接線で点pを通る円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22, CadPoint p) {
    var rs = new List<CircleParameter>();
    var mids = CadPointHelper.GetMidLine(p11, p12, p21, p22);
    if (mids.Length == 2) {
      // 中間線が平行
      var lpv = p12 - p11;
      var r = System.Math.Abs(((p21 - p11).RotatePoint(-lpv.GetAngle())).Y) * 0.5;
      var ms = CrossPointHelper.GetLineCircleCrossPoint(mids[0], mids[1], p, r, 1, 0);
      foreach (var m in ms) rs.Add(new CircleParameter(m.P, r));
    } else {
      var mids2 = CadPointHelper.GetMidLine(p11, p12, p21, p22, p);
      if (mids2.Length == 3) {
        // 中間点と点pが一致
        if (CadPoint.PointEQ(p, mids2[0])) return Array.Empty<CircleParameter>();
        // The center lies where the perpendicular to (p − mids2[0]) through p crosses each line
        // from mids2[0]. Such a circle touches, at p, the line that runs from mids2[0] through p.
        // Zero radii are dropped, and p equal to mids2[0] returns nothing because that direction
        // would be zero.
        var mp = (p - mids2[0]).UnitPoint();
        mp.Rotate90();
        var cp1 = CrossPointHelper.GetCrossPoint(mids2[0], mids2[1], p, p + mp);
        if (cp1.Flag != CrossPointHelper.CrossPointFlag.None) {
          var r1 = (cp1.P - p).Hypot();
          if (!CadMath.FloatEQ(r1, 0)) rs.Add(new CircleParameter(cp1.P, r1));
        }
        var cp2 = CrossPointHelper.GetCrossPoint(mids2[0], mids2[2], p, p + mp);
        if (cp2.Flag != CrossPointHelper.CrossPointFlag.None) {
          var r2 = (cp2.P - p).Hypot();
          if (!CadMath.FloatEQ(r2, 0)) rs.Add(new CircleParameter(cp2.P, r2));
        }
      } else {
        // In this frame mids2[0] is the origin and the direction to mids2[1] lies along +X, so
        // centers are (x, 0). With lv the unit direction of the first line taken through the
        // origin, the distance to that line is |x·lv.Y|. Setting its square equal to the squared
        // distance to p gives (1 − lv.Y²)x² − 2·ap.X·x + |ap|² = 0.
        double a = (mids2[1] - mids2[0]).GetAngle();
        var ap = (p - mids2[0]).RotatePoint(-a);
        var lv = (p12 - p11).RotatePoint(-a);
        lv.Unit();
        var A = 1 - lv.Y * lv.Y;
        var B = -2.0 * ap.X;
        var C = ap.X * ap.X + ap.Y * ap.Y;
        var xs = Solvers.QuadEq(A, B, C);
        if (xs.Length != 0) {
          foreach (var x in xs) {
            var c2 = new CadPoint(x, 0);
            c2.Rotate(a);
            c2 += mids2[0];
            rs.Add(new CircleParameter(c2, System.Math.Abs(x * lv.Y)));
          }
        }
      }
    }
    return rs.ToArray();
  }
  private static void MakeLineLineCircle(List<CircleParameter> circles, CadPoint p11, CadPoint p12, CadPoint mp0, CadPoint mp1, CadPoint p) {
    // Builds the same construction as the last branch of the point overload: centers on the line
    // from mp0 toward mp1, as far from p as from the line (p11, p12) taken through mp0, appended
    // to circles.
    double a = (mp1 - mp0).GetAngle();
    var ap = (p - mp0).RotatePoint(-a);
    var lv = (p12 - p11).RotatePoint(-a);
    lv.Unit();
    var A = 1 - lv.Y * lv.Y;
    var B = -2.0 * ap.X;
    var C = ap.X * ap.X + ap.Y * ap.Y;
    var xs = Solvers.QuadEq(A, B, C);
    if (xs.Length != 0) {
      foreach (var x in xs) {
        var c2 = new CadPoint(x, 0);
        c2.Rotate(a);
        c2 += mp0;
        circles.Add(new CircleParameter(c2, System.Math.Abs(x * lv.Y)));
      }
    }
  }
  /// <summary>線分(p11, p12)と円(center2, radius2)に半径radiusで接する円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint p11, CadPoint p12, CadPoint center2, double radius2, double radius) {
    var t = new List<CircleParameter>();
    // In this frame p11 is the origin and the line lies along +X; a center (x, r) is |r| from the
    // line, with r first radius and then −radius for the two sides. Touching the circle needs (x −
    // px)² + (r − py)² = (r0 ± r)², which expands to x² − 2px·x + C = 0. Cs[0] is the outer touch
    // (r0 + r) and Cs[1] the inner one (r0 − r), giving up to eight circles.
    CadPoint p = p12 - p11;
    double a = p.GetAngle();
    p.Rotate(-a);
    var c2 = center2.Copy() - p11;
    c2.Rotate(-a);

    var r0 = radius2;
    var r0r0 = r0 * r0;
    var px = c2.X;
    var pxx = px * px;
    var py = c2.Y;
    var pyy = py * py;
    var r = radius;
    for (int k = 0; k < 2; k++) {
      var Cs = new double[2];
      var A = 1.0;
      var B = -2 * px;
      Cs[0] = pyy - 2 * r * py + pxx - r0r0 - 2 * r * r0;
      Cs[1] = pyy - 2 * r * py + pxx - r0r0 + 2 * r * r0;
      foreach (var C in Cs) {
        var xs = Solvers.QuadEq(A, B, C);
        foreach (var x in xs) {
          var cp = new CadPoint(x, r);
          cp.Rotate(a);
          t.Add(new CircleParameter(cp + p11, radius));
        }
      }
      r = -radius;
    }
    return t.ToArray();
  }
  /// <summary>線分(p11, p12)と円(center2, radius2)に接し点pを通る円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint p11, CadPoint p12, CadPoint center2, double radius2, CadPoint p) {
    var cs = new List<CircleParameter>();
    var pos = p.Copy();
    CadPoint lp = p12 - p11;
    double a = lp.GetAngle();
    lp.Rotate(-a);
    var c2 = center2.Copy();
    c2 -= p11;
    c2.Rotate(-a);
    var offPos = pos - p11;
    offPos.Rotate(-a);

    // The circle center and p are already in the frame with p11 at the origin and the line on +X.
    // The solver runs once for each sign of radius2, covering outer and inner touch.
    var r = radius2;
    var c = c2.X;
    var d = c2.Y;
    var e = offPos.X;
    var f = offPos.Y;
    SolveTangentialCircleLineCircle(cs, p11, a, c, d, e, f, r);
    SolveTangentialCircleLineCircle(cs, p11, a, c, d, e, f, -r);
    return cs.ToArray();
  }
  /// <summary>円(center1, radius1)と円(center2, radius2)に半径radiusで接する円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint center1, double radius1, CadPoint center2, double radius2, double radius) {
    var cs = new List<CircleParameter>();
    // In this frame center1 is the origin and center2 lies on +X at c2.X; each solver call fixes
    // the signs of the two radii for one touch combination.
    var org = center1.Copy();
    var c2 = center2 - org;
    var angle = c2.GetAngle();
    c2.Rotate(-angle);
    SolveTangentialCircleCircleCircle(cs, radius1, c2.X, radius2, radius);
    // When the two circles touch from outside, the three remaining sign combinations are replaced
    // by two circles centered on the X axis at r1 − radius and r1 + radius. Both pass through the
    // shared touching point (r1, 0).
    if (CadMath.FloatEQ(radius1 + radius2, System.Math.Abs(c2.X))) {
      var c = new CircleParameter { Radius = radius };
      c.P0.Set(radius1 - radius, 0);
      cs.Add(c);
      c = new CircleParameter { Radius = radius };
      c.P0.Set(radius1 + radius, 0);
      cs.Add(c);
    } else {
      SolveTangentialCircleCircleCircle(cs, -radius1, c2.X, radius2, radius);
      SolveTangentialCircleCircleCircle(cs, radius1, c2.X, -radius2, radius);
      SolveTangentialCircleCircleCircle(cs, -radius1, c2.X, -radius2, radius);
    }
    // Centers are rotated and shifted back to world coordinates; radii do not change.
    foreach (var c in cs) {
      c.P0.Rotate(angle);
      c.P0 = c.P0 + org;
    }
    return cs.ToArray();
  }
  /// <summary>円(center1, radius1)と円(center2, radius2)に接し点set_posを通る円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint center1, double radius1, CadPoint center2, double radius2, CadPoint set_pos) {
    var cs = new List<CircleParameter>();
    var org = center1.Copy();
    var c2 = center2.Copy();
    c2 -= org;
    var angle = c2.GetAngle();
    c2.Rotate(-angle);
    var pos = set_pos.Copy();
    pos -= org;
    pos.Rotate(-angle);
    // Only radius1 changes sign here; radius2 keeps its sign in both calls.
    SolveTangentialCircleCircleCircle(cs, radius1, c2.X, radius2, pos.X, pos.Y);
    SolveTangentialCircleCircleCircle(cs, -radius1, c2.X, radius2, pos.X, pos.Y);
    foreach (var c in cs) {
      c.P0.Rotate(angle);
      c.P0 = c.P0 + org;
    }
    return cs.ToArray();
  }
  /// <summary>直線(p11, p12), (p21, p22), (p31, p32)に接する円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22, CadPoint p31, CadPoint p32) {
    var cs = new List<CircleParameter>();
    var ps = new List<CrossPointHelper.CrossPoint>();
    var pis = new List<CrossPointHelper.PerpPoint>();
    var m1s = CadPointHelper.GetMidLine(p11, p12, p21, p22);
    var m2s = CadPointHelper.GetMidLine(p21, p22, p31, p32);
    if (m1s.Length == 2) {
      // 中間線が平行
      if (m2s.Length == 2) {
        return cs.ToArray();
      }
      ps.Add(CrossPointHelper.GetCrossPoint(m1s[0], m1s[1], m2s[0], m2s[1]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
      ps.Add(CrossPointHelper.GetCrossPoint(m1s[0], m1s[1], m2s[0], m2s[2]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
    } else if (m2s.Length == 2) {
      // 中間線が平行
      ps.Add(CrossPointHelper.GetCrossPoint(m2s[0], m2s[1], m1s[0], m1s[1]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
      ps.Add(CrossPointHelper.GetCrossPoint(m2s[0], m2s[1], m1s[0], m1s[2]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
    } else {
      ps.Add(CrossPointHelper.GetCrossPoint(m1s[0], m1s[1], m2s[0], m2s[1]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
      ps.Add(CrossPointHelper.GetCrossPoint(m1s[0], m1s[2], m2s[0], m2s[1]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
      ps.Add(CrossPointHelper.GetCrossPoint(m1s[0], m1s[1], m2s[0], m2s[2]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
      ps.Add(CrossPointHelper.GetCrossPoint(m1s[0], m1s[2], m2s[0], m2s[2]));
      pis.Add(CrossPointHelper.GetPerpPoint(p31, p32, ps.Last().P));
    }
    for (int i = 0; i < ps.Count; i++) {
      if (ps[i].Flag != CrossPointHelper.CrossPointFlag.None) cs.Add(new CircleParameter(ps[i].P, (pis[i].P - ps[i].P).Hypot()));
    }
    return cs.ToArray();
  }
  /// <summary>線分(p11, p12)と(p21, p22)/(center3, radius3)に接する円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22, CadPoint center3, double radius3) {
    var cs = new List<CircleParameter>();
    var pos3 = center3.Copy();
    var mids = CadPointHelper.GetMidLine(p11, p12, p21, p22);
    if (mids.Length == 3) {
      var lpv = p12 - p11;
      var nv = mids[1] - mids[0];
      nv.Unit();
      lpv.Unit();
      // In this frame mids[0] is the origin and the direction to mids[1] lies on +X, so a center
      // is (x, 0) with radius |x·cNV|, cNV being the sine between that direction and the first
      // line. Touching the circle means (x − px)² + py² = (r3 ± x·cNV)². That gives (1 − cNV²)x² +
      // (−2px ∓ 2r3·cNV)x + px² + py² − r3² = 0, with one Bs entry per sign.
      var a = nv.GetAngle();
      pos3 -= mids[0];
      pos3.Rotate(-a);
      var pos_3_x = pos3.X;
      var pos_3_y = pos3.Y;
      var rad_3 = radius3;
      // 直線の定数
      var cNV = CadPoint.Cross(nv, lpv);
      var A = -cNV * cNV + 1;
      var Bs = new double[2] { -2 * rad_3 * cNV - 2 * pos_3_x, 2 * rad_3 * cNV - 2 * pos_3_x };
      var C = pos_3_x * pos_3_x + pos_3_y * pos_3_y - rad_3 * rad_3;
      foreach (var B in Bs) {
        var xs = Solvers.QuadEq(A, B, C);
        foreach (var x in xs) {
          var cp = new CadPoint(x, 0);
          var r = System.Math.Abs(x * cNV);
          cp.Rotate(a);
          cp += mids[0];
          var c = new CircleParameter(cp, r);
          cs.Add(c);
        }
      }
    } else {
      // In the parallel case the radius p1 is fixed at half the gap, and centers on the midline
      // lie r3 ± p1 from the circle center. Example: a gap of 4 gives p1 = 2; with the circle at
      // (0, 3) and radius 1, r0 = −1 gives sp = 1 − 9 < 0, and r0 = 3 gives sp = 0 and one center
      // at (0, 0) with radius 2.
      var rota = (mids[1] - mids[0]).GetAngle();
      pos3 -= mids[0];
      pos3.Rotate(-rota);
      p11 -= mids[0];
      p11.Rotate(-rota);
      var p1 = System.Math.Abs(p11.Y);
      var rs = new double[2] { radius3 - p1, radius3 + p1 };

      foreach (var r0 in rs) {
        var sp = r0 * r0 - pos3.Y * pos3.Y;
        var xs = new List<double>();
        if (CadMath.FloatEQ(sp, 0)) {
          xs.Add(pos3.X);
        } else if (sp > 0) {
          xs.Add(System.Math.Sqrt(sp) + pos3.X);
          xs.Add(-System.Math.Sqrt(sp) + pos3.X);
        }
        foreach (var x in xs) {
          var cp = new CadPoint(x, 0);
          cp.Rotate(rota);
          var c = new CircleParameter(cp + mids[0], p1);
          cs.Add(c);
        }
      }
    }
    return cs.ToArray();
  }
  /// <summary>線分(p11, p12)と(center2, radius2)/(center3, radius3)に接する円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint p11, CadPoint p12, CadPoint center2, double radius2, CadPoint center3, double radius3) {
    var cs = new List<CircleParameter>();
    // Coordinates are shifted so center2 is the origin. Rs and sRs pair the signs of radius2 and
    // radius3, one call per touch combination, and each result carries its own radius v.
    var offX = center3.X - center2.X; var offY = center3.Y - center2.Y;
    var x1 = p11.X - center2.X; var y1 = p11.Y - center2.Y; var X2 = p12.X - center2.X; var Y2 = p12.Y - center2.Y;
    var Rs = new double[] { 1, -1, 1, -1 };
    var sRs = new double[] { 1, 1, -1, -1 };
    for (int i = 0; i < 4; i++) {
      var rs = ContactPoint(x1, y1, X2, Y2, Rs[i] * radius2, offX, offY, sRs[i] * radius3);
      foreach (var r in rs) {
        var c = new CircleParameter(new CadPoint(r.x + center2.X, r.y + center2.Y), r.v);
        cs.Add(c);
      }
    }
    return cs.ToArray();
  }
  /// <summary>円(center1, radius1), (center2, radius2), (center3, radius3)に接する円を求める</summary>
  public static CircleParameter[] GetTangentialCircles(CadPoint center1, double radius1, CadPoint center2, double radius2, CadPoint center3, double radius3) {
    var cs = new List<CircleParameter>();
    // Coordinates are shifted so center1 is the origin. Rs, sRs and sssRs run through all eight
    // sign combinations of the three radii, and results without a positive radius are skipped.
    var offX = center1.X; var offY = center1.Y;
    var p1x = center2.X - offX; var p1y = center2.Y - offY;
    var p2x = center3.X - offX; var p2y = center3.Y - offY;
    var Rs = new double[] { 1, -1, 1, -1, 1, -1, 1, -1 };
    var sRs = new double[] { 1, 1, -1, -1, 1, 1, -1, -1 };
    var sssRs = new double[] { 1, 1, 1, 1, -1, -1, -1, -1 };
    for (int i = 0; i < 8; i++) {
      var rs = ContactPoint(Rs[i] * radius1, p1x, p1y, sRs[i] * radius2, p2x, p2y, sssRs[i] * radius3);
      foreach (var r in rs) {
        if (!CadMath.FloatGT(r.z, 0)) continue;
        var c = new CircleParameter(new CadPoint(r.x + offX, r.y + offY), r.z);
        cs.Add(c);
      }
    }
    return cs.ToArray();
  }
  /// <summary>点p0から楕円(p1, p2)に接線の楕円を求める</summary>
  public static OvalParameter? GetTangentialEllipse(CadPoint p0, CadPoint p1, CadPoint p2) {
    // In this frame p0 is the origin and p1 lies on +X at a0.X; p2 on that axis gives null. Before
    // shearing, the ellipse is centered at (a0.X/2, p2w.Y/2) with X half-axis |a0.X|/2 and
    // flatness |p2w.Y/a0.X|, so its Y half-axis is |p2w.Y|/2. Its box thus spans from the X axis
    // to p2's height, and the matrix built from p2w.X/p2w.Y shears it before it is moved and
    // rotated back.
    var angle = (p1 - p0).GetAngle();
    var a0 = p1.RotatePoint(p0, -angle) - p0;
    var p2w = p2.RotatePoint(p0, -angle) - p0;
    if (CadMath.FloatEQ(p2w.Y, 0)) return null;
    var flatness = p2w.X / p2w.Y;
    var tm = new TransformMatrix(1, flatness, 0, 1, 0, 0);
    var oval = new OvalParameter(new CadPoint(a0.X * 0.5, p2w.Y * 0.5), System.Math.Abs(a0.X * 0.5), System.Math.Abs(p2w.Y / a0.X), 0);
    oval.Transform(tm);
    oval.P0 += p0;
    oval.Rotate(p0, angle);
    return oval;
  }
  /// <summary>2つの楕円に接する直線を求める</summary>
  public static LineParameter[] GetTangentialLine(CadPoint center1, double radius1, double flatness1, double angleDeg1, CadPoint center2, double radius2, double flatness2, double angleDeg2) {
    var ovals = new OvalParameter[] {
        new OvalParameter(center1.Copy(), radius1, flatness1, angleDeg1),
        new OvalParameter(center2.Copy(), radius2, flatness2, angleDeg2)
    };

    // Both ellipses are rotated about center1 by −angle1 and scaled in X by flatness1, the state
    // GetOvalLine expects its first ellipse to be in, then rotated so the second ellipse is
    // axis-aligned. Affine maps keep lines and tangency. The lines found are mapped back in
    // reverse order: rotate by angle2, divide the X offset by flatness1, then rotate by angle1.
    var angle1 = CadMath.DegToRad(angleDeg1);
    foreach (var oval in ovals) {
      oval.Rotate(center1, -angle1);
      oval.Scale(center1, flatness1, 1);
    }
    // ovals[1].Angle is read after the first transform, so it already includes that rotation and
    // scaling.
    var angle2 = CadMath.DegToRad(ovals[1].Angle);
    foreach (var oval in ovals) {
      oval.Rotate(center1, -angle2);
    }
    // GetOvalLine fills at most four entries and returns how many it filled.
    var froms = new CadPoint[4];
    var tos = new CadPoint[4];
    var result = GetOvalLine(ovals, froms, tos);
    var lines = new List<LineParameter>();
    for (int i = 0; i < result; i++) {
      froms[i].Rotate(center1, angle2);
      tos[i].Rotate(center1, angle2);
      froms[i].X = (froms[i].X - center1.X) / flatness1 + center1.X;
      tos[i].X = (tos[i].X - center1.X) / flatness1 + center1.X;
      froms[i].Rotate(center1, angle1);
      tos[i].Rotate(center1, angle1);
      lines.Add(new LineParameter(froms[i], tos[i]));
    }
    return lines.ToArray();
  }
  /// <summary>点anchorから引いた楕円の接線の接点を求める</summary>
  public static List<CadPoint> GetCircleTangentPoint(CadPoint center, double radius, double flatness, double angleDeg, CadPoint anchor) {
    var ps = new List<CadPoint>();
    // In the circle frame, a tangent from a point at distance len touches where the radius makes
    // an angle γ with the anchor direction, with cos γ = radius/len. Example: radius 1 and the
    // anchor at (2, 0) give cos γ = 0.5 and touch points (0.5, ±0.866), which are then mapped
    // back. An anchor inside the outline gives an empty list, and one on it gives two equal
    // points.
    var lp = TranslatePoint(center, flatness, angleDeg, anchor, false);
    var len = lp.Hypot();
    if (CadMath.FloatGE(len, radius)) {
      var cosGamma = radius / len;
      var pt = new CadPoint(radius * cosGamma, radius * System.Math.Sqrt(1 - cosGamma * cosGamma));
      var pt1 = new CadPoint(pt.X, -pt.Y);
      pt.Rotate(lp.GetAngle());
      pt1.Rotate(lp.GetAngle());
      pt = TranslatePoint(center, flatness, angleDeg, pt, true);
      pt1 = TranslatePoint(center, flatness, angleDeg, pt1, true);
      ps.Add(pt);
      ps.Add(pt1);
    }
    return ps;
  }
  /// <summary>指定した角度の接線と楕円の接点を求める</summary>
  public static CadPoint[] GetCircleTangentPoint(CadPoint center, double radius, double flatness, double angleDeg, double tangentAngleDeg) {
    // Adding center before TranslatePoint cancels its subtraction, so ms is just the tangent
    // direction mapped into the circle frame. A tangent of a circle with that direction touches
    // where the radius is perpendicular to it, so the two points lie ±90° from ms at the radius
    // before being mapped back.
    var ms = CadPoint.Pole(CadMath.DegToRad(tangentAngleDeg)) + center;
    ms = TranslatePoint(center, flatness, angleDeg, ms, false);
    ms.Unit();
    var ps = new CadPoint[2];
    ps[0] = ms.RotatePoint(CadMath.HalfPI) * radius;
    ps[1] = ms.RotatePoint(-CadMath.HalfPI) * radius;
    for (int i = 0; i < 2; i++) ps[i] = TranslatePoint(center, flatness, angleDeg, ps[i], true);
    return ps;
  }
  /// <summary>点anchorから楕円へ下ろした垂線の足を求める</summary>
  public static List<CadPoint> GetCircleOrthogonalPoint(CadPoint center, double radius, double flatness, double angleDeg, CadPoint anchor) {
    var ps = new List<CadPoint>();
    // For a circle, the feet are the nearest and farthest points on the line through the center
    // and the anchor. An anchor at the center has no direction, so the four axis points are
    // returned.
    if (CadMath.FloatEQ(flatness, 1)) {
      var v = (anchor - center).UnitPoint();
      if (v.IsZero()) {
        ps.Add(new CadPoint(center.X + radius, center.Y));
        ps.Add(new CadPoint(center.X - radius, center.Y));
        ps.Add(new CadPoint(center.X, center.Y + radius));
        ps.Add(new CadPoint(center.X, center.Y - radius));
      } else {
        ps.Add(center + v * radius);
        ps.Add(center - v * radius);
      }
    } else {
      double rota = CadMath.DegToRad(angleDeg);
      double rr = radius * radius;
      double ff = flatness * flatness;
      double ff2 = ff * ff;
      var ff3 = ff2 * ff;
      // The anchor is rotated into the axis-aligned frame, where the X half-axis is radius and the
      // Y half-axis is flatness·radius.
      var p = anchor - center;
      p.Rotate(-rota);
      // ps0 holds a quartic in the foot's Y coordinate, with ps0[0] the leading (f² − 1)² term,
      // where f is the flatness.
      var ps0 = new double[5];
      ps0[0] = ff2 - 2 * ff + 1;
      ps0[1] = -2 * p.Y * ff2 + 2 * p.Y * ff;
      ps0[2] = (-ff3 + 2 * ff2 - ff) * rr + p.Y * p.Y * ff2 + p.X * p.X * ff;
      ps0[3] = (2 * p.Y * ff3 - 2 * p.Y * ff2) * rr;
      ps0[4] = -p.Y * p.Y * ff3 * rr;
      // Any exception raised inside the try block is caught and ignored, leaving whatever points
      // were already added.
      try {
        // An anchor on either axis of this frame gets the two vertices on that axis. The quartic
        // is used only when both coordinates are nonzero, because X is recovered by dividing by
        // p.X·p.Y·f⁴.
        if (CadMath.FloatEQ(p.X, 0)) {
          var dp = new CadPoint(0, flatness * radius); dp.Rotate(rota); ps.Add(dp + center);
          dp = new CadPoint(0, -flatness * radius); dp.Rotate(rota); ps.Add(dp + center);
        }
        if (CadMath.FloatEQ(p.Y, 0)) {
          var dp = new CadPoint(radius, 0); dp.Rotate(rota); ps.Add(dp + center);
          dp = new CadPoint(-radius, 0); dp.Rotate(rota); ps.Add(dp + center);
        }
        if (CadMath.FloatEQ(p.X, 0) == false && CadMath.FloatEQ(p.Y, 0) == false) {
          var ys = Solvers.SolveEq(ps0);
          foreach (var y in ys) {
            // Only roots with an imaginary part of about zero become points.
            if (CadMath.FloatEQ(y.Im, 0)) {
              double Y = y.Re;
              var X = (
                    (ff2 - 2 * ff + 1) * Y * Y * Y
                      + (-p.Y * ff2 + p.Y * ff) * Y * Y
                      + ((-ff3 + 2 * ff2 - ff) * rr + p.X * p.X * ff) * Y
                      + (p.Y * ff3 - p.Y * ff2) * rr
                    ) / (p.X * p.Y * ff2);
              var dp = new CadPoint(X, Y);
              dp.Rotate(rota);
              ps.Add(dp + center);
            }
          }
        }
      } catch (Exception) {
      }
    }
    return ps;
  }
  /// <summary>接線計算: x軸と円(x0, y0)・半径r0に接し点(x1, y1)を通る円を求める</summary>
  private static void SolveTangentialCircleLineCircle(List<CircleParameter> circles, CadPoint p11, double angle, double x0, double y0, double x1, double y1, double r0) {
    var xx0 = x0 * x0;
    var xxx0 = xx0 * x0;
    var xxxx0 = xx0 * xx0;
    var yy0 = y0 * y0;
    var yyy0 = yy0 * y0;
    var yyyy0 = yy0 * yy0;
    var xx1 = x1 * x1;
    var xxx1 = xx1 * x1;
    var xxxx1 = xx1 * xx1;
    var yy1 = y1 * y1;
    var yyy1 = yy1 * y1;
    var yyyy1 = yy1 * yy1;
    var rr0 = r0 * r0;
    var rrr0 = rr0 * r0;
    var rrrr0 = rr0 * rr0;
    // The unknown is the center's Y, rs[i], in the frame where the line is the X axis, so the
    // radius is |Y|. Passing through (x1, y1) and lying Y + r0 from (x0, y0) give two equations;
    // A, B and C form the quadratic in Y left after X is eliminated.
    var A = y0 - y1 + r0;
    A = -4 * A * A;
    var B = (4 * y0 + 4 * y1 + 4 * r0) * xx0 + (-8 * x1 * y0 + (-8 * y1 - 8 * r0) * x1) * x0 + 4 * yyy0 + (-4 * y1 + 4 * r0) * yy0
        + (4 * xx1 - 4 * yy1 - 4 * rr0) * y0 + (4 * y1 + 4 * r0) * xx1 + 4 * yyy1 - 4 * r0 * yy1 + 4 * rr0 * y1 - 4 * rrr0;
    var C = -xxxx0 + 4 * x1 * xxx0 + (-2 * yy0 - 6 * xx1 - 2 * yy1 + 2 * rr0) * xx0
        + (4 * x1 * yy0 + 4 * xxx1 + (4 * yy1 - 4 * rr0) * x1) * x0 - yyyy0 + (-2 * xx1 + 2 * yy1 + 2 * rr0) * yy0 - xxxx1 + (-2 * yy1 + 2 * rr0) * xx1 - 2 * rr0 * yy1 - rrrr0 - yyyy1;
    var rs = Solvers.QuadEq(A, B, C);
    for (int i = 0; i < rs.Length; i++) {
      // Subtracting the two equations leaves 2(x0 − x1)·X = x0² + y0² − x1² − y1² − r0² − 2Y(y0 −
      // y1 + r0), which is solved for X. With x0 equal to x1 it cannot be solved, and no circle is
      // added.
      var y = -2 * x0 + 2 * x1;
      if (CadMath.FloatEQ(y, 0)) break;
      var x = -(
          (-2 * y0 + 2 * y1 - 2 * r0) * rs[i] + xx0 + yy0 - xx1 - yy1 - rr0
          ) / y;
      var cp = new CadPoint(x, rs[i]);
      CircleParameter c = new CircleParameter { Radius = System.Math.Abs(rs[i]) };
      cp.Rotate(angle);
      c.P0 = cp + p11;
      circles.Add(c);
    }
  }
  /// <summary>接線計算: 円・中心(0,0)・半径r1, 円2・中心(x2,0)・半径r2に対して接する半径rの円を求める</summary>
  private static void SolveTangentialCircleCircleCircle(List<CircleParameter> circles, double r1, double x2, double r2, double r) {
    // The center's distances are r1 + r and r2 + r, where the signs of r1 and r2 choose inner or
    // outer touch. Subtracting the two circle equations fixes x0 = (2r(r1 − r2) + r1² − r2² +
    // x2²)/(2x2), which is the same for both roots. The quadratic has B zero, so its roots are y =
    // ±√(−C/A). Concentric circles, with x2 zero, give nothing.
    var a = 2.0 * x2;
    if (CadMath.FloatEQ(a, 0)) return;
    var r10 = r1 * r1;
    var r20 = r2 * r2;
    var x20 = x2 * x2;
    var xx2 = (x2 + r2) * (x2 - r2);
    var A = 4 * x20;
    var rr = r1 - r2;
    var B = 0;
    var C = 4 * r * (r * ((rr + x2) * (rr - x2)) + (r1 * (r1 * rr - (x20 + r20)) - r2 * xx2)) + r10 * (r10 - 2 * (x20 + r20)) + xx2 * xx2;
    var ys = Solvers.QuadEq(A, B, C);
    if (ys.Length == 0) return;
    for (int i = 0; i < ys.Length; i++) {
      var x0 = -(-2 * r * rr - r10 - xx2) / a;
      CircleParameter c = new CircleParameter { Radius = System.Math.Abs(r) };
      c.P0.Set(x0, ys[i]);
      circles.Add(c);
    }
  }
  /// <summary>接線計算: 円・中心(0,0)・半径r1, 円2・中心(x2,0)・半径r2に接し点(x0,y0)を通る円を求める</summary>
  private static void SolveTangentialCircleCircleCircle(List<CircleParameter> circles, double r1, double x2, double r2, double x0, double y0) {
    // The roots of the quadratic in C, B and D are used as the new circle's radius, and X and Y of
    // its center follow from linear equations divided by E and A. A zero x2, or a point with y0
    // zero in this frame, gives nothing.
    var A = -2 * x2 * y0;
    var E = -2 * x2;
    if (CadMath.FloatEQ(A, 0) || CadMath.FloatEQ(E, 0)) return;
    var r1r1 = r1 * r1;
    var r2r2 = r2 * r2;
    var r1r10 = r1r1 * r1r1;
    var x00 = x0 * x0;
    var y00 = y0 * y0;
    var x000 = x00 * x0;
    var x0000 = x00 * x00;
    var y0000 = y00 * y00;
    var x20 = x2 * x2;
    var rr = r1 - r2;
    var rrr0r1 = r1r1 - r2r2;
    var xxrr0 = x20 - r2r2;
    var C = -4 * rr * rr * (y00 + x00) + 4 * x2 * (y00 * x2 + r1 * (2 * x0 * rr - x2 * r1));
    var B = 4 * y00 * (rr * (x0 * x2 - r1r1 + r2r2) + r2 * x20) + 4 * x00 * (r1 * (-r1 * rr + (-2 * x20 + r2r2)) + r2 * xxrr0) + 4 * x2 * (x000 * rr + r1 * (x0 * (r1 * (2 * r1 - r2) + xxrr0) - x2 * r1r1));
    var D = x2 * (-x2 * (y0000 + x0000 + r1r10) + 2 * x0 * (r1r1 + xxrr0) * (x00 + r1r1)) + y00 * (x2 * (2 * x0 * (-x2 * x0 + r1r1 + xxrr0) + x2 * (2 * r2r2 - x20)) - rrr0r1 * rrr0r1) + x00 * (r1r1 * (-r1r1 - 4 * x20 + 2 * r2r2) - xxrr0 * xxrr0);
    var ys = Solvers.QuadEq(C, B, D);
    if (ys.Length == 0) return;
    for (int i = 0; i < ys.Length; i++) {
      var y = -(x2 * (y00 + x00) + (-2 * rr * ys[i] - rrr0r1 - x20) * x0 + 2 * x2 * r1 * ys[i] + x2 * r1r1) / A;
      var x = -(2 * rr * ys[i] + rrr0r1 + x20) / E;
      CircleParameter c = new CircleParameter { Radius = System.Math.Abs(ys[i]) };
      c.P0.Set(x, y);
      circles.Add(c);
    }
  }

  /// <summary>接線計算: 直線(x31,y31)-(x32,y32), 原点の円・半径r1, 円2・位置(x2,y2)・半径r2に接する円を求める</summary>
  private static (double x, double y, double v)[] ContactPoint(double x31, double y31, double x32, double y32, double r1, double x2, double y2, double r2) {
    // Rotates so the line is horizontal and solves, with the five-argument overload, for centers
    // below it. Then everything is turned by 180° so the other side of the line becomes "below",
    // and those results are turned back. Coincident line points give no result.
    var pos1 = new CadPoint(x31, y31);
    var pos2 = new CadPoint(x32, y32);
    if (CadPoint.PointEQ(pos2, pos1)) return Array.Empty<(double x, double y, double v)>();
    var angle = (pos2 - pos1).GetAngle();
    var p1 = pos1.RotatePoint(-angle);
    var pos = new CadPoint(x2, y2);
    var p3 = pos.RotatePoint(-angle);
    var cs = new List<(double x, double y, double v)>();
    foreach (var c in ContactPoint(p1.Y, r1, p3.X, p3.Y, r2)) {
      var c1 = new CadPoint(c.x, c.y);
      c1.Rotate(angle);
      cs.Add((c1.X, c1.Y, c.v));
    }
    p3.Rotate(System.Math.PI);
    p1.Rotate(System.Math.PI);
    foreach (var c in ContactPoint(p1.Y, r1, p3.X, p3.Y, r2)) {
      var c1 = new CadPoint(c.x, c.y);
      c1.Rotate(angle - System.Math.PI);
      cs.Add((c1.X, c1.Y, c.v));
    }
    return cs.ToArray();
  }
  /// <summary>接線計算: 直線y=y3, 原点の円・半径r1, 円2・位置(x2,y2)・半径r2に接する円を求める</summary>
  private static List<(double x, double y, double v)> ContactPoint(double y3, double r1, double x2, double y2, double r2) {
    // The center is (x, y3 − r) with r > 0, so it lies r below the line y = y3, and its distances
    // to the origin and to (x2, y2) are r + r1 and r + r2. A, B and C give r. X then follows from
    // the difference of the two distance equations, or, when x2 is zero, from the first alone: x²
    // = 2r(r1 + y3) + r1² − y3².
    var rr1 = r1 * r1;
    var rr2 = r2 * r2;
    var xx2 = x2 * x2;
    var yy2 = y2 * y2;
    var yy3 = y3 * y3;
    var A = 4 * rr1 + (8 * y2 - 8 * r2) * r1 + 4 * yy2 - 8 * r2 * y2 + 4 * rr2;
    var B = (4 * rr1 + (4 * y2 - 4 * r2) * r1 + (-4 * xx2 + 4 * yy2 - 8 * y3 * y2 - 4 * rr2)) * r1 + (4 * y2 - 4 * r2 - 8 * y3) * xx2 + (4 * y2 + (-4 * r2 - 8 * y3)) * yy2 + ((-4 * r2 + 8 * y3) * y2 + 4 * rr2) * r2;
    var C = (rr1 + (-2 * xx2 + 2 * yy2 - 4 * y3 * y2 - 2 * rr2)) * rr1 + (xx2 + (2 * yy2 - 4 * y3 * y2 - 2 * rr2 + 4 * yy3)) * xx2 + (-4 * y3 * y2 + (yy2 + (-2 * rr2 + 4 * yy3))) * yy2 + (4 * y3 * y2 + rr2) * rr2;
    var rs = new List<(double x, double y, double v)>();
    foreach (var r in Solvers.QuadEq(A, B, C)) {
      if (CadMath.FloatLE(r, 0)) continue;
      if (CadMath.FloatEQ(x2, 0)) {
        var y = -r + y3;
        foreach (var x in Solvers.QuadEq(1, 0, -2 * (r1 + y3) * r - rr1 + yy3)) {
          rs.Add((x, y, r));
        }
      } else {
        var y = -r + y3;
        var x = (2 * r * (r1 + y2 - r2) + rr1 + xx2 + yy2 - 2 * y3 * y2 - rr2) / (2 * x2);
        rs.Add((x, y, r));
      }
    }
    return rs;
  }
  /// <summary>接線計算: 原点の円・半径r1, 円2・位置(x2,y2)・半径r2, 円3・位置(x3,y3)・半径r3に接する円を求める</summary>
  private static (double x, double y, double z)[] ContactPoint(double r1, double x2, double y2, double r2, double x3, double y3, double r3) {
    // When both other centers lie on the Y axis, coordinates are turned by mapping (x, y) to (y,
    // −x) so that x2 is nonzero. The det = 0 branch maps results back with (−y, x); centers on the
    // Y axis always make det zero, so the other branch never gets swapped input.
    var swapped = CadMath.FloatEQ(x2, 0) && CadMath.FloatEQ(x3, 0);
    if (swapped) {
      var t2 = y2;
      y2 = -x2;
      x2 = t2;
      var t3 = y3;
      y3 = -x3;
      x3 = t3;
    }
    var rr1 = r1 * r1;
    var rr2 = r2 * r2;
    var rr3 = r3 * r3;
    var rrr2 = rr2 * r2;
    var xx2 = x2 * x2;
    var yy2 = y2 * y2;
    var xx3 = x3 * x3;
    var yy3 = y3 * y3;
    // det is twice the cross product of the two center offsets. When it is nonzero, the center
    // follows by Cramer's rule from the two linear equations left after subtracting the origin
    // circle's equation. When it is zero the three centers are collinear, and Y comes from a
    // second quadratic, with X from a linear equation divided by 2·x2.
    var det = 2 * x2 * y3 - 2 * x3 * y2;
    var A = 4 * (((-(x2 - x3) * (x2 - x3) - (y2 - y3) * (y2 - y3)) * r1 + ((2 * r3 * x2 + (-2 * x3 * r2 - 2 * r3 * x3)) * x2 + (2 * r3 * y2 + (-2 * y3 * r2 - 2 * r3 * y3)) * y2 + (2 * xx3 + 2 * yy3) * r2)) * r1
      + ((yy3 - rr3) * x2 + (-2 * y3 * x3 * y2 + 2 * r3 * x3 * r2)) * x2 + ((xx3 - rr3) * y2 + 2 * r3 * y3 * r2) * y2 + (-xx3 - yy3) * rr2);
    var B = (((-4 * xx2 + 8 * x3 * x2 - 4 * yy2 + 8 * y3 * y2 - 4 * xx3 - 4 * yy3) * r1 + (4 * r3 * xx2 + (-4 * x3 * r2 - 4 * r3 * x3) * x2 + 4 * r3 * yy2 + (-4 * y3 * r2 - 4 * r3 * y3) * y2 + (4 * xx3 + 4 * yy3) * r2)) * r1
      + ((4 * x3 * x2 + (4 * y3 * y2 - 8 * xx3 + 4 * rr3)) * xx2 + (4 * yy2 - 16 * y3 * y2 - 4 * rr2 + 4 * xx3 + (4 * yy3 - 4 * rr3)) * x2 * x3 + (4 * y3 * yy2 + (-8 * yy3 + 4 * rr3) * y2 + (-4 * rr2 + 4 * xx3 + 4 * yy3 - 4 * rr3) * y3) * y2 + (4 * xx3 + 4 * yy3) * rr2)) * r1
      + ((-4 * r3 * x3 * x2 + (-4 * r3 * y3 * y2 + (4 * xx3 + 4 * yy3) * r2 + (4 * xx3 + 4 * yy3 - 4 * rr3) * r3)) * x2 + (-4 * r3 * x3 * yy2 + 4 * r3 * x3 * rr2 + (-4 * xx3 + (-4 * yy3 + 4 * rr3)) * x3 * r2)) * x2
      + ((-4 * r3 * y3 * y2 + ((4 * xx3 + 4 * yy3) * r2 + (xx3 + yy3 - rr3) * 4 * r3)) * y2 + (4 * r3 * y3 * rr2 + (-xx3 - yy3 + rr3) * 4 * y3 * r2)) * y2 + (-4 * xx3 - 4 * yy3) * rrr2;
    var C = ((-xx2 + 2 * x3 * x2 - yy2 + 2 * y3 * y2 - xx3 - yy3) * rr1 + ((2 * x3 * x2 + (2 * y3 * y2 - 4 * xx3 + 2 * rr3)) * xx2 + (2 * yy2 - 8 * y3 * y2 - 2 * rr2 + 2 * xx3 + (2 * yy3 - 2 * rr3)) * x3 * x2 + (2 * y3 * yy2 + (-4 * yy3 + 2 * rr3) * y2 + (-2 * rr2 + 2 * xx3 + 2 * yy3 - 2 * rr3) * y3) * y2 + (2 * xx3 + 2 * yy3) * rr2)) * rr1
      + ((((-xx3 - yy3) * x2 + (2 * xx3 + (2 * yy3 - 2 * rr3)) * x3) * x2 + ((-2 * xx3 - 2 * yy3) * yy2 + 2 * y2 * y3 * (xx3 + yy3 - rr3) + 2 * rr2 * (xx3 + yy3) + (-xx3 + (-2 * yy3 + 2 * rr3)) * xx3 - (yy3 - rr3) * (yy3 - rr3))) * x2 + (2 * x3 * yy2 * (xx3 + (yy3 - rr3)) + 2 * x3 * rr2 * (-xx3 + (-yy3 + rr3)))) * x2
      + (((-xx3 - yy3) * y2 + 2 * y3 * (xx3 + yy3 - rr3)) * y2 + ((2 * xx3 + 2 * yy3) * rr2 + (-xx3 + (-2 * yy3 + 2 * rr3)) * xx3 - (yy3 - rr3) * (yy3 - rr3))) * yy2
      + (2 * y3 * y2 * (-xx3 - yy3 + rr3) + (-xx3 - yy3) * rr2) * rr2;
    var rs = new List<(double x, double y, double z)>();
    // Only positive radii from the quadratic in r are kept.
    foreach (var r in Solvers.QuadEq(A, B, C)) {
      if (CadMath.FloatLE(r, 0)) continue;
      if (CadMath.FloatEQ(det, 0)) {
        var rr = r * r;
        var A2 = 4 * (xx2 + yy2);
        var B2 = 4 * y2 * (r * (-2 * r1 + 2 * r2) - rr1 - xx2 - yy2 + rr2);
        var C2 = (4 * rr1 - 8 * r2 * r1 - 4 * xx2 + 4 * rr2) * rr + (4 * r1 * (r1 * (r1 - r2) + (-xx2 + yy2 - rr2)) + 4 * r2 * (-xx2 - yy2 + rr2)) * r
          + (rr1 + 2 * (-xx2 + yy2 - rr2)) * rr1 + (xx2 + (2 * yy2 - 2 * rr2)) * xx2 + (yy2 - rr2) * (yy2 - rr2);
        foreach (var y in Solvers.QuadEq(A2, B2, C2)) {
          var x = -(2 * y2 * y + (-2 * r1 + 2 * r2) * r - rr1 - xx2 - yy2 + rr2) / (2 * x2);
          if (swapped) {
            rs.Add((-y, x, r));
          } else {
            rs.Add((x, y, r));
          }
        }
      } else {
        var x = -(2 * r * r1 * y2 - 2 * r * r1 * y3 + 2 * r * r2 * y3 - 2 * r * r3 * y2 + rr1 * y2 - rr1 * y3 + rr2 * y3 - rr3 * y2 - xx2 * y3 + xx3 * y2 + y2 * yy3 - yy2 * y3) / det;
        var y = -(-2 * r * r1 * x2 + 2 * r * r1 * x3 - 2 * r * r2 * x3 + 2 * r * r3 * x2 - rr1 * x2 + rr1 * x3 - rr2 * x3 + rr3 * x2 - x2 * xx3 + xx2 * x3 - x2 * yy3 + x3 * yy2) / det;
        rs.Add((x, y, r));
      }
    }
    return rs.ToArray();
  }
  /// <summary>2つの楕円(1つ目は円に変換済み)の共通接線を求める</summary>
  private static int GetOvalLine(OvalParameter[] ovals, CadPoint[] froms, CadPoint[] tos) {
    // Offsets are taken from the second ellipse's center. Each solved (x, y) goes to froms and the
    // derived (tx, ty) to tos, both shifted back by that center. A zero flatness on either ellipse
    // gives no line.
    if (CadMath.FloatEQ(ovals[0].Flatness, 0) || CadMath.FloatEQ(ovals[1].Flatness, 0)) return 0;
    var dx = ovals[0].P0.X - ovals[1].P0.X;
    var dxx = dx * dx;
    var dy = ovals[0].P0.Y - ovals[1].P0.Y;
    var dyy = dy * dy;
    var fl = ovals[1].Flatness;
    var ff = fl * fl;
    var ff2 = ff * ff;
    var ff3 = ff2 * ff;
    var ff4 = ff3 * ff;
    var r0 = ovals[0].Radius;
    var r1 = ovals[1].Radius;
    var rr0 = r0 * r0;
    var rr1 = r1 * r1;
    var rrrr0 = rr0 * rr0;
    var rrrr1 = rr1 * rr1;
    int count = 0;
    // With the centers vertically aligned, the general X formula would divide by dx, so Y comes
    // from a quadratic and X from a second quadratic without a linear term. Each step yields at
    // most two roots, so at most four pairs fill the four-entry arrays.
    if (CadMath.FloatEQ(dx, 0)) {
      var A = -rr0 * ff - dyy + rr0;
      var B = 2 * rr1 * dy * ff;
      var C = rr1 * (rr0 - rr1) * ff2;
      foreach (var y in Solvers.QuadEq(A, B, C)) {
        var A2 = rr0 * (ff - 1) + dyy;
        var C2 = rr1 * (-rr1 * ff + dy * (-dy + 2 * y) + rr0);
        var yy = y * y;
        foreach (var x in Solvers.QuadEq(A2, 0, C2)) {
          var xx = x * x;
          var ty = -(-xx * dy * ff2 + y * (x * dx - rr1) * ff) / (xx * ff2 + yy);
          var tx = -(-rr1 * x * ff2 + y * (x * dy * ff - y * dx)) / (xx * ff2 + yy);
          froms[count] = new CadPoint(x + ovals[1].P0.X, y + ovals[1].P0.Y);
          tos[count] = new CadPoint(tx + ovals[1].P0.X, ty + ovals[1].P0.Y);
          count++;
        }
      }
    } else {
      // Otherwise Y comes from a quartic, of which only the real roots are used, and X from a
      // rational expression in Y.
      var roots = Solvers.SolveEq(new double[] {
        ((dxx - rr0) * (dxx - rr0) * ff + 2 * (dxx * (dyy + rr0) + rr0 * (dyy - rr0))) * ff + (dyy - rr0) * (dyy - rr0),
        4 * rr1 * dy * ((-dxx - rr0) * ff + (-dyy + rr0)) * ff,
        2 * (((-dxx + (2 * rr0 + rr1)) * dxx + (-rr0 + rr1) * rr0) * ff + ((-dyy - rr0) * dxx + (-rr0 + 3 * rr1) * dyy + rr0 * (rr0 - rr1))) * rr1 * ff2,
        4 * (dxx + (rr0 - rr1)) * dy * rrrr1 * ff3,
        ((dxx + (-rr0 - rr1) * 2) * dxx + (rr0 - rr1) * (rr0 - rr1)) * rrrr1 * ff4
      });
      for (int k = 0; k < roots.Length; k++) {
        if (CadMath.FloatEQ(roots[k].Im, 0)) {
          var y = roots[k].Re;
          var yy = y * y;
          var yyy = yy * y;
          var x = ((((dxx * (-dxx + (2 * rr0 - rr1)) + rr0 * (-rr0 + rr1)) * rrrr1 * ff
            + rr1 * (dxx * (y * dxx * (-dy + y) + (dy * (3 * rr1 * dy + y * (2 * rr0 + rr1)) + (-2 * yy - rr1) * rr0)) + dy * (rr1 * dy * (rr0 - rr1) + y * rr0 * (-rr0 - rr1)) + rr0 * (rr0 * (yy + rr1) - rrrr1))) * ff
            + (y * (dxx * (dxx * yy * dy + (rr1 * 2 * y * (rr0 - dyy) + dy * (-3 * dyy * rr1 + rr0 * (-2 * yy - rr1)))) + rr1 * (dyy * (dy * (-rr0 + 3 * rr1) - 2 * y * rr0) - 2 * y * rrrr0)) + dy * rr0 * (y * (rr0 * (yy + rr1) + rrrr1)))) * ff
            + yy * (2 * dxx * dy * y * (dyy + rr0) + dyy * (rr1 * (-3 * dyy + 2 * rr0) + 2 * y * rr0 * dy) + rrrr0 * (-2 * y * dy + rr1))) * ff
            + yyy * dy * (dyy * (dyy - 2 * rr0) + rrrr0);
          x /= -2 * ff3 * rr1 * dx * (rr1 * (dxx - rr0) * ff + (-dyy * dxx + rr0 * (dyy + rr1)));
          var xx = x * x;
          var ty = -(-xx * dy * ff + y * (x * dx - rr1)) * ff / (xx * ff2 + yy);
          var tx = -(x * ff * (-rr1 * ff + y * dy) - yy * dx) / (xx * ff2 + yy);
          froms[count] = new CadPoint(x + ovals[1].P0.X, y + ovals[1].P0.Y);
          tos[count] = new CadPoint(tx + ovals[1].P0.X, ty + ovals[1].P0.Y);
          count++;
        }
      }
    }
    return count;
  }
  private static ArcParameter CreateCombinedArc(CadPoint p, double r, double start, double sweep, bool reversed) {
    // A full circle (NaN sweep) or an arc whose first input was not reversed is returned as is.
    // Otherwise the span is turned around to start at its old end with the sweep negated: start 30
    // sweep 60 becomes start 90 sweep −60.
    if (double.IsNaN(sweep) || reversed == false) return new ArcParameter(p, r, start, sweep);
    return new ArcParameter(p, r, CadMath.NormalizeAngle360(start + sweep), -sweep);
  }
  private static (double start, double sweep) CombineArcs(double start1, double sweep1, double start2, double sweep2) {
    // Both arcs arrive normalized by NormalizeArcAngle. In the first case start2 lies within the
    // first arc but not on its end, and the span runs from start1 over start2's offset plus
    // sweep2, but never less than sweep1. Example: (0, 90) with (60, 60) gives (0, 120), and with
    // (30, 20) it gives (0, 90).
    var end1 = CadMath.NormalizeAngle360(start1 + sweep1);
    var end2 = CadMath.NormalizeAngle360(start2 + sweep2);
    if (CadMath.IsAngleContained(start1, end1, start2) && CadMath.FloatEQ(end1, start2) == false) {
      var s = CadMath.SubtractAngleDeg(start2, start1) + sweep2;
      if (s < sweep1) s = sweep1;
      if (CadMath.FloatEQ(s, 360)) return (start1, 360);
      if (CadMath.FloatGT(s, 360)) return (0, double.NaN);
      return (start1, s);
    }
    // In the second case the second arc ends inside the first but not at its start, so the span
    // begins at start2. A span of exactly 360 is kept, a longer one becomes the full circle (0,
    // NaN), and (0, 0) means no overlap.
    if (CadMath.IsAngleContained(start1, end1, end2) && CadMath.FloatEQ(start1, end2) == false) {
      var s = CadMath.SubtractAngleDeg(start1, start2) + sweep1;
      if (CadMath.FloatEQ(s, 360)) return (start2, 360);
      if (CadMath.FloatGT(s, 360)) return (0, double.NaN);
      return (start2, s);
    }
    return (0, 0);
  }
}
