/*
 * Static geometry routines over lists of CadPoint, where a list is either an open polyline or,
 * when a loop or closed flag is set, a polygon whose last point joins back to the first.
 * EnumPoints is the shared segment walker: length, on-line tests and both nearest-point searches
 * run their per-segment logic through its callback, and a false return from the callback ends the
 * walk early. Degenerate cleans a list in place and feeds CreateNormalizedPolygon and
 * SplitPolyline. ConvertPolygonToTriangle starts from the normalized, left-winding polygon and
 * clips ears one vertex at a time, and ConvertTriangleAndRectangle can then merge triangles that
 * share an edge into four-point shapes. No static state is kept, and only Degenerate rewrites the
 * list it is given.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CadMath2D
{
    /// <summary>
    /// 折れ線関連のヘルパークラス.
    /// </summary>
    public static class PolylineHelper
    {
        /// <summary>
        /// 座標点から内心を取り出す.
        /// </summary>
        /// <param name="p0">座標点0.</param>
        /// <param name="p1">座標点1.</param>
        /// <param name="p2">座標点2.</param>
        /// <returns>内心.</returns>
        public static CadPoint GetIncenterPoint(CadPoint p0, CadPoint p1, CadPoint p2)
        {
            // Each vertex is weighted by the length of the side opposite it: d20 is the side p1–p2
            // facing p0, d01 faces p1 and d12 faces p2. For p0=(0,0), p1=(4,0), p2=(0,3): d20=5,
            // d01=3, d12=4 and l=12, giving (4·3/12, 3·4/12) = (1,1).
            var d20 = (p2 - p1).Hypot();
            var d01 = (p0 - p2).Hypot();
            var d12 = (p1 - p0).Hypot();
            var l = d20 + d01 + d12;
            return new CadPoint(
                ((p0.X * d20) + (p1.X * d01) + (p2.X * d12)) / l,
                ((p0.Y * d20) + (p1.Y * d01) + (p2.Y * d12)) / l);
        }

        /// <summary>
        /// 座標点リストから座標点の平均を取り出す.
        /// </summary>
        /// <param name="points">座標点リスト．</param>
        /// <returns>座標点の平均．</returns>
        public static CadPoint GetCenterOfPoints(IReadOnlyList<CadPoint> points)
        {
            // Sums the coordinates into a fresh point, then divides each axis by the count, giving
            // the plain mean of the vertices rather than an area centroid.
            var p = new CadPoint();
            foreach (var item in points)
            {
                p += item;
            }

            p.X /= points.Count;
            p.Y /= points.Count;
            return p;
        }

        /// <summary>
        /// 多角形の面積計算.
        /// </summary>
        /// <param name="points">[in] 多角形座標リスト.</param>
        /// <returns>多角形の面積（凹多角形では正確でない場合あり）.</returns>
        public static double MeasureArea(IReadOnlyList<CadPoint> points)
        {
            // Term i is (x_i − x_{i+2})·y_{i+1} with wrapping indices, and the terms add up to
            // twice the signed area. Dividing by −2 and taking Math.Abs drops the winding sign.
            // Unit square (0,0),(1,0),(1,1),(0,1): the terms are 0, 1, 1, 0, the sum is 2, and
            // |2/−2| = 1.
            double area = 0;
            int cnt = points.Count;
            for (int i = 0; i < cnt; i++)
            {
                int j = i % cnt;
                int k = (i + 1) % cnt;
                int l = (i + 2) % cnt;
                area += (points[j].X - points[l].X) * points[k].Y;
            }

            return Math.Abs(area / -2);
        }

        /// <summary>
        /// 折れ線オブジェクトの長さを計算する.
        /// </summary>
        /// <param name="points">[in] 座標点リスト.</param>
        /// <param name="isClosed">[in] ClosePathの指定あり.</param>
        /// <returns>折れ線オブジェクトの長さ.</returns>
        public static double MeasureLengh(IReadOnlyList<CadPoint> points, bool isClosed)
        {
            double length = 0;
            // Adds each segment length through EnumPoints; isClosed adds the last-to-first
            // segment. Four points of a unit square measure 3 when open and 4 when closed, and
            // fewer than two points give 0.
            EnumPoints(points, isClosed, (p1, p2, i) =>
            {
                length += (p1 - p2).Hypot();
                return true;
            });
            return length;
        }

        /// <summary>
        /// 座標点列挙(線分).
        /// </summary>
        /// <param name="points">[in] 座標点リスト.</param>
        /// <param name="isLoop">[in] ループフラグ.</param>
        /// <param name="func">[in] 処理.</param>
        /// <returns>全線分が列挙されればtrueを返します．途中での処理中断時は，falseを返します．.</returns>
        public static bool EnumPoints(this IReadOnlyList<CadPoint> points, bool isLoop, Func<CadPoint, CadPoint, int, bool> func)
        {
            // Segment i runs from points[i] to points[i+1], and the callback receives i. When
            // isLoop is set, the closing segment receives count−1. The callback returns true to go
            // on; the first false stops the walk and is passed back. With fewer than two points,
            // nothing is called and the result is true.
            var count = points.Count;

            // 処理対象が線分(2座標)以上の場合.
            if (count >= 2)
            {
                // 連続点をすべて処理する.
                for (int i = 0; i < count - 1; i++)
                {
                    // 指定処理を実施する.
                    if (func(points[i], points[i + 1], i) == false)
                    {
                        return false;
                    }
                }

                // ループのときは，末尾から先頭の線分を処理する.
                if (isLoop && func(points[count - 1], points[0], count - 1) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 指定座標点で折れ線を分割する.
        /// </summary>
        /// <param name="points">[in] 座標点リスト.</param>
        /// <param name="isLoop">[in] ループの指定あり.</param>
        /// <param name="p0">[in] 座標点.</param>
        /// <returns>分割した座標点リストのリスト．接点との距離が0以上のときは，分割しないのでpointsそのもののリストが返る．.</returns>
        public static List<List<CadPoint>> SplitPolyline(IReadOnlyList<CadPoint> points, bool isLoop, CadPoint p0)
        {
            // Splits only when GetNearPointOnSegment finds a point on some segment at distance
            // zero within FloatEQ tolerance. When it returns null, when the distance is non-zero,
            // or when the list is empty, the returned list is empty.
            var ret = new List<List<CadPoint>>();

            // ラインが空の場合.
            if (points.Count == 0)
            {
                return ret;
            }

            var cross = GetNearPointOnSegment(points, isLoop, p0);
            if (cross != null)
            {
                if (isLoop)
                {
                    // 距離が0(=接点付近)である場合，分割座標を挿入する.
                    if (CadMath.FloatEQ(cross.Distance, 0))
                    {
                        // A loop is opened at the split point instead of being cut in two. The
                        // list starts at cross.P, visits every vertex once from the end of the hit
                        // segment, and finishes at cross.P.Copy(). For a square a,b,c,d split on
                        // segment 1 (b–c), start is 2 and the list is P, c, d, a, b, P′.
                        var cnt = points.Count;
                        var insert = new List<CadPoint>();

                        var start = (cross.Index + 1) % cnt;
                        insert.Add(cross.P);
                        for (int i = 0; i < cnt; i++)
                        {
                            insert.Add(points[(i + start) % cnt]);
                        }

                        insert.Add(cross.P.Copy());
                        // Degenerate in open mode drops repeats and points lying between their
                        // neighbours, so a split exactly on a vertex leaves no zero-length
                        // segment. A result that shrinks to one point is not returned.
                        Degenerate(insert, false);
                        if (insert.Count > 1)
                        {
                            ret.Add(insert);
                        }
                    }
                }
                else
                {
                    // 距離が0(=接点付近)である場合，分割座標を挿入する.
                    if (CadMath.FloatEQ(cross.Distance, 0))
                    {
                        // The open line becomes points[0..Index] plus P, and a second piece from
                        // P′ followed by points[Index+1..]. For a, b, c split on segment 0, the
                        // pieces are a, P and P′, b, c. Each piece is kept only if it still has
                        // two points after Degenerate, so a split at an end returns a single
                        // piece.
                        var cnt = points.Count;
                        var insert = new List<CadPoint>();

                        for (int i = 0; i <= cross.Index; i++)
                        {
                            insert.Add(points[i]);
                        }

                        insert.Add(cross.P);
                        Degenerate(insert, false);
                        if (insert.Count > 1)
                        {
                            ret.Add(insert);
                        }

                        var insert2 = new List<CadPoint>();
                        insert2.Add(cross.P.Copy());
                        for (int i = cross.Index + 1; i < cnt; i++)
                        {
                            insert2.Add(points[i]);
                        }

                        Degenerate(insert2, false);
                        if (insert2.Count > 1)
                        {
                            ret.Add(insert2);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 指定座標点が領域外線点か判定する.
        /// </summary>
        /// <param name="pts">[in] 処理対象座標群.</param>
        /// <param name="p">[in] 指定座標点.</param>
        /// <param name="isLoop">[in] ループフラグ.</param>
        /// <returns>指定座標点が領域外線点であるときにtrueを返す.それ以外の時はfalseを返す.</returns>
        public static bool IsPointOnLines(IReadOnlyList<CadPoint> pts, CadPoint p, bool isLoop)
        {
            // EnumPoints stops at the first segment containing p, because the callback returns
            // false there. The negation is therefore true exactly when some segment contains p,
            // including the closing segment under isLoop.
            return !EnumPoints(
                pts,
                isLoop,
                (p1, p2, _) => CadPointHelper.IsPointOnLine(p1, p2, p) == false);
        }

        /// <summary>
        /// 一筆書きの多角形を作成する．
        /// </summary>
        /// <param name="n">[in] 分割数．(3以上).</param>
        /// <param name="p0">[in] 中心点．.</param>
        /// <param name="radius">[in] 半径．.</param>
        /// <param name="angle">[in] 開始位置の角度．(ラジアン).</param>
        /// <param name="mode">[in] "vertex"：頂点基準，"side"：辺基準，"bottom"：底辺基準．.</param>
        /// <returns>算出された座標点リスト．.</returns>
        public static CadPoint[] CreatePolygon(int n, CadPoint p0, double radius, double angle, string mode)
        {
            // n sets both the array length and the angular step of 2π/n. Any mode other than
            // "side" or "bottom" falls through to the vertex layout.
            var ps = new CadPoint[n];

            switch (mode)
            {
                case "side":
                    {
                        // Here radius is the distance from p0 to each edge midpoint. Vertices sit
                        // at radius/cos(π/n), and the extra half step d puts the direction angle
                        // midway between two vertices. For n=4 and radius 1 this gives r=√2 at
                        // angle+45°, angle+135°, and so on.
                        var d = Math.PI / n;
                        var r = radius / Math.Cos(d);
                        for (int i = 0; i < n; i++)
                        {
                            ps[i] = CadPoint.Pole(p0, r, 1, angle + (i * 2 * Math.PI / n) + d);
                        }
                    }

                    break;
                case "bottom":
                    {
                        // Here radius is the side length: r = (radius/2)/cos(π/2−π/n) =
                        // (radius/2)/sin(π/n), the circumradius of a regular n-gon with that side,
                        // about 0.707 for n=4 and radius 1. p1 lies at distance r in direction
                        // d+angle from p0, and vertex 0 uses the reverse direction d+π+angle at
                        // the same distance, which brings it back to p0.
                        var d = CadMath.HalfPI - (Math.PI / n);
                        var p1 = CadPoint.Pole(p0, (radius / 2) / Math.Cos(d), 1, d + angle);

                        var r = (radius / 2) / Math.Cos(d);
                        for (int i = 0; i < n; i++)
                        {
                            ps[i] = CadPoint.Pole(p1, r, 1, (i * 2 * Math.PI / n) + d + Math.PI + angle);
                        }
                    }

                    break;
                case "vertex":
                default:
                    {
                        for (int i = 0; i < n; i++)
                        {
                            // Vertex i lies at distance radius from p0, at angle plus i steps of
                            // 2π/n, so the first vertex points along angle.
                            ps[i] = CadPoint.Pole(p0, radius, 1, angle + (i * 2 * Math.PI / n));
                        }
                    }

                    break;
            }

            return ps;
        }

        /// <summary>
        /// 座標点リストで指定された領域が左回りか判定する．
        /// </summary>
        /// <param name="points">[in] 塗りつぶし対象の座標点リスト.</param>
        /// <returns>左回りのときtrue, それ以外のときfalse.</returns>
        public static bool IsPolygonLeft(IReadOnlyList<CadPoint> points)
        {
            // Fans out from points[0] and sums the Cross values of consecutive spokes, so the sign
            // follows the overall winding rather than any single corner. A sum of zero counts as
            // left, so collinear input or fewer than three points returns true. points[0] is read
            // first, so the list must not be empty.
            double cross = 0;
            CadPoint p = points[0];
            for (int i = 1, cnt = points.Count - 1; i < cnt; i++)
            {
                cross += CadPoint.Cross(points[i] - p, points[i + 1] - p);
            }

            return cross >= 0.0;
        }

        /// <summary>
        /// 座標点リストで指定された領域が凸多角形か判定する．
        /// </summary>
        /// <param name="polygon">[in] 塗りつぶし対象の座標点リスト.</param>
        /// <returns>凸多角形のときtrue, それ以外のときfalse.</returns>
        public static bool IsConvexPolygon(IReadOnlyList<CadPoint> polygon)
        {
            // Fewer than three points are treated as convex.
            if (polygon.Count < 3)
            {
                return true;
            }

            int n = polygon.Count;
            // r trails as the previous vertex and starts from the last one, so vertex 0 is tested
            // across the closing edge. A corner fails when Cross(next − v, previous − v) is
            // negative, which is the same test ConvertPolygonToTriangle uses to skip vertices.
            // Only one winding passes, straight corners with a cross of exactly 0 are accepted,
            // and no tolerance applies.
            CadPoint r = polygon[polygon.Count - 1];

            for (int i = 0; i < n; i++)
            {
                CadPoint v = polygon[i];
                CadPoint s = polygon[(i + 1) % n];

                if (CadPoint.Cross(s - v, r - v) < 0.0)
                {
                    return false;
                }

                r = v;
            }

            return true;
        }

        /// <summary>
        /// 指定座標点列から正規化された多角形を作成する.
        /// </summary>
        /// <param name="points">[in] 指定された座標点列.</param>
        /// <param name="forceLeft">[in] 左回りを強制する場合はtrue, それ以外の場合はfalse.</param>
        /// <returns>正規化された多角形の座標点列.</returns>
        public static List<CadPoint> CreateNormalizedPolygon(IReadOnlyList<CadPoint> points, bool forceLeft)
        {
            // Works on a new list, so the caller's order is untouched. Degenerate in loop mode
            // removes repeats and vertices lying between their neighbours, including across the
            // last-to-first join.
            var buff = new List<CadPoint>(points);
            Degenerate(buff, true);

            // 逆回りの場合は，左回りに強制する.
            if (forceLeft && IsPolygonLeft(buff) == false)
            {
                // Reversal flips the orientation IsPolygonLeft reports. ConvertPolygonToTriangle
                // calls this with forceLeft set before running its turn test.
                buff.Reverse();
            }

            return buff;
        }

        /// <summary>
        /// 指定座標点列をコピーして返す.
        /// </summary>
        /// <param name="points">指定座標点列.</param>
        /// <returns>コピーした座標点列.</returns>
        public static List<CadPoint> CopyPoints(IReadOnlyList<CadPoint> points)
        {
            // Every element goes through CadPoint.Copy instead of being added as is.
            // PolygonsToSinglePolygon returns its single-input case this way.
            var ret = new List<CadPoint>();
            foreach (var p in points)
            {
                ret.Add(p.Copy());
            }

            return ret;
        }

        /// <summary>
        /// 指定された点pが多角形points内(境界上を含む)に存在するか判定する.
        /// </summary>
        /// <param name="points">[in] 多角形.</param>
        /// <param name="p">[in] 指定された点p.</param>
        /// <returns>点pが多角形内(境界上を含む)存在するときtrue, それ以外のときfalse.</returns>
        public static bool PointInPolygon(IReadOnlyList<CadPoint> points, CadPoint p)
        {
            // Counts the winding around p. An edge that crosses p's horizontal line upward, to the
            // right of p, adds one; a downward edge subtracts one. p is inside when the total is
            // non-zero. The half-open tests (src.Y ≤ p.Y < tgt.Y and its mirror) count a vertex on
            // that line for only one of its edges and keep tgtP.Y − srcP.Y non-zero in the
            // division.
            int crossing = 0;
            for (int i = 0; i < points.Count; i++)
            {
                CadPoint srcP = points[i];
                CadPoint tgtP = points[(i + 1) % points.Count];
                if (srcP.Y <= p.Y && tgtP.Y > p.Y)
                {
                    // at is the fraction along the edge where it reaches p.Y, and crossingX is the
                    // X at that point; a crossing at p's own X means p is on the edge. Square
                    // (0,0),(2,0),(2,2),(0,2) with p=(1,1): edge (2,0)→(2,2) crosses at X=2 and
                    // adds one, edge (0,2)→(0,0) crosses at X=0 and adds nothing, so the total is
                    // 1 and p is inside.
                    double at = (p.Y - srcP.Y) / (tgtP.Y - srcP.Y);
                    double crossingX = srcP.X + (at * (tgtP.X - srcP.X));
                    if (p.X < crossingX)
                    {
                        crossing++;
                    }
                    else if (CadMath.FloatEQ(p.X, crossingX))
                    {
                        return true;
                    }
                }
                else if (srcP.Y > p.Y && tgtP.Y <= p.Y)
                {
                    double at = (p.Y - srcP.Y) / (tgtP.Y - srcP.Y);
                    double crossingX = srcP.X + (at * (tgtP.X - srcP.X));
                    if (p.X < crossingX)
                    {
                        crossing--;
                    }
                    else if (CadMath.FloatEQ(p.X, crossingX))
                    {
                        return true;
                    }
                }
                else if (CadMath.FloatEQ(srcP.Y, tgtP.Y) && CadMath.FloatEQ(tgtP.Y, p.Y))
                {
                    // A horizontal edge on p's line never counts as a crossing, so it is checked
                    // directly. p is on the boundary when its X lies between the edge's end X
                    // values, in either order.
                    if (srcP.X < tgtP.X)
                    {
                        if (srcP.X <= p.X && p.X <= tgtP.X)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (tgtP.X <= p.X && p.X <= srcP.X)
                        {
                            return true;
                        }
                    }
                }
            }

            return crossing != 0;
        }

        /// <summary>
        /// 指定された点pが凸多角形points内(境界上を含む)に存在するか判定する.
        /// </summary>
        /// <param name="points">[in] 凸多角形.</param>
        /// <param name="p">[in] 指定された点p.</param>
        /// <returns>点pが凸多角形内(境界上を含む)存在するときtrue, それ以外のときfalse.</returns>
        public static bool PointInConvexPolygon(IReadOnlyList<CadPoint> points, CadPoint p)
        {
            // An empty list contains nothing.
            int n = points.Count;
            if (n == 0)
            {
                return false;
            }

            // Walks the edges r→v starting with the closing edge. p fails as soon as Cross(v − r,
            // p − r) is below zero beyond FloatLT tolerance, so points on an edge count as inside.
            // The sign test assumes the whole polygon has one winding.
            CadPoint r = points[points.Count - 1];

            for (int i = 0; i < n; i++)
            {
                CadPoint v = points[i];
                if (CadMath.FloatLT(CadPoint.Cross(v - r, p - r), 0))
                {
                    return false;
                }

                r = v;
            }

            return true;
        }

        /// <summary>
        /// <see cref="TriangleParam"/>を多角形の配列に変換する.
        /// </summary>
        /// <param name="src">[in] 変換元の<see cref="TriangleParam"/>配列.</param>
        /// <returns>多角形の配列に変換した結果.</returns>
        public static List<CadPoint[]> ConvertTriangleAndRectangle(IReadOnlyList<TriangleParam> src)
        {
            // Pairs triangles that share an edge into four-point shapes and passes the rest
            // through unchanged. A slot in tri set to null has been merged into an earlier
            // triangle and is skipped. Matching is greedy in input order: triangle i takes the
            // first later partner found.
            var ret = new List<CadPoint[]>();

            var tri = new List<CadPoint[]?>();
            foreach (var item in src)
            {
                tri.Add(new[] { item.P0, item.P1, item.P2 });
            }

            // With one triangle the pairing loop does not run, and that triangle is returned by
            // the last-element step below.
            if (tri.Count == 0)
            {
                return ret;
            }

            // The outer loop stops before the last triangle, because that triangle has no later
            // partner to look for; it is handled below.
            for (int i = 0; i < tri.Count - 1; i++)
            {
                CadPoint[]? curTri = tri[i];
                if (curTri == null)
                {
                    continue;
                }

                for (int j = i + 1; j < tri.Count; j++)
                {
                    CadPoint[]? tgtTri = tri[j];
                    if (tgtTri == null)
                    {
                        continue;
                    }

                    // A shared edge needs two matching vertices, so the first one only needs to be
                    // index 0 or 1 of curTri, and the second is sought at a later index cj. On the
                    // partner, tj2 tries the two indices other than ti.
                    for (int ci = 0; ci < 2; ci++)
                    {
                        CadPoint cp = curTri[ci];
                        for (int ti = 0; ti < 3; ti++)
                        {
                            if (CadPoint.PointEQ(cp, tgtTri[ti]))
                            {
                                for (int cj = ci + 1; cj < 3; cj++)
                                {
                                    CadPoint cp2 = curTri[cj];
                                    for (int tj = 1; tj < 3; tj++)
                                    {
                                        int tj2 = (ti + tj) % 3;
                                        CadPoint tp2 = tgtTri[tj2];
                                        if (CadPoint.PointEQ(cp2, tp2))
                                        {
                                            // Indices 0, 1 and 2 sum to 3, so 3 − a − b is the
                                            // remaining corner: with ci=0 and cj=2, the free
                                            // corner of curTri is 1. The order shared, free,
                                            // shared, free puts the shared edge cp–cp2 on the
                                            // diagonal, so the outline runs round both triangles.
                                            CadPoint curOther = curTri[3 - cj - ci];
                                            CadPoint tgtOther = tgtTri[3 - tj2 - ti];
                                            ret.Add(new[] { cp, curOther, cp2, tgtOther });
                                            // Nulling curTri tells each enclosing loop to break in
                                            // turn. Nulling tri[j] stops the partner from being
                                            // emitted or matched again.
                                            curTri = null;
                                            tri[j] = null;
                                            break;
                                        }
                                    }

                                    if (curTri == null)
                                    {
                                        break;
                                    }
                                }

                                if (curTri == null)
                                {
                                    break;
                                }
                            }
                        }

                        if (curTri == null)
                        {
                            break;
                        }
                    }

                    if (curTri == null)
                    {
                       break;
                    }
                }

                // An unmatched triangle is kept as its own three-point shape.
                if (curTri != null)
                {
                    ret.Add(curTri);
                }
            }

            // The final triangle is emitted only if no earlier triangle absorbed it.
            var last = tri[tri.Count - 1];
            if (last != null)
            {
                ret.Add(last);
            }

            return ret;
        }

        /// <summary>
        /// 多角形を三角形に分割する.
        /// </summary>
        /// <param name="points">多角形.</param>
        /// <param name="cancelToken">キャンセルトークン.</param>
        /// <param name="processMessageAction">処理状況のメッセージを通知するアクション.</param>
        /// <returns>分割した結果.</returns>
        public static List<TriangleParam> ConvertPolygonToTriangle(
            IReadOnlyList<CadPoint> points,
            CancellationToken? cancelToken = null,
            Action<string>? processMessageAction = null)
        {
            // Ear clipping: the polygon is normalized to left winding, then vertices are removed
            // from a working copy one ear at a time. Every candidate ear is checked against the
            // full normalized outline.
            var ret = new List<TriangleParam>();

            // 出力できない場合は終了する.
            if (points.Count < 3)
            {
                return ret;
            }

            // buffer is the normalized outline and stays fixed for the whole run, while srcPs
            // shrinks. Degenerate can drop points, so the size is checked again below.
            var buffer = CreateNormalizedPolygon(points, true);

            // 処理対象の座標リスト作成.
            var srcPs = new List<CadPoint>(buffer);

            // 出力できない場合は終了する.
            if (srcPs.Count < 3)
            {
                return ret;
            }

            int n = srcPs.Count;

            // retryCount is never reset. The loop gives up after eight passes in total that remove
            // no vertex, and n holds the count after the last productive pass.
            int retryCount = 0;

            var triangle = new CadPoint[3];

            while (srcPs.Count > 3 && retryCount < 8)
            {
                if (processMessageAction != null)
                {
                    processMessageAction($"Triangulation in progress ({buffer.Count - srcPs.Count}/{buffer.Count})");
                }

                // ThrowIfCancellationRequested raises OperationCanceledException; the check runs
                // once per pass, not once per vertex.
                if (cancelToken?.IsCancellationRequested == true)
                {
                    cancelToken?.ThrowIfCancellationRequested();
                }

                // Scanning from the end means RemoveAt(i) does not shift the indices still to be
                // visited. cnt is read again each step because the list shrinks during the pass.
                for (int i = srcPs.Count - 1; i >= 0; i--)
                {
                    int cnt = srcPs.Count;
                    CadPoint p0 = srcPs[((i - 1) + cnt) % cnt];
                    CadPoint p1 = srcPs[i];
                    CadPoint p2 = srcPs[(i + 1) % cnt];

                    // 左回りでない場合，スキップする.
                    double cross = CadPoint.Cross(p2 - p1, p0 - p1);

                    // 0.0未満は左回りではない.
                    if (cross < 0.0)
                    {
                        continue;
                    }

                    // 0は縮退している.
                    if (CadMath.FloatEQ(cross, 0.0))
                    {
                        // A zero cross means p1 is in line with its neighbours or repeats one, so
                        // it adds no area. It is removed without emitting a triangle, and the
                        // removal still counts as progress for the retry check.
                        srcPs.RemoveAt(i);
                        continue;
                    }

                    // triangle is reused for each candidate as the closed three-segment line
                    // passed to IsPointOnLines.
                    triangle[0] = p0;
                    triangle[1] = p1;
                    triangle[2] = p2;

                    bool hasInnerPoint = false;

                    // 要素外座標を1つ経含んでいる場合はNG.
                    for (int j = 0; j < buffer.Count; j++)
                    {
                        // A candidate fails if any outline vertex lies inside it but not on its
                        // edges. Its own corners and points on its sides pass, because
                        // IsPointOnLines treats them as boundary.
                        CadPoint p = buffer[j];
                        if (CadPointHelper.PtInTriangle(p0, p1, p2, p) == false)
                        {
                            continue;
                        }

                        if (IsPointOnLines(triangle, p, true))
                        {
                            continue;
                        }

                        hasInnerPoint = true;
                        break;
                    }

                    // 三角形の辺集合が元データ辺集合と交差する場合はNG.
                    if (hasInnerPoint == false)
                    {
                        // Second test: the new diagonal p0–p2 must not properly cross any outline
                        // edge, starting with the closing edge. The bounding-box overlap is a
                        // cheap pre-filter. A crossing counts only when both parameters are
                        // strictly inside (0,1), so touching at an endpoint is allowed.
                        var rect = new CadRect(p0, p2);
                        var srcP = buffer[buffer.Count - 1];
                        for (int j = 0; j < buffer.Count; j++)
                        {
                            var tgtP = buffer[j];

                            var tgt = new CadRect(srcP, tgtP);
                            if (rect.IsIntersect(tgt) == true)
                            {
                                var ret2 = CrossPointHelper.GetCrossParameter(srcP, tgtP, p0, p2);
                                if (ret2 != null)
                                {
                                    if (CadMath.FloatGT(ret2.T1, 0) && CadMath.FloatLT(ret2.T1, 1)
                                        && CadMath.FloatGT(ret2.T2, 0) && CadMath.FloatLT(ret2.T2, 1))
                                    {
                                        hasInnerPoint = true;
                                        break;
                                    }
                                }
                            }

                            srcP = tgtP;
                        }
                    }

                    if (hasInnerPoint == false)
                    {
                        // An accepted ear is emitted with copied corners, and p1 is removed. The
                        // extra decrement, together with the loop's own, moves to i−2 and skips
                        // p0, whose next neighbour has just changed; p0 is tested again on the
                        // following pass.
                        ret.Add(new TriangleParam(p0.Copy(), p1.Copy(), p2.Copy()));
                        srcPs.RemoveAt(i);
                        i--;
                    }
                }

                // A pass that removed nothing, neither ear nor collinear vertex, uses up one
                // retry.
                if (n == srcPs.Count)
                {
                    retryCount++;
                }
                else
                {
                    n = srcPs.Count;
                }
            }

            // The loop ends with three points left or at the retry limit. Only the first case adds
            // the last triangle, so a polygon that cannot be finished yields a partial set.
            if (srcPs.Count == 3)
            {
                ret.Add(new TriangleParam(srcPs[0].Copy(), srcPs[1].Copy(), srcPs[2].Copy()));
            }

            return ret;
        }

        /// <summary>
        /// 座標リスト列の中で，最初に出現した線分を取得する.
        /// </summary>
        /// <param name="points">[in] 座標リスト列.</param>
        /// <returns>最初の線分，見つからない時はnullを返す.</returns>
        public static PolylineEdge? GetFirstValidSegment(IReadOnlyList<CadPoint> points)
        {
            // Returns the first pair of consecutive points that differ under PointEQ, with Index
            // as the position of its start point; for a, a, b, c the result has Index 1 (a→b).
            // Only repeated points give null, and the closing segment is never considered.
            if (points.Count < 2)
            {
                return null;
            }

            // 先頭から先に検索して返す.
            for (int i = 0; i < points.Count - 1; i++)
            {
                if (CadPoint.PointEQ(points[i], points[i + 1]) == false)
                {
                    return new PolylineEdge(i, points[i], points[i + 1]);
                }
            }

            return null;
        }

        /// <summary>
        /// 座標リスト列の中で，最後に出現した線分を取得する.
        /// </summary>
        /// <param name="points">[in] 座標リスト列.</param>
        /// <returns>最後の線分，見つからない時はnullを返す.</returns>
        public static PolylineEdge? GetLastValidSegment(IReadOnlyList<CadPoint> points)
        {
            // 空でない線分を取得する.
            if (points.Count < 2)
            {
                return null;
            }

            // 末尾から先に検索して返す.
            for (int i = points.Count - 2; i >= 0; i--)
            {
                // Scans backward from the last pair: for a, b, c, c the result has Index 1 (b→c).
                if (CadPoint.PointEQ(points[i], points[i + 1]) == false)
                {
                    return new PolylineEdge(i, points[i], points[i + 1]);
                }
            }

            return null;
        }

        /// <summary>
        /// 折れ線の最寄線分を取得する.
        /// </summary>
        /// <param name="points">[in] 折れ線を構成する頂点列.</param>
        /// <param name="isClosed">[in] Closedのとき，true.</param>
        /// <param name="p">[in] 探索を行う起点.</param>
        /// <returns>算出された対象線分.</returns>
        public static PolylineEdgePoint? GetNearPointOnSegment(IReadOnlyList<CadPoint> points, bool isClosed, CadPoint p)
        {
            // Only segments for which GetPerpPoint reports IsOnLine are candidates, so p can get
            // null when no such point falls within any segment. The strict < keeps the earliest
            // segment on ties, and iMin stays −1 when nothing qualifies.
            double rMin = double.MaxValue;
            int iMin = -1;
            CadPoint? pMin = null;
            EnumPoints(points, isClosed, (p1, p2, i) =>
            {
                var perp = CrossPointHelper.GetPerpPoint(p1, p2, p);
                if (perp.IsOnLine == false)
                {
                    return true;
                }

                // 最短距離を更新する.
                if ((perp.P - p).Hypot() < rMin)
                {
                    rMin = (perp.P - p).Hypot();
                    iMin = i;
                    pMin = perp.P;
                }

                return true;
            });

            if (iMin >= 0)
            {
                return new PolylineEdgePoint(iMin, pMin!, rMin);
            }

            return null;
        }

        /// <summary>
        /// 折れ線の最寄交点を取得する.
        /// </summary>
        /// <param name="points">[in] 折れ線を構成する頂点列.</param>
        /// <param name="isClosed">[in] Closedのとき，true.</param>
        /// <param name="p">[in] 探索を行う起点.</param>
        /// <param name="direction">[in] 探索を行う方向ベクトル.</param>
        /// <returns>算出された対象線分.</returns>
        public static PolylineEdgePoint? GetNearCrossPointOnSegment(IReadOnlyList<CadPoint> points, bool isClosed, CadPoint p, CadPoint direction)
        {
            // p and p + direction define an unbounded line. A segment counts only when the
            // intersection lies on the segment (OnLine1) and at or ahead of p along direction,
            // judged by a dot product ≥ 0 with tolerance. From p=(0,0) with direction (1,0), hits
            // at (3,0) and (−1,0) give dots 3 and −1, so only (3,0) is kept.
            double rMin = double.MaxValue;
            int iMin = -1;
            CadPoint? pMin = null;
            EnumPoints(points, isClosed, (p1, p2, i) =>
            {
                var cross = CrossPointHelper.GetCrossPoint(p1, p2, p, p + direction);

                // 線分1上にある.
                if (cross.Flag.HasFlag(CrossPointHelper.CrossPointFlag.OnLine1) == false)
                {
                    return true;
                }

                // 高さが0以上であるとき.
                if (CadMath.FloatGE(CadPoint.Dot(cross.P - p, direction), 0) == false)
                {
                    return true;
                }

                // 最短距離を更新する.
                if ((cross.P - p).Hypot() < rMin)
                {
                    rMin = (cross.P - p).Hypot();
                    iMin = i;
                    pMin = cross.P;
                }

                return true;
            });

            if (iMin >= 0)
            {
                return new PolylineEdgePoint(iMin, pMin!, rMin);
            }

            return null;
        }

        /// <summary>
        /// 座標群から指定座標点最寄りの座標点のインデックスを抽出する.
        /// </summary>
        /// <param name="points">頂点列.</param>
        /// <param name="p">指定座標点.</param>
        /// <returns>最寄りの座標点のインデックス.</returns>
        public static int GetNearIndex(IReadOnlyList<CadPoint> points, CadPoint p)
        {
            // Linear scan: on ties the lower index is kept, and an empty list returns −1.
            var n = points.Count;
            double rMin = double.MaxValue;
            int iMin = -1;

            for (int i = 0; i < n; i++)
            {
                var d = (points[i] - p).Hypot();
                if (d < rMin)
                {
                    rMin = d;
                    iMin = i;
                }
            }

            return iMin;
        }

        /// <summary>
        /// 座標点リストから意味のない座標点を削除する.
        /// </summary>
        /// <param name="points">[in,out] 対象座標点群.</param>
        /// <param name="isLoop">[in] ループ線のときtrue, それ以外のときfalse.</param>
        /// <param name="consecutiveOnly">[in] 連続した重複だけ処理するときtrue, それ以外の場合はfalse.</param>
        public static void Degenerate(List<CadPoint> points, bool isLoop, bool consecutiveOnly = false)
        {
            // Rewrites points in place: ret collects the kept points and replaces the contents at
            // the end, so callers see the same list object, possibly shorter. Lists of fewer than
            // two points are left as they are.
            if (points.Count < 2)
            {
                return;
            }

            // （始終点を含む）2点だけの時は，2つの点が異なることを検証する.
            if (points.Count == 2)
            {
                // With two points, only an exact repeat is removed, whatever isLoop and
                // consecutiveOnly say.
                if (CadPoint.PointEQ(points[0], points[1]) == true)
                {
                    points.RemoveAt(1);
                }

                return;
            }

            var ret = new List<CadPoint>();

            // 連続点だけ処理する場合.
            if (consecutiveOnly)
            {
                // 領域ループ線の時.
                if (isLoop)
                {
                    // srcP starts as the last point, so a run at the start that repeats the end
                    // counts as a repeat across the join. ofs moves the start to the first point
                    // that differs from the last. For A, A, B, B, A: ofs=2, and the rotated walk
                    // B, B, A, A, A keeps B and A. If every point is equal, none is kept and the
                    // list becomes empty.
                    var srcP = points[^1];
                    var ofs = 0;
                    for (int i = 0; i < points.Count; i++)
                    {
                        var p = points[i];
                        if (CadPoint.PointEQ(srcP, p) == false)
                        {
                            ofs = i;
                            break;
                        }
                    }

                    for (int i = 0; i < points.Count; i++)
                    {
                        var p = points[(i + ofs) % points.Count];
                        if (CadPoint.PointEQ(srcP, p) == false)
                        {
                            ret.Add(p);
                            srcP = p;
                        }
                    }
                }
                else
                {
                    // On an open line the first point is always kept, and middle points are kept
                    // when they differ from the last kept one. The end point is added unless it
                    // equals the last kept, so A, A, B, C, C becomes A, B, C.
                    var srcP = points[0];
                    ret.Add(srcP);
                    for (int i = 1; i < points.Count - 1; i++)
                    {
                        var p = points[i];
                        if (CadPoint.PointEQ(srcP, p) == false)
                        {
                            ret.Add(p);
                            srcP = p;
                        }
                    }

                    if (CadPoint.PointEQ(ret[^1], points[^1]) == false)
                    {
                        ret.Add(points[^1]);
                    }
                }
            }
            else
            {
                // 領域ループ線の時.
                if (isLoop)
                {
                    // Collinear mode drops p0 when |p0−srcP| + |p1−p0| equals |p1−srcP|, that is,
                    // when p0 lies on the segment from the last kept point to the next point; a
                    // repeat of either end also passes. srcP (0,0), p0 (1,0), p1 (2,0): 1+1=2, so
                    // p0 goes. With p0 at (3,0) the sum is 3+1≠2, so a point that turns back is
                    // kept.
                    var srcP = points[^1];
                    var ofs = 0;
                    // In loop mode, ofs is the first vertex not lying between the last point and
                    // its successor, so the rotated walk starts on a real corner.
                    for (int i = 0; i < points.Count; i++)
                    {
                        var p0 = points[i];
                        var p1 = points[(i + 1) % points.Count];

                        // 非平行線なとき.
                        if (CadMath.FloatEQ((p0 - srcP).Hypot() + (p1 - p0).Hypot(), (p1 - srcP).Hypot()) == false)
                        {
                            ofs = i;
                            break;
                        }
                    }

                    for (int i = 0; i < points.Count; i++)
                    {
                        var p0 = points[(i + ofs) % points.Count];
                        var p1 = points[(i + ofs + 1) % points.Count];

                        // 非平行線なとき.
                        if (CadMath.FloatEQ((p0 - srcP).Hypot() + (p1 - p0).Hypot(), (p1 - srcP).Hypot()) == false)
                        {
                            ret.Add(p0);
                            srcP = p0;
                        }
                    }
                }
                else
                {
                    // Open mode always keeps both end points and tests only the middle ones
                    // against the last kept point and the next point.
                    var srcP = points[0];
                    ret.Add(srcP);
                    for (int i = 1; i < points.Count - 1; i++)
                    {
                        var p0 = points[i];
                        var p1 = points[i + 1];

                        // 非平行線なとき.
                        if (CadMath.FloatEQ((p0 - srcP).Hypot() + (p1 - p0).Hypot(), (p1 - srcP).Hypot()) == false)
                        {
                            ret.Add(p0);
                            srcP = p0;
                        }
                    }

                    if (CadPoint.PointEQ(ret[^1], points[^1]) == false)
                    {
                        ret.Add(points[^1]);
                    }
                }
            }

            points.Clear();
            points.AddRange(ret);
        }

        /// <summary>
        /// 複数の多角形の座標点リストリストから，結合した多角形を作成する.
        /// </summary>
        /// <param name="polygons">[in] 変換元の多角形群. (外側を左回りもしくは外側のループの座標リストの後に内側のループの座標リストを連続させたもの)</param>
        /// <param name="cancelToken">キャンセルトークン.</param>
        /// <param name="processMessageAction">処理状況のメッセージを通知するアクション.</param>
        /// <returns>結合した多角形.</returns>
        public static List<CadPoint> PolygonsToSinglePolygon(
            IReadOnlyList<IReadOnlyList<CadPoint>> polygons,
            CancellationToken? cancelToken = null,
            Action<string>? processMessageAction = null)
        {
            // Folds the polygons with XOR: the running result is combined with each next polygon,
            // and only the first polygon of each BooleanOperation result is carried on, so any
            // further pieces are dropped. An empty boolean result ends the call with an empty
            // list.
            if (polygons.Count == 0)
            {
                return new List<CadPoint>();
            }

            if (polygons.Count == 1)
            {
                // A single input is returned through CopyPoints rather than as the caller's list.
                return CopyPoints(polygons[0]);
            }

            var basePolygon = polygons[0];

            for (int i = 1; i < polygons.Count; i++)
            {
                if (processMessageAction != null)
                {
                    processMessageAction($"Single polygonize in progress ({i}/{polygons.Count})");
                }

                if (cancelToken?.IsCancellationRequested == true)
                {
                    cancelToken?.ThrowIfCancellationRequested();
                }

                var polygon = BooleanOperation.DoBooleanOperation(basePolygon, polygons[i], BooleanOperation.Operation.Xor);
                if (polygon.Count == 0)
                {
                    return new List<CadPoint>();
                }

                basePolygon = polygon[0];
            }

            return new List<CadPoint>(basePolygon);
        }

        /// <summary>
        /// 連続した線分を集約する.
        /// </summary>
        /// <param name="src">[in] 変換元線分.</param>
        /// <param name="epsilon">[in] 同一点とみなす距離.</param>
        /// <returns>集約した線分.</returns>
        public static List<List<CadPoint>> GetConnectedLines(
            IReadOnlyList<IReadOnlyList<CadPoint>> src, double epsilon)
        {
            // buffs is a copy of src's slot list whose entries are set to null once merged, so src
            // itself is never changed. Each surviving line i grows in work by absorbing later
            // lines that touch either of its ends within epsilon.
            var buffs = new List<IReadOnlyList<CadPoint>>(src);

            var ret = new List<List<CadPoint>>();

            for (int i = 0; i < buffs.Count; i++)
            {
                var curLine = buffs[i];
                // Null slots are lines already absorbed. Lines of fewer than two points are left
                // out of the result.
                if (curLine == null || curLine.Count < 2)
                {
                    continue;
                }

                var work = new List<CadPoint>(buffs[i]);

                bool connected = true;

                // Passes repeat while the previous pass joined something, because a new end can
                // match a line that was passed over earlier.
                while (connected)
                {
                    connected = false;

                    for (int j = i + 1; j < src.Count; j++)
                    {
                        var curWork = buffs[j];
                        if (curWork == null)
                        {
                            continue;
                        }

                        // 異常な線分なので削除する.
                        if (curWork.Count < 2)
                        {
                            // Later lines of fewer than two points are nulled and never reach the
                            // output.
                            buffs[j] = null!;
                            continue;
                        }

                        // 線分の終点を挿入する.
                        if (work.Count == 0)
                        {
                            work.AddRange(curWork);
                            buffs[j] = null!;
                            connected = true;
                        }

                        // 線分の始点が同じ場合.
                        else if (CadPoint.PointEQ(work[0], curWork[0], epsilon) == true)
                        {
                            // Start meets start: work is reversed so its start becomes its end,
                            // then the line is appended. The shared point is kept from both sides,
                            // so [A,B] joined with [A,C] gives [B,A,A,C].
                            work.Reverse();
                            work.AddRange(curWork);
                            buffs[j] = null!;
                            connected = true;
                        }
                        else
                        {
                            // 線分の終点が同じ場合.
                            if (CadPoint.PointEQ(work[^1], curWork[0], epsilon) == true)
                            {
                                work.AddRange(curWork);
                                buffs[j] = null!;
                                connected = true;
                            }
                            else
                            {
                                if (CadPoint.PointEQ(work[^1], curWork[^1], epsilon) == true)
                                {
                                    // End meets end: the line is appended reversed.
                                    var swap = new List<CadPoint>(curWork);
                                    swap.Reverse();
                                    work.AddRange(swap);
                                    buffs[j] = null!;
                                    connected = true;
                                }
                                else if (CadPoint.PointEQ(work[0], curWork[^1], epsilon) == true)
                                {
                                    // Start meets end: both are reversed, which joins them at
                                    // work's new end.
                                    work.Reverse();
                                    var swap = new List<CadPoint>(curWork);
                                    swap.Reverse();
                                    work.AddRange(swap);
                                    buffs[j] = null!;
                                    connected = true;
                                }
                            }
                        }

                        // Once work's two ends meet, the line is closed and the current pass stops
                        // scanning further lines.
                        if (CadPoint.PointEQ(work[0], work[^1], epsilon) == true)
                        {
                            break;
                        }
                    }
                }

                ret.Add(work);
            }

            return ret;
        }

        /// <summary>
        /// 凸多角形を三角形に分割する.
        /// </summary>
        /// <param name="buffer">処理対象の凸多角形の座標点リスト.</param>
        /// <returns>分割した結果.</returns>
        private static List<TriangleParam> ConvertConvexPolygonToTriangle(List<CadPoint> buffer)
        {
            // Fans out from the last vertex: for each i the triangle is (last, i, i+1). The two
            // steps that reuse the last vertex (i = cnt−2 and i = cnt−1) have zero cross and are
            // skipped, as is any collinear triple. A strictly convex polygon of cnt points
            // therefore yields cnt − 2 triangles; a square gives (3,0,1) and (3,1,2).
            var convert = new List<TriangleParam>();

            int cnt = buffer.Count;
            for (int i = 0; i < cnt; i++)
            {
                var p0 = buffer[cnt - 1];
                var p1 = buffer[i];
                var p2 = buffer[(i + 1) % cnt];

                if (CadMath.FloatEQ(CadPoint.Cross(p2 - p1, p0 - p1), 0))
                {
                    continue;
                }

                convert.Add(new TriangleParam(p0.Copy(), p1.Copy(), p2.Copy()));
            }

            return convert;
        }

        /// <summary>
        /// 三角形の必要属性.
        /// </summary>
        public class TriangleParam
        {
            /// <summary>
            /// 頂点0座標.
            /// </summary>
            public CadPoint P0;

            /// <summary>
            /// 頂点1座標.
            /// </summary>
            public CadPoint P1;

            /// <summary>
            /// 頂点2座標.
            /// </summary>
            public CadPoint P2;

            /// <summary>
            /// 三角形を上書き作成する.
            /// </summary>
            /// <param name="p0">頂点0.</param>
            /// <param name="p1">頂点1.</param>
            /// <param name="p2">頂点2.</param>
            public TriangleParam(CadPoint p0, CadPoint p1, CadPoint p2)
            {
                // Stores the three points as given; the triangulation routines pass in copies.
                // ConvertTriangleAndRectangle reads the corners in the order P0, P1, P2.
                P0 = p0;
                P1 = p1;
                P2 = p2;
            }

            /// <summary>
            /// 三角形を文字列化する.
            /// </summary>
            /// <returns>三角形の文字列.</returns>
            public override string ToString()
            {
                return $"{P0} {P1} {P2}";
            }
        }

        /// <summary>
        /// 座標点リスト中の線分.
        /// </summary>
        public class PolylineEdge
        {
            /// <summary>
            /// インデックス(線分の始点の座標点インデックス).
            /// </summary>
            public int Index;

            /// <summary>
            /// 始点.
            /// </summary>
            public CadPoint P0;

            /// <summary>
            /// 終点.
            /// </summary>
            public CadPoint P1;

            /// <summary>
            /// 線分を作成する.
            /// </summary>
            /// <param name="index">インデックス.</param>
            /// <param name="p0">始点.</param>
            /// <param name="p1">終点.</param>
            public PolylineEdge(int index, CadPoint p0, CadPoint p1)
            {
                // Index is the position of P0 in the source list, and P1 is the point at Index+1,
                // as filled in by GetFirstValidSegment and GetLastValidSegment.
                Index = index;
                P0 = p0;
                P1 = p1;
            }
        }

        /// <summary>
        /// 座標点リスト中の線分.
        /// </summary>
        public class PolylineEdgePoint
        {
            /// <summary>
            /// インデックス(線分の始点の座標点インデックス).
            /// </summary>
            public int Index;

            /// <summary>
            /// 座標点.
            /// </summary>
            public CadPoint P;

            /// <summary>
            /// 距離.
            /// </summary>
            public double Distance;

            /// <summary>
            /// 線分を作成する.
            /// </summary>
            /// <param name="index">インデックス.</param>
            /// <param name="p">座標点.</param>
            /// <param name="distance">距離.</param>
            public PolylineEdgePoint(int index, CadPoint p, double distance)
            {
                // Index names the segment that starts at points[Index], which is count−1 for a
                // loop's closing segment. P is the point found on that segment and Distance is its
                // distance from the query point. SplitPolyline treats a Distance of zero as a hit
                // on the line.
                Index = index;
                P = p;
                Distance = distance;
            }
        }
    }
}
