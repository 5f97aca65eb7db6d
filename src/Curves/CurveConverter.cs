/*
 * Converts between circular or elliptic arcs, cubic Bezier curves and cardinal splines. Arcs
 * become cubic control points in three steps: a circular arc is built in an untransformed frame by
 * SmallArcToBezier3, and arcs of 180° or more are first split at a far-side point from
 * GetLargeArcMidPoint; the resulting points are then scaled in Y by flatness, rotated and offset
 * in place. Ellipses are approximated by circular arcs, either with a fixed four-arc formula or by
 * biarc subdivision of one quadrant that is then mirrored. Cubic Beziers become arcs by trying a
 * straight-line or single-arc shortcut first, then splitting convex pieces on an explicit stack
 * until each fits a biarc within epsilon.
 */
using CadMath2D.Parameters;

namespace CadMath2D.Curves;

public static class CurveConverter
{
    /// <summary>
    /// Turning side and size of an arc. Left and Right are arcs under 180°; the Large values are
    /// arcs of 180° or more, which are built as two smaller arcs.
    /// </summary>
    public enum ArcDirection
    {
        Left, // LeftSmall
        Right, // RightSmall
        LeftLarge,
        RightLarge,
    }

    /// <summary>
    /// Maps a signed sweep in degrees to a direction: negative sweeps give Right or RightLarge, all
    /// others Left or LeftLarge. Examples: -90 gives Right, 270 gives LeftLarge, and exactly 180 or
    /// -180 already gives a Large value.
    /// </summary>
    public static ArcDirection GetArcDirection(double sweepAngle)
    {
        if (Math.Abs(sweepAngle) < 180)
            return (sweepAngle < 0) ? ArcDirection.Right : ArcDirection.Left;
        else
            return (sweepAngle < 0) ? ArcDirection.RightLarge : ArcDirection.LeftLarge;
    }

    /// <summary>
    /// Returns only the Bezier control points between p1 and p2, never the endpoints themselves. A
    /// small arc yields two points; a large one yields five (two controls, the arc midpoint, two
    /// controls). A caller therefore places p1 before the result and p2 after it. An empty array
    /// means the radius is too short to span the chord.
    /// </summary>
    public static CadPoint[] ArcToBezier3(CadPoint p1, CadPoint p2, double radius,
        ArcDirection direction)
    {
        switch (direction)
        {
            case ArcDirection.Left:
                return SmallArcToBezier3(p1, p2, radius, true);
            case ArcDirection.Right:
                return SmallArcToBezier3(p1, p2, radius, false);
            case ArcDirection.LeftLarge:
                // A large arc is split at its point farthest from the chord; each half then sweeps
                // under 180° and can use the small-arc conversion with the same turning side.
                var pm1 = GetLargeArcMidPoint(p1, p2, radius, true);
                if (pm1 is null)
                    return Array.Empty<CadPoint>();
                var ret1 = SmallArcToBezier3(p1, pm1, radius, true);
                var ret2 = SmallArcToBezier3(pm1, p2, radius, true);
                if (ret1.Length == 0 || ret2.Length == 0)
                    return Array.Empty<CadPoint>();
                return [ret1[0], ret1[1], pm1, ret2[0], ret2[1]];
            case ArcDirection.RightLarge:
                var pm2 = GetLargeArcMidPoint(p1, p2, radius, false);
                if (pm2 is null)
                    return Array.Empty<CadPoint>();
                var ret3 = SmallArcToBezier3(p1, pm2, radius, false);
                var ret4 = SmallArcToBezier3(pm2, p2, radius, false);
                if (ret3.Length == 0 || ret4.Length == 0)
                    return Array.Empty<CadPoint>();
                return [ret3[0], ret3[1], pm2, ret4[0], ret4[1]];
            default:
                return Array.Empty<CadPoint>();
        }
    }

    /// <summary>
    /// Builds the arc on a circle about the origin from the start and sweep angles and converts it.
    /// Every point is then mapped onto an elliptic arc: Y is scaled by flatness first, so the
    /// squash acts along the unrotated axis, then rotation by angleDeg and translation to p0
    /// follow. Applying one affine map to all control points yields the Bezier of the mapped curve.
    /// Returns 4 points for a small arc, 7 for a large one, or none if the conversion yields
    /// nothing.
    /// </summary>
    public static CadPoint[] ArcToBezier3(CadPoint p0, double radius, double flatness,
        double angleDeg, double startAngle, double sweepAngle)
    {
        var lp = new List<CadPoint>();
        var p1 = CadPoint.Pole(radius, CadMath.DegToRad(startAngle));
        var p2 = CadPoint.Pole(radius, CadMath.DegToRad(startAngle + sweepAngle));
        if (Math.Abs(sweepAngle) < 180)
        {
            var pc = ArcToBezier3(p1, p2, radius, (sweepAngle < 0) ? CurveConverter.ArcDirection.Right : CurveConverter.ArcDirection.Left);
            if (pc.Length != 0)
            {
                lp.Add(p1);
                lp.AddRange(pc);
                lp.Add(p2);
            }
        }
        else
        {
            var pc = ArcToBezier3(p1, p2, radius, (sweepAngle < 0) ? CurveConverter.ArcDirection.RightLarge : CurveConverter.ArcDirection.LeftLarge);
            if (pc.Length != 0)
            {
                lp.Add(p1);
                lp.AddRange(pc);
                lp.Add(p2);
            }
        }
        var angle = CadMath.DegToRad(angleDeg);
        foreach (var p in lp)
        {
            // Points are changed in place, so each must be a distinct instance or it would be
            // transformed twice.
            p.Y = p.Y * flatness;
            p.Rotate(angle);
            p.Offset(p0);
        }
        return lp.ToArray();
    }

    /// <summary>
    /// Elliptic arc between two given endpoints. p2 is taken relative to p1, rotated back by
    /// angleDeg and its Y divided by flatness; this turns the ellipse into a circle of the given
    /// radius with p1 at the origin. The circular arc is converted there, and the control points
    /// are mapped back by scaling, rotating and offsetting by p1. As in the first overload, only
    /// control points are returned, and a direction outside the four cases leaves the result empty.
    /// </summary>
    public static CadPoint[] ArcToBezier3(CadPoint p1, CadPoint p2, double radius,
        double flatness, double angleDeg, ArcDirection direction)
    {
        var angle = CadMath.DegToRad(angleDeg);
        var pp1 = p2 - p1;
        var pp2 = pp1.RotatePoint(-angle);
        // flatness must be nonzero; it is the Y scale of the ellipse relative to the circle.
        pp2.Y /= flatness;
        var p0a = new CadPoint();
        CadPoint[] ret = [];
        switch (direction)
        {
            case ArcDirection.Left:
                ret = SmallArcToBezier3(p0a, pp2, radius, true);
                break;
            case ArcDirection.Right:
                ret = SmallArcToBezier3(p0a, pp2, radius, false);
                break;
            case ArcDirection.LeftLarge:
                {
                    var pm = GetLargeArcMidPoint(p0a, pp2, radius, true);
                    if (pm is null)
                        return Array.Empty<CadPoint>();
                    var ret1 = SmallArcToBezier3(p0a, pm, radius, true);
                    var ret2 = SmallArcToBezier3(pm, pp2, radius, true);
                    if (ret1.Length == 0 || ret2.Length == 0)
                        return Array.Empty<CadPoint>();
                    ret = [ret1[0], ret1[1], pm, ret2[0], ret2[1]];
                    break;
                }
            case ArcDirection.RightLarge:
                {
                    var pm = GetLargeArcMidPoint(p0a, pp2, radius, false);
                    if (pm is null)
                        return Array.Empty<CadPoint>();
                    var ret3 = SmallArcToBezier3(p0a, pm, radius, false);
                    var ret4 = SmallArcToBezier3(pm, pp2, radius, false);
                    if (ret3.Length == 0 || ret4.Length == 0)
                        return Array.Empty<CadPoint>();
                    ret = [ret3[0], ret3[1], pm, ret4[0], ret4[1]];
                    break;
                }
        }
        foreach (var p in ret)
        {
            p.Y = p.Y * flatness;
            p.Rotate(angle);
            p.Offset(p1);
        }

        return ret;
    }

    /// <summary>
    /// Builds a full circle of the given radius about the origin from four 90° left arcs through
    /// (r,0), (0,r), (-r,0), (0,-r) and back. The result has 13 points: each quarter's start and
    /// its two controls, plus the closing point. The points are then mapped to an ellipse with the
    /// same scale, rotate and offset steps as the arc overloads.
    /// </summary>
    public static CadPoint[] CircleToBezier3(CadPoint p0, double radius, double flatness, double angleDeg)
    {
        var p1 = new CadPoint(radius, 0);
        var p2 = new CadPoint(0, radius);
        var p3 = new CadPoint(-radius, 0);
        var p4 = new CadPoint(0, -radius);
        // A separate instance equal to p1 closes the path; reusing p1 would make the in-place
        // transform below act on it twice.
        var p5 = new CadPoint(radius, 0);
        var arc12 = ArcToBezier3(p1, p2, radius, CurveConverter.ArcDirection.Left);
        var arc23 = ArcToBezier3(p2, p3, radius, CurveConverter.ArcDirection.Left);
        var arc34 = ArcToBezier3(p3, p4, radius, CurveConverter.ArcDirection.Left);
        var arc45 = ArcToBezier3(p4, p5, radius, CurveConverter.ArcDirection.Left);
        var lp = new List<CadPoint>();
        lp.Add(p1);
        lp.AddRange(arc12);
        lp.Add(p2);
        lp.AddRange(arc23);
        lp.Add(p3);
        lp.AddRange(arc34);
        lp.Add(p4);
        lp.AddRange(arc45);
        lp.Add(p5);
        var angle = CadMath.DegToRad(angleDeg);
        foreach (var p in lp)
        {
            p.Y = p.Y * flatness;
            p.Rotate(angle);
            p.Offset(p0);
        }
        return lp.ToArray();
    }

    /// <summary>
    /// Four-arc ellipse with semi-axes radius and radius·flatness. Arcs of radius xd cap the ends
    /// of the major axis and arcs of radius yd cap the minor axis; their centers sit on the axes at
    /// major−xd and minor−yd from p0. Example: radius 2 and flatness 0.5 give xd ≈ 0.691 and yd ≈
    /// 3.618, an end-cap sweep of 2·atan(2) ≈ 126.87° and a side sweep of ≈ 53.13°, so the four
    /// sweeps add to 360°. Arcs are ordered +X, +Y, −X, −Y.
    /// </summary>
    public static ArcParameter[] ApproximateEllipseBy4Arcs(CadPoint p0, double radius, double flatness)
    {
        double major = radius;
        double minor = radius * flatness;
        double major2 = major * major;
        double minor2 = minor * minor;
        // [Blanco 1999] https://doi.org/10.1016/S0167-8396(99)00026-9
        // [Parcero 2020] https://doi.org/10.1137/20M1326933
        double xd = (major2 + minor2 - (major - minor) * Math.Sqrt(major2 + minor2)) / (2 * major);
        double yd = (major2 + minor2 + (major - minor) * Math.Sqrt(major2 + minor2)) / (2 * minor);

        // Half sweep of each major-axis arc; startAngle2 is its complement and is the half sweep
        // of each minor-axis arc.
        var startAngle = CadMath.RadToDeg360(Math.Atan(major / minor));
        var startAngle2 = CadMath.RadToDeg360(Math.Atan(minor / major));
        CadPoint px = new CadPoint(major - xd, 0);
        CadPoint py = new CadPoint(0, minor - yd);
        ArcParameter[] arcs = [
            new ArcParameter(p0 + px, xd, CadMath.NormalizeAngle360(-startAngle), startAngle * 2),
            new ArcParameter(p0 + py, yd, CadMath.NormalizeAngle360(-startAngle2 + 90), startAngle2 * 2),
            new ArcParameter(p0 - px, xd, CadMath.NormalizeAngle360(-startAngle + 180), startAngle * 2),
            new ArcParameter(p0 - py, yd, CadMath.NormalizeAngle360(-startAngle2 + 270), startAngle2 * 2),
            ];
        foreach (var arc in arcs)
        {
            arc.StartAngle = CadMath.NormalizeAngle360(arc.StartAngle);
        }
        return arcs;
    }

    /// <summary>
    /// Adaptive ellipse approximation. The first quadrant of the parametric ellipse (t from 0 to
    /// π/2) is split until each interval fits a biarc within epsilon, and those arcs are then
    /// mirrored into the other three quadrants. Throws ArithmeticException when a tangent
    /// intersection, a nearest point or a biarc center cannot be found.
    /// </summary>
    public static List<ArcParameter> ApproximateEllipseByArcs(CadPoint p0, double radius, double flatness, double epsilon)
    {
        var arcs = new List<ArcParameter>();
        double major = radius;
        double minor = radius * flatness;
        var stack = new Stack<(double, double)>();
        // Parameter intervals still to test. Popping gives the lowest interval first, so arcs are
        // collected in increasing t, from (major, 0) to (0, minor).
        stack.Push((0, CadMath.HalfPI));
        CadPoint p0a = new CadPoint();
        while (stack.Count > 0)
        {
            var (t1, t2) = stack.Pop();
            // p1t and p2t are the derivatives of (major·cos t, minor·sin t), i.e. the tangent
            // directions at p1 and p2.
            var p1t = new CadPoint(-major * Math.Sin(t1), minor * Math.Cos(t1));
            var p2t = new CadPoint(-major * Math.Sin(t2), minor * Math.Cos(t2));
            var p1 = new CadPoint(major * Math.Cos(t1), minor * Math.Sin(t1));
            var p2 = new CadPoint(major * Math.Cos(t2), minor * Math.Sin(t2));

            var ret = CrossPointHelper.GetCrossPoint(
                p1, p1 + p1t, p2, p2 + p2t);
            if (ret.Flag == CrossPointHelper.CrossPointFlag.None)
                throw new ArithmeticException("ApproximateEllipseByArcs() : Not found cross point of tangent lines");
            // The incenter of the triangle formed by the two endpoints and the tangent
            // intersection is used as the joint of the two arcs. Its distance to the ellipse
            // decides whether the interval is fine enough.
            var pic = PolylineHelper.GetIncenterPoint(p1, p2, ret.P);

            var near = CircleHelper.GetNearPointOnCircle(p0a, radius, flatness, 0, pic);
            if (near == null)
                throw new ArithmeticException("ApproximateEllipseByArcs() : GetNearPointOnCircle() return null");
            var dist = near.Item2;
            if (dist > epsilon)
            {
                // Pushing the upper half first means the lower half is popped next, keeping the
                // arcs in order.
                var tm = (t1 + t2) / 2;
                stack.Push((tm, t2));
                stack.Push((t1, tm));
            }
            else
            {
                // Each arc is tangent to the ellipse at its outer endpoint and passes through the
                // joint pic.
                var ret1 = CalcBiArcCenter(p1, p1 + p1t, pic);
                if (ret1.Flag == CrossPointHelper.CrossPointFlag.None)
                    throw new ArithmeticException("ApproximateEllipseByArcs() : not found center1");
                var ret2 = CalcBiArcCenter(p2, p2 + p2t, pic);
                if (ret2.Flag == CrossPointHelper.CrossPointFlag.None)
                    throw new ArithmeticException("ApproximateEllipseByArcs() : not found center2");
                var r1 = (p1 - ret1.P).Hypot();
                var sa1 = (p1 - ret1.P).GetAngle360();
                // Math.Asin of the cross product of the unit radii gives the sweep, so each arc's
                // sweep comes out within 90°. Centers are computed about the origin and shifted by
                // p0 when stored.
                var sw1 = CadMath.RadToDeg360(Math.Asin(CadPoint.Cross((p1 - ret1.P).UnitPoint(), (pic - ret1.P).UnitPoint())));
                var r2 = (p2 - ret2.P).Hypot();
                var sa2 = (pic - ret2.P).GetAngle360();
                var sw2 = CadMath.RadToDeg360(Math.Asin(CadPoint.Cross((pic - ret2.P).UnitPoint(), (p2 - ret2.P).UnitPoint())));
                arcs.Add(new ArcParameter(p0 + ret1.P, r1, sa1, sw1));
                arcs.Add(new ArcParameter(p0 + ret2.P, r2, sa2, sw2));
            }
        }
        var retArcs = new List<ArcParameter>();
        // arcs has an even count n, since two are added per accepted interval, and the result has
        // 4n − 4 arcs; n = 2 yields 4. arcs[0] touches the ellipse at (major, 0), where its normal
        // is the X axis, so it is mirrored across that axis by starting at −sweep with double the
        // sweep. The last arc is likewise doubled across the Y axis, and the inner arcs are copied
        // four ways.
        if (arcs.Count > 0)
        {
            retArcs.Add(new ArcParameter(arcs[0].P0, arcs[0].Radius, -arcs[0].SweepAngle, arcs[0].SweepAngle * 2));
            for (int i = 1; i < arcs.Count - 1; i++)
            {
                retArcs.Add(arcs[i]);
            }
            retArcs.Add(new ArcParameter(arcs.Last().P0, arcs.Last().Radius, arcs.Last().StartAngle, arcs.Last().SweepAngle * 2));
            // Second quadrant: inner arcs in reverse order, reflected across the vertical line
            // through p0. Reflecting the angle range [s, s+w] gives a start of 180 − (s + w) with
            // the same sweep.
            for (int i = arcs.Count - 2; i >= 1; i--)
            {
                var sp = new CadPoint(p0.X - (arcs[i].P0.X - p0.X), arcs[i].P0.Y);
                retArcs.Add(new ArcParameter(sp, arcs[i].Radius, 180.0 - (arcs[i].StartAngle + arcs[i].SweepAngle), arcs[i].SweepAngle));
            }

            // Arc at (−major, 0): arcs[0] reflected across the vertical line, spanning 180 ± its
            // sweep.
            var sp1 = new CadPoint(p0.X - (arcs[0].P0.X - p0.X), arcs[0].P0.Y);
            retArcs.Add(new ArcParameter(sp1, arcs[0].Radius, 180.0 - arcs[0].SweepAngle, arcs[0].SweepAngle * 2));
            // Third quadrant: inner arcs rotated 180° about p0, which adds 180 to the start angle.
            for (int i = 1; i < arcs.Count - 1; i++)
            {
                var p = arcs[i].P0.RotatePoint(p0, Math.PI);
                retArcs.Add(new ArcParameter(p, arcs[i].Radius, 180.0 + arcs[i].StartAngle, arcs[i].SweepAngle));
            }
            // Arc at (0, −minor): the last arc rotated 180° about p0 with its sweep doubled.
            var sp2 = arcs.Last().P0.RotatePoint(p0, Math.PI);
            retArcs.Add(new ArcParameter(sp2, arcs.Last().Radius, 180.0 + arcs.Last().StartAngle, arcs.Last().SweepAngle * 2));
            // Fourth quadrant: inner arcs in reverse order, reflected across the horizontal line
            // through p0, which gives a start of 360 − (s + w).
            for (int i = arcs.Count - 2; i >= 1; i--)
            {
                var sp = new CadPoint(arcs[i].P0.X, p0.Y - (arcs[i].P0.Y - p0.Y));
                retArcs.Add(new ArcParameter(sp, arcs[i].Radius, 360.0 - (arcs[i].StartAngle + arcs[i].SweepAngle), arcs[i].SweepAngle));
            }
        }
        return retArcs;
    }

    /// <summary>
    /// Converts a cardinal spline through points into a cubic Bezier point list: the first point,
    /// then three points (two controls and the segment end) per segment, 1 + 3·segments in all.
    /// Segment i, from points[i] to points[i+1], gets the controls points[i] + (points[i+1] −
    /// points[i−1])·tension/3 and points[i+1] − (points[i+2] − points[i])·tension/3. Example: 3
    /// open points give 7 points, while 3 closed points give 10, ending on a copy of points[0].
    /// Fewer than two points give an empty list, and exactly two give a straight segment whose
    /// controls sit on its endpoints.
    /// </summary>
    public static List<CadPoint> SplineToBezier(IReadOnlyList<CadPoint> points, double tension, bool isClosed)
    {
        int count = points.Count;
        var pts = new List<CadPoint>();

        if (count < 2)
            return pts;
        if (count == 2)
        {
            pts.Add(points[0].Copy());
            pts.Add(points[0].Copy());
            pts.Add(points[1].Copy());
            pts.Add(points[1].Copy());
            return pts;
        }

        pts.Add(points[0].Copy());

        int aCount = (isClosed) ? count : count - 1;
        for (int i = 0; i < aCount; i++)
        {
            int pre = i - 1;
            // Open ends have no outer neighbor, so the missing one is replaced by the end point
            // itself: pre is 0 at the start and post2 is clamped to count − 1 at the end. Closed
            // splines wrap indices around instead.
            if (i == 0) pre = (isClosed) ? count - 1 : 0;
            int post = i + 1;
            int post2 = i + 2;
            if (isClosed)
            {
                post %= count;
                post2 %= count;
            }
            else
            {
                post2 = (post2 < count) ? post2 : count - 1;
            }

            var p = points[pre];
            var p0 = points[i];
            var p1 = points[post];
            var p2 = points[post2];
            var c1 = (p1 - p) / 3 * tension;
            var c2 = (p0 - p2) / 3 * tension;
            pts.Add(p0 + c1);
            pts.Add(p1 + c2);
            pts.Add(p1.Copy());
        }

        return pts;
    }

    /// <summary>
    /// Approximates one cubic Bezier by circular arcs within epsilon, in curve order. Cheap cases
    /// go first: a straight curve becomes alternating shallow arcs, and a curve close to one arc
    /// becomes that arc. Otherwise the curve is cut into convex pieces, and each piece is tested as
    /// a biarc and halved while it does not fit. More than 100 pending pieces throws
    /// ArithmeticException.
    /// </summary>
    public static List<ArcParameter> Bezier3ToArcs(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double epsilon = 5e-2) // 0.05
    {
        var ret = new List<ArcParameter>();
        var stack = new Stack<(CadPoint, CadPoint, CadPoint, CadPoint)>();
        var origin = new CadPoint();
        // The controls are copied because AddArcIfZeroControlPoint may move them, and that must
        // not change the caller's points.
        var c1 = p1.Copy();
        var c2 = p2.Copy();
        if (AddArcIfZeroControlPoint(ret, p0, c1, c2, p3, epsilon))
            return ret;
        if (AddArcIfSimpleArc(ret, p0, c1, c2, p3, epsilon))
            return ret;

        var pts = BezierHelper.GetConvexBezier3Curves(p0 - origin, c1 - origin, c2 - origin, p3 - origin);
        // Pieces share end points in one flat list, four points per piece with stride 3. They are
        // pushed last-first so the first piece is popped first.
        for (int i = pts.Count - 1; i >= 3; i -= 3)
        {
            stack.Push((pts[i - 3], pts[i - 2], pts[i - 1], pts[i]));
        }

        while (stack.Count > 0)
        {
            if (stack.Count > 100)
                throw new ArithmeticException("Bezier3ToArcs: use too many stack.");
            var pp = stack.Pop();
            // Intersects the start tangent line (through p0 and p1) with the end tangent line
            // (through p3 and p2). No intersection, or a negative parameter on either line, leads
            // to halving the piece.
            var ll = CrossPointHelper.GetCrossParameter(pp.Item1, pp.Item2, pp.Item4, pp.Item3);
            if (ll is null || CadMath.FloatLT(ll.T1, 0) || CadMath.FloatLT(ll.T2, 0))
            {
                SplitAndPushBezier3(stack, pp, 0.5);
            }
            else
            {
                // The joint ps is the incenter of the triangle formed by the tangent intersection
                // and both ends; the piece is accepted only if ps lies within epsilon of the
                // curve.
                var ps = PolylineHelper.GetIncenterPoint(ll.P, pp.Item1, pp.Item4);
                var ret1 = BezierHelper.GetNearPointOnBezier(pp.Item1, pp.Item2, pp.Item3, pp.Item4, ps);
                var rt1 = ret1.Item2;
                if (CadMath.FloatLE(rt1, epsilon))
                {
                    var retc = CalcBiArcCenter(pp.Item1, pp.Item2, ps);
                    if (retc.Flag == CrossPointHelper.CrossPointFlag.None)
                    {
                        continue;
                    }
                    var v1 = (pp.Item1 - retc.P).UnitPoint();
                    var v2 = (ps - retc.P).UnitPoint();
                    // A non-negative dot product keeps each arc's sweep within ±90°, the range
                    // Math.Asin can return; wider arcs are halved instead.
                    if (CadMath.FloatGE(CadPoint.Dot(v1, v2), 0.0))
                    {
                        var dr = (pp.Item1 - retc.P).Hypot();
                        var dsa = (pp.Item1 - retc.P).GetAngle();
                        var dsw = Math.Asin(CadPoint.Cross(v1, v2));

                        var ret4 = CalcBiArcCenter(pp.Item4, pp.Item3, ps);
                        if (ret4.Flag == CrossPointHelper.CrossPointFlag.None)
                        {
                            continue;
                        }
                        var v3 = (pp.Item4 - ret4.P).UnitPoint();
                        var v4 = (ps- ret4.P).UnitPoint();
                        if (CadMath.FloatGE(CadPoint.Dot(v3, v4), 0.0))
                        {
                            var dr4 = (pp.Item4 - ret4.P).Hypot();
                            var dsa4 = (ps - ret4.P).GetAngle();
                            var dsw4 = Math.Asin(CadPoint.Cross(v4, v3));

                            // Sweeps are stored signed in degrees, so they carry the turning
                            // direction.
                            ret.Add(new ArcParameter(retc.P + origin, dr, CadMath.RadToDeg360(dsa), CadMath.RadToDeg(dsw)));
                            ret.Add(new ArcParameter(ret4.P + origin, dr4, CadMath.RadToDeg360(dsa4), CadMath.RadToDeg(dsw4)));
                            continue;
                        }
                    }
                }
                SplitAndPushBezier3(stack, pp, 0.5);
            }
        }
        return ret;
    }

    /// <summary>
    /// Runs the single-curve conversion on each cubic segment enumerated from a Bezier point list
    /// and concatenates the arcs in segment order.
    /// </summary>
    public static List<ArcParameter> Bezier3ToArcs(IReadOnlyList<CadPoint> bezierPoints, double epsilon = 5e-2) // 0.05
    {
        var tmp = new List<ArcParameter>();
        Beziers.EnumBezier3Points(bezierPoints,
            (CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, int index) =>
            {
                var ret = Bezier3ToArcs(p0, p1, p2, p3, epsilon);
                tmp.AddRange(ret);
                return true;
            });
        return tmp;
    }

    /// <summary>
    /// Finds the center of the circle that is tangent to the line p0→p1 at p0 and passes through g:
    /// the intersection of the normal at p0 with the perpendicular bisector of p0 and g. mid is
    /// taken before vgp1 is rotated in place, because it needs the unrotated vector.
    /// </summary>
    private static CrossPointHelper.CrossPoint CalcBiArcCenter(CadPoint p0, CadPoint p1, CadPoint g)
    {
        CadPoint pt2 = (p1 - p0).Rotate90Point();
        var vgp1 = g - p0;
        var mid = p0 + vgp1 / 2.0;
        vgp1.Rotate90();
        return CrossPointHelper.GetCrossPoint(p0, p0 + pt2, mid, mid + vgp1);
    }

    /// <summary>
    /// Handles two cases. A control point equal to its endpoint is moved 1% along the chord so a
    /// direction can be computed; this changes p1 and p2. If both controls then lie on the chord
    /// line, the curve is straight and is replaced by num chords of at most 100·epsilon each, each
    /// bridged by an arc bulging epsilon off the line on alternating sides. Example: length 12 and
    /// epsilon 0.05 give ce 5 and num 3, so three 4-unit arcs. Returns true in that case even if an
    /// arc could not be built.
    /// </summary>
    private static bool AddArcIfZeroControlPoint(List<ArcParameter> ret,
        CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double epsilon)
    {
        var ps = p3 - p0;
        if (CadPoint.PointEQ(p0, p1))
            p1.Set(ps * 0.01 + p0);
        if (CadPoint.PointEQ(p3, p2))
            p2.Set(-ps * 0.01 + p3);
        var us = ps.UnitPoint();
        if (CadMath.FloatEQ(Math.Abs(CadPoint.Dot(us, (p1 - p0).UnitPoint())), 1) &&
            CadMath.FloatEQ(Math.Abs(CadPoint.Dot(-us, (p2 - p3).UnitPoint())), 1))
        {
            us.Rotate90();
            double ce = 100 * epsilon;
            int num = (int)((p3 - p0).Hypot() / ce + 1);
            double dt = 1.0 / num;
            double sg = 1.0;
            for (int i = 0; i < num; i++)
            {
                var pc1 = ps * (i * dt) + p0;
                var pc2 = ps * ((i + 1) * dt) + p0;
                var arc = CircleHelper.CreateArcFrom3P(pc1, pc2, (pc1 + pc2) / 2.0 + us * epsilon * sg);
                if (arc is not null)
                    ret.Add(arc);
                sg = -sg;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fits the circle through both ends and the curve midpoint B(0.5). It accepts that arc only if
    /// B(0.25) and B(0.75) lie within epsilon of it; a null arc or a null nearest point means no
    /// fit.
    /// </summary>
    private static bool AddArcIfSimpleArc(List<ArcParameter> ret,
        CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double epsilon)
    {
        ArcParameter? arc = CircleHelper.CreateArcFrom3P(p0, p3, Beziers.GetBezier3Point(p0, p1, p2, p3, 0.5));
        if (arc is null)
            return false;
        var pc125 = Beziers.GetBezier3Point(p0, p1, p2, p3, 0.25);
        var retArc125 = CircleHelper.GetNearPointOnArc(
            arc.P0, arc.Radius, 1, 0, arc.StartAngle, arc.SweepAngle, pc125);
        if (retArc125 == null)
            return false;
        if (CadMath.FloatGT(retArc125.Item2, epsilon))
            return false;
        var pc375 = Beziers.GetBezier3Point(p0, p1, p2, p3, 0.75);
        var retArc375 = CircleHelper.GetNearPointOnArc(
            arc.P0, arc.Radius, 1, 0, arc.StartAngle, arc.SweepAngle, pc375);
        if (retArc375 == null)
            return false;
        if (CadMath.FloatGT(retArc375.Item2, epsilon))
            return false;
        ret.Add(arc);
        return true;
    }

    /// <summary>
    /// SplitBezier3 yields seven points, and the two halves share index 3. The shared point is
    /// copied so the halves hold distinct instances. The second half is pushed first so the first
    /// half is processed next.
    /// </summary>
    private static void SplitAndPushBezier3(Stack<(CadPoint, CadPoint, CadPoint, CadPoint)> stack,
        (CadPoint, CadPoint, CadPoint, CadPoint) pp, double t)
    {
        var pr1 = BezierHelper.SplitBezier3(pp.Item1, pp.Item2, pp.Item3, pp.Item4, t);
        stack.Push((pr1[3].Copy(), pr1[4], pr1[5], pr1[6]));
        stack.Push((pr1[0], pr1[1], pr1[2], pr1[3]));
    }

    /// <summary>
    /// Returns the point of the large arc farthest from the chord, on a circle of the given radius
    /// through p1 and p2. The center lies sqrt(r² − (l/2)²) from the chord midpoint, and this point
    /// lies r beyond it on the same line. It is on the side opposite to where SmallArcToBezier3
    /// puts the center for the same isLeft. Example: r 1 and chord √2 give an offset of about 0.707
    /// + 1 = 1.707. Returns null when the chord is longer than the diameter.
    /// </summary>
    private static CadPoint? GetLargeArcMidPoint(CadPoint p1, CadPoint p2, double radius, bool isLeft)
    {
        var vl = p2 - p1;
        var l = vl.Hypot();
        var ll = radius * radius - l * l / 4.0;
        if (CadMath.FloatLT(ll, 0))
            return null;
        // A value equal to zero within tolerance is set to exactly zero, so Math.Sqrt cannot
        // receive a tiny negative number.
        if (CadMath.FloatEQ(ll, 0))
            ll = 0;
        var dl = Math.Sqrt(ll) + radius;
        vl.Unit();
        if (isLeft)
            vl.RotateM90();
        else
            vl.Rotate90();
        vl.Magnify(dl);
        return (p2 + p1) / 2.0 + vl;
    }

    /// <summary>
    /// Computes the control points of the arc under 180° from p1 to p2 on a circle of the given
    /// radius; isLeft selects the side of the center. vp1 and vp2 are the radii turned by 90°, i.e.
    /// the tangents at the ends, each of length radius. The controls are p1 + t·vp1 and p2 + t·vp2,
    /// with one t for both.
    /// </summary>
    private static CadPoint[] SmallArcToBezier3(CadPoint p1, CadPoint p2, double radius, bool isLeft)
    {
        var vl = p2 - p1;
        var l = vl.Hypot();
        var ll = radius * radius - l * l / 4.0;
        if (CadMath.FloatLT(ll, 0))
            return Array.Empty<CadPoint>();
        if (CadMath.FloatEQ(ll, 0))
            ll = 0;
        var dl = Math.Sqrt(ll);
        vl.Unit();
        if (isLeft)
            vl.Rotate90();
        else
            vl.RotateM90();
        vl.Magnify(dl);
        var pc = (p2 + p1) / 2.0 + vl;

        var vp1 = p1 - pc;
        var vp2 = p2 - pc;
        if (isLeft)
        {
            vp1.Rotate90();
            vp2.RotateM90();
        }
        else
        {
            vp1.RotateM90();
            vp2.Rotate90();
        }
        // t is chosen so the Bezier midpoint lies on the circle. B(0.5) − center = pp + t·vm with
        // vm = 0.375(vp1 + vp2), and |pp + t·vm|² = r² becomes a·t² + 2b·t + c = 0, whose larger
        // root is taken. Example: the unit quarter circle from (1,0) to (0,1) about the origin,
        // with tangents (0,1) and (1,0), gives a 0.28125, b 0.375, c −0.5 and t ≈ 0.5523.
        var pp = (p1 + p2) / 2.0 - pc;
        var vm = (vp1 + vp2) * 0.375;
        var a = vm.X * vm.X + vm.Y * vm.Y;
        var b = pp.X * vm.X + pp.Y * vm.Y;
        var c = pp.X * pp.X + pp.Y * pp.Y - radius * radius;
        var s = b * b - a * c;
        if (s < 0)
            return Array.Empty<CadPoint>();
        var t1 = (Math.Sqrt(s) - b) / a;
        return
        [
            new CadPoint(p1.X + t1 * vp1.X, p1.Y + t1 * vp1.Y), // p1 control point
            new CadPoint(p2.X + t1 * vp2.X, p2.Y + t1 * vp2.Y), // p2 control point
        ];
    }
}
