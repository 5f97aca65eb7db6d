/*
 * Evaluates Bézier curves: a segment walker over flat cubic control lists, polyline samplers for
 * quadratic and cubic curves, and the Bernstein-form point and value evaluators used by
 * BezierHelper.
 */
using System;
using System.Collections.Generic;
using static System.Math;

namespace CadMath2D.Curves
{
    public static class Beziers
    {
        /// <summary>
        /// cubic bezier curves の各セグメントを走査して、funcを呼び出します。
        /// </summary>
        /// <param name="points"></param>
        /// <param name="func">返却値がFalseの場合に走査を打ち切ります。pI はインデックスです。</param>
        /// <returns></returns>
        public static bool EnumBezier3Points(IReadOnlyList<CadPoint> points, Func<CadPoint, CadPoint, CadPoint, CadPoint, int, bool> func)
        {
            // Segment i uses points i to i+3, and the callback receives i. Fewer than 4 points
            // means there are no segments, so the result is true without a call.
            var c = points.Count;
            if (c < 4)
            {
                return true;
            }

            for (var i = 0; i < c - 3; i += 3)
            {
                if (!func(points[i], points[i + 1], points[i + 2], points[i + 3], i))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ベジェ曲線を作成して返します。
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="div">分割数</param>
        /// <param name="includeLastPoint">p2をリストに含めるか?</param>
        /// <returns></returns>
        public static List<CadPoint> CreateBezier2(CadPoint p0, CadPoint p1, CadPoint p2, int div, bool includeLastPoint)
        {
            var result = new List<CadPoint>();
            // Samples t = 0 to (div−1)/div. For div = 4, that is 0, 0.25, 0.5 and 0.75. The
            // endpoint is added only on request, so chained segments don't repeat shared points.
            // With div at 0 or below, the loop never runs.
            var step = 1 / (double)div;

            for (var i = 0; i < div; i++)
            {
                var t = i * step;
                var tp = 1 - t;
                var x = tp * tp * p0.X + 2 * tp * t * p1.X + t * t * p2.X;
                var y = tp * tp * p0.Y + 2 * tp * t * p1.Y + t * t * p2.Y;
                result.Add(new CadPoint(x, y));
            }

            if (includeLastPoint)
            {
                result.Add(p2.Copy());
            }

            return result;
        }

        public static List<CadPoint> CreateBezier3(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, int div, bool includeLastPoint)
        {
            var result = new List<CadPoint>();
            var step = 1 / (double)div;

            for (var i = 0; i < div; i++)
            {
                // Same sampling as CreateBezier2, but with the cubic evaluator.
                result.Add(GetBezier3Point(p0, p1, p2, p3, i * step));
            }

            if (includeLastPoint)
            {
                result.Add(p3.Copy());
            }

            return result;
        }

        public static CadPoint GetBezier3Point(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double t)
        {
            return new CadPoint(
                GetBezier3Value(p0.X, p1.X, p2.X, p3.X, t),
                GetBezier3Value(p0.Y, p1.Y, p2.Y, p3.Y, t)
            );
        }

        public static double GetBezier3Value(double x0, double x1, double x2, double x3, double t)
        {
            var b = 1 - t;
            // Bernstein form of the cubic. At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8. At t
            // = 0 and t = 1 it returns x0 and x3.
            return b * b * b * x0 + 3 * b * b * t * x1 + 3 * b * t * t * x2 + t * t * t * x3;
        }
    }
}
