/*
 * Builds offset curves at a signed distance. Polylines are offset by shifting each edge sideways
 * and re-joining the shifted edges at their line crossings. Cubic Bezier chains are offset by
 * turning each cubic into a shifted line or a run of arcs with adjusted radii. OffsetBezier3 runs
 * CreateSegmentList, then CreateArcs, which places a full circle of radius |offset| at each
 * non-smooth joint, then DegenerateBezierPieces, which cuts away loops between crossing pieces,
 * and finally turns every surviving piece back into cubic points. Polylines follow a similar order
 * (shift, optional bevel, reconnect, remove loops), and OffsetPath applies the Bezier routine to
 * each point list of a path.
 */
namespace CadMath2D {
	using CadMath2D.Curves;
	using CadMath2D.Parameters;
	using CadMath2D.Path;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// 曲線オフセットをおこなう機能
	/// </summary>
	public static class OffsetHelper {
		/// <summary>
		/// Length below which an arc piece counts as empty in BezierArc.IsInvalid, where arc length
		/// is the radius times the sweep in radians.
		/// </summary>
		private static double bezierArcEpsilon = CadMath.COMPARE_EPSILON;

		/// <summary>
		/// 線分のオフセット
		/// </summary>
		/// <param name="p0">始点</param>
		/// <param name="p1">終点</param>
		/// <param name="offset">オフセット距離</param>
		/// <returns>1つの線分</returns>
		public static LineParameter OffsetLine(CadPoint p0, CadPoint p1, double offset) {
			// The shift vector is the unit direction turned with RotateM90 and scaled by offset,
			// so the sign of offset picks the side; both ends move by the same vector, so the
			// result stays parallel to p0–p1 with the same length.
			CadPoint v = p1 - p0;
			v.Unit();
			v.RotateM90();
			v.Magnify(offset);
			return new LineParameter(p0 + v, p1 + v);
		}

		/// <summary>
		/// 折れ線のオフセットを作成する
		/// </summary>
		/// <param name="srcPoly">元の折れ線</param>
		/// <param name="isClosed">閉じているか</param>
		/// <param name="offset">オフセット距離</param>
		/// <param name="bevel">継ぎ目をベベルさせるか</param>
		/// <returns>オフセットされた折れ線</returns>
		public static List<CadPoint> OffsetPolyline(IReadOnlyList<CadPoint> srcPoly, bool isClosed, double offset, bool bevel) {
			List<CadPoint> tmp = new();
			// Each edge carries a flag marking it as live; later steps clear the flag to drop an
			// edge without shifting indexes, and DegeneratePolylineEdges removes cleared edges at
			// its end.
			List<(CadPoint p0, CadPoint p1, bool flag)> edges = new();
			PolylineHelper.EnumPoints(srcPoly, isClosed, (p0, p1, i) => {
				// Zero-length source edges are skipped because they have no direction to offset
				// along.
				if (!CadPoint.PointEQ(p0, p1)) {
					CadPoint v = ((p1 - p0).UnitPoint()) * offset;
					v.RotateM90();
					edges.Add((p0 + v, p1 + v, true));
				}
				return true;
			});
			// Fewer than two usable edges need no joining: none gives an empty list, and one gives
			// its two shifted ends.
			if (edges.Count == 0) { return tmp; }
			if (edges.Count == 1) {
				tmp.Add(edges[0].p0);
				tmp.Add(edges[0].p1);
				return tmp;
			}
			if (bevel) {
				AddBevel(edges, isClosed, offset);
			}
			// CreatePolylineEdge returns a new list in which each edge runs between its crossings
			// with its neighbours, so consecutive edges share their joint points.
			edges = CreatePolylineEdge(edges, isClosed);
			DegeneratePolylineEdges(edges, isClosed);
			if (edges.Count > 0) {
				// Consecutive edges share ends after reconnection, so each start point is taken
				// once; an open line also needs the last end point, while a closed one repeats
				// nothing.
				foreach (var x in edges) { tmp.Add(x.p0); }
				if (!isClosed) { tmp.Add(edges.Last().p1); }
			}
			return tmp;
		}

		/// <summary>
		/// ベジェ曲線のオフセット（簡易版）
		/// </summary>
		/// <param name="srcBezier">元のベジェ曲線</param>
		/// <param name="offset">オフセット距離</param>
		/// <returns>オフセットされたベジェ曲線</returns>
		public static List<CadPoint> OffsetBezier3Simple(IReadOnlyList<CadPoint> srcBezier, double offset) {
			List<CadPoint> tmp = new();
			List<(CadPoint p0, CadPoint p1)> edges = new();
			// Works on the control polygon as if it were a polyline: each leg between consecutive
			// points is shifted sideways by offset.
			PolylineHelper.EnumPoints(srcBezier, false, (p0, p1, i) => {
				CadPoint v = (p1 - p0).UnitPoint() * offset;
				v.RotateM90();
				edges.Add((p0 + v, p1 + v));
				return true;
			});
			if (edges.Count == 0) { return tmp; }
			if (edges.Count == 1) {
				tmp.Add(edges[0].p0);
				tmp.Add(edges[0].p1);
				return tmp;
			}
			tmp.Add(edges.First().p0);
			// Each inner point becomes the crossing of the two shifted legs that meet there; the
			// outer ends keep their shifted positions.
			for (int i = 0; i < edges.Count - 1; i++) {
				tmp.Add(GetCrossPoint(edges[i], edges[i + 1]));
			}
			tmp.Add(edges.Last().p1);
			return tmp;
		}

		/// <summary>
		/// ベジェ曲線のオフセット
		/// </summary>
		/// <param name="srcBezier">元のベジェ曲線</param>
		/// <param name="offset">オフセット距離</param>
		/// <param name="epsilon">近似精度</param>
		/// <returns>オフセットされたベジェ曲線</returns>
		public static List<CadPoint> OffsetBezier3(IReadOnlyList<CadPoint> srcBezier, double offset, double epsilon = 0.05) {
			List<CadPoint> ret = new();
			// A cubic chain needs at least four points (a start plus three per segment); shorter
			// input yields an empty list.
			if (srcBezier.Count < 4) { return ret; }
			// A chain whose first and last points coincide is treated as a loop, which adds a
			// joint arc between the last and first segments and allows trimming across the wrap.
			bool isLoop = CadPoint.PointEQ(srcBezier.First(), srcBezier.Last());
			List<BezierCluster> clusterList = CreateSegmentList(srcBezier, offset, epsilon);
			List<IBezierPiece> arcs = CreateArcs(clusterList, isLoop, offset);
			DegenerateBezierPieces(arcs, isLoop);
			foreach (var x in arcs) {
				CadPoint[] bz = x.ToBezier();
				if (bz.Length > 0) {
					// Pieces join end to start, so after the very first point only the remaining
					// points of each cubic are appended, keeping the one-plus-three-per-segment
					// layout.
					if (ret.Count == 0) { ret.Add(bz[0]); }
					ret.AddRange(bz[1..]);
				}
			}
			// If trimming left a loop open, a straight closing cubic is added with control points
			// a tenth of the gap in from each end; e.g. last (0,0) and first (10,0) give (1,0),
			// (9,0), (10,0).
			if (isLoop && ret.Count > 4 && !CadPoint.PointEQ(ret.First(), ret.Last())) {
				CadPoint v = ret.First() - ret.Last();
				ret.Add(v * 0.1 + ret.Last());
				ret.Add(-v * 0.1 + ret.First());
				ret.Add(ret.First());
			}
			return ret;
		}

		/// <summary>
		/// パスのオフセット
		/// </summary>
		/// <param name="srcPath">元のパス</param>
		/// <param name="offset">オフセット距離</param>
		/// <param name="epsilon">近似精度</param>
		/// <returns>オフセット済みのパス</returns>
		public static List<IPathElement> OffsetPath(IReadOnlyList<IPathElement> srcPath, double offset, double epsilon = 0.05) {
			// Each point list from PathToBezierList is offset on its own, so separate subpaths
			// never trim one another.
			List<List<CadPoint>> srcList = PathConverter.PathToBezierList(srcPath);
			List<IReadOnlyList<CadPoint>> newPoly = new();
			foreach (var x in srcList) {
				List<CadPoint> poly = OffsetBezier3(x, offset, epsilon);
				newPoly.Add(poly);
			}
			return PathConverter.BezierListToPath(newPoly);
		}

		private static CadPoint GetCrossPoint((CadPoint p0, CadPoint p1) e1, (CadPoint p0, CadPoint p1) e2) {
			var v = CrossPointHelper.GetCrossPoint(e1.p0, e1.p1, e2.p0, e2.p1);
			// When CrossPointHelper reports no crossing (flag None), the midpoint of the two
			// meeting ends is used; e.g. ends both at (5,1) give (5,1).
			if (v.Flag == CrossPointHelper.CrossPointFlag.None) { return (e1.p1 + e2.p0) / 2; }
			return v.P;
		}

		private static CadPoint GetPolylineEdgeCrossPoint((CadPoint p0, CadPoint p1, bool flag) e1, (CadPoint p0, CadPoint p1, bool flag) e2) {
			var v = CrossPointHelper.GetCrossPoint(e1.p0, e1.p1, e2.p0, e2.p1);
			// Without a crossing the first edge's end is used as the joint, which keeps an open
			// end in place when its neighbour is the zero-length edge at that end and the helper
			// reports None for it.
			if (v.Flag == CrossPointHelper.CrossPointFlag.None) { return e1.p1; }
			return v.P;
		}

		private static CadPoint[] GetPolylineEdgeCrossPoint2((CadPoint p0, CadPoint p1, bool flag) e1, (CadPoint p0, CadPoint p1, bool flag) e2, double offset, bool bevel) {
			var v = CrossPointHelper.GetCrossPoint(e1.p0, e1.p1, e2.p0, e2.p1);
			if (v.Flag == CrossPointHelper.CrossPointFlag.None) {
				return new[] { e1.p1 };
			}
			// A bevel is made only when the two edges meet at a point off the segments themselves
			// (NotOnLine); crossings within the edges are returned directly as the joint.
			if (bevel && v.Flag == CrossPointHelper.CrossPointFlag.NotOnLine) {
				CadPoint x = e1.p1 - v.P;
				CadPoint y = e2.p0 - v.P;
				double hx = x.Hypot();
				double hy = y.Hypot();
				// Worked for x at a right-angle corner with offset 1: hx is 1, hx2 is √2 ≈ 1.414,
				// and x2 lands (1.414 − 1) × 1.414 / 1 ≈ 0.586 from the corner along x, short of
				// the sharp point.
				double hx2 = Math.Sqrt(hx * hx + offset * offset);
				double hy2 = Math.Sqrt(hy * hy + offset * offset);
				CadPoint x2 = v.P + (x.UnitPoint() * ((hx2 - Math.Abs(offset)) * hx2 / hx));
				CadPoint y2 = v.P + (y.UnitPoint() * ((hy2 - Math.Abs(offset)) * hy2 / hx));
				// The two returned points become a new bevel edge; callers treat a one-point
				// result as a plain joint.
				return new[] { x2, y2 };
			}
			return new[] { v.P };
		}

		/// <summary>
		/// Inserts a bevel edge before each edge whose joint with its predecessor gets one; the
		/// count is reread on each pass because inserts grow the list.
		/// </summary>
		private static void AddBevel(List<(CadPoint p0, CadPoint p1, bool flag)> edges, bool isClosed, double offset) {
			for (int i = 0; i < edges.Count; i++) {
				int loop = edges.Count;
				int k0 = (i - 1 + loop) % loop;
				var e0 = edges[k0];
				var e1 = edges[i];
				// An open polyline's first edge is paired with a zero-length edge at its own start
				// instead of wrapping to the last edge.
				if (!isClosed && i == 0) { e0 = (e1.p0, e1.p0, false); }
				CadPoint[] xs = GetPolylineEdgeCrossPoint2(e0, e1, offset, true);
				if (xs.Length > 1) { // 追加が発生したとき
					edges.Insert(i, (xs[0], xs[1], true));
					// Insert put the bevel at i and moved the current edge to i+1; this increment
					// steps onto it, so the loop's own increment moves on to the next original
					// edge.
					i++;
				}
			}
		}

		/// <summary>
		/// Removes loops formed where two offset edges cross within both segments: the stretch
		/// between them is cleared and the two edges are cut at the crossing.
		/// </summary>
		private static void DegeneratePolylineEdges(List<(CadPoint p0, CadPoint p1, bool flag)> edges, bool isClosed) {
			if (edges.Count < 2) { return; }
			for (int i = 0; i < edges.Count - 1; i++) {
				var e0 = edges[i];
				if (e0.flag) {
					for (int j = i + 1; j < edges.Count; j++) {
						var e1 = edges[j];
						if (e1.flag) {
							CrossPointHelper.CrossPoint c = CrossPointHelper.GetCrossPoint(e0.p0, e0.p1, e1.p0, e1.p1);
							if (c.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2) {
								// cnt1 edges lie between the pair going forward and cnt2 going
								// back around; a closed loop removes the shorter way, e.g. with 10
								// edges, i=1 and j=8 give 7 and 3, so edges 0–1 and 8–9 are
								// cleared and 1 and 8 return trimmed.
								int cnt1 = j - i;
								int cnt2 = edges.Count - cnt1;
								if (!isClosed || (cnt1 < cnt2)) { // 順方向（閉曲線なら回り方向）の縮退除去
									for (int k = i; k <= j; k++) {
										edges[k] = (edges[k].p0, edges[k].p1, false);
									}
									// An adjacent pair meeting at its shared corner is rewritten
									// with the crossing as that corner, so it survives essentially
									// unchanged.
									if (!CadPoint.PointEQ(e0.p0, c.P)) { edges[i] = (e0.p0, c.P, true); }
									if (!CadPoint.PointEQ(e1.p1, c.P)) { edges[j] = (c.P, e1.p1, true); }
								} else if (isClosed && cnt1 < edges.Count - 1) { // 逆方向の縮退除去
									for (int k = 0; k <= i; k++) {
										edges[k] = (edges[k].p0, edges[k].p1, false);
									}
									for (int k = j; k < edges.Count; k++) {
										edges[k] = (edges[k].p0, edges[k].p1, false);
									}
									if (!CadPoint.PointEQ(e0.p1, c.P)) { edges[i] = (c.P, e0.p1, true); }
									if (!CadPoint.PointEQ(e1.p0, c.P)) { edges[j] = (e1.p0, c.P, true); }
								}
								// Edge i may have been cut or cleared; later comparisons use its
								// new ends, and a cleared edge ends the inner scan.
								e0 = edges[i];
								if (!e0.flag) { break; }
							}
						}
					}
				}
			}
			edges.RemoveAll(x => !x.flag);
		}

		/// <summary>
		/// Each edge's new ends are its crossings with the previous and next edge, wrapping around
		/// when closed.
		/// </summary>
		private static List<(CadPoint p0, CadPoint p1, bool flag)> CreatePolylineEdge(List<(CadPoint p0, CadPoint p1, bool flag)> edges, bool isClosed) {
			List<(CadPoint p0, CadPoint p1, bool flag)> ret = new();
			for (int i = 0; i < edges.Count; i++) {
				int loop = edges.Count;
				int k0 = (i - 1 + loop) % loop;
				int k1 = (i + 1) % loop;
				var e0 = edges[k0];
				var e1 = edges[i];
				var e2 = edges[k1];
				// Open ends have no neighbour, so they are paired with zero-length edges at the
				// edge's own ends.
				if (!isClosed && i == 0) { e0 = (e1.p0, e1.p0, false); }
				if (!isClosed && i == loop - 1) { e2 = (e1.p1, e1.p1, false); }
				CadPoint x0 = GetPolylineEdgeCrossPoint(e0, e1);
				CadPoint x1 = GetPolylineEdgeCrossPoint(e1, e2);
				// An edge is kept only if its trimmed ends still run in the original direction; a
				// negative dot product means the neighbouring crossings have passed each other.
				if (CadMath.FloatGE(CadPoint.Dot(x0 - x1, e1.p0 - e1.p1), 0)) {
					ret.Add((x0, x1, true));
				}
			}
			return ret;
		}

		private static List<BezierCluster> CreateSegmentList(IReadOnlyList<CadPoint> srcBezier, double offset, double epsilon) {
			List<BezierCluster> ret = new();
			Beziers.EnumBezier3Points(srcBezier, (p0, p1, p2, p3, index) => {
				CadPoint v = p3 - p0;
				// A control point lying on its end point gives no tangent, so it is moved 1% of
				// the chord inward; e.g. p0 = p1 = (0,0) with p3 = (10,0) gives b1 = (0.1,0).
				CadPoint b1 = CadPoint.PointEQ(p0, p1) ? (v * 0.01) + p0 : p1.Copy();
				CadPoint b2 = CadPoint.PointEQ(p3, p2) ? (-v * 0.01) + p3 : p2.Copy();
				// When both control legs are parallel to the chord the cubic is straight, so it is
				// offset as a single line.
				if (CadMath.FloatEQ(CadPoint.Cross(v, b1 - p0), 0) && CadMath.FloatEQ(CadPoint.Cross(v, b2 - p3), 0)) {
					LineParameter line = OffsetLine(p0, p3, offset);
					ret.Add(new BezierCluster(new BezierLine(line), p0, b1, b2, p3));
				} else {
					List<ArcParameter> arcs = CurveConverter.Bezier3ToArcs(p0, b1, b2, p3, epsilon);
					foreach (var x in arcs) {
						// Arc radii grow or shrink by offset depending on turn direction; e.g. a
						// clockwise arc of radius 3 with offset 5 gets radius −2.
						x.Radius += x.SweepAngle > 0 ? offset : -offset;
					}
					// Arcs whose radius reaches zero or below have collapsed past their centre and
					// are dropped.
					arcs.RemoveAll(x => CadMath.FloatLE(x.Radius, 0));
					List<IBezierPiece> arcPieces = new();
					foreach (var x in arcs) {
						arcPieces.Add(new BezierArc(x));
					}
					// Trims loops within this one cubic's arc run, treated as open.
					DegenerateBezierPieces(arcPieces, false);
					// The adjusted control points are kept so that CreateArcs can read the end
					// tangents.
					ret.Add(new BezierCluster(new BezierSegment(arcPieces), p0, b1, b2, p3));
				}
				return true;
			});
			return ret;
		}

		/// <summary>
		/// ベジェ曲線のオフセットで隣りのベジェ曲線のつなぎ部分に円弧を追加する
		/// </summary>
		/// <param name="clusterList">ベジェ曲線のオフセットリスト</param>
		/// <param name="isLoop">ループ曲線</param>
		/// <param name="offset">オフセット</param>
		/// <returns>ベジェ曲線でなく円弧かもしれないリスト</returns>
		private static List<IBezierPiece> CreateArcs(IReadOnlyList<BezierCluster> clusterList, bool isLoop, double offset) {
			List<IBezierPiece> tmp = new();
			// An open chain has one joint fewer than it has segments; a loop also joins the last
			// segment back to the first.
			int loop = isLoop ? clusterList.Count : clusterList.Count - 1;
			for (int i = 0; i < loop; i++) {
				BezierCluster src0 = clusterList[i];
				BezierCluster src1 = clusterList[(i + 1) % clusterList.Count];
				// h points back along segment i's end tangent and h2 forward along segment i+1's
				// start tangent; at a smooth joint they are opposite and their mean is zero, e.g.
				// (−1,0) and (1,0).
				CadPoint h = (src0.P2 - src0.P3).UnitPoint();
				CadPoint h2 = (src1.P1 - src1.P0).UnitPoint();
				CadPoint hc = (h + h2) / 2;
				if (hc.IsZero()) {
					src0.Segment.AddTo(tmp);
				} else {
					int sa = offset < 0 ? -360 : 360;
					src0.Segment.AddTo(tmp);
					// At a corner a full circle of radius |offset| is centred on the joint,
					// turning in the direction set by the sign of offset and starting in direction
					// hc; DegenerateBezierPieces later cuts it at its crossings with the
					// neighbouring pieces.
					tmp.Add(new BezierArc(src1.P0, Math.Abs(offset), hc.GetAngle360(), sa));
				}
			}
			if (!isLoop) {
				// The loop above never adds the last segment of an open chain, so its pieces are
				// appended here.
				clusterList.Last().Segment.AddTo(tmp);
			}
			return tmp;
		}

		private static CadPoint GetCrossPoint(IBezierPiece arc1, IBezierPiece arc2, bool checkConnect, bool isForward) {
			return arc1.GetCrossPoint(arc2, checkConnect, isForward);
		}

		/// <summary>
		/// Scans pieces in order; at the first later piece j that crosses piece i, it cuts out
		/// everything between the two, splices the cut ends together, and then rescans.
		/// </summary>
		private static void DegenerateBezierPieces(List<IBezierPiece> tmp, bool isClosed) {
			int i = 0;
			while (i < tmp.Count - 1) {
				IBezierPiece b0 = tmp[i];
				bool findFlag = false;
				for (int j = i + 1; j < tmp.Count; j++) {
					IBezierPiece b1 = tmp[j];
					// cnt1 counts pieces i..j going forward and cnt2 the way back around; e.g. 10
					// pieces with i=2 and j=4 give 3 and 8, so the forward stretch is removed.
					int cnt1 = j - i + 1; // 順方向カウント
					int cnt2 = tmp.Count - cnt1 + 1; // 逆方向カウント
					// Neighbours are asked to ignore a touch at their shared joint, and isForward
					// picks which of two crossings is used.
					CadPoint p = GetCrossPoint(b0, b1, j == i + 1, cnt1 <= cnt2 || !isClosed);
					if (p != null) {
						// On a closed chain the first piece's start and the last piece's end meet
						// at the closing point, which is not a loop to remove.
						if (i != 0 || j != tmp.Count - 1 || !CadPoint.PointEQ(p, b0.GetStartPoint())  || !CadPoint.PointEQ(p, b1.GetEndPoint())) { // 閉曲線の始終点の場合は無視する
							if (cnt1 <= cnt2 || !isClosed) { // 順方向
								// Pieces i..j are replaced by b0's part before p followed by b1's
								// part after p; inserting b1's part first and then b0's part at
								// the same index gives that order, and a null part is skipped.
								tmp.RemoveRange(i, cnt1);
								IBezierPiece[] tmp3 = b1.Split(p);
								if (tmp3[1] != null) {
									if (i < tmp.Count) {
										tmp.Insert(i, tmp3[1]);
									} else {
										tmp.Add(tmp3[1]);
									}
								}
								IBezierPiece[] tmp2 = b0.Split(p);
								if (tmp2[0] != null) {
									if (i < tmp.Count) {
										tmp.Insert(i, tmp2[0]);
									} else {
										tmp.Add(tmp2[0]);
									}
								}
								// i is not advanced, so the shortened list is scanned again from
								// the same piece.
								findFlag = true;
								break;
							} else { // 逆方向
								// The reverse case keeps only the pieces strictly between i and j,
								// puts b0's part after p in front and b1's part before p at the
								// back, and then restarts from index 0.
								tmp.RemoveRange(j, tmp.Count - j);
								tmp.RemoveRange(0, i + 1);
								IBezierPiece[] tmp3 = b1.Split(p);
								if (tmp3[0] != null) {
									tmp.Add(tmp3[0]);
								}
								IBezierPiece[] tmp2 = b0.Split(p);
								if (tmp2[1] != null) {
									if (i < tmp.Count) {
										tmp.Insert(0, tmp2[1]);
									} else {
										tmp.Add(tmp2[1]);
									}
								}
								i = 0;
								findFlag = true;
								break;
							}
						}
					}
				}
				if (!findFlag) { i++; }
			}
			// Pieces that splitting shrank to nothing, such as zero-length lines or arcs below
			// bezierArcEpsilon, are dropped last.
			tmp.RemoveAll(x => x.IsInvalid());
		}

		/// <summary>
		/// ベジェ曲線オフセットのため、ベジェ曲線の３次ベジェ曲線を円弧に置き換えたセグメント
		/// </summary>
		private class BezierCluster {
			/// <summary>
			/// Segment is the offset shape; P0–P3 are the source cubic's points with coincident
			/// controls already moved inward, and CreateArcs reads its joint tangents from them.
			/// </summary>
			public IBezierSegment Segment;
			public CadPoint P0;
			public CadPoint P1;
			public CadPoint P2;
			public CadPoint P3;

			public BezierCluster(IBezierSegment segment, CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3) {
				Segment = segment;
				P0 = p0;
				P1 = p1;
				P2 = p2;
				P3 = p3;
			}
		}

		/// <summary>
		/// An offset arc piece; its start and end points come from ArcParameter.
		/// </summary>
		private class BezierArc : ArcParameter, IBezierPiece {
			public BezierArc(ArcParameter p) : base(p.P0, p.Radius, p.StartAngle, p.SweepAngle) { }

			public BezierArc(CadPoint p0, double radius, double startDeg, double sweepDeg) : base(p0, radius, startDeg, sweepDeg) { }

			public CadPoint GetCrossPoint(IBezierPiece b, bool checkConnect, bool isForward) {
				if (b is BezierLine line) {
					// Crossings must lie on the line segment and inside this arc's sweep, not
					// merely on the full circle.
					var ret = CrossPointHelper.GetLineCircleCrossPoint(line.P0, line.P1, P0, Radius);
					ret.RemoveAll(x => {
						if (x.Flag != CrossPointHelper.CrossPointFlag.OnLine1And2) { return true; }
						double ang = (x.P - P0).GetAngle360();
						if (!CadMath.IsAngleContainedInArc(StartAngle, SweepAngle, ang)) { return true; }
						return false;
					});
					if (ret.Count == 0) {
						return null;
					}
					if (ret.Count == 1) {
						// A single touch at this arc's end that is also the line's start is the
						// shared joint of neighbours, not a crossing.
						if (checkConnect && CadPoint.PointEQ(ret[0].P, GetEndPoint()) && CadPoint.PointEQ(ret[0].P, line.GetStartPoint())) {
							return null;
						}
						return ret[0].P;
					}
					// With two crossings, forward picks the one nearer the line's end point P1,
					// and reverse picks the farther one.
					if (isForward) {
						return (ret[0].P - line.P1).Hypot() < (ret[1].P - line.P1).Hypot() ? ret[0].P : ret[1].P;
					} else {
						return (ret[0].P - line.P1).Hypot() < (ret[1].P - line.P1).Hypot() ? ret[1].P : ret[0].P;
					}
				} else if (b is BezierArc arc) {
					var ret = CrossPointHelper.GetCircleCircleCrossPoint(P0, Radius, arc.P0, arc.Radius);
					ret.RemoveAll(x => {
						double ang = (x.P - P0).GetAngle360();
						if (!CadMath.IsAngleContainedInArc(StartAngle, SweepAngle, ang)) { return true; }
						double ang2 = (x.P - arc.P0).GetAngle360();
						if (!CadMath.IsAngleContainedInArc(arc.StartAngle, arc.SweepAngle, ang2)) { return true; }
						return false;
					});
					if (ret.Count == 0) {
						return null;
					}
					if (ret.Count == 1) {
						if (checkConnect && CadPoint.PointEQ(ret[0].P, GetEndPoint()) && CadPoint.PointEQ(ret[0].P, arc.GetStartPoint())) {
							return null;
						}
						return ret[0].P;
					}
					// Each crossing's angle is measured counterclockwise from StartAngle in 0–360,
					// so forward picks the crossing this arc reaches first; e.g. counterclockwise
					// with crossings at 30 and 200 picks 30, and clockwise from 0 with crossings
					// at 300 and 200 picks 300, which is 60 degrees away.
					double x0 = CadMath.NormalizeAngle360((ret[0].P - P0).GetAngle360() - StartAngle);
					double x1 = CadMath.NormalizeAngle360((ret[1].P - P0).GetAngle360() - StartAngle);
					if (SweepAngle < 0) { // time
						if (isForward) {
							return x0 <= x1 ? ret[1].P : ret[0].P;
						} else {
							return x0 <= x1 ? ret[0].P : ret[1].P;
						}
					} else { // counterclock
						if (isForward) {
							return x0 < x1 ? ret[0].P : ret[1].P;
						} else {
							return x0 < x1 ? ret[1].P : ret[0].P;
						}
					}
				}
				return null;
			}

			public IBezierPiece[] Split(CadPoint p) {
				// Returns the two parts in the order CircleHelper.SplitArc gives them, either
				// possibly null; DegenerateBezierPieces uses index 0 as the part before p.
				var arcs = CircleHelper.SplitArc(P0, Radius, StartAngle, SweepAngle, p);
				IBezierPiece[] ret = new IBezierPiece[] {
					arcs[0] == null ? null : new BezierArc(arcs[0]),
					arcs[1] == null ? null : new BezierArc(arcs[1])
				};
				return ret;
			}

			public bool IsInvalid() {
				// An arc is empty when its length, the radius times the sweep in radians, is
				// within bezierArcEpsilon of zero; e.g. radius 2 over 90 degrees gives about 3.14.
				return CadMath.FloatEQ(Math.Abs(Radius * CadMath.DegToRad(SweepAngle)), 0, bezierArcEpsilon);
			}

			public CadPoint[] ToBezier() {
				return CurveConverter.ArcToBezier3(P0, Radius, 1, 0, StartAngle, SweepAngle);
			}
		}

		/// <summary>
		/// A straight offset piece that serves both as one piece and as a whole segment made of
		/// that one piece.
		/// </summary>
		private class BezierLine : LineParameter, IBezierPiece, IBezierSegment {
			public BezierLine(LineParameter p) : base(p.P0, p.P1) { }

			public CadPoint GetStartPoint() {
				return P0;
			}

			public CadPoint GetEndPoint() {
				return P1;
			}

			public CadPoint GetCrossPoint(IBezierPiece b, bool checkConnect, bool isForward) {
				if (b is BezierLine line) {
					var ret = CrossPointHelper.GetCrossPoint(P0, P1, line.P0, line.P1);
					if (ret.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2) {
						// A touch at this line's end that is also the next piece's start is their
						// shared joint, not a crossing.
						if (checkConnect && CadPoint.PointEQ(ret.P, GetEndPoint()) && CadPoint.PointEQ(ret.P, b.GetStartPoint())) {
							return null;
						}
						return ret.P;
					}
				} else if (b is BezierArc a) {
					var ret = CrossPointHelper.GetLineCircleCrossPoint(P0, P1, a.P0, a.Radius);
					ret.RemoveAll(x => {
						if (x.Flag != CrossPointHelper.CrossPointFlag.OnLine1And2) { return true; }
						double ang = (x.P - a.P0).GetAngle360();
						if (!CadMath.IsAngleContainedInArc(a.StartAngle, a.SweepAngle, ang)) { return true; }
						return false;
					});
					if (ret.Count == 0) {
						return null;
					}
					if (ret.Count == 1) {
						if (checkConnect && CadPoint.PointEQ(ret[0].P, GetEndPoint()) && CadPoint.PointEQ(ret[0].P, a.GetStartPoint())) {
							return null;
						}
						return ret[0].P;
					}
					// With two crossings, forward picks the one nearer this line's start P0, which
					// is met first along the line.
					if (isForward) {
						return (ret[0].P - P0).Hypot() < (ret[1].P - P0).Hypot() ? ret[0].P : ret[1].P;
					} else {
						return (ret[0].P - P0).Hypot() < (ret[1].P - P0).Hypot() ? ret[1].P : ret[0].P;
					}
				}
				return null;
			}

			public IBezierPiece[] Split(CadPoint p) {
				var ps = LineHelper.SplitLine(P0, P1, p);
				IBezierPiece[] ret = new IBezierPiece[] {
					ps[0] == null ? null : new BezierLine(ps[0]),
					ps[1] == null ? null : new BezierLine(ps[1])
				};
				return ret;
			}

			public int AddTo(List<IBezierPiece> list) {
				list.Add(this);
				return 1;
			}

			public bool IsInvalid() {
				// A line whose ends coincide has no length and is dropped.
				return CadPoint.PointEQ(P0, P1);
			}

			public CadPoint[] ToBezier() {
				// Control points placed on the end points make a straight cubic.
				return new[] {
					P0.Copy(),
					P0.Copy(),
					P1.Copy(),
					P1.Copy()
				};
			}
		}

		private class BezierSegment : IBezierSegment {
			/// <summary>
			/// Arc pieces of one source cubic, in order; AddTo appends them all and returns how
			/// many were added.
			/// </summary>
			public IReadOnlyList<IBezierPiece> BezierArcList;

			public BezierSegment(IReadOnlyList<IBezierPiece> pa) { BezierArcList = pa; }

			public int AddTo(List<IBezierPiece> list) {
				list.AddRange(BezierArcList);
				return BezierArcList.Count;
			}
		}


		/// <summary>
		/// Common shape for offset lines and arcs, so the trimming step can cross, split and
		/// convert them without knowing their kind.
		/// </summary>
		private interface IBezierPiece {
			/// <summary>
			/// 始点を取得する
			/// </summary>
			CadPoint GetStartPoint();

			/// <summary>
			/// 終点を取得する
			/// </summary>
			CadPoint GetEndPoint();

			/// <summary>
			/// 交点を計算して返す
			/// </summary>
			/// <param name="b">交差を求める対象ベジェ円弧</param>
			/// <param name="checkConnect">近接結合を考慮するか</param>
			/// <param name="isForward">始点から終点側と扱う場合true</param>
			/// <returns>交点（交差しなければnull）</returns>
			CadPoint GetCrossPoint(IBezierPiece b, bool checkConnect, bool isForward);

			/// <summary>
			/// 判定点で分割下図形を２つに分離する
			/// </summary>
			/// <returns>分離した図形</returns>
			IBezierPiece[] Split(CadPoint p);

			/// <summary>
			/// 意味をなさない図形を判定する
			/// </summary>
			bool IsInvalid();

			/// <summary>
			/// ３次ベジェ図形へ変換する
			/// </summary>
			CadPoint[] ToBezier();
		}

		/// <summary>
		/// A source cubic's offset result, either a single line or a run of arcs, which can be
		/// flattened into the piece list.
		/// </summary>
		private interface IBezierSegment {
			/// <summary>
			/// 管理するデータ群をリストへ追加する
			/// </summary>
			int AddTo(List<IBezierPiece> list);
		}
	}
}
