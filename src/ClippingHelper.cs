/*
 * Cuts lines, polylines, elliptical arcs and cubic Bézier chains at the edges of a closed clip
 * polygon, and keeps the pieces whose midpoint passes IsValidPoint. Every public method follows
 * the same path. It gathers the crossing parameters of each source piece with the polygon edges.
 * It sorts them and merges near-equal values through a SortedSet and DegenerateToList. It then
 * samples the midpoint of each span between neighbouring parameters and rebuilds the kept spans.
 * Polyline and Bézier clipping cut at each parameter and rescale the rest onto the remainder,
 * while arc clipping first maps the polygon into a frame where the ellipse is a circle.
 */
using CadMath2D.Curves;
using CadMath2D.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CadMath2D
{
    /// <summary>
    /// クリップ
    /// </summary>
    public static class ClippingHelper
    {
        /// <summary>
        /// 線をクリップする
        /// </summary>
        /// <param name="p1">クリップされる線の始点</param>
        /// <param name="p2">クリップされる線の終点</param>
        /// <param name="polyClip">クリップ線</param>
        /// <param name="clipOut">外に出たらクリップ</param>
        /// <returns>クリップ後の線のパラメータリスト</returns>
        public static List<LineParameter> ClipLine(
            CadPoint p1,
            CadPoint p2,
            IReadOnlyList<CadPoint> polyClip,
            bool clipOut)
        {
            var ret = new List<LineParameter>();

            // bp(p1p2)上の、交差パラメータ群を取得
            var paraList = GetLineParameter(p1, p2, polyClip);
            // With fewer than two parameters there is no span to test, so an empty list is
            // returned.
            if (paraList.Count < 2)
            {
                return ret;
            }

            var t0 = paraList[0];
            // Walks neighbouring parameter pairs. For p1 (0,0), p2 (10,0) and a square whose sides
            // cross at x=3 and x=7, the list is [0, 0.3, 0.7, 1]. Midpoints 0.15, 0.5 and 0.85 are
            // sampled, and with clipOut false only the 0.3 to 0.7 span is kept.
            for (int i = 1; i < paraList.Count; i++)
            {
                var t1 = paraList[i];

                // t0とt1の中点での位置の、ポリゴン内外の判定
                var tm = (t0 + t1) / 2.0;
                var pm = LineHelper.GetLinePointByParameter(p1, p2, tm);
                // No polygon edge crosses the line strictly between t0 and t1, so one midpoint
                // sample decides whether the whole span is inside or outside.
                if (IsValidPoint(polyClip, pm, clipOut))
                {
                    // 判定結果が真なら残す
                    var pp0 = LineHelper.GetLinePointByParameter(p1, p2, t0);
                    var pp1 = LineHelper.GetLinePointByParameter(p1, p2, t1);
                    // Each kept span becomes its own LineParameter; neighbouring kept spans are
                    // not joined.
                    ret.Add(new LineParameter(pp0, pp1));
                }

                t0 = t1;
            }

            return ret;
        }

        /// <summary>
        /// ポリラインをクリップする
        /// </summary>
        /// <param name="polySrc">クリップされるポリライン</param>
        /// <param name="isClosed">ポリラインは閉じているか</param>
        /// <param name="polyClip">クリップポリライン</param>
        /// <param name="clipOut">外に出たらクリップ</param>
        /// <returns>クリップ後のポリライン</returns>
        public static List<List<CadPoint>> ClipPolyline(
            IReadOnlyList<CadPoint> polySrc,
            bool isClosed,
            IReadOnlyList<CadPoint> polyClip,
            bool clipOut)
        {
            // 交差パラメータ群を取得
            var paraList = new List<(int index, List<double> tList)>();
            // Only segments that yield at least two parameters are recorded, keyed by the index of
            // their start point.
            PolylineHelper.EnumPoints(
                polySrc, isClosed,
                (bp0, bp1, index) =>
                {
                    var paraList1 = GetLineParameter(bp0, bp1, polyClip);
                    if (paraList1.Count >= 2)
                    {
                        paraList.Add((index, paraList1));
                    }
                    return true;
                });

            // 最初と最後が両方ともクリップ内部であればフラグを立てる
            var flag1 = false;
            // flag1 marks that a kept run begins at t=0 of segment 0. flag2 marks that a kept run
            // reaches t=1 on the last segment, whose end is polySrc[0]. Together they mean the
            // last and first runs touch and are joined after the loop.
            var flag2 = false;

            var ret = new List<List<CadPoint>>();
            // ret1 is the run being built; it carries across segment borders, so it keeps growing
            // through kept spans of consecutive segments.
            var ret1 = new List<CadPoint>();

            for (int i = 0; i < paraList.Count; i++)
            {
                var src1 = paraList[i];
                var bp0 = polySrc[src1.index];
                // The modulo wraps the end of the segment at the last index back to polySrc[0].
                var bp1 = polySrc[(src1.index + 1) % polySrc.Count];

                // t0 stays 0 throughout, because after each span the remaining parameters are
                // rescaled so the rest of the segment, from p1 to bp1, again runs from 0 to 1;
                // only the first span (j == 1) starts at the segment's own start.
                var t0 = 0.0;
                for (int j = 1; j < src1.tList.Count; j++)
                {
                    var t1 = src1.tList[j];

                    // t0とt1の中点での位置の、ポリゴン内外の判定
                    var tm = (t0 + t1) / 2.0;
                    var pm = LineHelper.GetLinePointByParameter(bp0, bp1, tm);
                    var p1 = LineHelper.GetLinePointByParameter(bp0, bp1, t1);
                    if (IsValidPoint(polyClip, pm, clipOut))
                    {
                        // 判定結果が真なら残す
                        if (ret1.Count == 0)
                        {
                            // A new run starts at bp0, which is the segment start or, after
                            // rescaling, the last cut point.
                            ret1.Add(bp0);
                            if (src1.index == 0 && j == 1)
                            {
                                flag1 = true;
                            }
                        }

                        // t1 equal to 1 on the last segment means this run ends at polySrc[0],
                        // where segment 0 begins.
                        if (src1.index == polySrc.Count - 1 && CadMath.FloatEQ(t1, 1.0))
                        {
                            flag2 = true;
                        }

                        ret1.Add(p1);
                    }
                    else
                    {
                        // 結果を格納
                        if (ret1.Count >= 2)
                        {
                            ret.Add(ret1);
                        }

                        // A rejected span closes the current run; a run with fewer than two points
                        // is dropped.
                        ret1 = new List<CadPoint>();
                    }

                    // t1～1の線分上に線分群をつなげて次のクリップ対象にする
                    if (j < src1.tList.Count - 1)
                    {
                        // Rescales the parameters still ahead onto the rest of the segment. With
                        // [0, 0.25, 0.5, 1] and t1 0.25, 0.5 becomes (0.5 − 0.25) / 0.75 = 1/3 and
                        // 1 stays 1. A t1 at 1 with parameters left would divide by zero, so it
                        // throws.
                        var t11 = 1.0 - t1;
                        if (CadMath.FloatEQ(t11, 0))
                        {
                            throw new ArithmeticException("ClipPolyline(): could not be calculated.");
                        }

                        for (int k = j; k < src1.tList.Count - 1; k++)
                        {
                            src1.tList[k] = (src1.tList[k] - t1) / t11;
                        }

                        // The remaining segment now starts at the cut point, matching the rescaled
                        // parameters.
                        bp0 = p1;
                    }
                }
            }

            if (ret1.Count > 0)
            {
                ret.Add(ret1);
            }

            // When the path both starts and ends inside kept runs, the last run is put in front of
            // the first, so the piece passing through polySrc[0] comes back as one list.
            if (flag1 & flag2 && ret.Count >= 2)
            {
                // フラグが立っているなら、最後にもらしたものと最初の2つを繋ぐ
                var last1 = ret.Last();
                last1.AddRange(ret[0].Skip(1));
                ret[0] = last1;

                ret.RemoveAt(ret.Count - 1);
            }

            return ret;
        }

        /// <summary>
        /// 円弧をクリップする
        /// </summary>
        /// <param name="arcSrc">クリップされる円弧</param>
        /// <param name="isCircle">クリップされる円弧は陽だ円弧=円か</param>
        /// <param name="polySrc">クリップポリライン</param>
        /// <param name="clipOut">外に出たらクリップ</param>
        /// <returns>クリップ後の円弧群</returns>
        public static List<OvalArcParameter> ClipOvalArc(
            OvalArcParameter arcSrc,
            bool isCircle,
            IReadOnlyList<CadPoint> polySrc,
            bool clipOut)
        {
            var ret = new List<OvalArcParameter>();
            // arc1 is reshaped below into a circle frame, while arcSrc still supplies the shape of
            // every result.
            var arc1 = arcSrc.Copy();

            // クリップ線をコピー
            var pa = PolylineHelper.CopyPoints(polySrc);

            // クリップ後の弧パラメータ群
            var angle = CadMath.DegToRad(arcSrc.Angle);
            var paraSet = new SortedSet<double>();

            // 回転・つぶし処理はクリップ線に行い、陽だ円弧を円弧にする
            foreach (var p in pa)
            {
                // Rotating the polygon by the arc's tilt about the centre and then shrinking y by
                // 1/Flatness turns the ellipse into a circle of radius Radius. Crossings and the
                // midpoint test can then use circle geometry, and arc1 is set to Angle 0 and
                // Flatness 1 to match.
                p.Rotate(arc1.P0, -angle);
                p.Magnify(arc1.P0, 1, 1 / arc1.Flatness);
            }

            arc1.Angle = 0;
            arc1.Flatness = 1;

            // クリップ線との交差点を求め、角度に直す
            var crossPoints = CrossPointHelper
                .GetPolylineCircleCrossPoint(
                    pa, true,
                    arc1.P0, arc1.Radius, arc1.Flatness, arc1.Angle);

            // Angles are measured from the arc start in degrees: a full circle uses 0 and 360,
            // otherwise the span runs from StartAngle over SweepAngle.
            var angle0 = 0.0;
            var angle1 = 360.0;

            if (!isCircle)
            {
                angle0 = arc1.StartAngle;
                angle1 = arc1.SweepAngle;
                // A clockwise arc is taken as the same span anticlockwise.
                if (angle1 < 0)
                {
                    angle0 = CadMath.NormalizeAngle360(angle0 + angle1);
                    angle1 = -angle1;
                }
            }

            // The span ends 0 and the sweep are always cut points; crossings are added between
            // them.
            paraSet.Add(0);
            paraSet.Add(angle1);

            foreach (var p1 in crossPoints)
            {
                if (p1.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2)
                {
                    // Each true crossing becomes its angle from the start, normalized into [0,
                    // 360). For start 300 and a crossing at 20°, this gives 80; values past the
                    // sweep lie off the arc and are skipped.
                    var a1 = CadMath.NormalizeAngle360((p1.P - arc1.P0).GetAngle360() - angle0);
                    if (a1 <= angle1)
                    {
                        paraSet.Add(a1);
                    }
                }
            }

            // 開始角が0度になるようにクリップ線を回転する
            var anglex = CadMath.DegToRad(angle0);
            // This rotation comes only after the crossings were measured relative to angle0 by
            // subtraction. It makes a midpoint sampled at angle tm from the x axis match angle
            // angle0 + tm on the arc.
            foreach (var p in pa)
            {
                p.Rotate(arc1.P0, -anglex);
            }

            // クリップ後のパラメータ群を、クリップ処理用にListにコピーしておく
            var paraList = DegenerateToList(paraSet);

            var tt0 = paraList[0];
            for (int i = 1; i < paraList.Count; i++)
            {
                var tt1 = paraList[i];
                var tm = (tt0 + tt1) / 2.0;

                var pm = CadPoint.Pole(arc1.P0, arc1.Radius, 1, CadMath.DegToRad(tm));
                if (IsValidPoint(pa, pm, clipOut))
                {
                    // Kept spans are rebuilt on arcSrc's centre, radius, flatness and tilt, with
                    // their start shifted back by angle0.
                    var startAngle = CadMath.NormalizeAngle360(angle0 + tt0);
                    var arc2 = new OvalArcParameter(
                        arcSrc.P0, arcSrc.Radius, arcSrc.Flatness, arcSrc.Angle,
                        startAngle, tt1 - tt0);
                    ret.Add(arc2);
                }

                tt0 = tt1;
            }

            // 0度をまたいだ円弧は連結させる
            if (ret.Count > 1
                && CadMath.FloatEQ(
                        ret[0].StartAngle,
                        CadMath.NormalizeAngle360(
                            ret.Last().StartAngle + ret.Last().SweepAngle)))
            {
                // A first span that starts where the last one ends meets it across the start
                // point, so the two merge into one arc. For a circle keeping 0 to 30 and 300 to
                // 360, the result is start 300 with sweep 90.
                ret[0].StartAngle = ret.Last().StartAngle;
                ret[0].SweepAngle = ret[0].SweepAngle + ret.Last().SweepAngle;

                ret.RemoveAt(ret.Count - 1);
            }

            return ret;
        }

        /// <summary>
        /// ベジエ曲線をクリップする
        /// </summary>
        /// <param name="bezierSrc">クリップされるﾍﾞｼﾞｴ曲線</param>
        /// <param name="polyClip">クリップポリライン</param>
        /// <param name="clipOut">外に出たらクリップ</param>
        /// <returns>クリップ後のﾍﾞｼﾞｴ曲線群</returns>
        public static List<List<CadPoint>> ClipBezier(
            IReadOnlyList<CadPoint> bezierSrc,
            IReadOnlyList<CadPoint> polyClip,
            bool clipOut)
        {
            // 交差パラメータ群を取得
            var paraList = new List<(int index, double[] tList)>();
            // Each cubic segment starting at index gets its sorted, merged crossing parameters,
            // always including 0 and 1.
            Beziers.EnumBezier3Points(
                bezierSrc,
                (bp0, bp1, bp2, bp3, index) =>
                {
                    // ベジエとの交差点を求める
                    var set1 = new SortedSet<double>() { 0, 1 };
                    PolylineHelper.EnumPoints(
                        polyClip, true,
                        (p0, p1, i) =>
                        {
                            var crossParameters
                                = CrossPointHelper
                                    .GetLineBezierCrossParameters(
                                        p0, p1,
                                        bp0, bp1, bp2, bp3);
                            foreach (var c in crossParameters)
                            {
                                // T1 is the position on the polygon edge and T2 on the curve; both
                                // must lie within [0, 1], up to tolerance, for a crossing to
                                // count.
                                if (!CadMath.FloatLT(c.T1, 0.0) && !CadMath.FloatGT(c.T1, 1.0)
                                    && !CadMath.FloatLT(c.T2, 0.0) && !CadMath.FloatGT(c.T2, 1.0))
                                {
                                    set1.Add(c.T2);
                                }
                            }

                            return true;
                        });

                    // Merges near-equal neighbours the same way DegenerateToList does, keeping the
                    // last of each group.
                    var list = set1.ToList();
                    for (int i = 0; i < list.Count - 1; i++)
                    {
                        if (CadMath.FloatEQ(list[i], list[i + 1]))
                        {
                            list[i] = double.NaN;
                        }
                    }

                    list.RemoveAll(x => double.IsNaN(x));

                    paraList.Add((index, list.ToArray()));

                    return true;
                });

            var ret = new List<List<CadPoint>>();
            var ret1 = new List<CadPoint>();

            for (int i = 0; i < paraList.Count; i++)
            {
                var src1 = paraList[i];
                // index is the first of four control points, so this segment uses points index
                // through index+3.
                var bp0 = bezierSrc[src1.index];
                var bp1 = bezierSrc[src1.index + 1];
                var bp2 = bezierSrc[src1.index + 2];
                var bp3 = bezierSrc[src1.index + 3];

                var t0 = 0.0;
                for (int j = 1; j < src1.tList.Length; j++)
                {
                    var t1 = src1.tList[j];

                    // t0とt1の中点での位置の、ポリゴン内外の判定
                    var tm = (t0 + t1) / 2.0;
                    var pm = Beziers.GetBezier3Point(bp0, bp1, bp2, bp3, tm);
                    // The split yields seven points: 0 to 3 are the part up to t1 and 3 to 6 the
                    // rest, sharing point 3.
                    var pp = BezierHelper.SplitBezier3(bp0, bp1, bp2, bp3, t1);

                    if (IsValidPoint(polyClip, pm, clipOut))
                    {
                        // 判定結果が真なら残す
                        if (ret1.Count == 0)
                        {
                            // A new run starts with the span's first control point, and every kept
                            // span adds three more, so each returned chain has 1 + 3n points.
                            ret1.Add(pp[0]);
                        }
                        ret1.Add(pp[1]);
                        ret1.Add(pp[2]);
                        ret1.Add(pp[3]);
                    }
                    else
                    {
                        // 結果を格納
                        if (ret1.Count > 0)
                        {
                            ret.Add(ret1);
                            ret1 = new List<CadPoint>();
                        }
                    }

                    // t1～1の線分上に線分群をつなげて次のクリップ対象にする
                    if (j < src1.tList.Length - 1)
                    {
                        // As in ClipPolyline, the parameters ahead are rescaled onto the rest of
                        // the curve, and a t1 at 1 with parameters left throws instead of dividing
                        // by zero.
                        var t11 = 1.0 - t1;
                        if (CadMath.FloatEQ(t11, 0))
                        {
                            throw new ArithmeticException("ClipBezier(): could not be calculated.");
                        }

                        for (int k = j; k < src1.tList.Length - 1; k++)
                        {
                            src1.tList[k] = (src1.tList[k] - t1) / t11;
                        }

                        // The second half of the split becomes the curve for the next span.
                        bp0 = pp[3];
                        bp1 = pp[4];
                        bp2 = pp[5];
                        bp3 = pp[6];
                    }
                }
            }

            // Unlike ClipPolyline, no joining across the chain's ends is done.
            if (ret1.Count > 0)
            {
                ret.Add(ret1);
            }

            return ret;
        }

        /// <summary>
        /// ベジエに含まれる線分をクリップ掛ける
        /// </summary>
        /// <param name="bp0">ベジエへの分割点</param>
        /// <param name="bp1">ベジエへの分割点</param>
        /// <param name="poly">クリップポリライン</param>
        /// <returns>線分のクリップパラメータ群</returns>
        private static List<double> GetLineParameter(
            CadPoint bp0, CadPoint bp1,
            IReadOnlyList<CadPoint> poly)
        {
            // bp(p1p2)上での、交差パラメータを記録しておく用
            var paraSet = new SortedSet<double>()
            {
                0, 1, // 始点と終点は必ず記録しておく
            };

            // ポリゴンの辺ごとに、bpとの交差パラメータを記録
            PolylineHelper.EnumPoints(
                poly, true,
                (p0, p1, i) =>
                {
                    // T1 is the parameter on the polygon edge and T2 the one on bp0–bp1. A null
                    // result is skipped, and only crossings inside both segments, with tolerance,
                    // are recorded by their T2.
                    var crossPara = CrossPointHelper.GetCrossParameter(p0, p1, bp0, bp1);
                    if (crossPara != null
                        && CadMath.FloatGE(crossPara.T1, 0) && CadMath.FloatLE(crossPara.T1, 1)
                        && CadMath.FloatGE(crossPara.T2, 0) && CadMath.FloatLE(crossPara.T2, 1))
                    {
                        paraSet.Add(crossPara.T2);
                    }
                    return true;
                });

            return DegenerateToList(paraSet);
        }

        /// <summary>
        /// 縮退点を除去して列圧縮をする
        /// </summary>
        /// <param name="sortedSet">元になるソート済SET</param>
        /// <returns></returns>
        private static List<double> DegenerateToList(SortedSet<double> sortedSet)
        {
            // SortedSet removes only exact duplicates; values within FloatEQ tolerance are
            // collapsed here.
            var list = sortedSet.ToList();

            for (int i = 0; i < list.Count - 1; i++)
            {
                // The earlier of two near-equal neighbours is marked NaN, so a cluster of close
                // values keeps its last member. If 0.5 and 0.5000001 count as equal, [0, 0.5,
                // 0.5000001, 1] becomes [0, 0.5000001, 1]. The marks are removed in one pass
                // afterwards so indices stay stable while scanning.
                if (CadMath.FloatEQ(list[i], list[i + 1]))
                {
                    // 誤差はかなり小さい数だと思うので、FloatEQ()で判定
                    list[i] = double.NaN;
                }
            }

            list.RemoveAll(x => double.IsNaN(x));
            return list;
        }

        /// <summary>
        /// クリップの判定
        /// </summary>
        /// <param name="poly">クリップ用ポリ</param>
        /// <param name="p">判定する座標</param>
        /// <param name="clipOut">真はクリップ外部を残す。偽はクリップ内部を残す</param>
        /// <returns></returns>
        private static bool IsValidPoint(IReadOnlyList<CadPoint> poly, CadPoint p, bool clipOut)
        {
            // clipOut true keeps points outside the polygon; false keeps points inside.
            var inside = PolylineHelper.PointInPolygon(poly, p);
            if (clipOut)
            {
                return !inside;
            }
            else
            {
                return inside;
            }
        }
    }
}
