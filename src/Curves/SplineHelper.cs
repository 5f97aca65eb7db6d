/*
 * Answers queries on cardinal splines given by control points: the nearest curve point to a given
 * point, and the axis-aligned bounding box. Both walk the spline one segment at a time through
 * Splines.EnumSplinePoints, which passes four neighboring points and a segment index, and evaluate
 * positions with Splines.GetCardinalSplinePoint.
 */
namespace CadMath2D.Curves;

public static class SplineHelper
{
    /// <summary>
    /// Stopping width of the parameter search: a sample step narrower than this ends it.
    /// </summary>
    private static double NearPointSearchEpsilon = CadMath.COMPARE_EPSILON / 1000.0;

    public class SplineSegmentPoint
    {
        public int Index;
        public double T;
        public CadPoint P;
        public SplineSegmentPoint(int index, double t, CadPoint p)
        {
            Index = index;
            T = t;
            P = p;
        }
    }

    /// <summary>
    /// Finds the nearest point on each segment and keeps the overall closest, returning its segment
    /// index, parameter and point. Ties go to the later segment because of the &lt;= test. Returns
    /// null for fewer than two points.
    /// </summary>
    public static SplineSegmentPoint? GetNearCardinalSplinePointOnSegment(
        IReadOnlyList<CadPoint> points, bool isClosed, double tension, CadPoint p)
    {
        if (points.Count < 2)
            return null;

        CadPoint? ret = null;
        double rMin = double.MaxValue;
        int iMin = -1;
        double tMin = 0;
        Splines.EnumSplinePoints(points, isClosed,
            (CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, int i) =>
            {
                var t = GetNearCardinalSplineParametricValue(p0, p1, p2, p3, p, tension);
                var pc = Splines.GetCardinalSplinePoint(p0, p1, p2, p3, t, tension);
                var r = (pc - p).Hypot();
                if (r <= rMin)
                {
                    rMin = r;
                    iMin = i;
                    tMin = t;
                    ret = pc;
                }
                return true;
            });
        if (ret is null)
            return null;
        return new SplineSegmentPoint(iMin, tMin, ret);
    }

    /// <summary>
    /// Narrowing search on one segment. It takes five evenly spaced samples over [tMin, tMax], then
    /// shrinks the range to the neighbors of the nearest sample. Example: the first pass samples 0,
    /// 0.25, 0.5, 0.75 and 1, and a best sample at 0.5 gives [0.25, 0.75]. A best sample at an end
    /// keeps only the adjacent quarter. The search converges toward one local minimum.
    /// </summary>
    public static double GetNearCardinalSplineParametricValue(
        CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, CadPoint p, double tension)
    {
        double tMin = 0;
        double tMax = 1;
        while (true)
        {
            double t;
            double rMin = double.MaxValue;
            int idx = 0;
            double inc = (tMax - tMin) / 4.0;
            t = tMin;
            for (int i = 0; i < 5; i++)
            {
                var pc = Splines.GetCardinalSplinePoint(p0, p1, p2, p3, t, tension);
                var r = (pc - p).Hypot();
                if (r < rMin)
                {
                    rMin = r;
                    idx = i;
                }
                t += inc;
            }
            t = tMin + idx * inc;
            if (inc < NearPointSearchEpsilon)
            {
                return t;
            }
            else if (idx == 0)
            {
                tMax = tMin + inc;
                continue;
            }
            else if (idx == 4)
            {
                tMin = tMax - inc;
                continue;
            }
            else
            {
                tMax = tMin + (idx + 1) * inc;
                tMin = tMin + (idx - 1) * inc;
            }
        }
    }
    /// <summary>
    /// Computes the bounding box of the spline. Each segment runs from p1 to p2 as a Hermite curve
    /// with tangents tension·(p2 − p0) and tension·(p3 − p1). The quadratics solved are its X and Y
    /// derivatives, so roots in [0, 1] are the axis extrema that can reach past the points. Throws
    /// ArgumentException when points is empty.
    /// </summary>
    public static CadRect GetCardinalSplineExtent(IReadOnlyList<CadPoint> points, bool isClosed, double tension)
    {
        if (points.Count == 0)
            throw new ArgumentException("GetCardinalSplineExtent() points size must be greater than 0.");
        var rect = new CadRect(points[0], points[points.Count - 1]);
        Splines.EnumSplinePoints(points, isClosed,
            (CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, int i) =>
            {
                rect.Spread(p0);
                var p20 = (p2 - p0) * tension;
                var p31 = (p3 - p1) * tension;
                var ret1 = Solvers.QuadEq(6 * p1.X + 3 * p20.X - 6 * p2.X + 3 * p31.X,
                    -6 * p1.X - 4 * p20.X + 6 * p2.X - 2 * p31.X, p20.X);
                var ret2 = Solvers.QuadEq(6 * p1.Y + 3 * p20.Y - 6 * p2.Y + 3 * p31.Y,
                    -6 * p1.Y - 4 * p20.Y + 6 * p2.Y - 2 * p31.Y, p20.Y);
                foreach (var t in ret1)
                {
                    if (CadMath.FloatGE(t, 0) && CadMath.FloatLE(t, 1))
                        rect.Spread(Splines.GetCardinalSplinePoint(p0, p1, p2, p3, t, tension));
                }
                foreach (var t in ret2)
                {
                    if (CadMath.FloatGE(t, 0) && CadMath.FloatLE(t, 1))
                        rect.Spread(Splines.GetCardinalSplinePoint(p0, p1, p2, p3, t, tension));
                }
                return true;
            });
        return rect;
    }

}
