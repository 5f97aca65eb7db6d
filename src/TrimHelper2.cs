/*
 * Splits a line, polyline, cubic Bezier chain, oval or oval arc where other geometry crosses it,
 * keeping the piece around a picked point separate from the leftovers. Each Split method first
 * resolves the pick with its Get...HitPoint helper; if the pick misses, it returns a copy of the
 * source in RemainList with Select unset. It then collects crossing points from the caller's func
 * and tags them with VertexFlag alongside the hit and the shape's own ends or vertices. It sorts
 * these entries along the shape, and the nearest crossings on each side of the hit bound the
 * selected piece. The Create helpers rebuild the selected and remaining pieces, returning null for
 * zero-length results.
 */
using CadMath2D.Curves;
using CadMath2D.Parameters;

namespace CadMath2D;

public static class TrimHelper2 {
    /// <summary>
    /// Select is the piece that contains the hit; it stays unset when the pick misses. RemainList
    /// holds the other pieces. Only code in this assembly can construct the result or assign
    /// Select.
    /// </summary>
    public class SplitResult {
        public IFigureParameter Select {
            get;
            internal set;
        }
        public List<IFigureParameter> RemainList {
            get;
        } = new List<IFigureParameter>();

        internal SplitResult() { }
    }

    /// <summary>
    /// Tags the sorted entries. Cross entries are the only ones that bound the selected piece.
    /// Terminal entries mark shape ends or vertices to copy, and exactly one Hit entry marks the
    /// pick.
    /// </summary>
    private enum VertexFlag {
        Terminal = 0,
        Cross = 1,
        Hit = 2
    }

    /// <summary>
    /// Works in the segment parameter t, where 0 is P0 and 1 is P1. With crossings at t=0.3 and 0.7
    /// and a hit at 0.5, Select is 0.3..0.7, and RemainList holds 0.7..1 followed by 0..0.3.
    /// </summary>
    public static SplitResult SplitLine(LineParameter src, CadPoint hit, bool hitExactly, Func<CadPoint, CadPoint, IReadOnlyList<CadPoint>> func) {
        SplitResult result = new SplitResult();
        // Without hitExactly this is the perpendicular foot of hit, which is used even when it
        // falls off the segment.
        CadPoint? hitPoint = GetLineHitPoint(src, hit, hitExactly);
        if (hitPoint == null) {
            result.RemainList.Add(src.Copy());
            return result;
        }

        var cpp = func(src.P0, src.P1);
        var cps = new List<(double,VertexFlag)>();
        // func may return points beyond the segment; only those with t in [0,1] within tolerance
        // count as crossings.
        foreach (var p in cpp) {
            double t = CadPointHelper.GetPointParameter(src.P0, src.P1, p);
            if (CadMath.FloatGE(t, 0) && CadMath.FloatLE(t, 1)) {
                cps.Add((t, VertexFlag.Cross));
            }
        }
        cps.Add((CadPointHelper.GetPointParameter(src.P0, src.P1, hitPoint), VertexFlag.Hit));
        // Sorting before adding the two Terminal entries keeps them at the ends, so the Hit entry
        // always has a neighbour on each side at h0-1 and h0+1.
        cps.Sort((a, b) => Math.Sign(a.Item1 - b.Item1));
        cps.Insert(0, (0, VertexFlag.Terminal));
        cps.Add((1, VertexFlag.Terminal));

        int h0 = cps.FindIndex(it => it.Item2 == VertexFlag.Hit);

        // The hit's immediate neighbours are the nearest crossings, or the segment ends when no
        // crossing lies on that side.
        result.Select = CreateLine(src, cps[h0 - 1].Item1, cps[h0 + 1].Item1)!;
        // Unless the next entry is already the t=1 terminal, the part from the next crossing to P1
        // remains.
        if (h0 < cps.Count - 2) {
            LineParameter? remained = CreateLine(src, cps[h0 + 1].Item1, cps[^1].Item1);
            if (remained != null) {
                result.RemainList.Add(remained);
            }
        }
        // h0 greater than 1 means a crossing precedes the hit, so the part from P0 up to that
        // crossing remains.
        if (h0 > 1) {
            LineParameter? remained = CreateLine(src, cps[0].Item1, cps[h0 - 1].Item1);
            if (remained != null) {
                result.RemainList.Add(remained);
            }
        }
        return result;
    }

    /// <summary>
    /// Entries are (edge index, t on that edge, flag), and they are ordered by index+t as one
    /// running parameter along the polyline. For example, t=0.4 on edge 2 sorts as 2.4.
    /// </summary>
    public static SplitResult SplitPolyline(PolylineParameter src, CadPoint hit, bool hitExactly, Func<CadPoint, CadPoint, IReadOnlyList<CadPoint>> func) {
        SplitResult result = new SplitResult();

        var poly = new List<CadPoint>(src.Points);
        // The working copy passes through Degenerate, and the edge indices used from here on refer
        // to it rather than to src.Points.
        PolylineHelper.Degenerate(poly, src.IsClosed, false);
        if(poly.Count < 2) {
            result.RemainList.Add(src.Copy());
            return result;
        }

        PolylineHelper.PolylineEdgePoint? hitPoint = GetPolylineHitPoint(poly, src.IsClosed, hit, hitExactly);
        if (hitPoint == null) {
            result.RemainList.Add(src.Copy());
            return result;
        }
        int hitIndex = hitPoint.Index;
        var hitP = hitPoint.P;
        // The modulo gives the closing edge of a closed polyline its far end at poly[0].
        double hitT = CadPointHelper.GetPointParameter(poly[hitIndex], poly[(hitIndex + 1) % poly.Count], hitP);

        var cps = new List<(int, double, VertexFlag)>();
        PolylineHelper.EnumPoints(poly, src.IsClosed, (p0, p1, i) => {
            foreach (var cp in func(p0, p1)) {
                double t = CadPointHelper.GetPointParameter(p0, p1, cp);
                // The half-open range [0,1) records a crossing at a shared vertex once, as t=0 of
                // the following edge.
                if (CadMath.FloatGE(t, 0) && CadMath.FloatLT(t, 1)) {
                    cps.Add((i, t, VertexFlag.Cross));
                }
            }
            return true;
        });
        // A closed polyline needs at least two crossings to be cut into two pieces, so with fewer
        // the whole shape is selected.
        if (cps.Count == 0 || (cps.Count == 1 && src.IsClosed)) {
            result.Select = src.Copy();
            return result;
        }
        // Each vertex gets a Terminal entry at t=0, unless a crossing already sits exactly on that
        // vertex; the crossing then stands in for it.
        for (int i = 0; i < poly.Count; i++) {
            if (cps.FindIndex(x => (x.Item3 == VertexFlag.Cross) && (x.Item1 == i) && (x.Item2 == 0)) < 0) {
                cps.Add((i, 0, VertexFlag.Terminal));
            }
        }
        cps.Add((hitIndex, hitT, VertexFlag.Hit));
        cps.Sort((a, b) => (a.Item1 + a.Item2).CompareTo(b.Item1 + b.Item2));


        // For a closed shape, the search wraps around the sorted list in both directions from the
        // hit. The selected loop runs from the previous crossing to the next one, and the
        // remainder runs from the next crossing back around to the previous one.
        if (src.IsClosed) {
            int h0 = cps.FindIndex(x => x.Item3 == VertexFlag.Hit);
            int fIndex = -1, rIndex = -1;
            for (int i = 1; i < cps.Count; i++) {
                if (cps[(h0 - i + cps.Count) % cps.Count].Item3 == VertexFlag.Cross) {
                    fIndex = (h0 - i + cps.Count) % cps.Count;
                    break;
                }
            }
            for (int i = 1; i < cps.Count; i++) {
                if (cps[(i + h0) % cps.Count].Item3 == VertexFlag.Cross) {
                    rIndex = (i + h0) % cps.Count;
                    break;
                }
            }
            // With at least two crossings both searches succeed, so this branch returns the
            // unchanged copy only if no Cross entry was found.
            if (fIndex < 0 || rIndex < 0) {
                result.RemainList.Add(src.Copy());
                return result;
            }

            result.Select = CreatePolylineForLoop(fIndex, rIndex, cps, poly)!;
            PolylineParameter? remain = CreatePolylineForLoop(rIndex, fIndex, cps, poly);
            if (remain != null) {
                result.RemainList.Add(remain);
            }
        } else {
            int h0 = cps.FindIndex(x => x.Item3 == VertexFlag.Hit);
            // When no crossing lies on a side, the bound stays at the first entry (vertex 0) or
            // the last entry (the final vertex's Terminal).
            int i0 = 0, i1 = cps.Count - 1;
            for (int i = h0 - 1; i >= 0; i--) {
                if (cps[i].Item3 == VertexFlag.Cross) {
                    i0 = i;
                    break;
                }
            }
            for (int i = h0 + 1; i < cps.Count; i++) {
                if (cps[i].Item3 == VertexFlag.Cross) {
                    i1 = i;
                    break;
                }
            }

            var cps_selected = new List<CadPoint>();
            var cps0 = cps[i0];
            // The start bound is turned back into a point on its edge. Between the bounds, only
            // Terminal entries add vertices, so Hit and Cross entries contribute nothing.
            var p00 = LineHelper.GetLinePointByParameter(poly[cps0.Item1], poly[(cps0.Item1 + 1) % poly.Count], cps0.Item2);
            cps_selected.Add(p00);
            for (int i = i0 + 1; i < i1; i++) {
                if (cps[i].Item3 == VertexFlag.Terminal) {
                    cps_selected.Add(poly[cps[i].Item1]);
                }
            }
            var cps1 = cps[i1 % cps.Count];
            // When i1 is the final vertex's Terminal at t=0, the modulo pairs that vertex with
            // poly[0]. At t=0 this still yields the final vertex itself.
            var p11 = LineHelper.GetLinePointByParameter(poly[cps1.Item1], poly[(cps1.Item1 + 1) % poly.Count], cps1.Item2);
            cps_selected.Add(p11);
            result.Select = CreatePolyline(cps_selected)!;

            var cps_remain_0 = new List<CadPoint>();
            // The leading remainder runs from poly[0] to the start bound. When that bound is
            // vertex 0 itself, the list has zero length and CreatePolyline drops it.
            cps_remain_0.Add(poly[0]);
            for (int i = 1; i < i0; i++) {
                if (cps[i].Item3 == VertexFlag.Terminal) {
                    cps_remain_0.Add(poly[cps[i].Item1]);
                }
            }
            var cps00 = cps[i0];
            var p000 = LineHelper.GetLinePointByParameter(poly[cps00.Item1], poly[(cps00.Item1 + 1) % poly.Count], cps00.Item2);
            cps_remain_0.Add(p000);
            var r0 = CreatePolyline(cps_remain_0);
            if (r0 != null) {
                result.RemainList.Add(r0);
            }

            var cps_remain_1 = new List<CadPoint>();
            var cps10 = cps[i1];
            // The trailing remainder exists only when the end bound is a real crossing. If the end
            // bound is the Terminal of the last vertex, its index equals poly.Count - 1 and
            // nothing follows.
            if (cps10.Item1 < poly.Count - 1) {
                CadPoint p101 = LineHelper.GetLinePointByParameter(poly[cps10.Item1], poly[cps10.Item1 + 1], cps10.Item2);
                cps_remain_1.Add(p101);
                for (int i = i1 + 1; i < cps.Count; i++) {
                    if (cps[i].Item3 == VertexFlag.Terminal) {
                        cps_remain_1.Add(poly[cps[i].Item1]);
                    }
                }
                cps_remain_1.Add(poly[^1]);
                var r1 = CreatePolyline(cps_remain_1);
                if (r1 != null) {
                    result.RemainList.Add(r1);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Points form a chain of cubic segments that share endpoints: a segment starting at index i
    /// uses points i..i+3, so 4, 7, 10 points give 1, 2, 3 segments. Entries carry that start
    /// index, so sorting by index+t orders them along the chain. For example, t=0.5 on the segment
    /// at 3 sorts as 3.5.
    /// </summary>
    public static SplitResult SplitBezier(BezierParameter src, CadPoint hit, bool hitExactly, Func<CadPoint, CadPoint, CadPoint, CadPoint, IReadOnlyList<CadPoint>> func) {
        SplitResult result = new SplitResult();
        var points = src.Points.ToArray();
        if (points.Length < 4) {
            result.RemainList.Add(src.Copy());
            return result;
        }
        // A chain whose first and last points coincide is handled like a closed polyline.
        bool loop = CadPoint.PointEQ(points[0], points[^1]);

        BezierHelper.Bezier3SegmentPoint? hitPoint = GetBezierHitPoint(src, hit, hitExactly);
        if (hitPoint == null) {
            result.RemainList.Add(src.Copy());
            return result;
        }

        var cps = new List<(int, double, VertexFlag)>();
        for (int i0 = 0; i0 < points.Length-3; i0 += 3) {
            var cpp = func(points[i0], points[i0 + 1], points[i0 + 2], points[i0 + 3]);
            foreach (var cp in cpp) {
                // Each crossing point is mapped back to a parameter as the nearest parameter on
                // its segment; only values in [0,1) are kept, so a shared joint is recorded once.
                double t = BezierHelper.GetNearBezier3ParametricValue(points[i0], points[i0 + 1], points[i0 + 2], points[i0 + 3], cp);
                if (CadMath.FloatGE(t, 0) && CadMath.FloatLT(t, 1)) {
                    cps.Add((i0, t, VertexFlag.Cross));
                }
            }
        }
        if(cps.Count == 0 || (cps.Count == 1 & loop)) {
            result.Select = src.Copy();
            return result;
        }
        for (int i0 = 0; i0 < points.Length - 3; i0 += 3) {
            if (cps.FindIndex(x => (x.Item3 == VertexFlag.Cross) && (x.Item1 == i0) && (x.Item2 == 0)) < 0) {
                cps.Add((i0, 0, VertexFlag.Terminal));
            }
        }
        cps.Add((hitPoint.Index, hitPoint.T, VertexFlag.Hit));
        cps.Sort((a, b) => (a.Item1 + a.Item2).CompareTo(b.Item1 + b.Item2));
        // An open chain gets a Cross entry at t=1 on its last segment, added after sorting so it
        // stays last. The forward search therefore always finds an end bound, and that bound is
        // the chain end when no real crossing follows.
        if (!loop) {
            cps.Add((points.Length - 4, 1, VertexFlag.Cross));
        }

        if (loop) {
            int h0 = cps.FindIndex(x => x.Item3 == VertexFlag.Hit);
            int fIndex = -1, rIndex = -1;
            for (int i = 1; i < cps.Count; i++) {
                if (cps[(h0 - i + cps.Count) % cps.Count].Item3 == VertexFlag.Cross) {
                    fIndex = (h0 - i + cps.Count) % cps.Count;
                    break;
                }
            }
            for (int i = 1; i < cps.Count; i++) {
                if (cps[(i + h0) % cps.Count].Item3 == VertexFlag.Cross) {
                    rIndex = (i + h0) % cps.Count;
                    break;
                }
            }
            if (fIndex < 0 || rIndex < 0) {
                result.RemainList.Add(src.Copy());
                return result;
            }

            result.Select = CreateBezierForLoop(fIndex, rIndex, cps, points)!;
            BezierParameter? remain = CreateBezierForLoop(rIndex, fIndex, cps, points);
            if (remain != null) {
                result.RemainList.Add(remain);
            }
        } else {
            int h0 = cps.FindIndex(x => x.Item3 == VertexFlag.Hit);
            int i0 = 0, i1 = cps.Count-1;
            for (int i=h0-1; i>=0; i--) {
                if (cps[i].Item3 == VertexFlag.Cross) {
                    i0 = i;
                    break;
                }
            }
            for(int i= h0 + 1; i < cps.Count; i++) {
                if (cps[i].Item3 == VertexFlag.Cross) {
                    i1 = i;
                    break;
                }
            }

            var cps0 = cps[i0];
            // SplitBezier3 returns seven control points. Points 0..3 are the part before t and
            // 3..6 are the part after, so index 3 is the split point.
            var cc0 = BezierHelper.SplitBezier3(points[cps0.Item1], points[cps0.Item1 + 1], points[cps0.Item1 + 2], points[cps0.Item1 + 3], cps0.Item2);
            var b = new BezierParameter();
            b.AddPoint(cc0[3]);
            // cc1 holds the curve that has not been emitted yet. A Terminal flushes it and moves
            // on to the next full segment, while the end-bound Cross emits only its first part up
            // to the crossing.
            var cc1 = cc0[3..];
            bool end = false;
            for (int i = i0 + 1; i <= i1; i++) {
                var cc = cps[i % cps.Count];
                if(cc.Item3 != VertexFlag.Hit) {
                    if(cc.Item3 == VertexFlag.Cross) {
                        var p11 = Beziers.GetBezier3Point(points[cc.Item1], points[cc.Item1 + 1], points[cc.Item1 + 2], points[cc.Item1 + 3], cc.Item2);
                        // The crossing's t refers to the original segment, but cc1 may already be
                        // a trimmed tail. The point is therefore re-projected onto cc1; for
                        // example, a crossing at t=0 of the next segment lands at t=1 on cc1.
                        var tt1 = BezierHelper.GetNearBezier3ParametricValue(cc1[0], cc1[1], cc1[2], cc1[3], p11);
                        var c11 = BezierHelper.SplitBezier3(cc1[0], cc1[1], cc1[2], cc1[3], tt1);
                        b.AddCurve(c11[1], c11[2], c11[3]);
                        end = true;
                        break;
                    }
                    b.AddCurve(cc1[1], cc1[2], cc1[3]);
                    cc1 = points[new Range(cc.Item1, cc.Item1 + 4)];
                }
            }
            if (!end) {
                b.AddCurve(cc1[1], cc1[2], cc1[3]);
            }
            result.Select = b;

            var cps00 = cps[i0];
            // The leading remainder is built only when the start bound is not the chain start. It
            // is made of the whole segments before that bound plus the first part of the split
            // segment.
            if ((cps00.Item1!= 0) || !CadMath.FloatEQ(cps00.Item2, 0)) {

                int i000 = cps00.Item1;
                var b00 = new BezierParameter();
                b00.AddPoint(points[0]);
                for(int i=0; i<i000; i+= 3) {
                    b00.AddCurve(points[i + 1], points[i + 2], points[i + 3]);
                }
                var c00 = BezierHelper.SplitBezier3(points[i000], points[i000 + 1], points[i000 + 2], points[i000 + 3], cps00.Item2);
                b00.AddCurve(c00[1], c00[2], c00[3]);
                result.RemainList.Add(b00);
            }

            var cps11 = cps[i1];
            if(cps11.Item3 != VertexFlag.Hit) {
                // The trailing remainder is skipped when the end bound is the artificial end at
                // t=1 on the last segment. Otherwise it is the second part of the split segment
                // followed by all later segments.
                if ((cps11.Item1 != points.Length - 4) || !CadMath.FloatEQ(cps11.Item2, 1)) {
                    int i111 = cps11.Item1;
                    var c11 = BezierHelper.SplitBezier3(points[i111], points[i111 + 1], points[i111 + 2], points[i111 + 3], cps11.Item2);
                    var b11 = new BezierParameter();
                    b11.AddPoint(c11[3]);
                    b11.AddCurve(c11[4], c11[5], c11[6]);
                    for (int i = i111 + 3; i < points.Length - 3; i += 3) {
                        b11.AddCurve(points[i + 1], points[i + 2], points[i + 3]);
                    }
                    result.RemainList.Add(b11);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Without hitExactly, the raw hit is used as given. Fewer than two crossings cannot cut a
    /// closed oval, so in that case the whole shape is selected.
    /// </summary>
    public static SplitResult SplitCircle(OvalParameter src, CadPoint hit, bool hitExactly, Func<OvalParameter, IReadOnlyList<CadPoint>> func) {
        SplitResult result = new SplitResult();
        CadPoint? hitPoint = GetCircleHitPoint(src, hit, hitExactly);
        if (hitPoint == null) {
            result.RemainList.Add(src.Copy());
            return result;
        }

        var cpp = func(src);
        var cps = new List<(double,VertexFlag)>();
        if (cpp.Count < 2) {
            result.Select = src.Copy();
            return result;
        }
        double hitAngle = ConvertAngle(hitPoint, src, 0);
        // Crossing angles are measured from the hit, so after sorting cps[0] is the first crossing
        // reached going forward from the hit and cps[^1] is the last. For example, with the hit at
        // 90 and crossings at 0 and 180, the relative angles sort to [90, 270]. Select then starts
        // at 360 (0) with a 180 sweep, and the remainder starts at 180 with a 180 sweep.
        foreach (var p in cpp) {
            cps.Add((ConvertAngle(p, src, hitAngle), VertexFlag.Cross));
        }
        cps.Sort((a, b) => Math.Sign(a.Item1 - b.Item1));

        result.Select = CreateArc(src.P0, src.Radius, src.Flatness, src.Angle, cps[^1].Item1+hitAngle, 360 -  (cps[^1].Item1 - cps[0].Item1), false)!;
        // Any crossings between the first and the last stay inside this single remaining arc.
        var result2 = CreateArc(src.P0, src.Radius, src.Flatness, src.Angle, cps[0].Item1 + hitAngle, cps[^1].Item1 - cps[0].Item1, false);
        if (result2 != null) {
            result.RemainList.Add(result2);
        }
        return result;


        // Moves the point into the oval's unrotated frame, scaled by (Flatness, 1), takes its
        // angle in degrees and normalises it after subtracting the reference angle.
        static double ConvertAngle(CadPoint p0, OvalParameter src, double hitAngle) {
            var p = p0.Copy();
            double r = CadMath.DegToRad(src.Angle);
            p.Offset(-src.P0);
            p.Rotate(-r);
            p.Magnify(src.Flatness, 1);
            return CadMath.NormalizeAngle360(CadMath.RadToDeg(p.GetAngle()) - hitAngle);
        }
    }

    public static SplitResult SplitArc(OvalArcParameter src, CadPoint hit, bool hitExactly, Func<OvalArcParameter, IReadOnlyList<CadPoint>> func) {
        SplitResult result = new SplitResult();
        CadPoint? hitPoint = GetArcHitPoint(src, hit, hitExactly);
        if (hitPoint == null) {
            result.RemainList.Add(src.Copy());
            return result;
        }

        var cpp = func(src);
        var cps = new List<(double,VertexFlag)>();
        if (cpp.Count == 0) {
            result.Select = src.Copy();
            return result;
        }
        // Arcs with a negative sweep are rewritten as a positive sweep from StartAngle +
        // SweepAngle, and reversed tells CreateArc to restore the direction. For example, a start
        // of 90 with a sweep of -60 becomes a0=30, a1=60.
        bool reversed = false;
        double a0, a1;
        if (src.SweepAngle >= 0) {
            a0 = CadMath.NormalizeAngle360(src.StartAngle);
            a1 = CadMath.NormalizeAngle360(src.SweepAngle);
        } else {
            a0 = CadMath.NormalizeAngle360(src.StartAngle + src.SweepAngle);
            a1 = CadMath.NormalizeAngle360(-src.SweepAngle);
            reversed = true;

        }
        foreach (var p in cpp) {
            double a = ConvertAngle(p, src, a0);
            // Angles are relative to a0, so only crossings within the sweep a1 are kept.
            if (CadMath.FloatLE(a, a1)) {
                cps.Add((a, VertexFlag.Cross));
            }
        }
        cps.Add((ConvertAngle(hitPoint, src, a0), VertexFlag.Hit));
        cps.Sort((a,b) => Math.Sign(a.Item1 - b.Item1));
        // As in SplitLine, the Terminal entries at 0 and a1 guarantee that the hit has neighbours
        // on both sides.
        cps.Insert(0, (0, VertexFlag.Terminal));
        cps.Add((a1, VertexFlag.Terminal));

        int h0 = cps.FindIndex(it => it.Item2 == VertexFlag.Hit);

        result.Select = CreateArc(src.P0, src.Radius, src.Flatness, src.Angle, cps[h0-1].Item1 + a0, cps[h0+1].Item1 -cps[h0-1].Item1, reversed)!;
        if (h0 < cps.Count - 2) {
            OvalArcParameter? remained = CreateArc(src.P0, src.Radius, src.Flatness, src.Angle, cps[h0+1].Item1 + a0, cps[^1].Item1-cps[h0+1].Item1, reversed);
            if (remained != null) {
                result.RemainList.Add(remained);
            }
        }
        if(h0 > 1) {
            // The leading remainder starts at a0 and sweeps up to the crossing before the hit.
            OvalArcParameter? remained = CreateArc(src.P0, src.Radius, src.Flatness, src.Angle, a0, cps[h0-1].Item1, reversed);
            if (remained != null) {
                result.RemainList.Add(remained);
            }
        }
        return result;

        static double ConvertAngle(CadPoint p0, OvalArcParameter src, double a0) {
            var p = p0.Copy();
            double r = CadMath.DegToRad(src.Angle);
            p.Offset(-src.P0);
            p.Rotate(-r);
            p.Magnify(src.Flatness, 1);
            return CadMath.NormalizeAngle360(CadMath.RadToDeg(p.GetAngle()) - a0);
        }
    }

    private static BezierHelper.Bezier3SegmentPoint? GetBezierHitPoint(BezierParameter src, CadPoint hit, bool exactly) {
        BezierHelper.Bezier3SegmentPoint? hitp = BezierHelper.GetNearBezier3PointOnSegment(src.Points, hit);
        if (hitp == null || (exactly && !CadPoint.PointEQ(hitp.P, hit))) {
            return null;
        } else {
            return hitp;
        }
    }

    /// <summary>
    /// Returns null for a zero sweep. When reversed, the arc starts at start+sweep with a negative
    /// sweep; for example, start 40 and sweep 30 become start 70 and sweep -30, which covers the
    /// same span.
    /// </summary>
    private static OvalArcParameter? CreateArc(CadPoint p0, double radius, double flatness, double angle, double start, double sweep, bool reversed) {
        if (CadMath.FloatEQ(sweep, 0)) {
            return null;
        }
        if (reversed) {
            return new OvalArcParameter(p0, radius, flatness, angle, CadMath.NormalizeAngle360(start + sweep), -sweep);
        } else {
            return new OvalArcParameter(p0, radius, flatness, angle, CadMath.NormalizeAngle360(start), sweep);
        }
    }

    /// <summary>
    /// When exactly is set, the hit must coincide with the nearest point on the oval; otherwise the
    /// hit is returned unprojected.
    /// </summary>
    private static CadPoint? GetCircleHitPoint(OvalParameter c, CadPoint hit, bool exactly) {
        if (exactly) {
            Tuple<CadPoint, double>? hitp = CircleHelper.GetNearPointOnCircle(c.P0, c.Radius, c.Flatness, c.Angle, hit);
            if (hitp == null || !CadPoint.PointEQ(hitp.Item1, hit)) {
                return null;
            }
        }
        return hit;
    }

    private static CadPoint? GetArcHitPoint(OvalArcParameter arc, CadPoint hit, bool exactly) {
        if (exactly) {
            var hitp = CircleHelper.GetNearPointOnArc(arc.P0, arc.Radius, arc.Flatness, arc.Angle, arc.StartAngle, arc.SweepAngle, hit);
            if (hitp == null || !CadPoint.PointEQ(hitp.Item1, hit)) {
                return null;
            }
        }
        return hit;
    }

    private static CadPoint? GetLineHitPoint(LineParameter l1, CadPoint hit, bool exactly) {
        // IsOnLine is checked only when exactly is set. Otherwise the foot is returned wherever it
        // falls.
        CrossPointHelper.PerpPoint cp = CrossPointHelper.GetPerpPoint(l1.P0, l1.P1, hit);
        if (exactly) {
            if (!cp.IsOnLine || !CadPoint.PointEQ(cp.P, hit)) {
                return null;
            }
        }
        return cp.P;
    }

    /// <summary>
    /// The nearest point carries its edge Index, and SplitPolyline uses that to compute the hit's
    /// parameter on the edge.
    /// </summary>
    private static PolylineHelper.PolylineEdgePoint? GetPolylineHitPoint(IReadOnlyList<CadPoint> src, bool isClosed, CadPoint hit, bool exactly) {
        PolylineHelper.PolylineEdgePoint? hitp = PolylineHelper.GetNearPointOnSegment(src, isClosed, hit);
        if (hitp == null || (exactly && !CadPoint.PointEQ(hitp.P, hit))) {
            return null;
        } else {
            return hitp;
        }
    }

    private static LineParameter? CreateLine(LineParameter src, double t0, double t1) {
        if (CadMath.FloatEQ(t0, t1)) {
            return null;
        }
        return new LineParameter(CadPointHelper.GetPointByParameter(src.P0, src.P1, t0), CadPointHelper.GetPointByParameter(src.P0, src.P1, t1));
    }

    /// <summary>
    /// Degenerate works on the passed list in place, and the resulting PolylineParameter is open
    /// and built on that list. Zero-length results give null.
    /// </summary>
    private static PolylineParameter? CreatePolyline(List<CadPoint> poly) {
        PolylineHelper.Degenerate(poly, false, false);
        if (CadMath.FloatEQ(PolylineHelper.MeasureLengh(poly, false), 0)) {
            return null;
        }
        return new PolylineParameter(poly, false);
    }

    /// <summary>
    /// i0 and i1 index into cps. If the range wraps past the end of cps, i1 is moved forward by
    /// cps.Count; for example, with 6 entries a range from 4 to 1 walks 5, 6→0 and ends at 7→1.
    /// </summary>
    private static PolylineParameter? CreatePolylineForLoop(int i0, int i1, List<(int, double, VertexFlag)> cps, IReadOnlyList<CadPoint> points) {
        int f0 = i0;
        int f1 = i1;
        if (f1 < f0) {
            f1 += cps.Count;
        }
        var poly = new PolylineParameter();
        var cps0 = cps[f0];
        var p00 = LineHelper.GetLinePointByParameter(points[cps0.Item1], points[(cps0.Item1 + 1) % points.Count], cps0.Item2);
        poly.Points.Add(p00);
        for (int i = f0 + 1; i < f1; i++) {
            var cp = cps[i % cps.Count];
            if (cp.Item3 != VertexFlag.Hit && cp.Item3 != VertexFlag.Cross) {
                poly.Points.Add(points[cp.Item1]);
            }
        }

        var cps1 = cps[f1 % cps.Count];
        var p11 = LineHelper.GetLinePointByParameter(points[cps1.Item1], points[(cps1.Item1 + 1) % points.Count], cps1.Item2);
        poly.Points.Add(p11);

        PolylineHelper.Degenerate(poly.Points, false, false);
        if (CadMath.FloatEQ(PolylineHelper.MeasureLengh(poly.Points, false), 0)) {
            return null;
        } else {
            return poly;
        }
    }


    /// <summary>
    /// Walks the range in the same wrapped way as CreatePolylineForLoop and uses the same scheme as
    /// the open-chain selection in SplitBezier. The tail is split at the end crossing after
    /// re-projecting it onto the curve still pending; unlike CreatePolylineForLoop, this method
    /// never returns null.
    /// </summary>
    private static BezierParameter? CreateBezierForLoop(int i0, int i1, List<(int, double, VertexFlag)> cps, CadPoint[] points) {
        int f0 = i0;
        int f1 = i1;
        if (f1 < f0) {
            f1 += cps.Count;
        }
        var cps0 = cps[f0];
        var cc0 = BezierHelper.SplitBezier3(points[cps0.Item1], points[cps0.Item1 + 1], points[cps0.Item1 + 2], points[cps0.Item1 + 3], cps0.Item2);
        var b = new BezierParameter();
        b.AddPoint(cc0[3]);
        var cc1 = cc0[3..];
        for (int i = f0 + 1; i < f1; i++) {
            var cc = cps[i % cps.Count];
            if (cc.Item3 != VertexFlag.Hit && cc.Item3 != VertexFlag.Cross) {
                b.AddCurve(cc1[1], cc1[2], cc1[3]);
                cc1 = points[new Range(cc.Item1, cc.Item1 + 4)];
            }
        }
        var cps1 = cps[f1 % cps.Count];
        var p11 = Beziers.GetBezier3Point(points[cps1.Item1], points[cps1.Item1 + 1], points[cps1.Item1 + 2], points[cps1.Item1 + 3], cps1.Item2);
        var tt1 = BezierHelper.GetNearBezier3ParametricValue(cc1[0], cc1[1], cc1[2], cc1[3], p11);
        var c11 = BezierHelper.SplitBezier3(cc1[0], cc1[1], cc1[2], cc1[3], tt1);
        b.AddCurve(c11[1], c11[2], c11[3]);
        return b;
    }
}
