/*
 * Computes the And, Or, Sub or Xor of two paths built from line and cubic Bezier segments. Each
 * path is walked into closed loops of edges, and loops are turned to one winding. Edges are cut at
 * every crossing, inside its own path and against the other path. Each piece is then classified by
 * whether its midpoint lies inside the other shape. The kept pieces are chained end to end into
 * closed output paths. Throughout, the shared Count field on each edge serves first as a
 * containment counter and then as a keep, drop or used mark.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CadMath2D
{
    public static class BooleanOperation3
    {
        /// <summary>
        /// Distance tolerance used only when chaining edges, to decide that one edge's start meets
        /// the previous end and that a chain has closed; it is public and mutable, so it is shared
        /// by every call.
        /// </summary>
        public static double PointDelta = 0.01;

        /// <summary>
        /// One directed boundary segment of a loop; after classification a Count of -1 means
        /// dropped or already used and -2 means the edge coincides with an edge of the other path.
        /// </summary>
        private abstract class Edge
        {
            /// <summary>
            /// Counts how many loops contain the edge's midpoint while classifying; afterwards its
            /// parity or a negative value drives selection in CheckOperation and SearchEdge.
            /// </summary>
            public int Count;

            /// <summary>
            /// Reverses the edge in place, so its start and end points trade places.
            /// </summary>
            public abstract void Swap();
            public abstract CadPoint GetStartPoint();
            public abstract CadPoint GetEndPoint();
            public abstract CadPoint GetMidPoint();
            /// <summary>
            /// Point list that approximates the edge, used to build polygons for point-in-polygon
            /// tests.
            /// </summary>
            public abstract IReadOnlyList<CadPoint> CreatePolyline();
            public abstract bool IsNull();
            /// <summary>
            /// Appends to dst the pieces of this edge cut at crossPoints, ordered from start to
            /// end, each with Count 0.
            /// </summary>
            public abstract void SplitEdgeByCrossPoints(List<Edge> dst, List<CadPoint> crossPoints);
            /// <summary>
            /// True when other is the same kind of edge with matching points in either direction,
            /// compared with CadPoint.PointEQ's default tolerance.
            /// </summary>
            public abstract bool IsEdgeEqualIgnoreDirection(Edge other);
            public abstract Edge Copy();
        }

        private class LineEdge : Edge
        {
            public CadPoint P0;
            public CadPoint P1;

            public LineEdge(CadPoint p0, CadPoint p1, int count)
            {
                P0 = p0;
                P1 = p1;
                Count = count;
            }

            public override Edge Copy()
            {
                return new LineEdge(P0.Copy(), P1.Copy(), Count);
            }

            public override void Swap()
            {
                CadPoint tmp = P0;
                P0 = P1;
                P1 = tmp;
            }

            public override CadPoint GetStartPoint()
            {
                return P0;
            }

            public override CadPoint GetEndPoint()
            {
                return P1;
            }

            public override CadPoint GetMidPoint()
            {
                // The midpoint is used as a sample point to decide on which side of another shape
                // the whole piece lies.
                return (P0 + P1) * 0.5;
            }

            public override IReadOnlyList<CadPoint> CreatePolyline()
            {
                return new CadPoint[] { P0, P1 };
            }

            /// <summary>
            /// A zero-length line, which RemoveInvalidEdge discards.
            /// </summary>
            public override bool IsNull()
            {
                return CadPoint.PointEQ(P0, P1);
            }

            /// <summary>
            /// Sorts crossPoints in place by distance from P0 and emits consecutive pieces; for
            /// (0,0)-(10,0) cut at (7,0) and (3,0) the pieces are (0,0)-(3,0), (3,0)-(7,0) and
            /// (7,0)-(10,0).
            /// </summary>
            public override void SplitEdgeByCrossPoints(List<Edge> dst, List<CadPoint> crossPoints)
            {
                CadPoint p0 = P0.Copy();
                // The caller's list is reordered here; both splitting methods clear it before the
                // next edge.
                crossPoints.Sort((a, b) => (a - p0).Hypot().CompareTo((b - p0).Hypot()));
                foreach (CadPoint cp in crossPoints)
                {
                    dst.Add(new LineEdge(p0, cp, 0));
                    p0 = cp.Copy();
                }
                // The final piece runs from the last cut to P1; a cut that lands on an endpoint
                // yields a zero-length piece for RemoveInvalidEdge to drop.
                dst.Add(new LineEdge(p0, P1.Copy(), 0));
            }

            public override bool IsEdgeEqualIgnoreDirection(Edge other)
            {
                if (!(other is LineEdge line))
                {
                    return false;
                }
                return (CadPoint.PointEQ(line.P0, P0) && CadPoint.PointEQ(line.P1, P1))
                    || (CadPoint.PointEQ(line.P1, P0) && CadPoint.PointEQ(line.P0, P1));
            }

            public override string ToString()
            {
                return $"({P0}-{P1}, {Count})";
            }
        }

        /// <summary>
        /// A cubic Bezier edge with start P0, control points P1 and P2, and end P3.
        /// </summary>
        private class BezierEdge : Edge
        {
            /// <summary>
            /// Number of parameter steps used by CreatePolyline; 10 steps yield 11 points.
            /// </summary>
            private const int div = 10;

            public CadPoint P0;
            public CadPoint P1;
            public CadPoint P2;
            public CadPoint P3;

            public BezierEdge(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, int count)
            {
                P0 = p0;
                P1 = p1;
                P2 = p2;
                P3 = p3;
                Count = count;
            }

            public override Edge Copy()
            {
                return new BezierEdge(P0.Copy(), P1.Copy(), P2.Copy(), P3.Copy(), Count);
            }

            /// <summary>
            /// Reversing a cubic means reversing all four control points, so the curve keeps its
            /// shape but runs from P3 to P0.
            /// </summary>
            public override void Swap()
            {
                CadPoint p0 = P0;
                CadPoint p1 = P1;
                P0 = P3;
                P1 = P2;
                P2 = p1;
                P3 = p0;
            }

            public override CadPoint GetMidPoint()
            {
                return CadMath2D.Curves.Beziers.GetBezier3Point(P0, P1, P2, P3, 0.5);
            }

            public override CadPoint GetStartPoint()
            {
                return P0;
            }

            public override CadPoint GetEndPoint()
            {
                return P3;
            }

            public override IReadOnlyList<CadPoint> CreatePolyline()
            {
                List<CadPoint> points = new List<CadPoint>();
                double step = 1.0 / div;
                double t = 0;
                // Samples t = 0, 0.1, ..., 0.9; the end is then added as P3 itself, so the polygon
                // ends exactly on the edge's end point.
                for (int i = 0; i < div; i++)
                {
                    points.Add(CadMath2D.Curves.Beziers.GetBezier3Point(P0, P1, P2, P3, t));
                    t += step;
                }
                points.Add(P3);
                return points;
            }

            /// <summary>
            /// Only a curve whose four points all coincide counts as null; a curve that returns to
            /// its start but bulges is kept.
            /// </summary>
            public override bool IsNull()
            {
                return CadPoint.PointEQ(P0, P3) && CadPoint.PointEQ(P0, P1) && CadPoint.PointEQ(P0, P2);
            }

            /// <summary>
            /// Maps each cross point to a curve parameter, sorts the parameters, and repeatedly
            /// cuts the remaining tail of the curve.
            /// </summary>
            public override void SplitEdgeByCrossPoints(List<Edge> dst, List<CadPoint> crossPoints)
            {
                List<double> tList = new List<double>();
                foreach (CadPoint cp in crossPoints)
                {
                    // Cross points that cannot be mapped onto the curve, where the helper returns
                    // null, are skipped rather than used as cuts.
                    CadMath2D.Curves.BezierHelper.Bezier3SegmentPoint segPoint = CadMath2D.Curves.BezierHelper.GetNearBezier3PointOnSegment(new CadPoint[] { P0, P1, P2, P3 }, cp);
                    if (segPoint != null)
                    {
                        tList.Add(segPoint.T);
                    }
                }
                tList.Sort((a, b) => a.CompareTo(b));

                CadPoint p0 = P0.Copy();
                CadPoint p1 = P1;
                CadPoint p2 = P2;
                CadPoint p3 = P3.Copy();
                double prevT = 0;
                foreach (double t in tList)
                {
                    // Once a cut reaches t of 1, nothing remains to split, and this stops the
                    // division by 1 - prevT below from becoming zero.
                    if (CadMath.FloatEQ(prevT, 1.0))
                    {
                        break;
                    }
                    // The tail covers global [prevT, 1], so a global t is rescaled into it; for
                    // cuts at 0.25 and 0.5 the second local t is (0.5 - 0.25) / (1 - 0.25) = 1/3.
                    double localT = (t - prevT) / (1.0 - prevT);
                    // SplitBezier3 is read as seven points: the head curve uses split[0..3] and
                    // the tail uses split[3..6], sharing split[3].
                    CadPoint[] split = CadMath2D.Curves.BezierHelper.SplitBezier3(p0, p1, p2, p3, localT);
                    dst.Add(new BezierEdge(split[0], split[1], split[2], split[3], 0));
                    p0 = split[3].Copy();
                    p1 = split[4];
                    p2 = split[5];
                    p3 = split[6].Copy();
                    prevT = t;
                }
                // The remaining tail after the last cut becomes the final piece.
                dst.Add(new BezierEdge(p0, p1, p2, p3, 0));
            }

            /// <summary>
            /// A reversed match requires the control points to match in reversed order as well, as
            /// Swap would produce.
            /// </summary>
            public override bool IsEdgeEqualIgnoreDirection(Edge other)
            {
                if (!(other is BezierEdge bezier))
                {
                    return false;
                }
                return (CadPoint.PointEQ(bezier.P0, P0) && CadPoint.PointEQ(bezier.P1, P1) && CadPoint.PointEQ(bezier.P2, P2) && CadPoint.PointEQ(bezier.P3, P3))
                    || (CadPoint.PointEQ(bezier.P3, P0) && CadPoint.PointEQ(bezier.P2, P1) && CadPoint.PointEQ(bezier.P1, P2) && CadPoint.PointEQ(bezier.P0, P3));
            }

            public override string ToString()
            {
                return $"(({P0}, {P1})-({P2}, {P3}), {Count})";
            }
        }

        /// <summary>
        /// Path-walker callbacks that turn each sub-path into one list of edges; GetEdgesList
        /// returns the loops gathered since the last OnInitialize.
        /// </summary>
        private class EdgeGenerator : CadMath2D.Path.PathHelper.IPathWalker
        {
            private List<List<Edge>> edgesList = new List<List<Edge>>();
            private List<Edge> edges = new List<Edge>();

            public List<List<Edge>> GetEdgesList()
            {
                return edgesList;
            }

            /// <summary>
            /// A fresh outer list is created, so a list returned earlier stays intact when the same
            /// generator walks a second path.
            /// </summary>
            public bool OnInitialize()
            {
                edgesList = new List<List<Edge>>();
                return true;
            }

            public bool OnStart(CadPoint p)
            {
                edges = new List<Edge>();
                return true;
            }

            /// <summary>
            /// Zero-length lines are skipped, so edges never start out degenerate.
            /// </summary>
            public bool OnLine(CadPoint current, CadPoint next)
            {
                if (!CadPoint.PointEQ(current, next))
                {
                    edges.Add(new LineEdge(current, next, 0));
                }
                return true;
            }

            /// <summary>
            /// A Bezier is dropped only when all of its points equal the current point.
            /// </summary>
            public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3)
            {
                if (!CadPoint.PointEQ(current, p1) || !CadPoint.PointEQ(current, p2) || !CadPoint.PointEQ(current, p3))
                {
                    edges.Add(new BezierEdge(current, p1, p2, p3, 0));
                }
                return true;
            }

            /// <summary>
            /// A closing line back to start is added whether or not isClosed is set, so every
            /// sub-path becomes a closed loop.
            /// </summary>
            public bool OnEnd(CadPoint current, CadPoint start, bool isClosed)
            {
                if (!CadPoint.PointEQ(current, start))
                {
                    edges.Add(new LineEdge(current, start, 0));
                }
                edgesList.Add(edges);
                return true;
            }
        }

        public enum Operation : int
        {
            And,
            Or,
            Sub,
            Xor
        }

        /// <summary>
        /// Edges are oriented and classified per path, then merged and chained. Sub is handled as
        /// Or on the first path and And on the second: pieces of the first path outside the second
        /// are kept, and pieces of the second path inside the first are kept after being reversed.
        /// </summary>
        public static List<CadMath2D.Path.IPathElement> DoBooleanOperation(IReadOnlyList<CadMath2D.Path.IPathElement> pathElements0, IReadOnlyList<CadMath2D.Path.IPathElement> pathElements1, Operation opType)
        {
            EdgeGenerator generator = new EdgeGenerator();
            CadMath2D.Path.PathHelper.WalkPath(pathElements0, generator);
            List<List<Edge>> edgesList0 = generator.GetEdgesList();
            CadMath2D.Path.PathHelper.WalkPath(pathElements1, generator);
            List<List<Edge>> edgesList1 = generator.GetEdgesList();

            // Loops are oriented before splitting, so every piece inherits its loop's winding.
            AlignEdgesList(edgesList0);
            AlignEdgesList(edgesList1);
            RemoveInvalidEdge(edgesList0);
            RemoveInvalidEdge(edgesList1);

            // Cut first where loops of the same path cross, then where the result crosses the
            // other path's original edges.
            List<List<Edge>> splited0 = GetSelfSplitedEdgesList(edgesList0);
            List<List<Edge>> splited1 = GetSelfSplitedEdgesList(edgesList1);
            splited0 = GetSplitedEdgesList(splited0, edgesList1);
            splited1 = GetSplitedEdgesList(splited1, edgesList0);
            RemoveInvalidEdge(splited0);
            RemoveInvalidEdge(splited1);

            // Works on copies, so Count and Swap changes below do not touch the split lists that
            // serve as polygons for MarkContainEdge.
            List<List<Edge>> directional0 = CreateDirectionalEdgesList(splited0);
            List<List<Edge>> directional1 = CreateDirectionalEdgesList(splited1);
            // After this, an odd Count means the edge's midpoint lies inside an odd number of the
            // other path's loops.
            MarkContainEdge(directional0, splited1);
            MarkContainEdge(directional1, splited0);
            // Pieces inside the other shape are reversed here; the reversal runs before
            // CheckSameEdge and CheckOperation assign marks.
            CheckAndSwapEdge(directional0);
            CheckAndSwapEdge(directional1);
            // Coincident edges get -2, which keeps them out of CheckOperation and makes them
            // available only as connectors while chaining.
            CheckSameEdge(directional0, directional1);
            CheckOperation(directional0, opType == Operation.Sub ? Operation.Or : opType);
            CheckOperation(directional1, opType == Operation.Sub ? Operation.And : opType);

            List<Edge> allEdges = new List<Edge>();
            foreach (List<Edge> edges in directional0)
            {
                allEdges.AddRange(edges);
            }
            foreach (List<Edge> edges in directional1)
            {
                allEdges.AddRange(edges);
            }
            // Drops edges rejected by CheckOperation; the -2 shared edges stay in the list.
            allEdges.RemoveAll(x => x.Count == -1);
            // For every operation except Xor, all kept edges are set to 1, so a single search with
            // mask 1 collects Or edges marked 0 as well.
            foreach (Edge edge in allEdges)
            {
                if (edge.Count >= 0 && opType != Operation.Xor)
                {
                    edge.Count = 1;
                }
            }
            DebugOutEdges("edges", allEdges);

            // Each call to CreatePath consumes one chain. An empty list means the chain could not
            // close; its edges stay marked -1, so the loop still advances.
            List<CadMath2D.Path.IPathElement> result = new List<CadMath2D.Path.IPathElement>();
            while (true)
            {
                List<CadMath2D.Path.IPathElement> path = CreatePath(allEdges, 1);
                if (path == null)
                {
                    if (opType == Operation.Xor)
                    {
                        break;
                    }
                    return result;
                }
                result.AddRange(path);
            }
            // Only Xor reaches this point, to chain the edges left with Count 0 after the Count 1
            // edges are used up.
            while (true)
            {
                List<CadMath2D.Path.IPathElement> path = CreatePath(allEdges, 0);
                if (path == null)
                {
                    return result;
                }
                result.AddRange(path);
            }
        }

        /// <summary>
        /// Reverses every edge whose Count is odd, which after MarkContainEdge means it lies inside
        /// the other shape.
        /// </summary>
        private static void CheckAndSwapEdge(IReadOnlyList<IReadOnlyList<Edge>> edgesList)
        {
            foreach (IReadOnlyList<Edge> edges in edgesList)
            {
                foreach (Edge edge in edges)
                {
                    if ((edge.Count & 1) == 1)
                    {
                        edge.Swap();
                    }
                }
            }
        }

        /// <summary>
        /// Marks zero-length edges with -1 and removes them together with any edge already
        /// negative, then removes loops left empty.
        /// </summary>
        private static void RemoveInvalidEdge(List<List<Edge>> edgesList)
        {
            foreach (List<Edge> edges in edgesList)
            {
                foreach (Edge edge in edges)
                {
                    if (edge.IsNull())
                    {
                        edge.Count = -1;
                    }
                }
                edges.RemoveAll(x => x.Count < 0);
            }
            edgesList.RemoveAll(x => x.Count == 0);
        }

        /// <summary>
        /// Builds the loop's vertex chain from the first start point and every end point; if
        /// PolylineHelper.IsPolygonLeft rejects it, the loop is reversed.
        /// </summary>
        private static void AlignEdgesList(List<List<Edge>> edgesList)
        {
            foreach (List<Edge> edges in edgesList)
            {
                // Only end points are used, so a Bezier's bulge does not affect the orientation
                // test.
                List<CadPoint> points = new List<CadPoint>();
                foreach (Edge edge in edges)
                {
                    if (points.Count == 0)
                    {
                        points.Add(edge.GetStartPoint());
                    }
                    points.Add(edge.GetEndPoint());
                }
                if (points.Count > 0 && !PolylineHelper.IsPolygonLeft(points))
                {
                    // Reversal swaps mirror positions and reverses each edge; edges A, B, C become
                    // C', B', A', where ' means swapped.
                    int half = edges.Count / 2;
                    for (int i = 0; i < half; i++)
                    {
                        int j = edges.Count - i - 1;
                        Edge tmp = edges[j];
                        edges[j] = edges[i];
                        edges[i] = tmp;
                        edges[i].Swap();
                        edges[j].Swap();
                    }
                    // With an odd edge count, the middle edge has no partner and is reversed on
                    // its own.
                    if ((edges.Count & 1) != 0)
                    {
                        edges[half].Swap();
                    }
                }
            }
        }

        /// <summary>
        /// Cuts each edge at its crossings with edges of the path's other loops; crossings within
        /// the same loop are not used.
        /// </summary>
        private static List<List<Edge>> GetSelfSplitedEdgesList(IReadOnlyList<IReadOnlyList<Edge>> dstEdgesList)
        {
            List<List<Edge>> result = new List<List<Edge>>();
            List<CadPoint> crossPoints = new List<CadPoint>();
            foreach (IReadOnlyList<Edge> edges in dstEdgesList)
            {
                List<Edge> splited = new List<Edge>();
                foreach (Edge edge in edges)
                {
                    crossPoints.Clear();
                    foreach (IReadOnlyList<Edge> otherEdges in dstEdgesList)
                    {
                        // Reference comparison skips the edge's own loop.
                        if (!ReferenceEquals(edges, otherEdges))
                        {
                            foreach (Edge other in otherEdges)
                            {
                                AddEdgeCrossPoints(crossPoints, edge, other);
                            }
                        }
                    }
                    // Uncut edges are added as the same objects, so the result shares Edge
                    // instances with its input.
                    if (crossPoints.Count == 0)
                    {
                        splited.Add(edge);
                    }
                    else
                    {
                        edge.SplitEdgeByCrossPoints(splited, crossPoints);
                    }
                }
                result.Add(splited);
            }
            return result;
        }

        /// <summary>
        /// Same as GetSelfSplitedEdgesList, but the cutting edges come from a separate list of
        /// loops.
        /// </summary>
        private static List<List<Edge>> GetSplitedEdgesList(IReadOnlyList<IReadOnlyList<Edge>> dstEdgesList, IReadOnlyList<IReadOnlyList<Edge>> splitEdgesList)
        {
            List<List<Edge>> result = new List<List<Edge>>();
            List<CadPoint> crossPoints = new List<CadPoint>();
            foreach (IReadOnlyList<Edge> edges in dstEdgesList)
            {
                List<Edge> splited = new List<Edge>();
                foreach (Edge edge in edges)
                {
                    crossPoints.Clear();
                    foreach (IReadOnlyList<Edge> splitEdges in splitEdgesList)
                    {
                        foreach (Edge splitter in splitEdges)
                        {
                            AddEdgeCrossPoints(crossPoints, edge, splitter);
                        }
                    }
                    if (crossPoints.Count == 0)
                    {
                        splited.Add(edge);
                    }
                    else
                    {
                        edge.SplitEdgeByCrossPoints(splited, crossPoints);
                    }
                }
                result.Add(splited);
            }
            return result;
        }

        /// <summary>
        /// Collects crossings between dst and splitter, dispatching on the two edge kinds; only
        /// points flagged OnLine1And2 are kept.
        /// </summary>
        private static void AddEdgeCrossPoints(List<CadPoint> crossPoints, Edge dst, Edge splitter)
        {
            if (dst is LineEdge dstLine)
            {
                if (splitter is LineEdge splitLine)
                {
                    CrossPointHelper.CrossPoint cp = CrossPointHelper.GetCrossPoint(dstLine.P0, dstLine.P1, splitLine.P0, splitLine.P1);
                    // The OnLine1And2 flag keeps only points that lie on both segments, not on
                    // their extensions.
                    if (cp.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2)
                    {
                        crossPoints.Add(cp.P);
                    }
                }
                else if (splitter is BezierEdge splitBezier)
                {
                    foreach (CrossPointHelper.CrossPoint cp in CrossPointHelper.GetLineBezierCrossPoint(dstLine.P0, dstLine.P1, new CadPoint[] { splitBezier.P0, splitBezier.P1, splitBezier.P2, splitBezier.P3 }))
                    {
                        if (cp.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2)
                        {
                            crossPoints.Add(cp.P);
                        }
                    }
                }
            }
            else if (dst is BezierEdge dstBezier)
            {
                // The line–Bezier helper takes the line first, so for a Bezier dst the arguments
                // are swapped.
                if (splitter is LineEdge splitLine)
                {
                    foreach (CrossPointHelper.CrossPoint cp in CrossPointHelper.GetLineBezierCrossPoint(splitLine.P0, splitLine.P1, new CadPoint[] { dstBezier.P0, dstBezier.P1, dstBezier.P2, dstBezier.P3 }))
                    {
                        if (cp.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2)
                        {
                            crossPoints.Add(cp.P);
                        }
                    }
                }
                else if (splitter is BezierEdge splitBezier)
                {
                    foreach (CrossPointHelper.CrossPoint cp in CrossPointHelper.GetBezierBezierCrossPoint(new CadPoint[] { dstBezier.P0, dstBezier.P1, dstBezier.P2, dstBezier.P3 }, new CadPoint[] { splitBezier.P0, splitBezier.P1, splitBezier.P2, splitBezier.P3 }))
                    {
                        if (cp.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2)
                        {
                            crossPoints.Add(cp.P);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns deep copies in which edges lying inside an odd number of the same path's other
        /// loops are reversed, so a loop nested in another gets the opposite winding.
        /// </summary>
        private static List<List<Edge>> CreateDirectionalEdgesList(IReadOnlyList<IReadOnlyList<Edge>> edgesList)
        {
            int count = edgesList.Count;
            List<List<Edge>> result = new List<List<Edge>>();
            foreach (IReadOnlyList<Edge> edges in edgesList)
            {
                List<Edge> copied = new List<Edge>();
                foreach (Edge edge in edges)
                {
                    copied.Add(edge.Copy());
                }
                result.Add(copied);
            }
            // With a single loop no loop can nest, so the copies are returned with their Count
            // unchanged.
            if (count < 2)
            {
                return result;
            }
            // For each loop i, Count is raised on every edge of the other loops whose midpoint
            // falls inside loop i; a loop inside one other loop gets 1, a loop nested two deep
            // gets 2.
            for (int i = 0; i < count; i++)
            {
                List<CadPoint> polygon = CreatePolygon(edgesList[i]);
                for (int j = 0; j < count; j++)
                {
                    if (j != i)
                    {
                        foreach (Edge edge in result[j])
                        {
                            CadPoint mid = edge.GetMidPoint();
                            if (PolylineHelper.PointInPolygon(polygon, mid))
                            {
                                edge.Count++;
                            }
                        }
                    }
                }
            }
            // Odd edges are reversed, and Count is reset to 0 so MarkContainEdge can reuse it as a
            // fresh counter.
            foreach (List<Edge> edges in result)
            {
                foreach (Edge edge in edges)
                {
                    if ((edge.Count & 1) == 1)
                    {
                        edge.Swap();
                    }
                    edge.Count = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds 1 to the Count of each dst edge for every loop of outEdgesList that contains its
        /// midpoint, giving an even-odd inside test against the whole other shape.
        /// </summary>
        private static void MarkContainEdge(IReadOnlyList<IReadOnlyList<Edge>> dstEdgesList, IReadOnlyList<IReadOnlyList<Edge>> outEdgesList)
        {
            foreach (IReadOnlyList<Edge> outEdges in outEdgesList)
            {
                List<CadPoint> polygon = CreatePolygon(outEdges);
                foreach (IReadOnlyList<Edge> edges in dstEdgesList)
                {
                    foreach (Edge edge in edges)
                    {
                        CadPoint mid = edge.GetMidPoint();
                        if (PolylineHelper.PointInPolygon(polygon, mid))
                        {
                            edge.Count++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the polylines of a loop's edges into one polygon; an empty loop gives an empty
        /// list.
        /// </summary>
        private static List<CadPoint> CreatePolygon(IReadOnlyList<Edge> edges)
        {
            List<CadPoint> polygon = new List<CadPoint>();
            if (edges.Count == 0)
            {
                return polygon;
            }
            foreach (Edge edge in edges)
            {
                polygon.AddRange(edge.CreatePolyline());
            }
            // Consecutive edges repeat their shared joint point; the list is passed to
            // PolylineHelper.Degenerate before it is returned.
            PolylineHelper.Degenerate(polygon, true, false);
            return polygon;
        }

        /// <summary>
        /// Marks both members of each coincident pair, in either direction, with -2.
        /// </summary>
        private static void CheckSameEdge(IReadOnlyList<IReadOnlyList<Edge>> edgesList1, IReadOnlyList<IReadOnlyList<Edge>> edgesList2)
        {
            foreach (IReadOnlyList<Edge> edges2 in edgesList2)
            {
                foreach (Edge edge2 in edges2)
                {
                    foreach (IReadOnlyList<Edge> edges1 in edgesList1)
                    {
                        foreach (Edge edge1 in edges1)
                        {
                            if (edge1.IsEdgeEqualIgnoreDirection(edge2))
                            {
                                // Both members are marked, so the shared boundary keeps a copy
                                // from each path.
                                edge1.Count = -2;
                                edge2.Count = -2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each non-negative Count into a keep mark (0 or 1) or a drop mark (-1); Sub never
        /// arrives here because the caller maps it to Or or And.
        /// </summary>
        private static void CheckOperation(IReadOnlyList<IReadOnlyList<Edge>> edgesList, Operation opType)
        {
            foreach (IReadOnlyList<Edge> edges in edgesList)
            {
                switch (opType)
                {
                    // And keeps edges inside the other shape (odd) as 1.
                    case Operation.And:
                        foreach (Edge edge in edges)
                        {
                            if (edge.Count >= 0)
                            {
                                edge.Count = (edge.Count & 1) == 1 ? 1 : -1;
                            }
                        }
                        break;
                    // Or keeps edges outside the other shape (even) as 0.
                    case Operation.Or:
                        foreach (Edge edge in edges)
                        {
                            if (edge.Count >= 0)
                            {
                                edge.Count = (edge.Count & 1) == 0 ? 0 : -1;
                            }
                        }
                        break;
                    // Xor keeps every edge, with odd as 1 and even as 0, so the two groups are
                    // chained in separate passes.
                    case Operation.Xor:
                        foreach (Edge edge in edges)
                        {
                            if (edge.Count >= 0)
                            {
                                edge.Count = (edge.Count & 1) == 1 ? 1 : 0;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the lowest index of an unused edge whose Count parity equals countMask, or -1 if
        /// none is left.
        /// </summary>
        private static int SearchEdge(List<Edge> edges, int countMask)
        {
            for (int i = 0; i < edges.Count; i++)
            {
                Edge edge = edges[i];
                if (edge.Count >= 0 && (edge.Count & 1) == countMask)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the next edge starting within PointDelta of last, searching from pos and wrapping;
        /// with 5 edges and pos 3 the order is 3, 4, 0, 1, 2.
        /// </summary>
        private static int SearchEdge(List<Edge> edges, int pos, CadPoint last, int countMask, Edge prev)
        {
            for (int i = 0; i < edges.Count; i++)
            {
                int index = (i + pos) % edges.Count;
                Edge edge = edges[index];
                if (edge.Count >= 0 && CadPoint.PointEQ(edge.GetStartPoint(), last, PointDelta) && (edge.Count & 1) == countMask)
                {
                    return index;
                }
            }
            // Fallback: shared -2 edges may connect at either end, except one equal to prev, which
            // keeps a chain from running straight back along the other path's copy of the edge it
            // just used.
            for (int i = 0; i < edges.Count; i++)
            {
                int index = (i + pos) % edges.Count;
                Edge edge = edges[index];
                if (edge.Count == -2 && !edge.IsEdgeEqualIgnoreDirection(prev))
                {
                    if (CadPoint.PointEQ(edge.GetStartPoint(), last, PointDelta))
                    {
                        return index;
                    }
                    // A shared edge met at its end is reversed in place, so the chain continues in
                    // its direction.
                    if (CadPoint.PointEQ(edge.GetEndPoint(), last, PointDelta))
                    {
                        edge.Swap();
                        return index;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Chains edges from the first edge that fits countMask until the end point returns to the
        /// start. Runs of the same kind are merged into one line or Bezier element. Returns null
        /// when no starting edge is left, or an empty list when the chain cannot be continued.
        /// </summary>
        private static List<CadMath2D.Path.IPathElement> CreatePath(List<Edge> edges, int countMask)
        {
            List<CadMath2D.Path.IPathElement> path = new List<CadMath2D.Path.IPathElement>();
            int index = SearchEdge(edges, countMask);
            if (index == -1)
            {
                return null;
            }
            Edge edge = edges[index];
            CadPoint start;
            CadPoint last;
            CadMath2D.Path.IPathElement element;
            if (edge is LineEdge line)
            {
                start = line.P0;
                path.Add(new CadMath2D.Path.StartPathElement(line.P0));
                CadMath2D.Path.LinePathElement linePath = new CadMath2D.Path.LinePathElement();
                linePath.AddLine(line.P1);
                element = linePath;
                last = line.P1;
            }
            else if (edge is BezierEdge bezier)
            {
                start = bezier.P0;
                path.Add(new CadMath2D.Path.StartPathElement(bezier.P0));
                CadMath2D.Path.BezierPathElement bezierPath = new CadMath2D.Path.BezierPathElement();
                bezierPath.AddCurve(bezier.P1, bezier.P2, bezier.P3);
                element = bezierPath;
                last = bezier.P3;
            }
            else
            {
                return null;
            }
            // Used edges are marked -1 so no later search picks them again.
            edge.Count = -1;
            // The next search starts just after the current edge.
            index++;

            while (true)
            {
                // The edge just used is passed as prev so its coincident twin is not taken next.
                index = SearchEdge(edges, index, last, countMask, edge);
                if (index == -1)
                {
                    // The chain is abandoned, but the edges it used stay marked -1.
                    return new List<CadMath2D.Path.IPathElement>();
                }
                edge = edges[index];
                // A change of edge kind closes the current element and starts a new one of the
                // other kind.
                if (edge is LineEdge nextLine)
                {
                    if (!(element is CadMath2D.Path.LinePathElement))
                    {
                        path.Add(element);
                        element = new CadMath2D.Path.LinePathElement();
                    }
                    ((CadMath2D.Path.LinePathElement)element).AddLine(nextLine.P1);
                    last = nextLine.P1;
                }
                else if (edge is BezierEdge nextBezier)
                {
                    if (!(element is CadMath2D.Path.BezierPathElement))
                    {
                        path.Add(element);
                        element = new CadMath2D.Path.BezierPathElement();
                    }
                    ((CadMath2D.Path.BezierPathElement)element).AddCurve(nextBezier.P1, nextBezier.P2, nextBezier.P3);
                    last = nextBezier.P3;
                }
                else
                {
                    return null;
                }
                edge.Count = -1;
                // Closure is tested with PointDelta, so small gaps left by splitting still close
                // the path.
                if (CadPoint.PointEQ(start, last, PointDelta))
                {
                    path.Add(element);
                    path.Add(new CadMath2D.Path.EndPathElement(true));
                    return path;
                }
                index++;
            }
        }

        /// <summary>
        /// Writes each edge under a title at indent level 1, then sets the indent to 0;
        /// Debug.WriteLine output appears only in builds that define DEBUG.
        /// </summary>
        private static void DebugOutEdges(string title, List<Edge> edges)
        {
            Debug.WriteLine(title);
            Debug.IndentLevel = 1;
            foreach (Edge edge in edges)
            {
                Debug.WriteLine(edge.ToString());
            }
            Debug.IndentLevel = 0;
        }
    }
}
