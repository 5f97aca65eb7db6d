/*
 * Makes two shapes meet in a sharp corner by moving one end of each onto a shared crossing,
 * changing the passed objects in place and returning false when no crossing exists. Elliptical
 * arcs are handled by moving the other shape into a frame where the arc is a circle centred on the
 * origin. The shapes are extended there with ExtendLine and ExtendArc, and then the inverse steps
 * are applied in reverse order. Polyline cases hand the work to TrimHelper3, with callbacks that
 * report crossings against the other shape. The inputs change only when both extensions end on the
 * same point.
 */
using CadMath2D.Curves;
using CadMath2D.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CadMath2D
{
    /// <summary>
    /// コーナー化クラス
    /// </summary>
    public static class CornerHelper
    {
        /// <summary>
        /// 線と線のコーナー化
        /// </summary>
        /// <param name="l1">線１</param>
        /// <param name="hp1">線１の当たり点</param>
        /// <param name="l2">線２</param>
        /// <param name="hp2">線２の当たり点</param>
        /// <returns>結果(true:成功)</returns>
        public static bool MakeLineLineCorner(
            LineParameter l1, CadPoint hp1,
            LineParameter l2, CadPoint hp2)
        {
            // The two lines are intersected first; None (parallel) stops before anything changes, and
            // otherwise both lines are pulled onto the one crossing.
            var cp1 = CrossPointHelper.GetCrossPoint(l1.P0, l1.P1, l2.P0, l2.P1);
            if (cp1.Flag == CrossPointHelper.CrossPointFlag.None)
            {
                return false;
            }

            var lineList = new List<LineParameter>() { l1, l2 };
            var hpList = new List<CadPoint>() { hp1, hp2 };
            var crossPointList = new List<CadPoint>() { cp1.P };

            for (int i = 0; i < 2; i++)
            {
                ExtendLine(lineList[i], hpList[i], crossPointList);
            }

            return true;
        }

        /// <summary>
        /// 線と円弧のコーナー化
        /// </summary>
        /// <param name="line">線</param>
        /// <param name="hitPoint1">線の当たり点</param>
        /// <param name="arc">円弧</param>
        /// <param name="hitPoint2">円弧の当たり点</param>
        /// <returns>結果(true:成功)</returns>
        public static bool MakeLineArcCorner(
            LineParameter line, CadPoint hitPoint1,
            OvalArcParameter arc, CadPoint hitPoint2)
        {
            arc.Normalize();
            var oArc = arc.Copy();
            // oArc keeps the normalized arc, for the frame steps. Rotating by −Angle, shrinking
            // y by 1/Flatness and moving the centre to the origin turn the ellipse into a circle
            // of radius Radius. The line and both hit points get the same steps.

            // 角度→ラジアン変換
            var angle = CadMath.DegToRad(oArc.Angle);

            // 陽だ円弧に合わせて楕円を縮める回転処理を行う
            line.Rotate(oArc.P0, -angle);
            line.Scale(oArc.P0, 1, 1 / oArc.Flatness);
            line.Offset(-oArc.P0);

            // 楕円の中心に移動する
            var hp1 = hitPoint1.RotatePoint(oArc.P0, -angle);
            var hp2 = hitPoint2.RotatePoint(oArc.P0, -angle);

            hp1.Magnify(oArc.P0, 1, 1 / oArc.Flatness);
            hp2.Magnify(oArc.P0, 1, 1 / oArc.Flatness);

            hp1.Offset(-oArc.P0);
            hp2.Offset(-oArc.P0);

            // arc now describes that circle frame: no tilt, flatness 1, centre at the origin.
            arc.Angle = 0;
            arc.Flatness = 1;
            arc.P0.Set(0, 0);

            // 元の円弧を含む円を探す
            var crossPointList1 = CrossPointHelper
                .GetLineCircleCrossPoint(
                    line.P0, line.P1,
                    arc.P0, arc.Radius, arc.Flatness, arc.Angle)
                .Select(x => x.P).ToArray();

            // No crossing of the line with the circle means no corner can be made; the line and
            // the arc go back to the caller's frame unchanged.
            if (crossPointList1 == null || crossPointList1.Length == 0)
            {
                arc.Angle = oArc.Angle;
                arc.Flatness = oArc.Flatness;
                arc.P0.Set(oArc.P0);
                line.Offset(oArc.P0);
                line.Scale(oArc.P0, 1, oArc.Flatness);
                line.Rotate(oArc.P0, angle);
                return false;
            }

            // 交点を求める
            var cp1 = ExtendLine(line, hp1, crossPointList1);
            ExtendArc(arc, hp2, new[] { cp1 });

            // The inverse steps run in reverse order: move back, stretch y by Flatness, rotate by
            // Angle. The line gets the same sequence.
            arc.P0 += oArc.P0;
            arc.Scale(oArc.P0, 1, oArc.Flatness);
            arc.Rotate(oArc.P0, angle);

            line.Offset(oArc.P0);
            line.Scale(oArc.P0, 1, oArc.Flatness);
            line.Rotate(oArc.P0, angle);
            return true;
        }

        /// <summary>
        /// 円弧と円弧のコーナー化
        /// </summary>
        /// <param name="arc1">円弧１</param>
        /// <param name="hitPoint1">円弧１の当たり点</param>
        /// <param name="arc2">円弧２</param>
        /// <param name="hitPoint2">円弧２の当たり点</param>
        /// <returns>結果(true:成功)</returns>
        public static bool MakeArcArcCorner(
            OvalArcParameter arc1, CadPoint hitPoint1,
            OvalArcParameter arc2, CadPoint hitPoint2)
        {
            // arcOrg is arc1's normalized frame, used to map arc2 and the hit points into arc1's
            // circle frame, as MakeLineArcCorner maps the line.
            arc1.Normalize();
            var arcOrg = arc1.Copy();

            var arc2Org = arc2.Copy();
            arc2Org.Normalize();

            var angle = CadMath.DegToRad(arcOrg.Angle);

            arc2.Rotate(arcOrg.P0, -angle);
            arc2.Scale(arcOrg.P0, 1, 1 / arcOrg.Flatness);
            arc2.P0 += -arcOrg.P0;

            var hp1 = hitPoint1.RotatePoint(arcOrg.P0, -angle);
            var hp2 = hitPoint2.RotatePoint(arcOrg.P0, -angle);

            hp1.Magnify(arcOrg.P0, 1, 1 / arcOrg.Flatness);
            hp2.Magnify(arcOrg.P0, 1, 1 / arcOrg.Flatness);

            hp1.Offset(-arcOrg.P0);
            hp2.Offset(-arcOrg.P0);

            // arc1 becomes the unit-tilt, unit-flatness circle at the origin that arc2 was mapped
            // against.
            arc1.Angle = 0;
            arc1.Flatness = 1;
            arc1.P0.Set(0, 0);

            var crossPointList1 =
                CrossPointHelper.OvalOvalCross(
                    arc1.P0, arc1.Radius, arc1.Flatness, arc1.Angle,
                    arc2.P0, arc2.Radius, arc2.Flatness, arc2.Angle);
            // No crossing of the two ellipses gives false, with both arcs back as they were.
            if (crossPointList1.Count == 0)
            {
                arc1.Flatness = arcOrg.Flatness;
                arc1.Angle = arcOrg.Angle;
                arc1.P0.Set(arcOrg.P0);
                arc2.P0 += arcOrg.P0;
                arc2.Scale(arcOrg.P0, 1, arcOrg.Flatness);
                arc2.Rotate(arcOrg.P0, angle);
                return false;
            }

            // arc1 takes the crossing nearest in angle to its hit point, and arc2 is extended to
            // that same point.
            var cp1 = ExtendArc(arc1, hp1, crossPointList1.Select(x => x.P).ToArray());
            ExtendArc(arc2, hp2, new[] { cp1 });

            // arc1's start and sweep stay as measured in the circle frame, and only its tilt,
            // flatness and centre are restored. This matches the angle convention ClipOvalArc uses
            // for its results.
            arc1.Flatness = arcOrg.Flatness;
            arc1.Angle = arcOrg.Angle;
            arc1.P0.Set(arcOrg.P0);

            // arc2 undoes the frame steps in reverse order.
            arc2.P0 += arcOrg.P0;
            arc2.Scale(arcOrg.P0, 1, arcOrg.Flatness);
            arc2.Rotate(arcOrg.P0, angle);
            return true;
        }

        /// <summary>
        /// 線とポリラインのコーナー化
        /// </summary>
        /// <param name="line">線</param>
        /// <param name="hitPoint1">線の当たり点</param>
        /// <param name="poly">ポリライン</param>
        /// <param name="hitPoint2">ポリラインの当たり点</param>
        /// <returns>結果(true:成功)</returns>
        public static bool MakeLinePolylineCorner(
            LineParameter line, CadPoint hitPoint1,
            PolylineParameter poly, CadPoint hitPoint2)
        {
            // Only open polylines with at least two points have a free end to move.
            if (poly.IsClosed || poly.Points.Count < 2)
            {
                return false;
            }

            // TrimHelper3 extends the line using crossings of each trial segment with the
            // polyline. Item2 0 means P0 moved, otherwise P1, as read at pc1.
            var r1 = TrimHelper3.ExtendLine(
                line,
                hitPoint1,
                (p0, p1) => CrossPointHelper
                    .GetLinePolylineCrossPoint(p0, p1, poly.Points, false)
                    .Select(x => x.P).ToList());

            var r2 = TrimHelper3.ExtendPolyline(
                poly,
                hitPoint2,
                (p0, p1) =>
                {
                    // The polyline extends against the line as passed in, because line changes
                    // only after both results exist.
                    var cp1 = CrossPointHelper.GetCrossPoint(
                        line.P0, line.P1, p0, p1);
                    if (cp1.Flag == CrossPointHelper.CrossPointFlag.None)
                    {
                        return Array.Empty<CadPoint>();
                    }

                    return new[] { cp1.P };
                });

            if (r1 == null || r2 == null)
            {
                return false;
            }

            var pc1 = r1.Item2 == 0 ? r1.Item1.P0 : r1.Item1.P1;
            var pc2 = r2.Item1.Points[r2.Item2];

            // Both extensions must end on the same point, or neither input is changed.
            if (!CadPoint.PointEQ(pc1, pc2))
            {
                return false;
            }

            // Results are copied into the caller's objects point by point.
            line.P0.Set(r1.Item1.P0);
            line.P1.Set(r1.Item1.P1);

            poly.Points.Clear();
            poly.Points.AddRange(r2.Item1.Points);
            return true;
        }

        /// <summary>
        /// ポリラインとポリラインのコーナー化
        /// </summary>
        /// <param name="poly1">ポリライン1</param>
        /// <param name="hitPoint1">ポリライン1の当たり点</param>
        /// <param name="poly2">ポリライン2</param>
        /// <param name="hitPoint2">ポリライン2の当たり点</param>
        /// <returns>結果(true:成功)</returns>
        public static bool MakePolylinePolylineCorner(
            PolylineParameter poly1, CadPoint hitPoint1,
            PolylineParameter poly2, CadPoint hitPoint2)
        {
            if (poly1.IsClosed || poly1.Points.Count < 2
                || poly2.IsClosed || poly2.Points.Count < 2)
            {
                return false;
            }

            // Each polyline extends against the other's current points; neither input changes
            // until both results agree.
            var r1 = TrimHelper3.ExtendPolyline(
                poly1,
                hitPoint1,
                (p0, p1) => CrossPointHelper
                    .GetLinePolylineCrossPoint(
                        p0, p1, poly2.Points, false)
                        .Select(x => x.P).ToList());

            var r2 = TrimHelper3.ExtendPolyline(
                poly2,
                hitPoint2,
                (p0, p1) => CrossPointHelper
                    .GetLinePolylineCrossPoint(
                        p0, p1, poly1.Points, false)
                        .Select(x => x.P).ToList());

            if (r1 == null || r2 == null)
            {
                return false;
            }

            // Item2 is the index of the moved point in each result polyline; the two points must
            // coincide.
            if (!CadPoint.PointEQ(r1.Item1.Points[r1.Item2], r2.Item1.Points[r2.Item2]))
            {
                return false;
            }

            poly1.Points.Clear();
            poly1.Points.AddRange(r1.Item1.Points);

            poly2.Points.Clear();
            poly2.Points.AddRange(r2.Item1.Points);

            return true;
        }

        /// <summary>
        /// ポリラインと円弧のコーナー化
        /// </summary>
        /// <param name="poly">ポリライン</param>
        /// <param name="hitPoint1">ポリラインの当たり点</param>
        /// <param name="arc">円弧</param>
        /// <param name="hitPoint2">円弧の当たり点</param>
        /// <returns>結果(true:成功)</returns>
        public static bool MakePolylineArcCorner(
            PolylineParameter poly, CadPoint hitPoint1,
            OvalArcParameter arc, CadPoint hitPoint2)
        {
            if (poly.IsClosed || poly.Points.Count < 2)
            {
                return false;
            }

            // The polyline extends toward the arc's ellipse, and the arc extends toward the
            // polyline's points.
            var r1 = TrimHelper3.ExtendPolyline(
                poly,
                hitPoint1,
                (pa, pb)
                    => CrossPointHelper.GetLineCircleCrossPoint(
                        pa,
                        pb,
                        arc.P0,
                        arc.Radius,
                        arc.Flatness,
                        arc.Angle)
                    .Select(x => x.P).ToList());

            var r2 = TrimHelper3.ExtendArc(
                arc,
                hitPoint2,
                a => CrossPointHelper
                    .GetPolylineCircleCrossPoint(
                        poly.Points,
                        false,
                        a.P0,
                        a.Radius,
                        a.Flatness,
                        a.Angle)
                    .Select(x => x.P).ToList());

            if (r2 == null || r1 == null)
            {
                return false;
            }

            // Item2 0 picks the result arc's start point, otherwise its end point.
            var pc1 = r2.Item2 == 0 ? r2.Item1.GetStartPoint() : r2.Item1.GetEndPoint();
            var pc2 = r1.Item1.Points[r1.Item2];

            if (!CadPoint.PointEQ(pc1, pc2))
            {
                return false;
            }

            // Only start and sweep are taken; the centre, radius, flatness and tilt stay as they
            // were.
            arc.StartAngle = r2.Item1.StartAngle;
            arc.SweepAngle = r2.Item1.SweepAngle;

            poly.Points.Clear();
            poly.Points.AddRange(r1.Item1.Points);
            return true;
        }

        /// <summary>
        /// 線を引き延ばして、クロス点を作る
        /// </summary>
        /// <param name="line">線</param>
        /// <param name="hit">当たり点</param>
        /// <param name="pa">クロス点を作る線またはポリライン</param>
        /// <returns>クロス点</returns>
        private static CadPoint ExtendLine(
            LineParameter line,
            CadPoint hit,
            IReadOnlyList<CadPoint> pa)
        {
            // The candidate nearest the hit point becomes the corner.
            var index = PolylineHelper.GetNearIndex(pa, hit);
            var cp = pa[index];

            // l points from the corner toward the hit, and the end with the smaller projection on
            // it moves to cp. For (0,0)–(10,0), hit (8,0) and cp (4,0), da0 is −16 and da1 is 24,
            // so P0 moves and the line becomes (4,0)–(10,0). With cp (12,0), da1 is the smaller,
            // so P1 moves and the line extends to (12,0).
            var l = hit - cp;
            var da0 = CadPoint.Dot(line.P0 - cp, l);
            var da1 = CadPoint.Dot(line.P1 - cp, l);

            // タッチした先の延長になる点を、残った側にする
            if (CadMath.FloatLT(da0, da1))
            {
                line.P0.Set(cp);
            }
            else
            {
                line.P1.Set(cp);
            }

            return cp;
        }

        /// <summary>
        /// 円弧を延長して、つぶし楕円の線を作る
        /// </summary>
        /// <param name="arc">円弧。つぶれた楕円の円弧でない、普通の円弧に限る</param>
        /// <param name="hit">当たり点</param>
        /// <param name="pa">クロス点を作る楕円、線またはポリライン</param>
        /// <returns>クロス点</returns>
        private static CadPoint ExtendArc(
            OvalArcParameter arc,
            CadPoint hit,
            IReadOnlyList<CadPoint> pa)
        {
            // All points go through CircleHelper.TranslatePoint with false before angles are
            // taken, and the corner goes back through it with true.
            arc.Normalize();

            // Unit directions of the current start and end angles.
            var a0 = CadPoint.Pole(CadMath.DegToRad(arc.StartAngle));
            var am = CadPoint.Pole(CadMath.DegToRad(arc.StartAngle + arc.SweepAngle));

            var diff = double.MaxValue;
            var ch = CircleHelper.TranslatePoint(arc.P0, arc.Flatness, arc.Angle, hit, false);
            var ck = new Complex(ch.X, ch.Y);

            var pc = CircleHelper.TranslatePoint(arc.P0, arc.Flatness, arc.Angle, pa[0], false);
            // Keeps the candidate with the smallest angle to the hit in either direction. Dividing
            // by ck measures the angle from the hit, and 360 − diff1 covers the clockwise side.
            foreach (var p in pa)
            {
                var p1 = CircleHelper.TranslatePoint(arc.P0, arc.Flatness, arc.Angle, p, false);
                var diff1 = CadMath.NormalizeAngle360(
                    CadMath.RadToDeg(
                        (new Complex(p1.X, p1.Y) / ck).Arg()));
                if (diff1 < diff)
                {
                    diff = diff1;
                    pc = p1;
                }

                if (360 - diff1 < diff)
                {
                    diff = 360 - diff1;
                    pc = p1;
                }
            }

            var a0k = new Complex(a0.X, a0.Y);
            var amk = new Complex(am.X, am.Y);
            // Counterclockwise angles from the hit, in [0, 360): pm to the chosen point, am1 to
            // the start direction and pm1 to the end direction.
            var pm = CadMath.NormalizeAngle360(
                CadMath.RadToDeg(
                    (new Complex(pc.X, pc.Y) / ck).Arg()));
            var am1 = CadMath.NormalizeAngle360(
                CadMath.RadToDeg(
                    (a0k / ck).Arg()));

            var pm1 = CadMath.NormalizeAngle360(
                CadMath.RadToDeg(
                    (amk / ck).Arg()));

            // The end moves if the point comes no later than the end, counterclockwise from the
            // hit. The start moves if the point comes at or past the start. Otherwise the end
            // nearer the point in angle moves. For start 0, sweep 90 and hit 45, a crossing at 60
            // gives pm 15 ≤ 45, so the end is trimmed. For hit 30 and a crossing at 350, pm 320 is
            // neither ≤ 60 nor ≥ 330, and the start is nearer, so the start moves.
            if (CadMath.FloatLE(pm, pm1))
            {
                am = pc;
            }
            else if (CadMath.FloatGE(pm, am1))
            {
                a0 = pc;
            }
            else if (Math.Abs((a0k / new Complex(pc.X, pc.Y)).Arg()) < Math.Abs((amk / new Complex(pc.X, pc.Y)).Arg()))
            {
                a0 = pc;
            }
            else
            {
                am = pc;
            }

            var startAngle = CadMath.NormalizeAngle360(CadMath.RadToDeg(a0.GetAngle()));
            var endAngle = CadMath.NormalizeAngle360(CadMath.RadToDeg(am.GetAngle()));

            arc.StartAngle = startAngle;
            // The sweep is the counterclockwise angle from the new start to the new end; start 350
            // and end 90 give 100.
            arc.SweepAngle = CadMath.NormalizeAngle360(endAngle - startAngle + 360);

            // The corner is returned mapped back out of the arc's frame.
            return CircleHelper.TranslatePoint(
                arc.P0, arc.Flatness, arc.Angle, pc, true);
        }
    }
}
