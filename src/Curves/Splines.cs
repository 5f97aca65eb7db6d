/*
 * Evaluates cardinal splines one segment at a time. EnumSplinePoints hands each segment's four
 * neighbouring control points to a callback, which can pass them to GetCardinalSplinePoint. That
 * method runs the same scalar cubic on X and on Y.
 */
using System;
using System.Collections.Generic;

namespace CadMath2D.Curves
{
    public static class Splines
    {
        /// <summary>
        /// cardinal spline の各セグメントを走査して、funcを呼び出します。
        /// </summary>
        /// <param name="points"></param>
        /// <param name="isClosed"></param>
        /// <param name="func">返却値がFalseの場合に走査を打ち切ります。引数は4つの制御点とセグメントのインデックスです。</param>
        /// <returns></returns>
        public static bool EnumSplinePoints(this IReadOnlyList<CadPoint> points, bool isClosed, Func<CadPoint, CadPoint, CadPoint, CadPoint, int, bool> func)
        {
            var c = points.Count;
            // c points give c - 1 open segments or c closed ones; the last closed segment runs
            // from the final point back to the first.
            var n = isClosed ? c : c - 1;
            for (var i = 0; i < n; i++)
            {
                // An open end repeats the end point as its own neighbour. With 4 open points,
                // segment 0 gets indices 0, 0, 1, 2 and segment 2 gets 1, 2, 3, 3.
                var pre = i == 0 ? (isClosed ? c - 1 : 0) : i - 1;
                var post = (i + 1) % c;
                var post2 = isClosed ? (i + 2) % c : Math.Min(i + 2, c - 1);
                if (!func(points[pre], points[i], points[post], points[post2], i))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// x1 (t=0) から x2 (t=1) までの cardinal spline の値を返します。
        /// </summary>
        public static double GetCardinalSpline(double x0, double x1, double x2, double x3, double t, double tension)
        {
            var a = tension * (x2 - x0);
            var b = tension * (x3 - x1);
            var c = x1 - x2;
            // Hermite cubic with end slopes a and b, so t = 0 gives x1 and t = 1 gives x2. For 0,
            // 0, 1, 1 with tension 0.5 and t = 0.5, a = b = 0.5, c = -1 and the value is 0.5.
            return ((2 * c + a + b) * t + (-3 * c - 2 * a - b)) * t * t + a * t + x1;
        }

        /// <summary>
        /// p1 (t=0) から p2 (t=1) までの cardinal spline の点を返します。
        /// </summary>
        public static CadPoint GetCardinalSplinePoint(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double t, double tension)
        {
            return new CadPoint(
                GetCardinalSpline(p0.X, p1.X, p2.X, p3.X, t, tension),
                GetCardinalSpline(p0.Y, p1.Y, p2.Y, p3.Y, t, tension));
        }
    }
}
