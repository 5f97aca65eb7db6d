/*
 * Computes the intersection, union, difference or exclusive-or of two polygons by classifying
 * their edges. Each input is normalized and turned into a closed ring of directed edges. A ring is
 * reversed when PolylineHelper.IsPolygonLeft reports false, so both rings share one winding.
 * Zero-length edges are dropped, and each ring is cut at every crossing with the other. Edge.Count
 * then records whether a piece lies inside the other polygon, is shared by both, or is discarded,
 * and the operation filters it. CreatePath chains the surviving edges head to tail into closed
 * outlines, setting each used edge's Count to -1.
 */
using System.Collections.Generic;

namespace CadMath2D
{
public static class BooleanOperation
{
	public enum Operation
	{
		And,
		Or,
		Sub,
		Xor
	}

	/// <summary>
	/// Returns an empty list when either ring has fewer than three valid edges, before or after
	/// splitting. For Sub, polygon0 keeps only the edges outside polygon1 (Or filter) and polygon1
	/// keeps only the edges inside polygon0 (And filter).
	/// </summary>
	public static List<List<CadPoint>> DoBooleanOperation(IReadOnlyList<CadPoint> polygon0, IReadOnlyList<CadPoint> polygon1, Operation opType)
	{
		var c0 = PolylineHelper.CreateNormalizedPolygon(polygon0, true);
		var c1 = PolylineHelper.CreateNormalizedPolygon(polygon1, true);
		var edge0 = MakePolygonEdge(c0);
		var edge1 = MakePolygonEdge(c1);
		AlignEdgeList(edge0);
		AlignEdgeList(edge1);
		RemoveInvalidEdge(edge0);
		RemoveInvalidEdge(edge1);
		if (edge0.Count < 3 || edge1.Count < 3) {
			return new List<List<CadPoint>>();
		}
		// Both calls read the unsplit lists, so each ring is cut at the same crossing points as
		// the other.
		var splited0 = GetSplitedEdges(edge0, edge1);
		var splited1 = GetSplitedEdges(edge1, edge0);
		RemoveInvalidEdge(splited0);
		RemoveInvalidEdge(splited1);
		if (splited0.Count < 3 || splited1.Count < 3) {
			return new List<List<CadPoint>>();
		}
		var marked0 = CopyEdges(splited0);
		var marked1 = CopyEdges(splited1);
		// The bounds give a cheap rejection before the full point-in-polygon test in
		// MarkContainEdge.
		var r0 = CadRect.GetBounds(c0);
		var r1 = CadRect.GetBounds(c1);
		MarkContainEdge(marked0, c1, r1);
		MarkContainEdge(marked1, c0, r0);
		// An odd Count means the piece lies inside the other polygon; those pieces are reversed
		// before filtering.
		CheckAndSwapEdge(marked0);
		CheckAndSwapEdge(marked1);
		// Edges marked -2 are ignored by CheckOperation and the first search, but SearchEdge can
		// still use them as a fallback in either direction.
		CheckSameEdge(marked0, marked1);
		CheckOperation(marked0, opType == Operation.Sub ? Operation.Or : opType);
		CheckOperation(marked1, opType == Operation.Sub ? Operation.And : opType);
		var edgeList = new List<Edge>();
		edgeList.AddRange(marked0);
		edgeList.AddRange(marked1);
		edgeList.RemoveAll(x => x.Count == -1);
		foreach (var edge in edgeList) {
			// Outside Xor, every kept edge gets parity 1, so one CreatePath mask collects them
			// all; Xor keeps parities 0 and 1 apart.
			if (edge.Count >= 0 && opType != Operation.Xor) {
				edge.Count = 1;
			}
		}
		DebugOutEdges("edges", edgeList);
		var polygonList0 = new List<List<CadPoint>>();
		// Each call consumes the edges it uses. A null result, whether there is no start edge or
		// the chain fails to close, ends the loop.
		for (; ; ) {
			var result = CreatePath(edgeList, 0x1);
			if (result == null) {
				break;
			}
			polygonList0.Add(result);
		}
		if (opType == Operation.And || opType == Operation.Sub) {
			return polygonList0;
		}
		if (opType == Operation.Or) {
			return polygonList0;
		}
		var r = new List<List<CadPoint>>();
		// Xor collects parity-1 paths, dropping any with zero area, and then the parity-0 paths.
		polygonList0.RemoveAll(x => PolylineHelper.MeasureArea(x) == 0.0);
		foreach (var pol in polygonList0) {
			PolylineHelper.Degenerate(pol, false, false);
			r.Add(pol);
		}
		polygonList0.Clear();
		for (; ; ) {
			var result = CreatePath(edgeList, 0x0);
			if (result == null) {
				break;
			}
			PolylineHelper.Degenerate(result, false, false);
			r.Add(result);
		}
		// Merges the Xor paths into one ring by repeatedly joining the globally closest vertex
		// pair between two different paths. Merged paths become null while r.Count stays the same,
		// so the loop ends through the polyB < 0 break once only one non-null path remains.
		while (r.Count > 1) {
			var polyB = -1;
			var indexA = -1;
			var polyA = -1;
			var indexB = -1;
			var dist = double.MaxValue;
			for (int i = 0; i < r.Count; i++) {
				var p = r[i];
				if (p == null) {
					continue;
				}
				for (int j = 0; j < p.Count; j++) {
					var q = p[j];
					for (int k = 0; k < r.Count; k++) {
						if (k != i) {
							var p2 = r[k];
							if (p2 == null) {
								continue;
							}
							for (int l = p2.Count - 1; l >= 0; --l) {
								var q2 = p2[l];
								var d = (q - q2).Hypot();
								if (d < dist) {
									dist = d;
									polyB = k;
									polyA = i;
									indexB = l;
									indexA = j;
								}
							}
						}
					}
				}
			}
			if (polyB < 0) {
				break;
			}
			// The new ring walks polyB from indexB back to indexB, then polyA from indexA back to
			// indexA. For example, with B=[b0,b1,b2] and indexB=1 it starts b1,b2,b0,b1 and then
			// bridges to polyA.
			var newR = new List<CadPoint>();
			var pol = r[polyB];
			for (int i = 0; i < pol.Count; i++) {
				newR.Add(pol[(i + indexB) % pol.Count]);
			}
			newR.Add(pol[indexB]);
			pol = r[polyA];
			for (int i = 0; i < pol.Count; i++) {
				newR.Add(pol[(i + indexA) % pol.Count]);
			}
			newR.Add(pol[indexA]);
			PolylineHelper.Degenerate(newR, false, false);
			r[polyB] = newR;
			r[polyA] = null;
		}
		polygonList0.Clear();
		foreach (var pol in r) {
			if (pol != null) {
				polygonList0.Add(pol);
			}
		}
		return polygonList0;
	}

	/// <summary>
	/// Emits the closing edge (last point to first) first, then each consecutive pair.
	/// </summary>
	static List<Edge> MakePolygonEdge(IReadOnlyList<CadPoint> polygon)
	{
		var edgeList = new List<Edge>();
		var p0 = polygon[polygon.Count - 1];
		var n = polygon.Count;
		for (int i = 0; i < n; i++) {
			var p1 = polygon[i];
			edgeList.Add(new Edge(p0, p1, 0));
			p0 = p1;
		}
		return edgeList;
	}

	/// <summary>
	/// Reverses the edge order and flips every edge. For 5 edges, n=2: pairs (0,4) and (1,3) are
	/// exchanged and flipped, and the middle edge at index 2 is only flipped.
	/// </summary>
	static void AlignEdgeList(List<Edge> edgeList)
	{
		var polygon = new List<CadPoint>();
		foreach (var edge in edgeList) {
			if (polygon.Count == 0) {
				polygon.Add(edge.GetStartPoint());
			}
			polygon.Add(edge.GetEndPoint());
		}
		if (polygon.Count > 0) {
			if (!PolylineHelper.IsPolygonLeft(polygon)) {
				var n = edgeList.Count / 2;
				for (int i = 0; i < n; i++) {
					var j = edgeList.Count - i - 1;
					var work = edgeList[j];
					edgeList[j] = edgeList[i];
					edgeList[i] = work;
					edgeList[i].Swap();
					edgeList[j].Swap();
				}
				if ((edgeList.Count & 0x1) != 0) {
					edgeList[n].Swap();
				}
			}
		}
	}

	/// <summary>
	/// Also removes any edge whose Count is already negative.
	/// </summary>
	static void RemoveInvalidEdge(List<Edge> edges)
	{
		foreach (var edge in edges) {
			if (edge.IsNull()) {
				edge.Count = -1;
			}
		}
		edges.RemoveAll(x => x.Count < 0);
	}

	static List<Edge> GetSplitedEdges(IReadOnlyList<Edge> dstEdges, IReadOnlyList<Edge> splitEdges)
	{
		var crossPointList = new List<CadPoint>();
		var resultEdges = new List<Edge>();
		foreach (var dstEdge in dstEdges) {
			crossPointList.Clear();
			foreach (var splitEdge in splitEdges) {
				AddEdgeCrossPoints(crossPointList, dstEdge, splitEdge);
			}
			if (crossPointList.Count == 0) {
				resultEdges.Add(dstEdge);
			} else {
				dstEdge.SplitEdgeByCrossPoints(resultEdges, crossPointList);
			}
		}
		return resultEdges;
	}

	/// <summary>
	/// Only crossings that lie on both segments split the edge.
	/// </summary>
	static void AddEdgeCrossPoints(List<CadPoint> crossPoints, Edge dst, Edge splitter)
	{
		var cp = CrossPointHelper.GetCrossPoint(dst.P0, dst.P1, splitter.P0, splitter.P1);
		if (cp.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2) {
			crossPoints.Add(cp.P);
		}
	}

	static List<Edge> CopyEdges(IReadOnlyList<Edge> edges)
	{
		var result = new List<Edge>();
		foreach (var edge in edges) {
			result.Add(edge.Copy());
		}
		return result;
	}

	/// <summary>
	/// Because edges were already split at every crossing, the midpoint classifies the whole piece.
	/// Count is raised by one, so odd means inside.
	/// </summary>
	static void MarkContainEdge(IReadOnlyList<Edge> dstEdges, IReadOnlyList<CadPoint> polygon, CadRect r)
	{
		foreach (var edge in dstEdges) {
			var m = edge.GetMidPoint();
			if (r.Contains(m) && PolylineHelper.PointInPolygon(polygon, m)) {
				edge.Count++;
			}
		}
	}

	/// <summary>
	/// Concatenates each edge's endpoints and lets Degenerate collapse the repeated joint points.
	/// </summary>
	static List<CadPoint> CreatePolygon(IReadOnlyList<Edge> edges)
	{
		var polylist = new List<CadPoint>();
		if (edges.Count == 0) {
			return polylist;
		}
		foreach (var edge in edges) {
			polylist.AddRange(edge.CreatePolyline());
		}
		PolylineHelper.Degenerate(polylist, true, false);
		return polylist;
	}

	static void CheckAndSwapEdge(IReadOnlyList<Edge> edges)
	{
		foreach (var edge in edges) {
			if ((edge.Count & 0x1) == 0x1) {
				edge.Swap();
			}
		}
	}

	/// <summary>
	/// Compares every pair, O(n·m). A match marks both copies as shared, whichever way they run.
	/// </summary>
	static void CheckSameEdge(IReadOnlyList<Edge> edges1, IReadOnlyList<Edge> edges2)
	{
		foreach (var other in edges2) {
			foreach (var edge in edges1) {
				if (edge.IsEdgeEqualIgnoreDirection(other)) {
					edge.Count = -2;
					other.Count = -2;
				}
			}
		}
	}

	/// <summary>
	/// And keeps inside edges as 1, Or keeps outside edges as 0, Xor keeps both with their parity,
	/// and everything else becomes -1. Edges already negative are left alone.
	/// </summary>
	static void CheckOperation(IReadOnlyList<Edge> edges, Operation opType)
	{
		switch (opType) {
			case Operation.And:
				foreach (var edge in edges) {
					if (edge.Count >= 0) {
						edge.Count = ((edge.Count & 0x1) == 0x1) ? 0x1 : -1;
					}
				}
				break;
			case Operation.Or:
				foreach (var edge in edges) {
					if (edge.Count >= 0) {
						edge.Count = ((edge.Count & 0x1) == 0x0) ? 0x0 : -1;
					}
				}
				break;
			case Operation.Xor:
				foreach (var edge in edges) {
					if (edge.Count >= 0) {
						edge.Count = ((edge.Count & 0x1) == 0x1) ? 0x1 : 0x0;
					}
				}
				break;
		}
	}

	/// <summary>
	/// Each successor search starts just after the last used index, so edges stored in order are
	/// found quickly. If no edge continues from nextP, the path jumps to any remaining matching
	/// edge without resetting p0. The path closes only when an end point equals the very first
	/// start point.
	/// </summary>
	static List<CadPoint> CreatePath(List<Edge> edges, int countMask)
	{
		var i = SearchEdge(edges, countMask);
		if (i == -1) {
			return null;
		}
		var edge = edges[i];
		var pol = new List<CadPoint>();
		var p0 = edge.P0;
		pol.Add(edge.P0);
		pol.Add(edge.P1);
		var nextP = edge.P1;
		edge.Count = -1;
		i++;
		for (; ; ) {
			if (CadPoint.PointEQ(p0, nextP)) {
				PolylineHelper.Degenerate(pol, true, false);
				return pol;
			}
			i = SearchEdge(edges, i, nextP, countMask);
			if (i == -1) {
				i = SearchEdge(edges, countMask);
				if (i == -1) {
					return null;
				} else {
					edge = edges[i];
					pol.Add(edge.P0);
					pol.Add(edge.P1);
					nextP = edge.P1;
					edge.Count = -1;
					i++;
				}
			} else {
				edge = edges[i];
				pol.Add(edge.P0);
				pol.Add(edge.P1);
				nextP = edge.P1;
				edge.Count = -1;
				i++;
			}
		}
	}

	static int SearchEdge(List<Edge> edges, int countMask)
	{
		var edgeIndex = -1;
		for (var j = 0; j < edges.Count; j++) {
			var edge = edges[j];
			if (edge.Count >= 0 && (edge.Count & 0x1) == countMask) {
				edgeIndex = j;
				break;
			}
		}
		return edgeIndex;
	}

	/// <summary>
	/// First looks for a matching-parity edge that starts at last. Failing that, it takes a shared
	/// (-2) edge that touches last at either end, swapping it if needed so it starts at last.
	/// </summary>
	static int SearchEdge(List<Edge> edges, int pos, CadPoint last, int countMask)
	{
		var edgeIndex = -1;
		for (var j = 0; j < edges.Count; j++) {
			var index = (j + pos) % edges.Count;
			var edge = edges[index];
			if (edge.Count >= 0 && CadPoint.PointEQ(edge.GetStartPoint(), last) &&
				((edge.Count & 0x1) == countMask)) {
				edgeIndex = index;
				break;
			}
		}
		if (edgeIndex == -1) {
			for (var j = 0; j < edges.Count; j++) {
				var index = (j + pos) % edges.Count;
				var edge = edges[index];
				if (edge.Count == -2) {
					if (CadPoint.PointEQ(edge.GetStartPoint(), last)) {
						edgeIndex = index;
						break;
					} else if (CadPoint.PointEQ(edge.GetEndPoint(), last)) {
						edge.Swap();
						edgeIndex = index;
						break;
					}
				}
			}
		}
		return edgeIndex;
	}

	static void DebugOutEdges(string title, List<Edge> edges)
	{
	}

	/// <summary>
	/// A directed segment with a Count state: 0 at creation, raised when inside the other polygon,
	/// -1 when removed or consumed, and -2 when shared by both rings.
	/// </summary>
	class Edge
	{
		public Edge(CadPoint p0, CadPoint p1, int count)
		{
			P0 = p0;
			P1 = p1;
			Count = count;
		}

		public Edge Copy()
		{
			return new Edge(P0.Copy(), P1.Copy(), Count);
		}

		public void Swap()
		{
			var p = P1;
			P1 = P0;
			P0 = p;
		}

		public CadPoint GetStartPoint()
		{
			return P0;
		}

		public CadPoint GetEndPoint()
		{
			return P1;
		}

		public CadPoint GetMidPoint()
		{
			return (P0 + P1) * 0.5;
		}

		public IReadOnlyList<CadPoint> CreatePolyline()
		{
			return new CadPoint[] { P0, P1 };
		}

		public bool IsNull()
		{
			return CadPoint.PointEQ(P0, P1);
		}

		/// <summary>
		/// Sorts crossings by distance from P0 and emits consecutive pieces. For P0=(0,0),
		/// P1=(10,0) and crossings (7,0),(3,0), the pieces are (0,0)-(3,0), (3,0)-(7,0) and
		/// (7,0)-(10,0). A repeated crossing yields a zero-length piece, which RemoveInvalidEdge
		/// later discards.
		/// </summary>
		public void SplitEdgeByCrossPoints(List<Edge> dst, List<CadPoint> crossPoints)
		{
			var cp0 = P0.Copy();
			crossPoints.Sort((a, b) => (a - cp0).Hypot().CompareTo((b - cp0).Hypot()));
			foreach (var cp in crossPoints) {
				dst.Add(new Edge(cp0, cp, 0));
				cp0 = cp.Copy();
			}
			dst.Add(new Edge(cp0, P1.Copy(), 0));
		}

		public bool IsEdgeEqualIgnoreDirection(Edge other)
		{
			return (CadPoint.PointEQ(other.P0, P0) &&
				CadPoint.PointEQ(other.P1, P1)) ||
				(CadPoint.PointEQ(other.P1, P0) &&
				CadPoint.PointEQ(other.P0, P1));
		}

		public override string ToString()
		{
			return $"({P0}-{P1}, {Count})";
		}

		public int Count;
		public CadPoint P0;
		public CadPoint P1;
	}
}
}
