/*
 * Builds a fillet arc tangent to two lines, a line and an arc, or two arcs, and trims the inputs
 * so they end at the fillet's tangent points. Each public CreateFillet returns the new arc and
 * changes its line and arc arguments in place. When radius is zero, the fillet size is chosen so
 * that the arc passes through point p. The line–line case works in a frame where the angle
 * bisector is the X axis, using MakeVector and then MakeLLArc. The cases with arcs choose among
 * tangent circles from CircleHelper, using the points the caller wants to keep, and return an
 * empty ArcParameter when none fits.
 */
using CadMath2D.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CadMath2D
{
	public static class FilletHelper
	{

		//============================================================================
		//		CreateFillet	フィレットを作成しそのパラメータを返す
		//	<<< 引数 >>>
		//		line1	: 線分1	フィレットの影響を受け長さが変わる
		//		line2	: 線分2	フィレットの影響を受け長さが変わる
		//		p		: フィレットの半径が0の時に使用する通過点
		//		radius	: フィレットの半径
		//
		//	注意：戻り値のアークが 十分に小さく、数値誤差に巻き込まれる場合がある
		//
		//============================================================================
		public static ArcParameter CreateFillet(LineParameter line1, LineParameter line2, CadPoint p, double radius)
		{
			// MakeVector works on copies, but the originals are passed to MakeLLArc and trimmed
			// there; SetPointKeepPhase matches the kept endpoints to the originals by comparing
			// coordinates with PointEQ.
			LineParameter line1Org = line1.Copy();
			LineParameter line2Org = line2.Copy();

			(CadPoint p0, CadPoint pp01, CadPoint pp11, CadPoint pp02, CadPoint pp12) = MakeVector(line1Org, line2Org, p);

			// null なら線分 1, 2が平行なので処理不可
			if (p0 is null)
			{
				return new ArcParameter();
			}

			// pp11 and pp12 are unit vectors along each line into the sector that holds p, so
			// their sum points along the bisector of that sector.
			double absTh = (pp11 + pp12).GetAngle();

			// Rotating by -absTh puts the bisector on +X, so the fillet center lies on the X axis;
			// sine0 is the sine of the half angle between the lines, e.g. 0.7071 for perpendicular
			// lines.
			CadPoint pp = pp11.RotatePoint(-absTh);

			double sine0 = Math.Abs(pp.Y / pp.Hypot());

			CadPoint ps;

			if (radius == 0.0) {
				// A center at (x, 0) gives a circle tangent to both lines with radius x·sine0;
				// requiring it to pass through p2 gives (x - p2.X)² + p2.Y² = (x·sine0)², which
				// expands to the quadratic below.
				CadPoint p2 = (p - p0).RotatePoint(-absTh);


				// 半径を求める
				double qa = 1 - sine0*sine0;
				double qb = -2 * p2.X;
				double qc = p2.X * p2.X + p2.Y * p2.Y;

				double[] rt = Solvers.QuadEq(qa, qb, qc);

				// 解無し?
				if (rt.Length == 0){
					return new ArcParameter();
				}
				
				// With two roots the larger center distance, and so the larger circle through p,
				// is used.
				ps = new CadPoint(
					rt.Length == 1 ? 
					rt[0] :
					Math.Max(rt[0], rt[1]),
					0.0);		// 円の中心を求める

				// フィレットの半径
				radius = ps.X * sine0;
			} else {
				// The center lies radius/sine0 from the intersection, e.g. radius 1 between
				// perpendicular lines gives a center distance of 1.414.
				ps = new CadPoint(radius / sine0, 0.0);		// 円の中心を求める
			}


			// MakeLLArc rotates the result back by absTh and trims line1 and line2, keeping their
			// ends at pp01 and pp02.
			return MakeLLArc(line1, line2, pp01, pp02, ps, radius, p0, pp, absTh);
		}

		//============================================================================
		//		CreateFillet	フィレットを作成しそのパラメータを返す
		//	<<< 引数 >>>
		//		line	: 線分
		//		arc		: 円弧
		//		hp		: 線分と円弧の残したいほう
		//		p		: フィレットの半径が0の時に使用する通過点
		//		radius	: フィレットの半径
		//	<<< 注意 >>>
		//		線分が水平もしくは垂直な場合、半径が0の時に開始角度の設定が期待通りにならない場合がある
		//		・半径が正負で処理を違えている
		//
		//============================================================================
		public static ArcParameter CreateFillet(LineParameter line, CadPoint hpLine, ArcParameter arc, CadPoint hpArc, CadPoint p, double radius)
		{
			// 引数破壊注意

			// 円弧の角度を 0～360°に正規化
			bool isCounterClock = arc.Normalize();

			// フィレット生成可能な円を求める
			List<CircleParameter> candidates = new List<CircleParameter>();

			// A radius above zero asks for circles of that radius tangent to the line and the
			// arc's circle; zero or a negative radius uses circles through p instead.
			if (radius > 0.0) {
				candidates.AddRange(CircleHelper.GetTangentialCircles(line.P0, line.P1, arc.P0, arc.Radius, radius));
			} else {
				candidates.AddRange(CircleHelper.GetTangentialCircles(line.P0, line.P1, arc.P0, arc.Radius, p));
			}

			// Only circles touching the arc's circle externally (center distance equal to the sum
			// of the radii) or internally (equal to their difference) are kept.
			candidates.RemoveAll(x => !CadMath.FloatEQ((arc.P0 - x.P0).Hypot(), arc.Radius + x.Radius) && !CadMath.FloatEQ((arc.P0 - x.P0).Hypot(), arc.Radius - x.Radius));

			// 該当する円が無い時
			if (candidates.Count == 0) {
				return new ArcParameter();
			}


			ArcParameter filletArc = new();	// フィレット作成用の円弧

			// 線分と円弧の残す部分の交点から見て残す交線
			CadPoint hpRemain = (hpArc + hpLine) / 2.0;


			// 円と交線で接する場所は交線と円弧の成す角を2等分した線上
			// 残す部分が複数ある時の為、一番近い線を採用

			// 線の端点が残す部分にあるかどうか
			CadPoint p01;
			// p01 is where the line meets the arc's circle closest to hpRemain, the midpoint of
			// the two kept points; it marks the side where trimming happens.
			var crossList = CrossPointHelper.GetLineCircleCrossPoint(line.P0, line.P1, arc.P0, arc.Radius);

			if (crossList.Count == 0) {
				// 円が近すぎて交点が無い時は線分に対して垂線を引いて交点とする
				p01 = CrossPointHelper.GetPerpPoint(line.P0, line.P1, arc.P0).P;
			} else {
				p01 = crossList.Aggregate((min, next) => ((next.P - hpRemain).Hypot() < (min.P - hpRemain).Hypot() ? next : min)).P;
			}
			// 残す部分と端点の関係
			// ( p - p0 ) ・ ( p1 - p0 ) < 0 で逆向き,  > 0 で 同じ向きなので
			// 端点が残す方向にある時 > 0
			bool isFront = !CadMath.FloatGT(CadPoint.Dot(p01 - hpLine, line.P0 - hpLine), 0.0); // <= 0 + 誤差

			// 残す部分が円弧の始点終点に位置するかどうか
			double startOfHpArc = CadMath.NormalizeAngle360(((hpArc - arc.P0).GetAngle360() - arc.StartAngle));
			// Both angles are measured counterclockwise from the arc's start and normalized to
			// 0–360, so a value beyond the sweep lies outside the arc.
			double startOfHitPoint = CadMath.NormalizeAngle360(((p01 - arc.P0).GetAngle360() - arc.StartAngle));

			// 終端側に残す場合 true
			bool isSweep;
			// When the crossing lies outside the arc's span, isSweep compares the two ways around
			// the circle between the crossing and the kept point; otherwise isSweep is true when
			// the kept point comes before the crossing.
			if (CadMath.FloatLT(CadMath.NormalizeAngle360(arc.SweepAngle), startOfHitPoint)) {
				// 線の交点と残したい場所がまたがっている場所があるとき
				isSweep = CadMath.FloatLT(startOfHitPoint - startOfHpArc, 360.0 - (startOfHitPoint - startOfHpArc));
			} else {
				// 交点と残したい場所の角度差が交点より小さいとき
				isSweep = CadMath.FloatLT(startOfHpArc, startOfHitPoint);
			}

			// 垂線と円が接する点
			// 最も近い点
			int index = 0;
			// Each candidate is scored by the arc-length gap between its arc contact and the kept
			// arc point, both measured from the same arc end, plus the distance from its line
			// contact to the kept line point; the lowest score wins, and the first one wins ties.
			double minDiff = double.MaxValue;
			for (int i = 0; i < candidates.Count; ++i) {
				// 垂線接点の円弧線分(切るとこだけ)と線分の交点を求める
				// 2次方程式を作ればいいだけだが、点の方向キーポイントを丁寧に絞れば、繰り返し計算の精度が悪い状態に答えをいれなくて済む
				var (hitOnArc, hitOnLine) = GetArcLineContactPoint(candidates[i].P0, arc, line);

				// フィレットの円中心から見て円弧切り取り位置の角度
				double distance0 = GetDistance(arc, hitOnArc, isSweep);
				// フィレットの円中心から見て残す円弧境界位置の角度
				double distance1 = GetDistance(arc, hpArc, isSweep);

				// フィレットの開始点の距離差(回転方向)
				// 残す線側が反転してるときは除外したいので加算する
				double distance2 = Math.Abs((hitOnLine - hpLine).Hypot());

				// 合計で比較
				double allDiff = Math.Abs(distance0 - distance1) + distance2;
				if (allDiff < minDiff) {
					minDiff = allDiff;
					index = i;
				}
			}

			filletArc.Radius = candidates[index].Radius;
			filletArc.P0 = candidates[index].P0;

			// フィレット円中心を作って2辺の接点を求めて
			// 線側は線の両端のいずれかが遷移するので適当、円弧側もすでに残す部分の接点が求まっているのでフィレットの円から求めたら確定して変わる部分だけわかるから

			// フィレット円と最寄の接点を改めて計算
			(CadPoint hitOnArc2, CadPoint hitOnLine2) = GetArcLineContactPoint(filletArc.P0, arc, line);


			//--------------------Arc---------------------
			CadPoint sp;	// 始点
			CadPoint ep;	// 終点
			// With isSweep the arc keeps its start point and is cut at the fillet contact;
			// otherwise it keeps its end point and its start moves to the contact.
			if (isSweep) {
				// startOnArc から hitOnArc2 が半径ゼロの本 arc
				// フィレットで消える startAngle ～ ( startAngle + sweepAngle ) のどこが残る?
				sp = arc.GetStartPoint();
				ep = hitOnArc2;
			} else {
				// hitOnArc2 から endOnArc が半径ゼロの本 arc 
				// startAngle ～ ( startAngle + sweepAngle ) のどこが残る?
				sp = hitOnArc2;
				ep = arc.GetEndPoint();
			}

			//--------------------Line---------------------
			// 線の接点側の端点を接点に置き換える
			if (isFront) {
				// isFront is true when P0 lies on the far side of hpLine from the crossing (dot
				// product at most zero within tolerance), so P0 stays and P1 moves to the tangent
				// point; otherwise P0 moves.
				line.P1 = hitOnLine2;
			} else {
				line.P0 = hitOnLine2;
			}

			//--------------------Fillet---------------------
			// フィレットの境界角度の大きい方から小さい方を引く
			// 角度は常に+し正規化しているので反時計回りが正で 0～360°ぐらい
			// 時計回りは-す 角度の求め方を修正する必要がある If(角度差>180) それか小さい方にして逆回転に直すか
			double fsa = (hitOnLine2 - filletArc.P0).GetAngle360();
			double fea = (hitOnArc2 - filletArc.P0).GetAngle360();
			double fillLen = CadMath.SubtractAngleDeg(fea, fsa);
			// The fillet runs between its line and arc tangent points; when the counterclockwise
			// span exceeds 180°, the shorter way is used by swapping start and end.
			if (180 < fillLen) {
				fillLen = 360 - fillLen;

				// 有効円弧と比較して反転してる時は見える部分が切れちゃうので注意
				// 有効アークが反転して無ければ、位置で反転を行えば正常
				double tmp = fea;
				fea = fsa;
				fsa = tmp;
			}

			// もし、フィレットが半径ゼロなら、指定した線の中では最小線をフィレット化しなければならないので
			// 指定位置が角度の範囲から外れていたら反転させる
			if (radius <= 0.0 && !CircleHelper.IsPointContainedInArcAngle(filletArc.P0, 1.0, 0.0, fsa, fillLen, p)) {
				// For a radius of zero or less, the fillet must cover p's direction as seen from
				// its center, so the complementary arc is used when it does not.
				fillLen = 360 - fillLen;
				double tmp = fea;
				fea = fsa;
				fsa = tmp;
			}

			filletArc.StartAngle = fsa;
			filletArc.SweepAngle = fillLen;

			//--------------------Arc---------------------
			// Arc角度
			double sda = (sp - arc.P0).GetAngle360();
			double eda = (ep - arc.P0).GetAngle360();
			double arcLen = CadMath.SubtractAngleDeg(eda, sda);
			// When arc.Normalize() returned true, the same span is described clockwise: it starts
			// at the former end angle and has a negative sweep of arcLen.
			if (isCounterClock) {
				// 元が時計回りの場合、+で作った角度を反転させる
				arcLen = -arcLen;
				// 始点終点を反転させる
				double tmp = eda;
				eda = sda;
				sda = tmp;
			}
			arc.StartAngle = sda;
			arc.SweepAngle = arcLen;

			return filletArc;
		}

		//---------------------------------------------------------------------
		//		arc に対する線の交点とfilletArcの中心に近い円弧上の点の座標を求める
		//		filletP0 : フィレットの半径ゼロの時の中心
		//---------------------------------------------------------------------
		private static (CadPoint OnArc, CadPoint OnLine) GetArcLineContactPoint(CadPoint filletP0, ArcParameter arc, LineParameter line)
		{
			// フィレット円生成位置から円弧への角度方向にある円弧上の点
			CadPoint onArc = (filletP0 - arc.P0).UnitPoint() * arc.Radius + arc.P0;
			// 垂線交点は、filletP0 から線へ下ろした垂線の足
			CadPoint onLine = CrossPointHelper.GetPerpPoint(line.P0, line.P1, filletP0).P;

			// The arc contact is the point on the arc's circle in the direction of filletP0 from
			// the arc center, which is the tangent point for both external and internal tangency;
			// the line contact is the foot of the perpendicular from filletP0.
			return (onArc, onLine);
		}


		//---------------------------------------------------------------------
		//		円弧から指定点への距離を求める
		//		回転方向の角度 * 円の半径で距離に変換
		//---------------------------------------------------------------------
		private static double GetDistance(ArcParameter arc, CadPoint p, bool isBaseStart)
		{
			// With isBaseStart the arc length runs counterclockwise from StartAngle to p;
			// otherwise it runs from p to the end angle. E.g. StartAngle 30°, p at 120°, radius 2
			// gives π/2 × 2 ≈ 3.14.
			double ap = (p - arc.P0).GetAngle360();

			double diff = isBaseStart ? CadMath.DegToRad(CadMath.NormalizeAngle360(ap - arc.StartAngle)) : CadMath.DegToRad(CadMath.NormalizeAngle360(arc.StartAngle + arc.SweepAngle - ap));
			return diff * arc.Radius;	// 弧長さ計算
		}

		//============================================================================
		//		CreateFillet	arc 同士のフィレットを作る
		//	<<< 引数 >>>
		//		arc1	: 円弧1
		//		arc2	: 円弧2
		//		p		: フィレットの半径が0の時に使用する通過点
		//		radius	: フィレットの半径
		//
		//============================================================================
		public static ArcParameter CreateFillet(ArcParameter arc1, CadPoint hpArc1, ArcParameter arc2, CadPoint hpArc2, CadPoint p, double radius)
		{

			List<CircleParameter> candidates = new List<CircleParameter>();

			// 処理の都合上 0～360 循環系にしておく
			ArcParameter[] arcs = { arc1, arc2 };
			foreach (ArcParameter arc in arcs) {
				// Normalize changes arc1 and arc2 themselves, because arcs holds the same objects.
				arc.Normalize();
			}

			// フィレット生成可能な円を求める
			if (radius > 0.0) {
				candidates.AddRange(CircleHelper.GetTangentialCircles(arcs[0].P0, arcs[0].Radius, arcs[1].P0, arcs[1].Radius, radius));
			} else {
				candidates.AddRange(CircleHelper.GetTangentialCircles(arcs[0].P0, arcs[0].Radius, arcs[1].P0, arcs[1].Radius, p));
			}


			CadPoint[] hpArc = { hpArc1, hpArc2 };

			// These record whether each kept point lies inside the other arc's circle; a candidate
			// center must match that inside or outside status for both circles, which picks the
			// side of the crossing where the fillet sits.
			bool hp1InArc2 = CircleHelper.IsPointContained(arcs[1].P0, arcs[1].Radius, hpArc[0]);
			bool hp2InArc1 = CircleHelper.IsPointContained(arcs[0].P0, arcs[0].Radius, hpArc[1]);

			candidates.RemoveAll(x =>
			{
				bool hcp0 = CircleHelper.IsPointContained(arcs[0].P0, arcs[0].Radius, x.P0);
				bool hcp1 = CircleHelper.IsPointContained(arcs[1].P0, arcs[1].Radius, x.P0);

				return hp2InArc1 != hcp0 || hp1InArc2 != hcp1;
			});

			// 該当する円が無い時
			if (candidates.Count == 0) {
				return new ArcParameter();
			}

			// 求めた円と円弧の接点を作る
			CadPoint[] fillet = new CadPoint[2];
			// For each arc, every candidate center is projected onto that arc's circle; the
			// projection angularly nearest the kept point becomes the tangent point, and
			// SetArcAngles moves one end of the arc onto it.
			for (int i = 0; i < 2; ++i) {
				// 作った円と円弧の交点のうちfillet円弧の残る部分に近い点
				List<CadPoint> cPoints = new List<CadPoint>();

				foreach (var c in candidates) {
					cPoints.Add((c.P0 - arcs[i].P0).UnitPoint() * arcs[i].Radius + arcs[i].P0);
				}

				int idx = GetNearPointIndexInCircle(cPoints, arcs[i].P0, hpArc[i]);
				fillet[i] = cPoints[idx];
				SetArcAngles(arcs[i], hpArc[i], fillet[i]);
			}

			bool found = false;
			ArcParameter filletArc = new ArcParameter();
			// The first candidate whose radius, within tolerance, is its distance to both tangent
			// points is chosen, since only a circle touching both arcs at those points satisfies this.
			foreach (var f in candidates) {
				double df0 = (f.P0 - fillet[0]).Hypot();
				double df1 = (f.P0 - fillet[1]).Hypot();
				found = CadMath.FloatEQ(df0, f.Radius) && CadMath.FloatEQ(df1, f.Radius);
				if (found) {
					filletArc.P0 = f.P0;
					filletArc.Radius = f.Radius;
					break;
				}
			}
			if (!found) {
				return new ArcParameter();
			}

			// tangents hold the fillet's tangent directions at the two contacts (each radius vector
			// turned by 90°), and contactAngles holds the polar angles of the contacts.
			CadPoint[] tangents = new CadPoint[2];
			double[] contactAngles = new double[2];
			for (int i = 0; i < 2; ++i) {
				tangents[i] = fillet[i] - filletArc.P0;
				contactAngles[i] = tangents[i].GetAngle360();
				tangents[i].Rotate90();
			}

			// 角度が決まらない値、最初に見つかった角度を渡して負の時と正の時で角度設定位置を変える
			double filletStart = contactAngles[0];
			double filletEnd = contactAngles[1];

			// Where a trimmed arc's start or end coincides with a contact, the sign of the dot
			// product between the fillet tangent there and the arc's tangent at that end decides
			// whether that contact angle becomes the fillet's start or its end.
			for (int i = 0; i < 2; ++i) {
				CadPoint startPoint = arcs[i].GetStartPoint();
				CadPoint dirStart = startPoint - arcs[i].P0;
				dirStart.Rotate90();
				CadPoint endPoint = arcs[i].GetEndPoint();
				CadPoint dirEnd = endPoint - arcs[i].P0;
				dirEnd.Rotate90();

				for (int j = 0; j < 2; ++j) {
					if (CadPoint.PointEQ(fillet[j], startPoint)) {
						if (CadPoint.Dot(tangents[j], dirStart) < 0.0) {
							filletStart = contactAngles[j];
						} else {
							filletEnd = contactAngles[j];
						}
					}
					if (CadPoint.PointEQ(fillet[j], endPoint)) {
						if (CadPoint.Dot(tangents[j], dirEnd) < 0.0) {
							filletEnd = contactAngles[j];
						} else {
							filletStart = contactAngles[j];
						}
					}
				}
			}

			filletArc.StartAngle = filletStart;
			// Adding 360 before normalizing keeps the sweep in 0–360 when the end angle is below
			// the start.
			filletArc.SweepAngle = CadMath.NormalizeAngle360(filletEnd - filletStart + 360.0);

			// 半径0が指定されていたら、カーソルの近い方の円を残して
			// それ以外を切る
			// 角度を指定位置が範囲内に無ければ反転
			if (radius == 0.0) {
				// This runs only for an exact zero radius; if p's direction from the center lies
				// outside the fillet, the complementary arc is used, starting at the old end with
				// sweep 360 minus the old sweep.
				double ap = (p - filletArc.P0).GetAngle360();

				if (!CadMath.IsAngleContainedInArc(filletArc.StartAngle, filletArc.SweepAngle, ap)) {
					filletArc.StartAngle = CadMath.NormalizeAngle360(filletArc.StartAngle + filletArc.SweepAngle);
					filletArc.SweepAngle = 360.0 - filletArc.SweepAngle;
				}
				filletArc.Normalize();
			}

			return filletArc;
		}

		//---------------------------------------------------------------------
		//		円弧の開始角度を与えられた交点と接点の片方を通るように更新
		//---------------------------------------------------------------------
		private static void SetArcAngles(ArcParameter arc, CadPoint hitPoint, CadPoint tangentPoint)
		{
			// Dividing by cp measures each direction counterclockwise from the kept point p, in
			// the range 0–360: ss to the start, se to the end, and ap to the tangent point.
			// Because p lies on the arc, going counterclockwise from p reaches the end at se
			// before the start at ss.
			CadPoint p = hitPoint - arc.P0;
			CadPoint a = tangentPoint - arc.P0;
			CadPoint s = CadPoint.Pole(CadMath.DegToRad(arc.StartAngle));
			CadPoint e = CadPoint.Pole(CadMath.DegToRad(arc.StartAngle + arc.SweepAngle));
			Complex cs = s.ToComplex();
			Complex ce = e.ToComplex();
			Complex cp = p.ToComplex();

			// 複素数同士で割り算した角度はe^(ix)のx部分の角度が小さくなるか大きくなるか調べる手掛かり
			double ap = CadMath.NormalizeAngle360(CadMath.RadToDeg((a.ToComplex() / cp).Arg()));
			double ss = CadMath.NormalizeAngle360(CadMath.RadToDeg((cs / cp).Arg()));
			double se = CadMath.NormalizeAngle360(CadMath.RadToDeg((ce / cp).Arg()));
			// A tangent between p and the end replaces the end, and one between the start and p
			// replaces the start. One outside the arc replaces whichever end is angularly closer
			// to the tangent point. E.g. start 0°, sweep 90°, p at 45°: se = 45 and ss = 315; a
			// tangent at 60° gives ap 15 and moves the end, while one at 10° gives ap 325 and
			// moves the start.
			if (CadMath.FloatLE(ap, se)) {
				e = a;
			} else if (CadMath.FloatGE(ap, ss)) {
				s = a;
			} else if (Math.Abs((cs / a.ToComplex()).Arg()) < Math.Abs((ce / a.ToComplex()).Arg())) {
				s = a;
			} else {
				e = a;
			}
			double angleStart = CadMath.NormalizeAngle360(CadMath.RadToDeg(s.GetAngle()));
			double angleEnd = CadMath.NormalizeAngle360(CadMath.RadToDeg(e.GetAngle()));

			arc.StartAngle = angleStart;
			arc.SweepAngle = CadMath.NormalizeAngle360(angleEnd - angleStart + 360);
		}

		//---------------------------------------------------------------------
		//		円上の点で、指定した円中心からみて指定点posに最も近い点のインデックスを求める
		//---------------------------------------------------------------------
		private static int GetNearPointIndexInCircle(IReadOnlyList<CadPoint> pa, CadPoint center, CadPoint target)
		{
			// Returns -1 for an empty list. Each separation is taken both ways round (ap and 360 −
			// ap), so the smallest gap in either direction wins, and ties keep the earlier index.
			int nearIndex = -1;
			Complex cp = (target - center).ToComplex();
			double min = double.MaxValue;
			int pc = pa.Count;
			for (int i = 0; i < pc; i++) {
				double ap = CadMath.NormalizeAngle360(CadMath.RadToDeg(((pa[i] - center).ToComplex() / cp).Arg()));
				if (ap < min) {
					min = ap;
					nearIndex = i;
				}
				if (360.0 - ap < min) {
					min = 360.0 - ap;
					nearIndex = i;
				}
			}
			return nearIndex;
		}



		//============================================================================
		//		MakeLLArc	線 と 線 をフィレットアークを作り
		//					その情報を返す
		//============================================================================
		private static ArcParameter MakeLLArc(LineParameter line1, LineParameter line2, CadPoint p1, CadPoint p2, CadPoint center, double radius, CadPoint p0, CadPoint pp, double angle)
		{
			// Works in CreateFillet's rotated frame: intersection at the origin, bisector on +X,
			// center at (d, 0). The tangent point on a line at half angle θ is center + (-r·sinθ,
			// ±r·cosθ); with r = d·sinθ this equals (d·cos²θ, d·sinθ·cosθ), the foot of the
			// perpendicular from the center.
			double sine0 = Math.Abs(pp.Y / pp.Hypot());
			double cos0 = Math.Abs(pp.X / pp.Hypot());

			var upperTangent = new CadPoint(
				-radius * sine0,
				radius * cos0) + center;

			var pfla = new CadPoint(
				-radius * sine0,
				Math.Sign(pp.Y) * radius * cos0) + center;

			var pflb = new CadPoint(
				-radius * sine0,
				-Math.Sign(pp.Y) * radius * cos0) + center;

			// まず、回りを回す 
			center.Rotate(angle);

			//	構造体に値を代入
			var resultArcParam = new ArcParameter {
				P0 = center + p0,
				Radius = radius
			};

			upperTangent.Rotate(angle);
			resultArcParam.StartAngle = (upperTangent - center).GetAngle360();
			// The fillet runs counterclockwise from the upper tangent point through 180°
			// minus the full angle between the lines, e.g. 90° for perpendicular lines.
			resultArcParam.SweepAngle = CadMath.RadToDeg(Math.PI - 2.0 * Math.Asin(sine0));


			// 残りの線を修正
			LineHelper.SetPointKeepPhase(line1, p1, pfla.RotatePoint(angle) + p0);
			LineHelper.SetPointKeepPhase(line2, p2, pflb.RotatePoint(angle) + p0);


			return resultArcParam;
		}




		//============================================================================
		//		行列式のベクトルを求める？
		//============================================================================
		internal static (CadPoint p0, CadPoint pp01, CadPoint pp11, CadPoint pp02, CadPoint pp12) MakeVector(LineParameter line1, LineParameter line2, CadPoint p)
		{
			// Returns the intersection (null when the lines are parallel) and, for each line, the
			// endpoint to keep and the unit direction from the intersection into the sector
			// holding p. cpa and cpc are the endpoints nearer the intersection; cpb and cpd are
			// the farther ones.
			var result = CrossPointHelper.GetCrossPoint(line1.P0, line1.P1, line2.P0, line2.P1);
			if (result.Flag == CrossPointHelper.CrossPointFlag.None) {
				return (null, new CadPoint(), new CadPoint(), new CadPoint(), new CadPoint());
			}

			CadPoint cpa;
			CadPoint cpb;
			if ((line1.P0 - result.P).Hypot() > (line1.P1 - result.P).Hypot()) {
				cpa = line1.P1;
				cpb = line1.P0;
			} else {
				cpa = line1.P0;
				cpb = line1.P1;
			}

			CadPoint cpc;
			CadPoint cpd;
			if ((line2.P0 - result.P).Hypot() > (line2.P1 - result.P).Hypot()) {
				cpc = line2.P1;
				cpd = line2.P0;
			} else {
				cpc = line2.P0;
				cpd = line2.P1;
			}

			// P は cpa, cpc にある前提
			// cpa と cpb は同じ向きの必要がある
			// yが負なら明らかに逆なので入れ替える
			CadPoint cpep = p - result.P;
			CadPoint cpvb = (cpb - result.P).UnitPoint();
			CadPoint cpvd = (cpd - result.P).UnitPoint();

			// cp1 ≥ 0 when p is counterclockwise of the direction to cpb, and cp2 ≥ 0 when the
			// direction to cpd is counterclockwise of p. Each sign pair fixes which of the ± line
			// directions bound p, and the dot product with their sum rejects the opposite sector.
			// The kept endpoint is the far one when the direction points toward it, and the near
			// one otherwise.
			double cp1 = CadPoint.Cross(cpvb, cpep);
			double cp2 = CadPoint.Cross(cpep, cpvd);
			if (cp1 >= 0.0 && cp2 >= 0.0) {
				// 正
				if (CadPoint.Dot(cpvb + cpvd, cpep) < 0.0) {
					return (result.P, cpa, -cpvb, cpc, -cpvd);
				} else {
					return (result.P, cpb, cpvb, cpd, cpvd);
				}
			} else if (cp1 < 0.0 && cp2 >= 0.0) {
				// 負 正
				if (CadPoint.Dot(-cpvb + cpvd, cpep) < 0.0) {
					return (result.P, cpb, cpvb, cpc, -cpvd);
				} else {
					return (result.P, cpa, -cpvb, cpd, cpvd);
				}
			} else if (cp1 >= 0.0 && cp2 < 0.0) {
				// 正 負
				if (CadPoint.Dot(cpvb - cpvd, cpep) < 0.0) {
					return (result.P, cpa, -cpvb, cpd, cpvd);
				} else {
					return (result.P, cpb, cpvb, cpc, -cpvd);
				}
			} else {
				// 負
				if (CadPoint.Dot(cpvb + cpvd, cpep) < 0.0) {
					return (result.P, cpa, -cpvb, cpc, -cpvd);
				} else {
					return (result.P, cpb, cpvb, cpd, cpvd);
				}
			}
		}


	}
}
