/*
 * Point and segment utilities on CadPoint pairs: finding a point at a parameter along a segment,
 * the perpendicular foot limited to the segment, and which endpoint to extend. They also move one
 * endpoint in place, split a segment at a point and merge collinear overlapping segments. The
 * pairwise CombineOverlapLines does the geometry, and the list overload applies it repeatedly,
 * nulling entries that were absorbed.
 */
using CadMath2D.Parameters;
using System.Collections.Generic;

namespace CadMath2D
{
	/// <summary>
	/// 線に関するヘルパー
	/// </summary>
	public static class LineHelper
	{
		//============================================================================
		//		GetLinePointByParameter	 媒介変数 t = [ 0.0 ~ 1.0 ] で始点終点による各座標を求める
		//										pos = p0 + ( p1 - p0 ) * t で求める
		//============================================================================
		public static CadPoint GetLinePointByParameter(CadPoint p0, CadPoint p1, double t)
		{
			// t = 0 gives p0 and t = 1 gives p1; values outside 0–1 are not clamped and land on
			// the extension of the segment.
			return (p1 - p0) * t + p0;
		}



		/// <summary>
		/// 与えられた点から近い直線上の点
		/// </summary>
		/// <param name="p1">直線の始点</param>
		/// <param name="p2">直線の終点</param>
		/// <param name="p">与えた点</param>
		/// <returns></returns>
		public static CadPoint? GetNearPointOnLine(CadPoint p1, CadPoint p2, CadPoint p)
		{
			var result = CrossPointHelper.GetPerpPoint(p1, p2, p);
			// When the perpendicular foot is not on the segment (IsOnLine false), null is returned
			// instead of the foot.
			if (result.IsOnLine) {
				return result.P;
			} else {
				return null;
			}
		}


		public static CadPoint GetExtendPoint(CadPoint p0, LineParameter line, CadPoint hit)
		{
			// pos0 から カーソル方向にまず進む
			var p = hit - p0;

			// pos0 から カーソル方向に進んだ結果 pos0 になってしまうとき  * もっと厳密にカーソル位置にヒットしてて向きが逆
			// 直線のもっと遠くをさしてる
			// ・が内積 : ( p - p0 ) ・ ( p1 - p0 ) < 0 .. 逆向き > 0 .. 同じ向き
			if (p.IsZero()) {
				// When hit equals p0 there is no direction, so the endpoint farther from p0 is
				// returned.
				return (line.P0 - p0).Hypot() < (line.P1 - p0).Hypot() ? line.P1.Copy() : line.P0.Copy(); // どっか適当
			} else {
				// Otherwise the endpoint lying farther along the direction from p0 to hit (the
				// larger projection) is returned, as a copy.
				return CadPoint.Dot(p, line.P0 - p0) < CadPoint.Dot(p, line.P1 - p0) ? line.P1.Copy() : line.P0.Copy(); // 延長先
			}
		}




		//============================================================================
		//		SetPointKeepPhase	(二次元の)線の傾きを保ったまま位置を再設定する
		//		　dstLine		再設定するかもしれない線
		//		　keepPoint		再設定しないことが確定してる点
		//		　dstPoint		keepPoint の設定と同時に一緒に動いて欲しい位置
		//============================================================================
		// 注記 : arcFillet0.Radius; を直接 Set するたびに更新するのはコストかかりそうだし
		//		修正による計算精度の誤差も気になったので全体をまとめて作成する方法に変更
		//============================================================================
		public static void SetPointKeepPhase(LineParameter dstLine, CadPoint keepPoint, CadPoint dstPoint)
		{
			// If P1 equals keepPoint, P0 is moved; otherwise P1 is moved, even when P0 does not
			// equal keepPoint. The existing point objects are changed with Set rather than
			// replaced.
			if (CadPoint.PointEQ(dstLine.P1, keepPoint)) {
				dstLine.P0.Set(dstPoint);
			} else {
				dstLine.P1.Set(dstPoint);
			}
		}

		public static LineParameter?[] SplitLine(CadPoint p0, CadPoint p1, CadPoint p)
		{
			// A piece is null when p coincides with that endpoint, e.g. p equal to p0 gives {
			// null, p0–p1 }.
			return new LineParameter?[] {
				CadPoint.PointEQ(p0, p) ? null : new LineParameter(p0, p),
				CadPoint.PointEQ(p1, p) ? null : new LineParameter(p, p1)
			};
		}



		//============================================================================
		//		CombineOverlapLines	重なる二つの線分を結合する Line1を延長して返す
		// line = nullの時はnullを返す
		// excludeEndPoints = falseで重なってるだけもOK
		//============================================================================
		public static LineParameter? CombineOverlapLines(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22, bool excludeEndPoints)
		{
			CadPoint v11 = p12 - p11;
			CadPoint v12 = p21 - p11;

			// 外積を求めてゼロならそもそも重なる可能性がある
			if (!CadMath.FloatEQ(CadPoint.Cross(v11, v12), 0.0)) {
				return null;
			}

			CadPoint v13 = p22 - p11;

			if (!CadMath.FloatEQ(CadPoint.Cross(v11, v13), 0.0)) {
				// 線2にある線1の始点から見た終点方向のベクトルと線1のベクトルの外積がゼロではない。線同士は重ならない
				return null;
			}
			// ここまで来ると
			// 線1のベクトルの延長線上に、線2の始点と終点も乗っかってる

			// screenLine、targetLineをベクトルに変換して並びを保ったまま延長できるか判定
			// line1とline2のベクトルの同じ線上にある前提で比較すればいいだけ
			// つまり スカラーよね これ ※ 外積しているので 真面目に同一直線上かを判定してる訳じゃない

			// 内積をとって本当に線が向き合ってるか判定
			if (CadPoint.Dot(v11, p22 - p21) < 0.0) {
				// 線2の始点や終点の位置をひっくり返して向きを合わせる
				CadPoint swapPoint = v13;
				v13 = v12;
				v12 = swapPoint;
			}


			// 転で違うと次 角度で違うと q とか不正確になる要因を
			bool isReverse = CadMath.FloatLT(CadPoint.Dot(v11, v12), 0.0);

			if (isReverse) {
				// 線を延長してからの場合で、回転してる


				if (!excludeEndPoints && v13.IsZero()) {
					// line1のベクトルの線上に線2の始点と終点があるので 点上に重なってる部分はOKなら
					 return new LineParameter(p11 + v12, p11 + v11);
				} else {
					// -->=     or ---->=
					if (CadMath.FloatLE(CadPoint.Dot(v11, v13), 0.0)) {
						// 線1の始点から見たベクトル v12 で線2の終点が見えなかったら重なる部分が無い。
						// 線1のベクトル v11 と線2の始点終点を使用したベクトル、Dot を使用し長さが変化するか判定して重なる部分が無いか判定
						// v13.X v13.Y が 0 のときは、v12と同じ向きのベクトルで更に長いならありえるよねっていう判断 ( v12 = v13 * N )
						return null;
					} else {
						if (!CadMath.FloatGT(v11.Hypot(), v13.Hypot())) {
							// ===  --->   or ===  ---->
							// line2の終点が線より外側にあるとき

							// line2にある線1の始点から見た終点のベクトルが線1より短い
							// つまり 線の終点の位置をもとに長さが足りないかどうか確認できる

							return new LineParameter(p11 + v12, p11 + v13);
						} else {
							// ------->   or =>
							// line2 の部分が重なっている時
							return new LineParameter(p11 + v12, p11 + v11);
						}
					}
				}
			} else {
				// 回転しないパターン
				if (!excludeEndPoints && CadPoint.PointEQ(v11, v12)) {
					// line1のベクトルの線上に線2の始点と終点があるので 点上に重なってる部分はOKなら
					return new LineParameter(p11, p11 + v13);
				} else {

					// -->=     or ---->=
					if (CadMath.FloatLE(v11.Hypot(), v12.Hypot())) {
						// 線1の始点から見たベクトル v12 で線2の終点が見えなかったら重なる部分が無い。
						// 線1のベクトル v11 と線2の始点終点を使用したベクトル、Dot を使用し長さが変化するか判定して重なる部分が無いか判定
						// v13.X v13.Y が 0 のときは、v12と同じ向きのベクトルで更に長いならありえるよねっていう判断 ( v12 = v13 * N )
						return null;
					} else {
						if (!CadMath.FloatGT(v11.Hypot(), v13.Hypot())) {
							// ===  --->   or ===  ---->
							// line2の終点が線より外側にあるとき

							// line2にある線1の始点から見た終点のベクトルが線1より短い
							// つまり 線の終点の位置をもとに長さが足りないかどうか確認できる

							return new LineParameter(p11, p11 + v13);
						} else {
							// ------->   or =>
							// line2 の部分が重なっている時
							return new LineParameter(p11, p11 + v11);
						}
					}
				}
			}
		}

		public static int[] CombineOverlapLines(List<LineParameter?> lines, bool excludeEndPoints)
		{
			// Each entry is -1 when the line is untouched, i for a line at i that absorbed others,
			// or the index of the line it was merged into.
			var mergedWith = new int[lines.Count];	// どの線と統合されたか記憶
			for (int i = 0; i < mergedWith.Length; ++i) {
				mergedWith[i] = -1;
			}

			// 0～Count-1 まで画面上の線との重なり判定
			for (int i = 0; i < lines.Count - 1; ++i) {
				var line1 = lines[i];

				if (line1 is null) {
					continue;
				}

				bool found;
				// Later lines are merged into line1 and nulled. The pass repeats while any merge
				// happened, because a longer line1 can reach lines it missed before; each merge
				// nulls one line, so the loop ends.
				do {
					found = false;
					for (int j = i + 1; j < lines.Count; ++j) {
						var line2 = lines[j];

						if (line2 is null) {
							continue;
						}

						// ターゲット線の動きに合わせて手前側のスクリーン線が延長できるか判定してみる
						LineParameter? extended = LineHelper.CombineOverlapLines(line1.P0, line1.P1, line2.P0, line2.P1, excludeEndPoints);
						if (extended != null) {
							line1 = extended;
							lines[j] = null;
							found = true;
							mergedWith[j] = i;
						}
					}
				}
				// 今回作成した分手前に重なる物があるか判定を繰り返す
				// 判定で新規で延長ができたら上の線が更に延長できることがあるので
				// 判定に変更が無くなるまで繰り返す
				while (found);

				// The pairwise merge always builds a new LineParameter, so a changed reference
				// means at least one merge; the list is updated in place.
				if (!ReferenceEquals(lines[i], line1)) {
					lines[i] = line1;
					mergedWith[i] = i;
				}
			}
			return mergedWith;
		}

	}
}
