/*
 * Provides cubic Bézier geometry on CadPoint control polygons: splitting, a straightness test,
 * bounding extents, nearest-point search and cutting a curve at its inflections. Multi-segment
 * curves are flat lists in which segment k uses points 3k to 3k+3, so neighbouring segments share
 * an endpoint. Curve points come from Beziers.GetBezier3Point. The nearest-point helpers all run
 * through GetNearBezier3Sub, and both extent overloads seed a rectangle with the endpoints and let
 * SpreadBezier3Extent widen it.
 */
using System;
using System.Collections.Generic;
using static System.Math;

namespace CadMath2D.Curves
{
    public static class BezierHelper
    {
        /// <summary>
        /// Sample spacing at which the nearest-point search stops refining.
        /// </summary>
        private static double NearPointSearchEpsilon = CadMath.COMPARE_EPSILON / 1000;

        /// <summary>
        /// Index is the start index of the winning segment in the flat point list, T is the
        /// parameter in [0,1] local to that segment, and P is the curve point at T.
        /// </summary>
        public class Bezier3SegmentPoint
        {
            public int Index;
            public double T;
            public CadPoint P;

            public Bezier3SegmentPoint(int index, double t, CadPoint p)
            {
                this.Index = index;
                this.T = t;
                this.P = p;
            }
        }

        /// <summary>
        /// De Casteljau subdivision: points 0-3 of the result form the part over [0,t] and points
        /// 3-6 the part over [t,1], sharing the split point. For t = 0.5, q0 is the midpoint of p0
        /// and p1, and r0 is the midpoint of q0 and q2.
        /// </summary>
        public static CadPoint[] SplitBezier3(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double t)
        {
            var p = Beziers.GetBezier3Point(p0, p1, p2, p3, t);

            var q0 = p0 * (1 - t) + p1 * t;
            var q1 = p2 * (1 - t) + p3 * t;
            var q2 = p1 * (1 - t) + p2 * t;

            var r0 = q0 * (1 - t) + q2 * t;
            var r1 = q2 * (1 - t) + q1 * t;

            return new CadPoint[] { p0.Copy(), q0, r0, p, r1, q1, p3.Copy() };
        }

        /// <summary>
        /// True when both inner control points lie on the line through p0 and p3, because their
        /// offsets have zero cross product with the chord. If p0 equals p3 the chord is zero, so
        /// the result is true for any p1 and p2.
        /// </summary>
        public static bool IsBezierStraightLine(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3)
        {
            var q = p3 - p0;
            return CadMath.FloatEQ(CadPoint.Cross(p1 - p0, q), 0) && CadMath.FloatEQ(CadPoint.Cross(p2 - p3, q), 0);
        }

        /// <summary>
        /// 3次ベジェ曲線の範囲を求めます。
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <returns></returns>
        public static CadRect GetBezier3Extent(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3)
        {
            // The curve passes through both endpoints, so they seed the rectangle and only
            // interior extremes need adding.
            var rect = new CadRect(p0, p3);
            SpreadBezier3Extent(rect, p0, p1, p2, p3);
            return rect;
        }

        /// <summary>
        /// 3次ベジェ曲線群の範囲を求めます。
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static CadRect GetBezier3Extent(IReadOnlyList<CadPoint> points)
        {
            // Exactly four points, one segment, is accepted.
            if (points.Count < 4)
            {
                throw new ArgumentException("GetBezier3Extent() points size must be greater than 4.");
            }

            var c = points.Count;
            // The last point seeds the rectangle. Points after the last complete group of four are
            // not used as segments.
            var rect = new CadRect(points[0], points[points.Count - 1]);
            for (var i = 0; i < c - 3; i += 3)
            {
                SpreadBezier3Extent(rect, points[i], points[i + 1], points[i + 2], points[i + 3]);
                rect.Spread(points[i]);
            }
            return rect;
        }

        public static double GetNearBezier3ParametricValue(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, CadPoint p)
        {
            // The point and the distance are dropped; only the segment parameter is returned.
            var (_, t, d) = GetNearBezier3Sub(p0, p1, p2, p3, p);
            return t;
        }

        public static Tuple<CadPoint, double> GetNearPointOnBezier(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, CadPoint p)
        {
            var (np, t, d) = GetNearBezier3Sub(p0, p1, p2, p3, p);
            return new Tuple<CadPoint, double>(np, d);
        }

        /// <summary>
        /// 指定された点に、最も近いベジェ曲線の制御店のインデックスを求めます。<br/>
        /// <paramref name="containControlPoint"/>がTrueの場合は、<br/>
        /// 制御点を考慮して結果を返します。<br/>
        /// Falseの場合は、制御点間のいずれかの曲線の点を対象に最も近い点を返します。
        /// </summary>
        /// <param name="points">ベジェ曲線の制御店</param>
        /// <param name="p"></param>
        /// <param name="containControlPoint">origin0で受け取った制御点も調べるか?</param>
        /// <returns></returns>
        public static int GetNearBezier3Index(IReadOnlyList<CadPoint> points, CadPoint p, bool containControlPoint)
        {
            // An empty list returns -1. Ties keep the lower index because the comparison is
            // strict.
            var c = points.Count;
            var minDist = double.MaxValue;
            var result = -1;

            if (containControlPoint)
            {
                for (var i = 0; i < c; i++)
                {
                    var h = (points[i] - p).Hypot();
                    if (h < minDist)
                    {
                        minDist = h;
                        result = i;
                    }
                }
                return result;
            }

            // Only indices 0, 3, 6 and so on are checked. These are the points the curve passes
            // through.
            for (var i = 0; i < c; i += 3)
            {
                var h = (points[i] - p).Hypot();
                if (h < minDist)
                {
                    minDist = h;
                    result = i;
                }
            }
            return result;
        }

        /// <summary>
        /// 指定された点に、最も近いベジェ曲線上の点を求めます。<br/>
        /// Bezier3SegmentPointで返却した値を使用する場合は、<br/>
        /// PointsArrayに変換してから使用する必要があります。
        /// </summary>
        /// <param name="points"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static Bezier3SegmentPoint GetNearBezier3PointOnSegment(IReadOnlyList<CadPoint> points, CadPoint p)
        {
            var minDist = double.MaxValue;
            var minI = 0;
            double minT = 0;
            CadPoint minP = null;
            var c = points.Count;
            // Each segment is searched on its own and the closest one wins. With fewer than 4
            // points the loop never runs, so null is returned.
            for (var i = 0; i < c - 3; i += 3)
            {
                var t = GetNearBezier3ParametricValue(points[i], points[i + 1], points[i + 2], points[i + 3], p);
                var bp = Beziers.GetBezier3Point(points[i], points[i + 1], points[i + 2], points[i + 3], t);
                var d = (p - bp).Hypot();
                if (d < minDist)
                {
                    minDist = d;
                    minI = i;
                    minT = t;
                    minP = bp;
                }
            }

            if (minP == null)
            {
                return null;
            }
            return new Bezier3SegmentPoint(minI, minT, minP);
        }

        /// <summary>
        /// 凸ベジェ曲線に変換します。
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <returns></returns>
        public static List<CadPoint> GetConvexBezier3Curves(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3)
        {
            // The roots of a·t² + b·t + c are the parameters where the cross product of the first
            // and second derivatives vanishes, which are the inflection points. c is the cross
            // product of d2 and d1, the value at t = 0.
            var d1 = p1 - p0;
            var d2 = p2 - p1;
            var d3 = p3 - p2;

            var a = (d2.X - d3.X) * (d1.Y - d2.Y) - (d2.Y - d3.Y) * (d1.X - d2.X);
            var b = -2 * (d2.X * d1.Y - d1.X * d2.Y) - (d1.X * d3.Y - d3.X * d1.Y);
            var c = d2.X * d1.Y - d2.Y * d1.X;

            var t = Solvers.QuadEq(a, b, c);
            Array.Sort(t);

            var result = new List<CadPoint>();
            result.Add(p0.Copy());

            // After a split, the remaining piece covers [offset,1] of the original curve, so each
            // later root is remapped. For example, roots 0.25 and 0.5 split first at 0.25 and then
            // at (0.5 − 0.25) / 0.75 = 1/3.
            double offset = 0;
            foreach (var x in t)
            {
                var t2 = (x - offset) / (1 - offset);
                if (CadMath.FloatGT(t2, 0) && CadMath.FloatLT(t2, 1))
                {
                    var divs = BezierHelper.SplitBezier3(p0, p1, p2, p3, t2);
                    result.Add(divs[1]);
                    result.Add(divs[2]);
                    result.Add(divs[3]);

                    p0 = divs[3];
                    p1 = divs[4];
                    p2 = divs[5];
                    p3 = divs[6];
                    offset = t2;
                }
            }

            // Appends the final piece. The list has 4, 7 or 10 points for zero, one or two splits.
            result.Add(p1.Copy());
            result.Add(p2.Copy());
            result.Add(p3.Copy());

            return result;
        }

        private static (CadPoint, double, double) GetNearBezier3Sub(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, CadPoint p)
        {
            // Repeatedly samples five evenly spaced parameters in [startT, endT] and narrows the
            // range around the nearest sample. The first pass tests t = 0, 0.25, 0.5, 0.75 and 1,
            // and the result is the minimum inside the region that pass selects.
            double startT = 0;
            double endT = 1;
            double t;

            while (true)
            {
                double minDist = double.MaxValue;
                int minI = 0;
                var minP = p0;

                var step = (endT - startT) / 4;
                t = startT;
                for (var i = 0; i < 5; i++)
                {
                    var bp = Beziers.GetBezier3Point(p0, p1, p2, p3, t);
                    var dist = (bp - p).Hypot();
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minI = i;
                        minP = bp;
                    }
                    t += step;
                }

                // Rebuilds t from the index instead of reusing the accumulated t, which is one
                // step past the last sample.
                t = startT + minI * step;
                if (step < NearPointSearchEpsilon)
                {
                    return (minP, t, minDist);
                }

                // An end sample keeps one step, a quarter of the width. An interior sample keeps
                // its two neighbours' span, half the width. For example, minI = 2 on [0,1] gives
                // [0.25,0.75]. The step therefore at least halves each pass, so the loop ends.
                if (minI == 0)
                {
                    endT = startT + step;
                }
                else if (minI == 4)
                {
                    startT = endT - step;
                }
                else
                {
                    endT = startT + (minI + 1) * step;
                    startT = startT + (minI - 1) * step;
                }
            }
        }

        private static void SpreadBezier3Extent(CadRect r, CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3)
        {
            // Shifts the control points so p0 sits at the origin. Extremes are computed relative
            // to p0 and shifted back with Offset.
            var a = p1 - p0;
            var b = p2 - p0;
            var c = p3 - p0;

            // These are the derivative coefficients of the shifted cubic: 3(1−t)²a + 6(1−t)t(b−a)
            // + 3t²(c−b) expands to (9a − 9b + 3c)t² + (−12a + 6b)t + 3a. Their roots are the x
            // and y turning points.
            var tx = Solvers.QuadEq(9 * a.X - 9 * b.X + 3 * c.X, -12 * a.X + 6 * b.X, 3 * a.X);
            var ty = Solvers.QuadEq(9 * a.Y - 9 * b.Y + 3 * c.Y, -12 * a.Y + 6 * b.Y, 3 * a.Y);

            var p = new CadPoint();
            foreach (var v in tx)
            {
                // Roots outside [0,1] lie off the segment and are ignored.
                if (CadMath.FloatGE(v, 0) && CadMath.FloatLE(v, 1))
                {
                    var x = Beziers.GetBezier3Point(p, a, b, c, v);
                    x.Offset(p0);
                    r.Spread(x);
                }
            }

            foreach (var v in ty)
            {
                if (CadMath.FloatGE(v, 0) && CadMath.FloatLE(v, 1))
                {
                    var x = Beziers.GetBezier3Point(p, a, b, c, v);
                    x.Offset(p0);
                    r.Spread(x);
                }
            }
        }
    }
}
