using CadMath2D.Curves;
using CadMath2D.Path;
using CadMath2D.Parameters;
using System.Linq;
using System;
using System.Collections.Generic;

namespace CadMath2D;

/// <summary>
/// Provides helper methods for calculating cross points between different geometric shapes in 2D space.
/// </summary>
public static class CrossPointHelper
{
    /// <summary>
    /// Flags for cross point location.
    /// </summary>
    [Flags]
    public enum CrossPointFlag
    {
        None = 0,
        OnLine1 = 0x01,                 //  true if the point is an intersection for L1
        OnLine2 = 0x02,                 //  true if the point is an intersection for L2
        OnLine1And2 = OnLine1 | OnLine2,//  true if the point is an intersection for both lines
        NotOnLine = 0x04,               //  not guaranteed to be an intersection
    }

    /// <summary>
    /// Represents a cross point with its location and flags.
    /// </summary>
    public class CrossPoint
    {
        public CadPoint P;
        public CrossPointFlag Flag;

        public CrossPoint(CadPoint p, CrossPointFlag flag)
        {
            P = p;
            Flag = flag;
        }

        public override string ToString() => $"{Flag}: {P}";
    }

    /// <summary>
    /// Represents a perpendicular intersection point with its location and flags
    /// for whether the point is on the line between p0 and p1.
    /// </summary>
    public class PerpPoint
    {
        public CadPoint P;
        public bool IsOnLine;

        public PerpPoint(CadPoint p, bool isOnLine)
        {
            P = p;
            IsOnLine = isOnLine;
        }
    }

    /// <summary>
    /// Represents a cross point between two parametric codes
    /// R1 = P0 + T1 * (P1 - P0)
    /// R2 = Q0 + T2 * (Q1 - Q0)
    /// </summary>
    public class CrossParameter
    {
        public CadPoint P;
        public double T1;
        public double T2;

        public CrossParameter(CadPoint p, double t1, double t2)
        {
            P = p;
            T1 = t1;
            T2 = t2;
        }
    }

    /// <summary>
    /// Calculates the intersection point between two lines using their start and end points.
    /// </summary>
    /// <param name="p11">The start point of the first line.</param>
    /// <param name="p12">The end point of the first line.</param>
    /// <param name="p21">The start point of the second line.</param>
    /// <param name="p22">The end point of the second line.</param>
    /// <returns>The cross point of the two lines; its flag is None if the lines are parallel.</returns>
    public static CrossPoint GetCrossPoint(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22)
    {
        var q1 = p12 - p11;
        var q2 = p22 - p21;
        var q3 = p11 - p21;
        var a = q1.X * q2.Y - q2.X * q1.Y;
        if(CadMath.FloatEQ(a, 0.0))
            return new CrossPoint(new CadPoint(), CrossPointFlag.None);
        var flag = CrossPointFlag.None;
        var t1 = (q2.X * q3.Y - q3.X * q2.Y) / a;
        if(CadMath.FloatGE(t1, 0.0) && CadMath.FloatLE(t1, 1.0))
            flag |= CrossPointFlag.OnLine1;

        var t2 = (q1.X * q3.Y - q3.X * q1.Y) / a;
        if(CadMath.FloatGE(t2, 0.0) && CadMath.FloatLE(t2, 1.0))
            flag |= CrossPointFlag.OnLine2;

        if(flag == CrossPointFlag.None)
            flag = CrossPointFlag.NotOnLine;
        return new CrossPoint(new CadPoint(q1.X * t1 + p11.X, q1.Y * t1 + p11.Y), flag);
    }

    /// <summary>
    /// Calculates the intersection point between two lines using the parameters of their start and end points.
    /// </summary>
    /// <param name="p11">The start point of the first line.</param>
    /// <param name="p12">The end point of the first line.</param>
    /// <param name="p21">The start point of the second line.</param>
    /// <param name="p22">The end point of the second line.</param>
    /// <returns>The intersection point of the two lines, or null if the lines don't intersect.</returns>
    public static CrossParameter? GetCrossParameter(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22)
    {
        CadPoint q1 = p12 - p11;
        CadPoint q2 = p22 - p21;
        CadPoint q3 = p11 - p21;
        double a = q1.X * q2.Y - q2.X * q1.Y;
        if(CadMath.FloatEQ(a, 0.0))
            return null;
        double t1 = (q2.X * q3.Y - q3.X * q2.Y) / a;
        double t2 = (q1.X * q3.Y - q3.X * q1.Y) / a;
        return new CrossParameter(new CadPoint(q1.X * t1 + p11.X, q1.Y * t1 + p11.Y), t1, t2);
    }

    /// <summary>
    /// Calculates the foot of the perpendicular from a point to a line, and determines if it lies between the line's end points.
    /// </summary>
    /// <param name="p0">The starting point of the line.</param>
    /// <param name="p1">The ending point of the line.</param>
    /// <param name="p">The point from which the perpendicular is dropped.</param>
    /// <returns>An instance of the PerpPoint class containing the foot location and a boolean indicating if it lies between p0 and p1.</returns>
    public static PerpPoint GetPerpPoint(CadPoint p0, CadPoint p1, CadPoint p)
    {
        var q0 = p1 - p0;
        var q = p - p0;
        var u = q0.Hypot();
        if(CadMath.FloatEQ(u, 0.0))
            return new PerpPoint(p.Copy(), false);

        var t = CadPoint.Dot(q0, q) / (u * u);
        var isOnLine = CadMath.FloatGE(t, 0.0) && CadMath.FloatLE(t, 1.0);
        return new PerpPoint(q0*t + p0, isOnLine);
    }

    private const double CrossPointBezierLengthDelta = 0.25;

    /// <summary>
    /// Get the cross points between a line and a polyline.
    /// </summary>
    /// <param name="p0">The first point of the line.</param>
    /// <param name="p1">The second point of the line.</param>
    /// <param name="points">The points of the polyline.</param>
    /// <param name="isClosed">Whether the polyline is closed or not.</param>
    /// <returns>The cross points between the line and polyline.</returns>
    public static List<CrossPoint> GetLinePolylineCrossPoint(CadPoint p0, CadPoint p1,
                                                    IReadOnlyList<CadPoint> points, bool isClosed)
    {
        var cps = new List<CrossPoint>();
        if(points.Count < 2)
            return cps;
        if(isClosed)
            points.EnumPoints(true, (p2, p3, _) =>
                  {
                      var cp = GetCrossPoint(p0, p1, p2, p3);
                      if(cp.Flag.HasFlag(CrossPointFlag.OnLine2))
                      {
                          if(!CadPoint.PointEQ(cp.P, p3))
                              cps.Add(cp);
                      }
                      return true;
                  });
        else
        {
            var n = points.Count;
            points.EnumPoints(false, (p2, p3, i) =>
            {
                var cp = GetCrossPoint(p0, p1, p2, p3);
                //start point
                if(i == 0)
                {
                    if(cp.Flag != CrossPointFlag.None && (n == 2 || CadMath.FloatGT(CadPoint.Dot(cp.P - p3, p2 - p3), 0.0)))
                        cps.Add(cp);
                }
                //end point
                else if(i == n - 2)
                {
                    if(cp.Flag != CrossPointFlag.None && CadMath.FloatGE(CadPoint.Dot(cp.P - p2, p3 - p2), 0.0))
                        cps.Add(cp);
                }
                else if(cp.Flag.HasFlag(CrossPointFlag.OnLine2))
                {
                    if(!CadPoint.PointEQ(cp.P, p3))
                        cps.Add(cp);
                }

                return true;
            });
        }

        DebugLogCrossPoints(nameof(GetLinePolylineCrossPoint) + "()", cps);
        return cps;
    }

    /// <summary>
    /// Hook for debug output of cross points; it does nothing.
    /// </summary>
    /// <param name="message">A message describing the caller.</param>
    /// <param name="cps">A list of cross points.</param>
    public static void DebugLogCrossPoints(string message, IReadOnlyList<CrossPoint> cps)
    {
    }

    /// <summary>
    /// Calculates the cross points between a line and a circle.
    /// </summary>
    /// <param name="p1">The first point of the line.</param>
    /// <param name="p2">The second point of the line.</param>
    /// <param name="p0">The center of the circle or ellipsis.</param>
    /// <param name="radius">The radius of the circle or the semi-major of the ellipsis.</param>
    /// <param name="flat">The flattening rate of the ellipsis, or 1.0 if it is a circle.</param>
    /// <param name="deg">The angle of rotation in degrees.</param>
    /// <returns>A list of cross points between the line and the circle or ellipsis.</returns>
    public static List<CrossPoint> GetLineCircleCrossPoint(CadPoint p1, CadPoint p2,
                                  CadPoint p0, double radius, double flat = 1, double deg = 0)
    {
        CadPoint q1 = p2 - p0;
        CadPoint q0 = p1 - p0;

        //楕円と直線の交点を求める為に、各種パラメータを回転と縮尺で調整して 
        //傾きが0度で長軸半径が1で単位円になる楕円として扱います。
        double angle = CadMath.DegToRad(deg);
        q0.Rotate(-angle);
        q1.Rotate(-angle);
        q0.Y /= flat;
        q1.Y /= flat;

        CadPoint q = q1 - q0;
        var a = CadPoint.Dot(q, q);
        var b = 2 * CadPoint.Dot(q, q0);
        var c = CadPoint.Dot(q0, q0) - radius * radius;
        var xs = Solvers.QuadEq(a, b, c);

        var cps = new List<CrossPoint>();
        for(var i = 0; i < xs.Length; i++)
        {
            var p = q * xs[i] + q0;
            var flag = CrossPointFlag.OnLine2;
            if(CadMath.FloatGE(xs[i], 0.0) && CadMath.FloatLE(xs[i], 1.0))
                flag |= CrossPointFlag.OnLine1;

            p.Y *= flat;
            p.Rotate(angle);
            cps.Add(new CrossPoint(p + p0, flag));
        }

        DebugLogCrossPoints(nameof(GetLineCircleCrossPoint) + "()", cps);
        return cps;
    }

    /// <summary>
    /// Calculates the cross points between a straight line and a cardinal spline curve.
    /// </summary>
    /// <param name="p1">The starting point of the straight line.</param>
    /// <param name="p2">The ending point of the straight line.</param>
    /// <param name="points">A read-only list of <see cref="CadPoint"/> representing the control points of the spline.</param>
    /// <param name="tension">The tension of the cardinal spline.</param>
    /// <param name="isClosed">Set to <c>true</c> if the spline forms a closed loop; otherwise, set to <c>false</c>.</param>
    /// <returns>A list of <see cref="CrossPoint"/> containing the intersection coordinates and metadata.</returns>
    public static List<CrossPoint> GetLineSplineCrossPoint(CadPoint p1, CadPoint p2,
                                   IReadOnlyList<CadPoint> points, double tension, bool isClosed)
    {
        // Align p1-p2 to X-axis to simplify y=0 comparison
        var angle = (p2 - p1).GetAngle();
        var p0 = (p2 - p1).RotatePoint(-angle);

        var ret = new List<CrossPoint>();
        points.EnumSplinePoints(isClosed, (sp0, sp1, sp2, sp3, i) =>
        {
            var pt0 = (sp0 - p1).RotatePoint(-angle);
            var pt1 = (sp1 - p1).RotatePoint(-angle);
            var pt2 = (sp2 - p1).RotatePoint(-angle);
            var pt3 = (sp3 - p1).RotatePoint(-angle);

            foreach(var cp in GetLineSplineCrossPoint(p0, pt0, pt1, pt2, pt3, tension))
            {
                //連続部分の交点を除外
                if((i != 0 || isClosed) && CadMath.FloatEQ(cp.T, 0.0))
                    continue;

                //元に戻し、平行移動する。
                cp.CP.P.Rotate(angle);
                cp.CP.P.Offset(p1);
                ret.Add(cp.CP);
            }

            return true;
        });

        DebugLogCrossPoints(nameof(GetLineSplineCrossPoint) + "()", ret);
        return ret;
    }

    /// <summary>
    /// Calculates the cross points between two polylines.
    /// </summary>
    /// <param name="poly1">The first polyline.</param>
    /// <param name="isPolyClosed1">Whether the first polyline is closed.</param>
    /// <param name="poly2">The second polyline.</param>
    /// <param name="isPolyClosed2">Whether the second polyline is closed.</param>
    /// <returns>A list of cross points between the two polylines.</returns>
    public static List<CrossPoint> GetPolylinePolylineCrossPoint(IReadOnlyList<CadPoint> poly1, bool isPolyClosed1, IReadOnlyList<CadPoint> poly2, bool isPolyClosed2)
    {
        var ret = new List<CrossPoint>();
        if(poly1.Count < 2 || poly2.Count < 2)
            return ret;

        if(isPolyClosed1)
        {
            poly1.EnumPoints(true, (p11, p12, i1) =>
       {
           var cps = GetLinePolylineCrossPoint(p11, p12, poly2, isPolyClosed2);
           foreach(var cp in cps)
           {
               if(cp.Flag.HasFlag(CrossPointFlag.OnLine1))
               {
                   if(!CadPoint.PointEQ(cp.P, p12))
                       ret.Add(cp);
               }
           }

           return true;
       });
        }
        else
        {
            var n1 = poly1.Count;
            poly1.EnumPoints(false, (p11, p12, i1) =>
             {
                 var cps = GetLinePolylineCrossPoint(p11, p12, poly2, isPolyClosed2);

                 //0 -> n-2 までのラインセグメントを抽出
                 foreach(var cp in cps)
                     CheckAndAddOpenPolylineCrossPoints(ret, cp, p11, p12, i1, n1);
                 return true;
             });
        }

        DebugLogCrossPoints(nameof(GetPolylinePolylineCrossPoint) + "()", ret);
        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a polyline and a circle.
    /// </summary>
    /// <param name="polyline">The polyline.</param>
    /// <param name="isPolylineClosed">Whether the polyline is closed.</param>
    /// <param name="p0">The center of the circle.</param>
    /// <param name="radius">The radius of the circle.</param>
    /// <param name="flat">The flatness of the circle.</param>
    /// <param name="deg">The rotation angle of the circle in degrees.</param>
    /// <returns>A list of cross points between the polyline and circle.</returns>
    public static List<CrossPoint> GetPolylineCircleCrossPoint(IReadOnlyList<CadPoint> polyline, bool isPolylineClosed,
                     CadPoint p0, double radius, double flat, double deg)
    {
        var ret = new List<CrossPoint>();
        if(polyline.Count < 2)
            return ret;

        if(isPolylineClosed)
        {
            polyline.EnumPoints(true,
                             (p1, p2, _) =>
                               {
                                   var cps = GetLineCircleCrossPoint(p1, p2, p0, radius, flat, deg);
                                   foreach(var cp in cps)
                                   {
                                       if(cp.Flag.HasFlag(CrossPointFlag.OnLine1))
                                       {
                                           if(!CadPoint.PointEQ(cp.P, p2))
                                               ret.Add(cp);
                                       }
                                   }

                                   return true;
                               });
        }
        else
        {
            var n = polyline.Count;
            polyline.EnumPoints(false, (p1, p2, i) =>
                                        {
                                            var cps = GetLineCircleCrossPoint(p1, p2, p0, radius, flat, deg);

                                //0 -> n-2 までのラインセグメントを抽出
                                foreach(var cp in cps)
                                                CheckAndAddOpenPolylineCrossPoints(ret, cp, p1, p2, i, n);
                                            return true;
                                        });
        }

        DebugLogCrossPoints(nameof(GetPolylineCircleCrossPoint) + "()", ret);
        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a polyline and a spline curve.
    /// </summary>
    /// <param name="polyline">The polyline.</param>
    /// <param name="isPolylineClosed">Whether the polyline is closed.</param>
    /// <param name="spline">The spline points.</param>
    /// <param name="tension">The tension of the spline curve.</param>
    /// <param name="isSplineClosed">Whether the spline curve is closed.</param>
    /// <returns>A list of cross points between the polyline and spline curve.</returns>
    public static List<CrossPoint> GetPolylineSplineCrossPoint(IReadOnlyList<CadPoint> polyline, bool isPolylineClosed,
                                IReadOnlyList<CadPoint> spline, double tension, bool isSplineClosed)
    {
        var ret = new List<CrossPoint>();
        if(isPolylineClosed)
        {
            polyline.EnumPoints(true, (p1, p2, _) =>
             {
                 var cps = GetLineSplineCrossPoint(p1, p2, spline, tension, isSplineClosed);
                 foreach(var cp in cps)
                 {
                     if(cp.Flag.HasFlag(CrossPointFlag.OnLine1))
                     {
                         if(!CadPoint.PointEQ(cp.P, p2))
                             ret.Add(cp);
                     }
                 }

                 return true;
             });
        }
        else
        {
            var n = polyline.Count;
            polyline.EnumPoints(false, (p1, p2, i) =>
             {
                 var cps = GetLineSplineCrossPoint(p1, p2, spline, tension, isSplineClosed);

                //0 -> n-2 までのラインセグメントを抽出
                foreach(var cp in cps)
                     CheckAndAddOpenPolylineCrossPoints(ret, cp, p1, p2, i, n);
                 return true;
             });
        }

        DebugLogCrossPoints(nameof(GetPolylineSplineCrossPoint) + "()", ret);
        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a circle (or ellipse) and a cardinal spline curve.
    /// </summary>
    /// <param name="p0">The center of the circle or ellipse.</param>
    /// <param name="radius">The semi-major axis length of the circle or ellipse.</param>
    /// <param name="flat">The flattening ratio of the ellipse (1.0 for a circle).</param>
    /// <param name="deg">The rotation angle of the ellipse in degrees.</param>
    /// <param name="points">A sequence of <see cref="CadPoint"/> representing the control points of the spline.</param>
    /// <param name="tension">The tension of the cardinal spline.</param>
    /// <param name="isClosed">Set to <c>true</c> if the spline forms a closed loop; otherwise, <c>false</c>.</param>
    /// <returns>A list of <see cref="CrossPoint"/> containing the intersection coordinates and metadata.</returns>
    public static List<CrossPoint> GetCircleSplineCrossPoint(CadPoint p0, double radius, double flat, double deg,
                                 IReadOnlyList<CadPoint> points, double tension, bool isClosed)
    {
        var ret = new List<CrossPoint>();

        //楕円と直線の交点を求める為に、各種パラメータを回転と縮尺で調整して 
        //傾きが0度で長軸半径が1で単位円になる楕円として扱います。
        double angle = CadMath.DegToRad(deg);
        points.EnumSplinePoints(isClosed, (sp0, sp1, sp2, sp3, i) =>
        {
            var pt0 = (sp0 - p0).RotatePoint(-angle);
            var pt1 = (sp1 - p0).RotatePoint(-angle);
            var pt2 = (sp2 - p0).RotatePoint(-angle);
            var pt3 = (sp3 - p0).RotatePoint(-angle);
            var qrx = 1.0 / radius;
            var qry = 1.0 / (radius * flat);   // q への倍率
            pt0.Magnify(qrx, qry);
            pt1.Magnify(qrx, qry);
            pt2.Magnify(qrx, qry);
            pt3.Magnify(qrx, qry);

            foreach(var cp in GetCircleSplineCrossPoint(pt0, pt1, pt2, pt3, tension))
            {
                //連続部分の交点を除外
                if((i != 0 || isClosed) && CadMath.FloatEQ(cp.T, 0.0))
                    continue;

                cp.CP.Magnify(radius, radius * flat);
                cp.CP.Rotate(angle);
                cp.CP.Offset(p0);
                ret.Add(new CrossPoint(cp.CP, CrossPointFlag.OnLine1And2));
            }

            return true;
        });

        DebugLogCrossPoints(nameof(GetCircleSplineCrossPoint) + "()", ret);
        return ret;
    }

    /// <summary>
    /// Calculates the cross points between two cardinal spline curves.
    /// </summary>
    /// <param name="sp1">The first spline.</param>
    /// <param name="tension1">The tension of the first spline.</param>
    /// <param name="isClosed1">Whether the first spline is closed.</param>
    /// <param name="sp2">The second spline.</param>
    /// <param name="tension2">The tension of the second spline.</param>
    /// <param name="isClosed2">Whether the second spline is closed.</param>
    /// <returns>A list of cross points between the two splines.</returns>
    public static List<CrossPoint> GetSplineSplineCrossPoint(IReadOnlyList<CadPoint> sp1, double tension1, bool isClosed1, IReadOnlyList<CadPoint> sp2, double tension2, bool isClosed2)
    {
        var bz1 = CurveConverter.SplineToBezier(sp1, tension1, isClosed1);
        var bz2 = CurveConverter.SplineToBezier(sp2, tension2, isClosed2);

        return GetBezierBezierCrossPoint(bz1, bz2);
    }

    /// <summary>
    /// Calculates the cross points between a straight line and a Bézier curve.
    /// </summary>
    /// <param name="p1">The starting endpoint of the straight line.</param>
    /// <param name="p2">The ending endpoint of the straight line.</param>
    /// <param name="points">The control points of the Bézier curve.</param>
    /// <returns>A list of cross points between the straight line and a Bézier curve.</returns>
    public static List<CrossPoint> GetLineBezierCrossPoint(CadPoint p1, CadPoint p2, IReadOnlyList<CadPoint> points)
    {
        var angle = (p2 - p1).GetAngle();
        var p0 = (p2 - p1).RotatePoint(-angle);

        var ret = new List<CrossPoint>();
        var n = points.Count;
        if(n < 4)
            return ret;

        var isClosed = CadPoint.PointEQ(points[0], points[points.Count - 1]);
        var pt0 = (points[0] - p1).RotatePoint(-angle);  //最初の点は直接算出
        for(var i = 0; i < n - 3; i += 3)
        {
            var pt1 = (points[i + 1] - p1).RotatePoint(-angle);
            var pt2 = (points[i + 2] - p1).RotatePoint(-angle);
            var pt3 = (points[i + 3] - p1).RotatePoint(-angle);

            foreach(var cp in GetLineBezierCrossPoint(p0, pt0, pt1, pt2, pt3))
            {
                //連続部分の交点を除外
                if((i != 0 || isClosed) && CadMath.FloatEQ(cp.T, 0.0))
                    continue;

                //元に戻し、平行移動する。
                cp.CP.P.Rotate(angle);
                cp.CP.P.Offset(p1);
                ret.Add(cp.CP);
            }

            pt0 = pt3;
        }

        DebugLogCrossPoints(nameof(GetLineBezierCrossPoint) + "()", ret);

        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a straight line and a Bézier curve and returns a list of CrossParameter objects containing the intersection coordinates and metadata.
    /// </summary>
    /// <param name="p1">The starting endpoint of the straight line.</param>
    /// <param name="p2">The ending endpoint of the straight line.</param>
    /// <param name="bp1">The first control point of the Bézier curve.</param>
    /// <param name="bp2">The second control point of the Bézier curve.</param>
    /// <param name="bp3">The third control point of the Bézier curve.</param>
    /// <param name="bp4">The fourth control point of the Bézier curve.</param>
    /// <returns>A list of CrossParameter objects containing the intersection coordinates and metadata.</returns>
    public static List<CrossParameter> GetLineBezierCrossParameters(CadPoint p1, CadPoint p2,
                                  CadPoint bp1, CadPoint bp2, CadPoint bp3, CadPoint bp4)
    {
        var angle = (p2 - p1).GetAngle();
        var pt0 = (p2 - p1).RotatePoint(-angle);
        var pt1 = (bp1 - p1).RotatePoint(-angle);
        var pt2 = (bp2 - p1).RotatePoint(-angle);
        var pt3 = (bp3 - p1).RotatePoint(-angle);
        var pt4 = (bp4 - p1).RotatePoint(-angle);
        var ret = GetLineBezierCrossParameters(pt0, pt1, pt2, pt3, pt4);
        foreach(var cp in ret)
        {
            cp.P.Rotate(angle);
            cp.P.Offset(p1);
        }

        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a polyline and a Bezier curve.
    /// </summary>
    /// <param name="polyline">The polyline.</param>
    /// <param name="isPolylineClosed">Whether the polyline is closed.</param>
    /// <param name="bezier">The Bezier curve.</param>
    /// <returns>A list of cross points between the polyline and the Bezier curve.</returns>
    public static List<CrossPoint> GetPolylineBezierCrossPoint(IReadOnlyList<CadPoint> polyline, bool isPolylineClosed,
                                                                      IReadOnlyList<CadPoint> bezier)
    {
        var ret = new List<CrossPoint>();
        if(isPolylineClosed)
        {
            polyline.EnumPoints(true, (p1, p2, _) =>
             {
                 var cps = GetLineBezierCrossPoint(p1, p2, bezier);
                 foreach(var cp in cps)
                 {
                     if(cp.Flag.HasFlag(CrossPointFlag.OnLine1))
                     {
                         if(!CadPoint.PointEQ(cp.P, p2))
                             ret.Add(cp);
                     }
                 }

                 return true;
             });
        }
        else
        {
            var n = polyline.Count;
            polyline.EnumPoints(false, (p1, p2, i) =>
             {
                 var cps = GetLineBezierCrossPoint(p1, p2, bezier);
                 foreach(var cp in cps)
                     CheckAndAddOpenPolylineCrossPoints(ret, cp, p1, p2, i, n);
                 return true;
             });
        }

        DebugLogCrossPoints(nameof(GetPolylineBezierCrossPoint) + "()", ret);
        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a circle (or ellipse) and a Bézier curve.
    /// </summary>
    /// <param name="p0">The center point of the circle or ellipse.</param>
    /// <param name="radius">The radius of the circle or the semi-major axis of the ellipse.</param>
    /// <param name="flat">The flattening factor of the ellipse (1 represents a circle).</param>
    /// <param name="deg">The rotation angle in degrees.</param>
    /// <param name="points">The control points of the Bezier curve.</param>
    /// <returns>A list of intersection points (CrossPoint objects) between the circle (or ellipse) and the Bezier curve.</returns>
    public static List<CrossPoint> GetCircleBezierCrossPoint(CadPoint p0, double radius, double flat, double deg,
                                                             IReadOnlyList<CadPoint> points)
    {
        var ret = new List<CrossPoint>();
        //楕円と直線の交点を求める為に、各種パラメータを回転と縮尺で調整して 
        //傾きが0度で長軸半径が1で単位円になる楕円として扱います。
        double angle = CadMath.DegToRad(deg);
        var n = points.Count;
        if(n < 4)
            return ret;

        var isClosed = CadPoint.PointEQ(points[0], points[points.Count - 1]);
        var pt0 = (points[0] - p0).RotatePoint(-angle);  //最初の点は直接に算出
        var qrx = 1.0 / radius;
        var qry = 1.0 / (radius * flat);
        pt0.Magnify(qrx, qry);
        for(var i = 0; i < n - 3; i += 3)
        {
            var pt1 = (points[i + 1] - p0).RotatePoint(-angle);
            var pt2 = (points[i + 2] - p0).RotatePoint(-angle);
            var pt3 = (points[i + 3] - p0).RotatePoint(-angle);
            pt1.Magnify(qrx, qry);
            pt2.Magnify(qrx, qry);
            pt3.Magnify(qrx, qry);

            foreach(var cp in GetCircleBezierCrossPoint(pt0, pt1, pt2, pt3))
            {
                //連続部分の交点を除外
                if((i != 0 || isClosed) && CadMath.FloatEQ(cp.T, 0.0))
                    continue;

                cp.CP.Magnify(radius, radius * flat);
                cp.CP.Rotate(angle);
                cp.CP.Offset(p0);
                ret.Add(new CrossPoint(cp.CP, CrossPointFlag.OnLine1And2));
            }

            pt0 = pt3;
        }

        DebugLogCrossPoints(nameof(GetCircleBezierCrossPoint) + "()", ret);

        return ret;
    }

    /// <summary>
    /// Calculates the cross points between two Bezier curves.
    /// </summary>
    /// <param name="bz1">The first Bezier curve.</param>
    /// <param name="bz2">The second Bezier curve.</param>
    /// <returns>A list of cross points between the two Bezier curves.</returns>
    public static List<CrossPoint> GetBezierBezierCrossPoint(IReadOnlyList<CadPoint> bz1, IReadOnlyList<CadPoint> bz2)
    {
        var ret = new List<CrossPoint>();
        var crossParas = new List<CadPoint>();
        var n1 = bz1.Count;
        var n2 = bz2.Count;
        if(n1 < 4 || n2 < 4)
            return ret;

        var isClosed1 = CadPoint.PointEQ(bz1[0], bz1[n1 - 1]);
        var isClosed2 = CadPoint.PointEQ(bz2[0], bz2[n2 - 1]);
        for(var i2 = 0; i2 < n2 - 3; i2 += 3)
        {
            var bp20 = bz2[i2];
            var bp21 = bz2[i2 + 1];
            var bp22 = bz2[i2 + 2];
            var bp23 = bz2[i2 + 3];
            var ext2 = BezierHelper.GetBezier3Extent(bp20, bp21, bp22, bp23);
            for(var i1 = 0; i1 < n1 - 3; i1 += 3)
            {
                var bp10 = bz1[i1];
                var bp11 = bz1[i1 + 1];
                var bp12 = bz1[i1 + 2];
                var bp13 = bz1[i1 + 3];
                var ext1 = BezierHelper.GetBezier3Extent(bp10, bp11, bp12, bp13);

                //大きな領域で交差しているか調べてから 再帰を始める
                if(ext2.IsIntersect(ext1))
                {
                    crossParas.Clear();
                    var count = GetBeziersCrossPoints(bp10, bp11, bp12, bp13, bp20, bp21, bp22, bp23, crossParas, 0);
                    if(count <= 9)  //交点が10以上検出した場合は同じ位置を返す
                    {
                        foreach(var p in crossParas)
                        {
                            //連続部分の交点を除外
                            if((i1 != 0 || isClosed1) && CadPoint.PointEQ(bp10, p))
                                continue;
                            if((i2 != 0 || isClosed2) && CadPoint.PointEQ(bp20, p))
                                continue;
                            ret.Add(new CrossPoint(p, CrossPointFlag.OnLine1And2));
                        }
                    }
                }
            }
        }

        DebugLogCrossPoints(nameof(GetBezierBezierCrossPoint) + "()", ret);

        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a Bezier curve and a cardinal spline curve.
    /// </summary>
    /// <param name="sp1">The cardinal spline curve points.</param>
    /// <param name="tension">The tension of the cardinal spline curve.</param>
    /// <param name="isClosed">Indicates whether the cardinal spline curve is closed.</param>
    /// <param name="bz2">The Bezier curve points.</param>
    /// <returns>A list of intersection points (CrossPoint objects) between the cardinal spline curve and the Bezier curve.</returns>
    public static List<CrossPoint> GetSplineBezierCrossPoint(IReadOnlyList<CadPoint> sp1, double tension, bool isClosed, IReadOnlyList<CadPoint> bz2)
    {
        var bz1 = CurveConverter.SplineToBezier(sp1, tension, isClosed);
        var ret = GetBezierBezierCrossPoint(bz1, bz2);

        DebugLogCrossPoints(nameof(GetSplineBezierCrossPoint) + "()", ret);
        return ret;
    }

    /// <summary>
    /// Calculates the cross points between two circles.
    /// </summary>
    /// <param name="p1">The center point of the first circle.</param>
    /// <param name="r1">The radius of the first circle.</param>
    /// <param name="p2">The center point of the second circle.</param>
    /// <param name="r2">The radius of the second circle.</param>
    /// <returns>A list of cross points between the two circles.</returns>
    public static List<CrossPoint> GetCircleCircleCrossPoint(CadPoint p1, double r1, CadPoint p2, double r2)
    {
        var cps = new List<CrossPoint>();
        var q = p2 - p1;
        var angle = q.GetAngle();
        q.Rotate(-angle);
        var r = q.Hypot();

        //外接 または内接
        if(CadMath.FloatEQ(r, r1 + r2))
        {
            var cp1 = new CadPoint(r1, 0);
            cp1.Rotate(angle);
            cps.Add(new CrossPoint(cp1 + p1, CrossPointFlag.OnLine1And2));
        }
        else  //包括
           if(CadMath.FloatEQ(r, r1 - r2))
        {
            var cp1 = new CadPoint(r1, 0);
            cp1.Rotate(angle);
            cps.Add(new CrossPoint(cp1 + p1, CrossPointFlag.OnLine1And2));
        }
        else  //被包括
           if(CadMath.FloatEQ(r, r2 - r1))
        {
            var cp1 = new CadPoint(-r1, 0);
            cp1.Rotate(angle);
            cps.Add(new CrossPoint(cp1 + p1, CrossPointFlag.OnLine1And2));
        }
        else //交差
           if(r < r1 + r2 && r >= Math.Abs(r1 - r2))
        {
            var cps1 = new CadPoint[2];
            var x = (q.X * q.X - r2 * r2 + r1 * r1) / (2 * q.X);
            var y = Math.Sqrt(r1 * r1 - x * x);
            cps1[0] = new CadPoint(x, y);
            cps1[1] = new CadPoint(cps1[0].X, -cps1[0].Y);
            foreach(var cp in cps1)
            {
                cp.Rotate(angle);
                cps.Add(new CrossPoint(cp + p1, CrossPointFlag.OnLine1And2));
            }
        }

        DebugLogCrossPoints(nameof(GetCircleCircleCrossPoint) + "()", cps);
        return cps;
    }

    /// <summary>
    /// Calculates the cross points between two ovals.
    /// </summary>
    /// <param name="center1">The center point of the first oval.</param>
    /// <param name="radius1">The major axis radius of the first oval.</param>
    /// <param name="flat1">The flattening rate of the first oval.</param>
    /// <param name="angleDeg1">The rotation angle of the first oval in degrees.</param>
    /// <param name="center2">The center point of the second oval.</param>
    /// <param name="radius2">The major axis radius of the second oval.</param>
    /// <param name="flat2">The flattening rate of the second oval.</param>
    /// <param name="angleDeg2">The rotation angle of the second oval in degrees.</param>
    /// <returns>A list of cross points between the two ovals.</returns>
    public static List<CrossPoint> OvalOvalCross(CadPoint center1, double radius1, double flat1, double angleDeg1,
                                        CadPoint center2, double radius2, double flat2, double angleDeg2)
    {
        double angle1 = CadMath.DegToRad(angleDeg1);
        var q1 = center2 - center1;
        q1.Rotate(-angle1);
        q1.X *= flat1;
        (double lr, double sr, double a) = OvalParameter.Scale(radius2, flat2, angleDeg2 - angleDeg1, flat1, 1);
        var angle = CadMath.DegToRad(a);
        q1.Rotate(-angle);
        var cps = CircleOvalCross(new CadPoint(), radius1 * flat1, q1, lr, sr);
        foreach(var cp in cps)
        {
            cp.P.Rotate(angle);
            cp.P.X /= flat1;
            cp.P.Rotate(angle1);
            cp.P.Offset(center1);
        }

        DebugLogCrossPoints("GetOvalOvalCrossPoint()", cps);
        return cps;
    }

    /// <summary>
    /// Calculates the cross points between a straight line and a path consisting of line segments, cubic bezier curves, and quadratic bezier curves.
    /// </summary>
    /// <param name="p1">The starting point of the straight line.</param>
    /// <param name="p2">The ending point of the straight line.</param>
    /// <param name="pathElements">The collection of objects representing the line segments, cubic bezier curves, and quadratic bezier curves in the path.</param>
    /// <returns>A list of cross points between the straight line and the path.</returns>
    public static List<CrossPoint> GetLinePathCrossPoint(CadPoint p1, CadPoint p2, IReadOnlyList<IPathElement> pathElements)
    {
        var cps = new List<CrossPoint>();
        pathElements.WalkPath(null,
                               (p01, p02) =>
                               {
                                   var cp = GetCrossPoint(p01, p02, p1, p2);
                                   AddPathCrossPoint(cps, cp);
                                   return true;
                               },
                               (p01, p02, p03, p04) =>
                               {
                                   var bz = new CadPoint[] { p01, p02, p03, p04 };
                                   var cp = GetLineBezierCrossPoint(p1, p2, bz);
                                   AddPathCrossPoint(cps, cp);
                                   return true;
                               },
                               (p01, p02, f) =>
                               {
                                   if(f)
                                   {
                                       var cp = GetCrossPoint(p01, p02, p1, p2);
                                       AddPathCrossPoint(cps, cp, true);
                                   }
                                   return true;
                               });
        return cps;
    }

    /// <summary>
    /// Calculates the cross points between a polyline and a path.
    /// </summary>
    /// <param name="polyline">The polyline.</param>
    /// <param name="isClosed">True if the polyline is closed, false otherwise.</param>
    /// <param name="pathElements">The path elements.</param>
    /// <returns>A list of cross points between the polyline and the path.</returns>
    public static List<CrossPoint> GetPolylinePathCrossPoint(IReadOnlyList<CadPoint> polyline, bool isClosed, IReadOnlyList<IPathElement> pathElements)
    {
        var cps = new List<CrossPoint>();
        pathElements.WalkPath(null,
                               (p01, p02) =>
                               {
                                   polyline.EnumPoints(isClosed,
                                                       (p1, p2, _) =>
                                                       {
                                                           var cp = GetCrossPoint(p01, p02, p1, p2);
                                                           AddPathCrossPoint(cps, cp);
                                                           return true;
                                                       });
                                   return true;
                               },
                               (p01, p02, p03, p04) =>
                               {
                                   var bz = new CadPoint[] { p01, p02, p03, p04 };
                                   polyline.EnumPoints(isClosed,
                                                       (p1, p2, _) =>
                                                       {
                                                           var cp = GetLineBezierCrossPoint(p1, p2, bz);
                                                           AddPathCrossPoint(cps, cp);
                                                           return true;
                                                       });
                                   return true;
                               },
                               (p01, p02, f) =>
                               {
                                   if(f)
                                   {
                                       polyline.EnumPoints(isClosed,
                                                       (p1, p2, _) =>
                                                       {
                                                           var cp = GetCrossPoint(p1, p2, p01, p02);
                                                           AddPathCrossPoint(cps, cp, true);
                                                           return true;
                                                       });
                                   }
                                   return true;
                               });
        cps.RemoveAll(x => x.Flag != CrossPointFlag.OnLine1And2);
        return cps;
    }


    /// <summary>
    /// Calculates the cross points between a circle and a path.
    /// </summary>
    /// <param name="center1">The center point of the circle.</param>
    /// <param name="radius1">The radius of the circle.</param>
    /// <param name="flat1">The flatness of the circle.</param>
    /// <param name="angleDeg1">The angle in degrees of the circle.</param>
    /// <param name="pathElements">The path elements to check for cross points.</param>
    /// <returns>A list of cross points between the circle and the path.</returns>
    public static List<CrossPoint> GetCirclePathCrossPoint(CadPoint center1, double radius1, double flat1, double angleDeg1, IReadOnlyList<IPathElement> pathElements)
    {
        var cps = new List<CrossPoint>();
        pathElements.WalkPath(null,
                               (p01, p02) =>
                               {
                                   var cps0 = GetLineCircleCrossPoint(p01, p02, center1, radius1, flat1, angleDeg1);
                                   AddPathCrossPoint(cps, cps0);
                                   return true;
                               },
                               (p01, p02, p03, p04) =>
                               {
                                   var cps0 = GetCircleBezierCrossPoint(center1, radius1, flat1, angleDeg1,
                                       new CadPoint[] { p01, p02, p03, p04 });
                                   AddPathCrossPoint(cps, cps0);
                                   return true;
                               },
                               (p01, p02, f) =>
                               {
                                   if(f)
                                   {
                                       var cps0 = GetLineCircleCrossPoint(p01, p02, center1, radius1, flat1, angleDeg1);
                                       AddPathCrossPoint(cps, cps0, true);
                                   }
                                   return true;
                               });
        cps.RemoveAll(x => x.Flag != CrossPointFlag.OnLine1And2);
        return cps;
    }

    /// <summary>
    /// Calculates the cross points between a Bezier curve and a path consisting of various path elements.
    /// </summary>
    /// <param name="bz1">The control points defining the Bezier curve.</param>
    /// <param name="pathElements">A collection of path elements describing the path.</param>
    /// <returns>A list of cross points where the Bezier curve intersects with the path.</returns>
    public static List<CrossPoint> GetBezierPathCrossPoint(IReadOnlyList<CadPoint> bz1, IReadOnlyList<IPathElement> pathElements)
    {
        var cps = new List<CrossPoint>();
        pathElements.WalkPath(null,
                               (p01, p02) =>
                               {
                                   var cp0 = GetLineBezierCrossPoint(p01, p02, bz1);
                                   AddPathCrossPoint(cps, cp0);
                                   return true;
                               },
                               (p01, p02, p03, p04) =>
                               {
                                   var cp0 = GetBezierBezierCrossPoint(new CadPoint[] { p01, p02, p03, p04 }, bz1);
                                   AddPathCrossPoint(cps, cp0);
                                   return true;
                               },
                               (p01, p02, f) =>
                               {
                                   if(f)
                                   {
                                       var cp0 = GetLineBezierCrossPoint(p01, p02, bz1);
                                       AddPathCrossPoint(cps, cp0, true);
                                   }
                                   return true;
                               });
        cps.RemoveAll(x => x.Flag != CrossPointFlag.OnLine1And2);
        return cps;
    }

    /// <summary>
    /// Calculates the cross points between two paths.
    /// </summary>
    /// <param name="path1">The first path, composed of IPathElement objects.</param>
    /// <param name="path2">The second path, composed of IPathElement objects.</param>
    /// <returns>A list of CrossPoint objects representing the cross points between the two paths.</returns>
    public static List<CrossPoint> GetPathPathCrossPoint(IReadOnlyList<IPathElement> path1, IReadOnlyList<IPathElement> path2)
    {
        var cps = new List<CrossPoint>();
        path1.WalkPath(null,
                       (p01, p02) =>
                       {
                           var cp0 = GetLinePathCrossPoint(p01, p02, path2);
                           AddPathCrossPoint(cps, cp0);
                           return true;
                       },
                       (p01, p02, p03, p04) =>
                       {
                           var cp0 = GetBezierPathCrossPoint(new CadPoint[] { p01, p02, p03, p04 }, path2);
                           AddPathCrossPoint(cps, cp0);
                           return true;
                       },
                       (p01, p02, f) =>
                       {
                           if(f)
                           {
                               var cp0 = GetLinePathCrossPoint(p01, p02, path2);
                               AddPathCrossPoint(cps, cp0, true);
                           }
                           return true;
                       });
        cps.RemoveAll(x => x.Flag != CrossPointFlag.OnLine1And2);
        return cps;
    }

    /// <summary>
    /// Adds cross points to the return list if they are within the polyline segment range.
    /// </summary>
    /// <param name="ret">The list to store the cross points.</param>
    /// <param name="cp">The cross point to be checked.</param>
    /// <param name="p1">The starting point of the polyline segment.</param>
    /// <param name="p2">The ending point of the polyline segment.</param>
    /// <param name="i">The index of the polyline segment.</param>
    /// <param name="n">The number of polyline points.</param>
    private static void CheckAndAddOpenPolylineCrossPoints(List<CrossPoint> ret, CrossPoint cp,
                                                           CadPoint p1, CadPoint p2, int i, int n)
    {
        //始点セグメントの場合
        if(i == 0)
        {
            if(n == 2 || CadMath.FloatGT(CadPoint.Dot(cp.P - p2, p1 - p2), 0.0))
                ret.Add(cp);
        }
        else
      //終点セグメントの場合
      if(i == n - 2)
        {
            if(CadMath.FloatGE(CadPoint.Dot(cp.P - p1, p2 - p1), 0.0))
                ret.Add(cp);
        }
        else
        {
            if(cp.Flag.HasFlag(CrossPointFlag.OnLine1))
            {
                if(!CadPoint.PointEQ(cp.P, p2))
                    ret.Add(cp);
            }
        }
    }

    /// <summary>
    /// Checks whether the given cross point has different coordinates from the last element in the destinational list, or if adding as the end of the list and the first element in the destinational list are different.
    /// If so, adds it to the list.
    /// </summary>
    /// <param name="dst">The destinational list to which the cross point might be added</param>
    /// <param name="cp">The cross point to potentially be added to the destinational list</param>
    /// <param name="isEnd">Whether the cross point is at the end of a polyline</param>
    private static void AddPathCrossPoint(List<CrossPoint> dst, CrossPoint cp, bool isEnd = false)
    {

        if(dst.Count == 0 || !CadPoint.PointEQ(dst.Last().P, cp.P) || (isEnd && !CadPoint.PointEQ(dst[0].P, cp.P)))
        {
            if(cp.Flag.HasFlag(CrossPointFlag.OnLine1))
                dst.Add(cp);
        }
    }

    /// <summary>
    /// Checks whether the given cross points have different coordinates from the last element in the destinational list, or if adding as the end of the list and the first element in the destinational list are different.
    /// If so, adds it to the list.
    /// </summary>
    /// <param name="dst">The cross point destinational list to be checked</param>
    /// <param name="src">The cross point source list to be added to the destinational list</param>
    /// <param name="isEnd">Whether the cross point is at the end of a polyline</param>
    private static void AddPathCrossPoint(List<CrossPoint> dst, IReadOnlyList<CrossPoint> src, bool isEnd = false)
    {
        if(dst.Count == 0)
        {
            dst.AddRange(src);
            return;
        }
        foreach(var c in src)
        {
            if(!CadPoint.PointEQ(dst.Last().P, (c.P)) || (isEnd && !CadPoint.PointEQ(dst[0].P, c.P)))
                dst.Add(c);
        }
    }

    /// <summary>
    /// Converts a list of cross points into a list of points based on a given condition.
    /// </summary>
    /// <param name="src">The list of cross points to convert.</param>
    /// <param name="match">The predicate function used to determine which cross points should be included in the returned list of points.</param>
    /// <returns>A list of points that satisfy the given condition.</returns>
    public static List<CadPoint> ConvertCrossPoints(IReadOnlyList<CrossPoint> src, Predicate<CrossPoint> match)
    {
        var ret = new List<CadPoint>();

        foreach(var c in src)
        {
            if(match(c))
                ret.Add(c.P);
        }

        return ret;
    }

    /// <summary>
    /// Calculates the intersection points between a circle and an oval.
    /// </summary>
    /// <param name="p1">The center point of the circle.</param>
    /// <param name="r1">The radius of the circle.</param>
    /// <param name="p2">The center point of the oval.</param>
    /// <param name="r2">The semi-major axis of the oval.</param>
    /// <param name="f2">The flattening rate of the oval.</param>
    /// <returns>A list of cross points.</returns>
    /// <remarks>交点を求めの連立方程式は4次で解析解の公式があるが
    /// 計算過程で平方根の蓄積誤差が出る為、円と楕円の交点を求めが必要に成った場合
    /// 楕円の回転などで、単位円に置き換えるなどの方法で対処してください。</remarks>
    private static List<CrossPoint> CircleOvalCross(CadPoint p1, double r1, CadPoint p2, double r2, double f2)
    {
        if(CadMath.FloatEQ(f2, 1.0))   //楕円が円の場合
            return GetCircleCircleCrossPoint(p1, r1, p2, r2);

        var cps = new List<CrossPoint>();
        var q = p2 - p1;
        var r1_2 = r1 * r1;
        var r2_2 = r2 * r2;
        var f2_2 = f2 * f2;
        var f2_4 = f2_2 * f2_2;
        var qx = q.X;
        var qx2 = qx * qx;
        var qy = q.Y;
        var qy2 = qy * qy;
        if(CadMath.FloatEQ(qx, 0.0))   //qx が0の場合は解析解に異常値が出るので個別処理
        {
            var roots_a = f2_2 - 1;
            var roots_b = 2 * qy;
            var roots_c = -qy2 + (-r1_2 + r2_2) * f2_2;
            foreach(var t in Solvers.QuadEq(roots_a, roots_b, roots_c))
            {
                var cx = (-2 * qy * t + qy2 - r2_2 * f2_2 + r1_2) / (1 - f2_2);     //0割は 円の場合処理が分離されているので起きない
                if(cx < 0.0)
                    continue;
                var qx1 = Math.Sqrt(cx);
                q.Set(qx1, t);
                cps.Add(new CrossPoint(q + p1, CrossPointFlag.OnLine1And2));
                q.Set(-qx1, t);
                cps.Add(new CrossPoint(q + p1, CrossPointFlag.OnLine1And2));
            }

            return cps;
        }

        var a = f2_4 - 2 * f2_2 + 1;
        var b = (4 * f2_2 - 4) * qy;
        var c = 2 * (f2_2 * (f2_2 * (-r1_2 + r2_2 + qx2) + (r1_2 - r2_2 + qx2)) + (-f2_2 + 3) * qy2);
        var d = -4 * qy * (qy2 + f2_2 * (qx2 + r1_2 - r2_2));
        var e = qy2 + f2_2 * (r1_2 - r2_2 + qx2);
        var dc = e * e - 4 * f2_4 * r1_2 * qx2;
        var xs = Solvers.SolveEq(new double[] { a, b, c, d, dc });

        for(var i = 0; i < xs.Length; i++)
        {
            if(CadMath.FloatEQ(xs[i].Im, 0.0))
            {
                var y = xs[i].Re;
                var x = -((((f2_2 - 1.0) * y * y + 2 * qy * y - qy2 - f2_2 * qx2 - f2_2 * r1_2 + r2_2 * f2_2)
                    / (2.0 * f2_2 * qx)));
                q.Set(x, y);
                cps.Add(new CrossPoint(q + p1, CrossPointFlag.OnLine1And2));
            }
        }

        return cps;
    }

    /// <summary>
    /// Calculates the cross points between two Bezier curves.
    /// </summary>
    /// <param name="p10">The first control point of the first Bezier curve.</param>
    /// <param name="p11">The second control point of the first Bezier curve.</param>
    /// <param name="p12">The third control point of the first Bezier curve.</param>
    /// <param name="p13">The fourth control point of the first Bezier curve.</param>
    /// <param name="p20">The first control point of the second Bezier curve.</param>
    /// <param name="p21">The second control point of the second Bezier curve.</param>
    /// <param name="p22">The third control point of the second Bezier curve.</param>
    /// <param name="p23">The fourth control point of the second Bezier curve.</param>
    /// <param name="points">The points where the Bezier curves intersect.</param>
    /// <param name="count">The number of cross points found so far.</param>
    /// <returns>The number of cross points between the two Bezier curves.</returns>
    private static int GetBeziersCrossPoints(CadPoint p10, CadPoint p11, CadPoint p12, CadPoint p13, CadPoint p20, CadPoint p21, CadPoint p22, CadPoint p23, List<CadPoint> points, int count)
    {
        if(CadPoint.PointEQ(p10, p13) && CadPoint.PointEQ(p20, p23) && CadPoint.PointEQ(p10, p20) &&
            CadPoint.PointEQ(p10, p11) && CadPoint.PointEQ(p10, p12) && CadPoint.PointEQ(p10, p21) && CadPoint.PointEQ(p10, p22))
        {
            return count;
        }

        var ext1 = BezierHelper.GetBezier3Extent(p10, p11, p12, p13);
        var ext2 = BezierHelper.GetBezier3Extent(p20, p21, p22, p23);
        if(!ext1.IsIntersect(ext2))
            return count;

        if(ext1.Width() < CrossPointBezierLengthDelta && ext1.Height() < CrossPointBezierLengthDelta &&
            ext2.Width() < CrossPointBezierLengthDelta && ext2.Height() < CrossPointBezierLengthDelta)
        {
            var bps1 = new CadPoint[] { p20, Beziers.GetBezier3Point(p20, p21, p22, p23, 0.25),
                                          Beziers.GetBezier3Point(p20, p21, p22, p23, 0.5), Beziers.GetBezier3Point(p20, p21, p22, p23, 0.75), p23 };
            var bps2 = new CadPoint[] { p10, p11, p12, p13 };

            var cps = GetPolylineBezierCrossPoint(bps1, false, bps2);
            for(var ci = 0; ci < cps.Count - 1; ci++)
            {
                var cp0 = cps[ci];
                for(var cj = ci + 1; cj < cps.Count; cj++)
                {
                    if(cp0.Flag == CrossPointFlag.OnLine1And2 && CadPoint.PointEQ(cp0.P, cps[cj].P))
                        cps[cj].Flag = CrossPointFlag.None;
                }
            }

            foreach(var cp in cps)
            {
                if(cp.Flag == CrossPointFlag.OnLine1And2)
                {
                    count++;
                    points.Add(cp.P);
                }
            }

            return count;
        }

        var bzs1 = BezierHelper.SplitBezier3(p10, p11, p12, p13, 0.5);
        var bzs2 = BezierHelper.SplitBezier3(p20, p21, p22, p23, 0.5);
        count = GetBeziersCrossPoints(bzs1[0], bzs1[1], bzs1[2], bzs1[3], bzs2[0], bzs2[1], bzs2[2], bzs2[3], points, count);
        if(count > 9)
            return count;

        count = GetBeziersCrossPoints(bzs1[3], bzs1[4], bzs1[5], bzs1[6], bzs2[0], bzs2[1], bzs2[2], bzs2[3], points, count);
        if(count > 9)
            return count;

        count = GetBeziersCrossPoints(bzs1[0], bzs1[1], bzs1[2], bzs1[3], bzs2[3], bzs2[4], bzs2[5], bzs2[6], points, count);
        if(count > 9)
            return count;

        count = GetBeziersCrossPoints(bzs1[3], bzs1[4], bzs1[5], bzs1[6], bzs2[3], bzs2[4], bzs2[5], bzs2[6], points, count);

        return count;
    }

    /// <summary>
    /// Calculates the cross points between a circle and a cardinal spline segment.
    /// </summary>
    /// <param name="p0">The control point of the cardinal spline.</param>
    /// <param name="p1">The control point of the cardinal spline.</param>
    /// <param name="p2">The control point of the cardinal spline.</param>
    /// <param name="p3">The control point of the cardinal spline.</param>
    /// <param name="tension">The tension of the cardinal spline.</param>
    /// <returns>A list of tuples representing the cross points, each containing a cross point and the corresponding parameter value.</returns>
    /// <remarks>This method calculates the intersection points between the unit circle and a cardinal spline. The cardinal spline is defined by four points: (p0, p1, p2, p3). The cross points are calculated based on the values of the parameter t between 0 and 1. The method solves the sixth-degree equation obtained by substituting the parameterized points of the cardinal spline into the equation of the circle. The solutions of the equation are the values of the parameter t corresponding to the cross points. The method then uses these values to calculate the cross points by substituting the parameterized points into the cardinal spline equation. The resulting cross points are returned as a list of tuples, each containing a cross point and the corresponding parameter value.</remarks>
    private static List<(CadPoint CP, double T)> GetCircleSplineCrossPoint(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3, double tension)
    {
        // Calculate polynomial coefficients for the spline
        var a1 = (p2.X - p0.X) * tension;
        var b1 = (p3.X - p1.X) * tension;
        var a2 = (p2.Y - p0.Y) * tension;
        var b2 = (p3.Y - p1.Y) * tension;

        var c1 = p1.X - p2.X;
        var cx3 = 2.0 * c1 + a1 + b1;
        var cx2 = -3.0 * c1 - 2.0 * a1 - b1;

        var c2 = p1.Y - p2.Y;
        var cy3 = 2.0 * c2 + a2 + b2;
        var cy2 = -3.0 * c2 - 2.0 * a2 - b2;

        var px = p1.X;
        var py = p1.Y;

        // Coefficients for t^6, t^5, ..., t^0
        double[] coeffs = new double[]
        {
            cx3*cx3 + cy3*cy3,
            2.0*cx2*cx3 + 2.0*cy2*cy3,
            2.0*a1*cx3 + cx2*cx2 + 2.0*a2*cy3 + cy2*cy2,
            2.0*px*cx3 + 2.0*a1*cx2 + 2.0*py*cy3 + 2.0*a2*cy2,
            2.0*px*cx2 + 2.0*py*cy2 + a1*a1 + a2*a2,
            2.0*px*a1 + 2.0*py*a2,
            px*px + py*py - 1.0
        };

        var ret = new List<(CadPoint, double)>();
        var roots = Solvers.SolveEq(coeffs);

        foreach(var r in roots)
        {
            // Check if root t is real and within [0, 1]
            if(CadMath.FloatEQ(r.Im, 0.0) && !CadMath.FloatLT(r.Re, 0.0) && !CadMath.FloatGT(r.Re, 1.0))
            {
                var cp = CadMath2D.Curves.Splines.GetCardinalSplinePoint(p0, p1, p2, p3, r.Re, tension);
                ret.Add((cp, r.Re));
            }
        }

        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a circle and a cubic bezier curve.
    /// </summary>
    /// <param name="bp1">The first control point of the cubic bezier curve.</param>
    /// <param name="bp2">The second control point of the cubic bezier curve.</param>
    /// <param name="bp3">The third control point of the cubic bezier curve.</param>
    /// <param name="bp4">The fourth control point of the cubic bezier curve.</param>
    /// <returns>A list of tuples containing the cross points and the corresponding parameter values.</returns>
    /// <remarks>This method calculates the intersection points between a circle and a cubic bezier curve. The circle is defined by its center point (0,0) and radius 1. The cubic bezier curve is defined by its four control points (bp1, bp2, bp3, bp4). The method solves the intersection equation x^2 + y^2 = 1 and returns a list of tuples, where each tuple contains a cross point and the corresponding value of the parameter t. Only intersection points where t is within [0, 1] are returned.</remarks>
    private static List<(CadPoint CP, double T)> GetCircleBezierCrossPoint(CadPoint bp1, CadPoint bp2, CadPoint bp3, CadPoint bp4)
    {
        // Bezier coordinates (unit circle normalized)
        var px0 = bp1.X;
        var px1 = bp2.X;
        var px2 = bp3.X;
        var px3 = bp4.X;
        var py0 = bp1.Y;
        var py1 = bp2.Y;
        var py2 = bp3.Y;
        var py3 = bp4.Y;

        var px0_2 = px0 * px0;
        var px1_2 = px1 * px1;
        var px2_2 = px2 * px2;
        var px3_2 = px3 * px3;
        var py0_2 = py0 * py0;
        var py1_2 = py1 * py1;
        var py2_2 = py2 * py2;
        var py3_2 = py3 * py3;

        // Coefficients for t^6, t^5, ..., t^0
        double[] coeffs_t = new double[]
        {
            (px0_2 + (-6.0*px1 + 6.0*px2 - 2.0*px3)*px0 + 9.0*px1_2 + (-18.0*px2 + 6.0*px3)*px1 + 9.0*px2_2 - 6.0*px3*px2 + px3_2 +
             py0_2 + (-6.0*py1 + 6.0*py2 - 2.0*py3)*py0 + 9.0*py1_2 + (-18.0*py2 + 6.0*py3)*py1 + 9.0*py2_2 - 6.0*py3*py2 + py3_2),
            (-6.0*px0_2 + (30.0*px1 - 24.0*px2 + 6.0*px3)*px0 - 36.0*px1_2 + (54.0*px2 - 12.0*px3)*px1 - 18.0*px2_2 + 6.0*px3*px2 +
             -6.0*py0_2 + (30.0*py1 - 24.0*py2 + 6.0*py3)*py0 - 36.0*py1_2 + (54.0*py2 - 12.0*py3)*py1 - 18.0*py2_2 + 6.0*py3*py2),
            (15.0*px0_2 + (-60.0*px1 + 36.0*px2 - 6.0*px3)*px0 + 54.0*px1_2 + (-54.0*px2 + 6.0*px3)*px1 + 9.0*px2_2 +
             15.0*py0_2 + (-60.0*py1 + 36.0*py2 - 6.0*py3)*py0 + 54.0*py1_2 + (-54.0*py2 + 6.0*py3)*py1 + 9.0*py2_2),
            (-20.0*px0_2 + (60.0*px1 - 24.0*px2 + 2.0*px3)*px0 - 36.0*px1_2 + 18.0*px2*px1 +
             -20.0*py0_2 + (60.0*py1 - 24.0*py2 + 2.0*py3)*py0 - 36.0*py1_2 + 18.0*py2*py1),
            (15.0*px0_2 + (-30.0*px1 + 6.0*px2)*px0 + 9.0*px1_2 +
             15.0*py0_2 + (-30.0*py1 + 6.0*py2)*py0 + 9.0*py1_2),
            (-6.0*px0_2 + 6.0*px1*px0 +
             -6.0*py0_2 + 6.0*py1*py0),
            (px0_2 + py0_2 - 1.0)
        };

        var ret = new List<(CadPoint, double)>();
        var roots = Solvers.SolveEq(coeffs_t);

        foreach(var r in roots)
        {
            if(CadMath.FloatEQ(r.Im, 0.0) && !CadMath.FloatLT(r.Re, 0.0) && !CadMath.FloatGT(r.Re, 1.0))
            {
                var restoredX = CadMath2D.Curves.Beziers.GetBezier3Value(px0, px1, px2, px3, r.Re);
                var restoredY = CadMath2D.Curves.Beziers.GetBezier3Value(py0, py1, py2, py3, r.Re);

                ret.Add((new CadPoint(restoredX, restoredY), r.Re));
            }
        }

        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a straight line and a Bezier curve.
    /// </summary>
    /// <param name="p02">The control point of the straight line.</param>
    /// <param name="bp01">The first control point of the Bezier curve.</param>
    /// <param name="bp02">The second control point of the Bezier curve.</param>
    /// <param name="bp03">The third control point of the Bezier curve.</param>
    /// <param name="bp04">The fourth control point of the Bezier curve.</param>
    /// <returns>A list of Tuple containing the cross points and their corresponding parameter t values on the Bezier curve.</returns>
    private static List<(CrossPointHelper.CrossPoint CP, double T)> GetLineBezierCrossPoint(CadPoint p02, CadPoint bp01, CadPoint bp02, CadPoint bp03, CadPoint bp04)
    {
        // Coefficients for the y-coordinate: At^3 + Bt^2 + Ct + D = 0
        var a = -bp01.Y + 3.0 * bp02.Y - 3.0 * bp03.Y + bp04.Y;
        var b = 3.0 * bp01.Y - 6.0 * bp02.Y + 3.0 * bp03.Y;
        var c = -3.0 * bp01.Y + 3.0 * bp02.Y;
        var d = bp01.Y;

        var ret = new List<(CrossPointHelper.CrossPoint, double)>();
        var roots = Solvers.SolveEq(new double[] { a, b, c, d });

        foreach(var r in roots)
        {
            // If the root has no imaginary part (within floating point limits)
            if(CadMath.FloatEQ(r.Im, 0.0))
            {
                var t = r.Re;
                var t2 = t * t;
                var t3 = t2 * t;

                // Check if t is within [0, 1]
                if(!CadMath.FloatLT(t, 0.0) && !CadMath.FloatGT(t, 1.0))
                {
                    // Calculate the x-coordinate at this t
                    var x = (-bp01.X + 3.0 * bp02.X - 3.0 * bp03.X + bp04.X) * t3 +
                            (3.0 * bp01.X - 6.0 * bp02.X + 3.0 * bp03.X) * t2 +
                            (-3.0 * bp01.X + 3.0 * bp02.X) * t + bp01.X;

                    var flag = CadMath.FloatGE(x, 0.0) &&CadMath.FloatLE(x, p02.X)
                        ? CrossPointFlag.OnLine1And2 : CrossPointFlag.OnLine2;

                    var p = new CadPoint(x, 0.0);
                    ret.Add((new CrossPointHelper.CrossPoint(p, flag), t));
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Calculates the cross parameters of a line and a Bezier curve given their coordinates.
    /// </summary>
    /// <param name="p02">The control point of the line.</param>
    /// <param name="bp01">The first control point of the Bezier curve.</param>
    /// <param name="bp02">The second control point of the Bezier curve.</param>
    /// <param name="bp03">The third control point of the Bezier curve.</param>
    /// <param name="bp04">The fourth control point of the Bezier curve.</param>
    /// <returns>A list of cross parameters, containing the cross points of the line and the Bezier curve.</returns>
    private static List<CrossPointHelper.CrossParameter> GetLineBezierCrossParameters(CadPoint p02, CadPoint bp01, CadPoint bp02, CadPoint bp03, CadPoint bp04)
    {
        var ret = new List<CrossPointHelper.CrossParameter>();
        if(CadMath.FloatEQ(p02.X, 0.0))
            return ret;

        // Coefficients for the y-coordinate: At^3 + Bt^2 + Ct + D = 0
        var a = -bp01.Y + 3.0 * bp02.Y - 3.0 * bp03.Y + bp04.Y;
        var b = 3.0 * bp01.Y - 6.0 * bp02.Y + 3.0 * bp03.Y;
        var c = -3.0 * bp01.Y + 3.0 * bp02.Y;
        var d = bp01.Y;

        var roots = Solvers.SolveEq(new double[] { a, b, c, d });
        foreach(var r in roots)
        {
            if(CadMath.FloatEQ(r.Im, 0.0))
            {
                var t = r.Re;
                var t2 = t * t;
                var t3 = t2 * t;

                // Calculate x = Ct^3 + Dt^2 + Et + F
                var x = (-bp01.X + 3.0 * bp02.X - 3.0 * bp03.X + bp04.X) * t3 +
                        (3.0 * bp01.X - 6.0 * bp02.X + 3.0 * bp03.X) * t2 +
                        (-3.0 * bp01.X + 3.0 * bp02.X) * t + bp01.X;

                var p = new CadPoint(x, 0.0);

                // t1 is the parameter on the line.
                // Since we rotated so that p02.Y is 0, the line is y=0.
                var t1 = x / p02.X;

                ret.Add(new CrossPointHelper.CrossParameter(p, t1, t));
            }
        }

        return ret;
    }

    /// <summary>
    /// Calculates the cross points between a straight line and a cardinal spline.
    /// </summary>
    /// <param name="p02">The line's endpoint coordinates.</param>
    /// <param name="sp0">The control point of the cardinal spline.</param>
    /// <param name="sp1">The control point of the cardinal spline.</param>
    /// <param name="sp2">The control point of the cardinal spline.</param>
    /// <param name="sp3">The control point of the cardinal spline.</param>
    /// <param name="tension">The tension of the cardinal spline.</param>
    /// <returns>A list of cross points and their parameters (i.e., the position of the cross point along the spline).</returns>
    private static List<(CrossPointHelper.CrossPoint CP, double T)> GetLineSplineCrossPoint(CadPoint p02, CadPoint sp0, CadPoint sp1, CadPoint sp2, CadPoint sp3, double tension)
    {
        var a1 = (sp2.Y - sp0.Y) * tension;
        var b1 = (sp3.Y - sp1.Y) * tension;

        var c1 = sp1.Y - sp2.Y;
        var a = 2.0 * c1 + a1 + b1;
        var b = -3.0 * c1 - 2.0 * a1 - b1;

        double[] coeffs = new double[]
        {
            a,  // t^3 coefficient
            b,  // t^2 coefficient
            a1, // t^1 coefficient
            sp1.Y // t^0 coefficient
        };

        var ret = new List<(CrossPointHelper.CrossPoint, double)>();
        var xs = Solvers.SolveEq(coeffs);

        foreach(var r in xs)
        {
            if(CadMath.FloatEQ(r.Im, 0.0))
            {
                var t = r.Re;
                // Check if t is within [0, 1]
                if(!CadMath.FloatLT(t, 0.0) && !CadMath.FloatGT(t, 1.0))
                {
                    // Calculate the x-coordinate of the intersection
                    var dx = CadMath2D.Curves.Splines.GetCardinalSpline(sp0.X, sp1.X, sp2.X, sp3.X, t, tension);

                    // Check if the x-coordinate is within the line and determine flag
                    var flag = CadMath.FloatGE(dx, 0.0) && CadMath.FloatLE(dx, p02.X)
                        ? CrossPointFlag.OnLine1And2
                        : CrossPointFlag.OnLine2;

                    var p = new CadPoint(dx, 0.0);
                    ret.Add((new CrossPointHelper.CrossPoint(p, flag), t));
                }
            }
        }

        return ret;
    }
}
