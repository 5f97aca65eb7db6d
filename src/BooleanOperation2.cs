/*
 * Computes the intersection, union, difference and XOR of 2D polygons. It splits each polygon's
 * edges wherever they meet the other polygon's boundary and flags each piece by where its midpoint
 * lies relative to the other polygon. It then traces closed loops through the pieces whose flag
 * suits the operation. Both DoBooleanOperation and the pairwise XOR build edges with
 * MakePolygonEdge (MakeEdge, then MarkEdge) and trace them with MakePoly, which consumes each edge
 * by setting its flag to Remove, so an edge list can be traced only once. XOR traces loops of both
 * kinds, sorts them by orientation, and splices each right-oriented loop into a left-oriented one
 * through ConnectPolylines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CadMath2D
{
    public static class BooleanOperation2
    {
        /// <summary>
        /// Per-piece state. None means the midpoint is outside the other polygon, InPolygon means
        /// inside it, and OnLine means on its boundary. Remove marks an edge already used by a
        /// traced loop, so neither SearchEdge overload picks it again.
        /// </summary>
        enum EdgeFlag
        {
            None = 0,
            InPolygon,
            OnLine,
            Remove,
        }

        public enum Operation
        {
            And,
            Or,
            Sub,
            Xor,
        }

        /// <summary>
        /// A directed piece of one polygon's boundary. MarkEdge may reverse p0/p1, and tracing
        /// follows p0 to p1 except for OnLine edges, which may be walked backwards.
        /// </summary>
        class Edge
        {
            public CadPoint p0;
            public CadPoint p1;
            public EdgeFlag flag;

            public Edge(CadPoint p0, CadPoint p1, EdgeFlag flag)
            {
                this.p0 = p0;
                this.p1 = p1;
                this.flag = flag;
            }

            public override string ToString() => $"{p0}-{p1}, {flag}";
        }

        /// <summary>
        /// Returns the result loops, each normalized. Xor is delegated whole to MakeXorPolygonList.
        /// The other operations trace loops with MakePoly until it returns null. An empty result is
        /// returned when either input normalizes to fewer than 3 points.
        /// </summary>
        public static List<List<CadPoint>> DoBooleanOperation(IReadOnlyList<CadPoint> polygon0, IReadOnlyList<CadPoint> polygon1, Operation opType)
        {
            var (edgesInTrue0, edgesInTrue1) = MakePolygonEdge(polygon0, polygon1);
            var edges = new List<Edge>();
            if (opType == Operation.Xor)
            {
                edges.AddRange(edgesInTrue0);
                edges.AddRange(edgesInTrue1);
                return MakeXorPolygonList(edges);
            }

            edges.AddRange(edgesInTrue0);
            // Subtraction becomes And on a modified first polygon. Its outside pieces (None,
            // original direction) become InPolygon, and its inside pieces (already reversed by
            // MarkEdge) become None. And then joins the first polygon's outside pieces with the
            // second polygon's reversed inside pieces, giving polygon0 minus polygon1. OnLine
            // pieces are left unchanged.
            if (opType == Operation.Sub)
            {
                foreach (var e in edges)
                {
                    if (e.flag == EdgeFlag.None)
                    {
                        e.flag = EdgeFlag.InPolygon;
                    }
                    else if (e.flag == EdgeFlag.InPolygon)
                    {
                        e.flag = EdgeFlag.None;
                    }
                }
                opType = Operation.And;
            }
            // The second polygon's edges are added only after the flip, so they keep the flags
            // MarkEdge gave them.
            edges.AddRange(edgesInTrue1);

            var rtn = new List<List<CadPoint>>();
            // Each MakePoly call marks its edges Remove, so repeated calls yield successive loops
            // until no start edge remains or a trace fails to close.
            while (true)
            {
                var pts = MakePoly(edges, opType);
                if (pts == null)
                {
                    break;
                }
                rtn.Add(PolylineHelper.CreateNormalizedPolygon(pts, true));
            }
            return rtn;
        }

        /// <summary>
        /// Folds a list of polygons together by repeated pairwise XOR. The inputs are copied first,
        /// because slots are overwritten or nulled as polygons are merged or used up.
        /// </summary>
        public static List<List<CadPoint>> DoXorOperation(IReadOnlyList<IReadOnlyList<CadPoint>> polygons)
        {
            var polys = new List<List<CadPoint>?>();
            foreach (var p in polygons)
            {
                var pp = new List<CadPoint>();
                foreach (var pt in p)
                {
                    pp.Add(pt);
                }
                polys.Add(pp);
            }
            var rtn = new List<List<CadPoint>>();
            // polys can grow while this loop runs, since extra XOR pieces are appended, and the
            // bound is re-read on each pass. The last slot never becomes curPoly here; whatever is
            // left in any slot is collected by the loop after this one.
            for (int i = 0; i < polys.Count - 1; i++)
            {
                var curPoly = polys[i];
                if (curPoly == null)
                {
                    continue;
                }
                // The slot is cleared so that curPoly is not also added again by the final
                // collection loop.
                polys[i] = null;
                bool hit;
                do
                {
                    hit = false;
                    for (int j = i + 1; j < polys.Count; j++)
                    {
                        if (polys[j] == null) continue;
                        if (curPoly == null)
                        {
                            break;
                        }

                        // xor
                        var xored = DoXorOperation(curPoly, polys[j]);
                        // An empty result also arises when either polygon normalizes to fewer than
                        // 3 points, so both are dropped in that case as well.
                        if (xored.Count == 0) // 2つの多角形が同じ
                        {
                            polys[j] = null;
                            curPoly = null;
                            hit = true;
                            break;
                        }
                        else if (xored.Count == 1)
                        {
                            // A single result absorbs polygon j. hit makes the do-while repeat the
                            // scan, so polygons skipped before this merge are compared again with
                            // the new curPoly.
                            polys[j] = null;
                            curPoly = xored[0];
                            hit = true;
                        }
                        else
                        {
                            // Two or more pieces: the first continues as curPoly, the second takes
                            // slot j, and the rest go to the end of polys to be handled later. hit
                            // is not set, so this alone does not cause a rescan.
                            curPoly = xored[0];
                            polys[j] = xored[1];
                            polys.AddRange(xored.Skip(2));
                            continue;
                        }
                    }
                } while (hit);
                if (curPoly != null)
                {
                    rtn.Add(curPoly);
                }
            }
            foreach (var p in polys)
            {
                if (p != null)
                {
                    rtn.Add(p);
                }
            }
            return rtn;
        }

        // 輪郭が交差した図形に対する xor
        static List<List<CadPoint>> DoXorOperation(IReadOnlyList<CadPoint> polygon0, IReadOnlyList<CadPoint> polygon1)
        {
            // Same edge preparation as DoBooleanOperation, but every piece of both polygons goes
            // to the XOR tracer.
            var edges = new List<Edge>();
            var (edgesInTrue0, edgesInTrue1) = MakePolygonEdge(polygon0, polygon1);
            edges.AddRange(edgesInTrue0);
            edges.AddRange(edgesInTrue1);
            return MakeXorPolygonList(edges);
        }

        /// <summary>
        /// Returns the split and flagged edges of each polygon, in that order.
        /// </summary>
        static (List<Edge>, List<Edge>) MakePolygonEdge(IReadOnlyList<CadPoint> polygon0, IReadOnlyList<CadPoint> polygon1)
        {
            var poly0 = PolylineHelper.CreateNormalizedPolygon(polygon0, true);
            var poly1 = PolylineHelper.CreateNormalizedPolygon(polygon1, true);
            // Degenerate input yields no edges, and every caller then returns an empty list.
            if (poly0.Count < 3 || poly1.Count < 3)
            {
                return (new List<Edge>(), new List<Edge>());
            }

            var edgesInTrue0 = new List<Edge>();
            var edgesInTrue1 = new List<Edge>();
            MakeEdge(edgesInTrue0, poly0, poly1);
            MakeEdge(edgesInTrue1, poly1, poly0);

            MarkEdge(edgesInTrue0, poly1);
            MarkEdge(edgesInTrue1, poly0);

            DebugOutEdges("edges0", edgesInTrue0);
            DebugOutEdges("edges1", edgesInTrue1);

            return (edgesInTrue0, edgesInTrue1);
        }

        /// <summary>
        /// Appends to edges the pieces of each edge of pts1, cut at its crossings with pts2's edges
        /// and at pts2's vertices lying on it. For example, square (0,0)-(2,2) against square
        /// (1,1)-(3,3): edge (2,0)-(2,2) crosses (1,1)-(3,1) at (2,1) and gives (2,0)-(2,1) and
        /// (2,1)-(2,2), both flagged None.
        /// </summary>
        static void MakeEdge(List<Edge> edges, List<CadPoint> pts1, List<CadPoint> pts2)
        {
            int num1 = pts1.Count;
            int num2 = pts2.Count;

            // poly1 の各辺に対して
            for (int i = 0; i < num1; i++)
            {
                var tmpPoly = new List<CadPoint>();
                var p11 = pts1[i].Copy();
                var p12 = pts1[(i + 1) % num1].Copy();
                tmpPoly.Add(p11);

                // poly2 の各辺と交点を求める
                for (int j = 0; j < num2; j++)
                {
                    var p21 = pts2[j].Copy();
                    var p22 = pts2[(j + 1) % num2].Copy();
                    // 交点を求める
                    var cp1 = CrossPointHelper.GetCrossPoint(p11, p12, p21, p22);
                    // Only crossings that GetCrossPoint reports as lying on both segments cut the
                    // edge.
                    if (cp1.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2)
                    {
                        tmpPoly.Add(cp1.P);
                    }
                    else
                    {
                        // p21 が p11,p12 上にあるかどうか
                        var v12 = p12 - p11;
                        // Otherwise a pts2 vertex collinear with this edge cuts it when its
                        // parameter t lies in [0,1). t = 1 is excluded because p12 is added
                        // anyway, and t = 0 repeats p11, which the zero-length check below
                        // discards.
                        if (CadMath.FloatEQ(CadPoint.Cross(p21 - p11, v12), 0d))
                        {
                            // p21 が p11,p12 内部にあるかどうか
                            var t = CadPoint.Dot(p21 - p11, v12) / CadPoint.Dot(v12, v12);
                            if (CadMath.FloatGE(t, 0d) && CadMath.FloatLT(t, 1d))
                            {
                                tmpPoly.Add(p21);
                            }
                        }
                    }
                }
                // The cut points are then sorted by distance from p11, so consecutive entries form
                // the pieces in order along the edge.
                tmpPoly.Add(p12);

                // p11 から近い順に並び替え
                tmpPoly.Sort((a, b) => Math.Sign((a - p11).Hypot() - (b - p11).Hypot()));

                // Consecutive points that coincide (duplicate cuts, or a cut at an endpoint) make
                // no edge.
                for (int j = 0; j < tmpPoly.Count - 1; j++)
                {
                    // For the square example, a cut at p11 itself would give a zero-length piece,
                    // which is skipped here.
                    if (CadMath.FloatEQ((tmpPoly[j] - tmpPoly[j + 1]).Hypot(), 0d))
                    {
                        continue;
                    }
                    edges.Add(new Edge(tmpPoly[j], tmpPoly[j + 1], EdgeFlag.None));
                }
            }
        }

        /// <summary>
        /// Flags each piece against polygon pts by testing its midpoint, which lies strictly inside
        /// the piece because every crossing is already a cut point. In the square example,
        /// (2,1)-(2,2) has midpoint (2,1.5) inside the other square, so it becomes InPolygon and is
        /// reversed to (2,2)-(2,1).
        /// </summary>
        static void MarkEdge(List<Edge> edges, List<CadPoint> pts)
        {
            foreach (var edge in edges)
            {
                // 中点が内部にあるかどうか
                var mp = (edge.p0 + edge.p1) * 0.5;
                // Pieces outside keep their flag (None) and their direction.
                if (!PolylineHelper.PointInPolygon(pts, mp))
                {
                    continue;
                }

                // ポリゴンの線の上にあるかどうか
                if (PolylineHelper.IsPointOnLines(pts, mp, true))
                {
                    // OnLine is set only when PointInPolygon has also accepted the midpoint.
                    edge.flag = EdgeFlag.OnLine;
                    // 向きはそのまま
                    continue;
                }

                // ポリゴンの内部にあるので IN としてマークする
                edge.flag = edge.flag == EdgeFlag.InPolygon ? EdgeFlag.None : EdgeFlag.InPolygon;

                // 線の向きを反転しておく
                (edge.p1, edge.p0) = (edge.p0, edge.p1);
            }
        }

        /// <summary>
        /// Builds XOR loops. The Or pass traces pieces outside the other polygon and the And pass
        /// traces reversed inside pieces. Loops are split by IsPolygonLeft, and each right loop is
        /// then merged into a left loop or, when none can be reached, output alone. Right loops
        /// output alone come first in the result, followed by all left loops.
        /// </summary>
        static List<List<CadPoint>> MakeXorPolygonList(List<Edge> edges)
        {
            var rtn = new List<List<CadPoint>>();

            var leftPolys = new List<List<CadPoint>>();
            var rightPolys = new List<List<CadPoint>?>();
            // Or must run before And because both passes consume the same edge list through Remove
            // flags.
            MakePolygonList2(leftPolys, rightPolys, edges, Operation.Or);
            MakePolygonList2(leftPolys, rightPolys, edges, Operation.And);

            // Direction of the ray cast from a right loop's rightmost point toward the left loops.
            var d01 = new CadPoint(1d, 0d);
            while (true)
            {
                var maxXPolyIndex = -1;
                var maxXPointIndex = -1;
                var maxX = double.MinValue;
                // The right loop holding the largest X of all remaining right loops is processed
                // next.
                for (int i = 0; i < rightPolys.Count; i++)
                {
                    if (rightPolys[i] == null)
                        continue;
                    for (int j = 0; j < rightPolys[i]!.Count; j++)
                    {
                        if (maxX < rightPolys[i]![j].X)
                        {
                            maxX = rightPolys[i]![j].X;
                            maxXPointIndex = j;
                            maxXPolyIndex = i;
                        }
                    }
                }
                // With no right loops left, the left loops, extended by any splicing, become the
                // result.
                if (maxXPolyIndex < 0)
                {
                    for (int i = 0; i < leftPolys.Count; i++)
                    {
                        if (leftPolys[i] != null)
                        {
                            var pp = PolylineHelper.CreateNormalizedPolygon(leftPolys[i], true);
                            rtn.Add(PolylineHelper.CopyPoints(pp));
                        }
                    }
                    return rtn;
                }

                // First attempt: join through a vertex that the right loop and a left loop share.
                // The lambdas record the index pair of a shared point and return false once one is
                // found.
                var mergeFlag = false;
                for (int i = 0; i < leftPolys.Count; i++)
                {
                    var pointsPoly = rightPolys[maxXPolyIndex];
                    var lineLoopPoly = leftPolys[i];
                    if (lineLoopPoly == null || pointsPoly == null)
                    {
                        continue;
                    }

                    var lineLoopPolyCrossPointIndex = -1;
                    var pointsPolyCrossPointIndex = -1;
                    PolylineHelper.EnumPoints(pointsPoly, true, (p1,p2,i1)=>
                    {
                        return PolylineHelper.EnumPoints(lineLoopPoly, true, (p3,p4,i2) =>
                        {
                            if (CadPoint.PointEQ(p3, p1))
                            {
                                lineLoopPolyCrossPointIndex = i2;
                                pointsPolyCrossPointIndex = i1;
                                return false;
                            }
                            return true;
                        });
                    });
                    // The right loop is spliced into that left loop at the shared vertex without
                    // inserting an extra point. The left loop is modified in place, and the right
                    // slot is cleared so the outer loop moves on.
                    if (lineLoopPolyCrossPointIndex >= 0)
                    {
                        ConnectPolylines(pointsPoly, pointsPolyCrossPointIndex, lineLoopPoly, lineLoopPolyCrossPointIndex, null);
                        rightPolys[maxXPolyIndex] = null;
                        mergeFlag = true;
                        break;
                    }
                }
                // Second attempt: cast a ray in +X from the rightmost point to every left loop and
                // keep the nearest hit.
                if (!mergeFlag)
                {
                    // lineLoop の一番近くにある点を探す
                    var minDist = double.MaxValue;
                    int minDistPolygonIndex = -1;
                    int minDistPointIndex = 0;
                    var crossPoint = new CadPoint();
                    for (int j = 0; j < leftPolys.Count; j++)
                    {
                        var pointsPoly = rightPolys[maxXPolyIndex];
                        if (pointsPoly == null)
                        {
                            continue;
                        }
                        var maxXPoint = pointsPoly[maxXPointIndex];
                        var lineLoopPoly = leftPolys[j];
                        if (lineLoopPoly == null)
                        {
                            continue;
                        }
                        // The hit gives the point on the left loop and the index that
                        // ConnectPolylines inserts after.
                        var lineLoopPoint = PolylineHelper.GetNearCrossPointOnSegment(lineLoopPoly, true, maxXPoint, d01);
                        if (lineLoopPoint == null)
                        {
                            continue;
                        }
                        var hypot = (lineLoopPoint.P - maxXPoint).Hypot();
                        if (hypot < minDist)
                        {
                            minDist = hypot;
                            minDistPolygonIndex = j;
                            minDistPointIndex = lineLoopPoint.Index;
                            crossPoint = lineLoopPoint.P;
                        }
                    }
                    // No left loop lies to the right, so this loop is output by itself.
                    if (minDistPolygonIndex < 0)
                    {
                        var p = PolylineHelper.CreateNormalizedPolygon(rightPolys[maxXPolyIndex]!, true);
                        rtn.Add(p);
                        rightPolys[maxXPolyIndex] = null;
                        continue;
                    }

                    // 間を力技でつなぐ
                    ConnectPolylines(rightPolys[maxXPolyIndex]!, maxXPointIndex, leftPolys[minDistPolygonIndex], minDistPointIndex, crossPoint);
                    // The spliced right loop is now part of a left loop, so it is removed from the
                    // queue.
                    rightPolys[maxXPolyIndex] = null;
                }
            }
        }

        /// <summary>
        /// Inserts fromPoly into toPoly just after toPointIndex, wrapping to the front when that is
        /// the last index. fromPoly is walked from fromPointIndex once around and back to its
        /// start, framed by toPoint on both sides when one is given. This makes a zero-width bridge
        /// out to the inserted loop and back.
        /// </summary>
        static void ConnectPolylines(List<CadPoint> fromPoly, int fromPointIndex, List<CadPoint> toPoly, int toPointIndex, CadPoint? toPoint)
        {
            var index = (toPointIndex + 1) % toPoly.Count;
            if (toPoint != null)
            {
                toPoly.Insert(index, toPoint); // 交点があるなら入れる, 
            }
            // This runs Count+1 times, inserting each point at the same index in reverse, so the
            // final order is forward. For example, with fromPoly [a,b,c] and fromPointIndex 1, the
            // inserted run is b,c,a,b.
            for (int i = fromPoly.Count; i >= 0; i--)
            {
                toPoly.Insert(index, fromPoly[(fromPointIndex + i) % fromPoly.Count]); // とちらから入れても一緒らしい
            }
            if (toPoint != null)
            {
                toPoly.Insert(index, toPoint); // 交点があるなら入れる, 
            }
        }

        /// <summary>
        /// Traces loops of one flag kind until MakePoly returns null, and sorts each by orientation
        /// into leftPolys or rightPolys.
        /// </summary>
        static void MakePolygonList2(List<List<CadPoint>> leftPolys, List<List<CadPoint>?> rightPolys, List<Edge> edges, Operation opType)
        {
            while (true)
            {
                var pts = MakePoly(edges, opType);
                if (pts == null)
                {
                    break;
                }
                // Degenerate is applied before the orientation test so that the test sees the
                // cleaned loop.
                PolylineHelper.Degenerate(pts, true);
                if (PolylineHelper.IsPolygonLeft(pts))
                {
                    leftPolys.Add(pts);
                }
                else
                {
                    rightPolys.Add(pts);
                }
            }
        }

        /// <summary>
        /// Traces one loop. It starts from the first edge whose flag matches opType and chains
        /// edges end to end. Every edge used, even in a trace that fails to close, is marked
        /// Remove. Returns the points with the start point repeated at the end, or null when there
        /// is no start edge or the chain stops before closing.
        /// </summary>
        static List<CadPoint>? MakePoly(List<Edge> edges, Operation opType)
        {
            var rtn = new List<CadPoint>();

            var edgePos = SearchEdge(edges, opType);
            if (edgePos == -1)
            {
                return null;
            }

            // The start edge is always taken p0 to p1, so OnLine edges never start a loop.
            var edge = edges[edgePos];
            rtn.Add(edge.p0);
            rtn.Add(edge.p1);
            edge.flag = EdgeFlag.Remove;

            // The next search begins just after the edge last used, which favours edges that
            // follow in list order.
            edgePos++;
            while (true)
            {
                (edgePos, var lastPointIsP1) = SearchEdge(edges, edgePos, rtn, opType);
                if (edgePos == -1)
                {
                    break;
                }

                edge = edges[edgePos];
                // An OnLine edge reached at its p1 is walked backwards, so its p0 is the next
                // point.
                if (lastPointIsP1)
                {
                    rtn.Add(edge.p0);
                }
                else
                {
                    rtn.Add(edge.p1);
                }
                edge.flag = EdgeFlag.Remove;
                edgePos++;
                // The loop is closed as soon as the last point equals the first.
                if (CadPoint.PointEQ(rtn[0], rtn[rtn.Count - 1]))
                {
                    break;
                }
            }

            // This check separates a closed loop from a chain that simply ran out of edges.
            if (CadPoint.PointEQ(rtn[0], rtn[rtn.Count - 1]))
            {
                return rtn;
            }
            return null;
        }

        /// <summary>
        /// Finds an unused edge that continues poly from its last point, searching cyclically from
        /// pos. Returns the index and whether the match was at the edge's p1, or -1 when nothing
        /// fits.
        /// </summary>
        static (int, bool) SearchEdge(List<Edge> edges, int pos, List<CadPoint> poly, Operation opType)
        {
            if (poly.Count == 0)
            {
                return (-1, false);
            }

            // Only the current end of the chain is matched; earlier points are not checked again.
            var targetPoint = poly[poly.Count - 1];

            // 一番の優先はひとつしか IN flag が付いていないもの
            for (int i = 0; i < edges.Count; i++)
            {
                var p = (i + pos) % edges.Count;
                var edge = edges[p];
                if (CadPoint.PointEQ(edge.p0, targetPoint))
                {
                    if (opType == Operation.And && edge.flag == EdgeFlag.InPolygon)
                    {
                        return (p, false);
                    }
                    else if (opType == Operation.Or && edge.flag == EdgeFlag.None)
                    {
                        return (p, false);
                    }
                }
            }

            // 次の優先順は線分上にある線
            for (int i = 0; i < edges.Count; i++)
            {
                // OnLine edges come from both polygons and may be joined at either end, so this is
                // a fallback after the flag-matching edges.
                var p = (i + pos) % edges.Count;
                var edge = edges[p];
                var flag = edge.flag;
                if (flag == EdgeFlag.OnLine)
                {
                    // 向きはそのままに
                    if (CadPoint.PointEQ(edge.p0, targetPoint))
                    {
                        return (p, false);
                    }
                    else if (CadPoint.PointEQ(edge.p1, targetPoint))
                    {
                        return (p, true);
                    }
                }
            }

            // No continuation exists, so MakePoly stops the trace.
            return (-1, false);
        }

        /// <summary>
        /// Finds the first edge whose flag suits opType, as the start of a new loop. And matches
        /// InPolygon, Or matches None, and any other opType matches nothing.
        /// </summary>
        static int SearchEdge(List<Edge> edges, Operation opType)
        {
            for (int i = 0; i < edges.Count; i++)
            {
                var edge = edges[i];

                if (opType == Operation.And && edge.flag == EdgeFlag.InPolygon)
                {
                    return i;
                }
                else if (opType == Operation.Or && edge.flag == EdgeFlag.None)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Calls are removed unless DEBUG is defined. It sets Debug.IndentLevel to 1 and back to 0
        /// around the edge loop.
        /// </summary>
        [Conditional("DEBUG")]
        static void DebugOutEdges(string title, List<Edge> edges)
        {
            System.Diagnostics.Debug.IndentLevel = 1;
            foreach (var edge in edges)
            {
            }
            System.Diagnostics.Debug.IndentLevel = 0;
        }
    }
}
