/*
 * Static geometry helpers on CadPoint. They test whether a point lies on a segment or inside a
 * triangle, give a point's parameter along a segment, and measure signed angles between two
 * directions. They also build angle bisectors of two lines and refit a rotated rectangle after
 * scaling or a matrix transform. Most results come from CadPoint.Dot and CadPoint.Cross on
 * difference vectors, compared through CadMath's tolerant FloatEQ/GE/LE. The bisector and
 * rectangle methods also use CrossPointHelper.GetCrossPoint and GetPerpPoint. No state is kept
 * between calls; local vectors are normalised, rotated or scaled in place through Unit, Rotate and
 * Magnify.
 */
namespace CadMath2D
{
    #region Using Directives
    using System;

    using CadMath2D.Parameters;
    using static CadMath2D.CrossPointHelper;
    #endregion Using Directives

    /// <summary>
    /// CadPoint用拡張メソッドクラス
    /// </summary>
    public static class CadPointHelper
    {
        #region Methods
        /// <summary>
        /// 点が線分上に存在するかを取得
        /// </summary>
        /// <param name="p0">線の始点</param>
        /// <param name="p1">線の終点</param>
        /// <param name="p">判定する点</param>
        /// <returns>存在する場合はtrue、存在しない場合はfalse</returns>
        public static bool IsPointOnLine(CadPoint p0, CadPoint p1, CadPoint p)
        {
            // A cross product of zero, within CadMath tolerance, puts p on the infinite line
            // through p0 and p1. The parameter test below then limits it to the segment itself.
            if (CadMath.FloatEQ(CadPoint.Cross(p1 - p0, p - p0), 0))
            {
                //  線分のパラメータ
                CadPoint v = p1 - p0;
                // t is the projection of p - p0 onto v divided by |v|², so p0 maps to 0 and p1 to
                // 1. For example, p0=(0,0), p1=(4,0), p=(2,0) gives t=0.5 and true, while p=(5,0)
                // gives 1.25 and false.
                double t = CadPoint.Dot(p - p0, v) / CadPoint.Dot(v, v);
                // Both endpoints count as on the segment, with tolerance on each bound.
                if (CadMath.FloatGE(t, 0) && CadMath.FloatLE(t, 1))
                {
                    //  p0からpまでの比率がt(0≦t≦1)
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 指定点が線分p0-p1を何対何に分割するか
        /// </summary>
        /// <param name="p0">線の始点</param>
        /// <param name="p1">線の終点</param>
        /// <param name="p">判定する点</param>
        public static double GetPointParameter(CadPoint p0, CadPoint p1, CadPoint p)
        {
            CadPoint v = p1 - p0;
            // This is the same projection as IsPointOnLine without the collinearity test. An
            // off-line point gets the parameter of its perpendicular foot, and results below 0 or
            // above 1 lie beyond p0 or p1. For example, p0=(0,0), p1=(10,0), p=(3,7) gives 0.3.
            return CadPoint.Dot(p - p0, v) / CadPoint.Dot(v, v);
        }

        /// <summary>
        /// 指定パラメータで線分p0-p1を分割する点
        /// </summary>
        /// <param name="p0">線の始点</param>
        /// <param name="p1">線の終点</param>
        /// <param name="t">分割比率(0以上1以下)</param>
        public static CadPoint GetPointByParameter(CadPoint p0, CadPoint p1, double t)
            => p0 + (p1 - p0) * t;

        /// <summary>
        /// Complex型に変換
        /// </summary>
        /// <param name="p">点</param>
        /// <returns>複素数</returns>
        public static Complex ToComplex(CadPoint p) => new Complex(p.X, p.Y);

        /// <summary>
        /// CadPoint型に変換
        /// </summary>
        /// <param name="c">複素数</param>
        /// <returns>点</returns>
        public static CadPoint ToCadPoint(Complex c) => new CadPoint(c.Re, c.Im);

        /// <summary>
        /// 方位角を計算
        /// </summary>
        /// <param name="p11">線分1始点</param>
        /// <param name="p12">線分1終点</param>
        /// <param name="p21">線分2始点</param>
        /// <param name="p22">線分2終点</param>
        /// <returns>角度(180度基準)</returns>
        public static double GetAngle(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22)
        {
            // Each line is reduced to a direction vector, so only the directions matter, not where
            // the segments sit.
            CadPoint p1 = p12 - p11;
            CadPoint p2 = p22 - p21;
            // If either segment has zero length, the method returns 0 before Unit could be asked
            // to normalise a zero vector.
            if (p1.IsZero() | p2.IsZero()) { return 0; }
            p1.Unit();
            p2.Unit();
            // Acos of the dot product of the two unit vectors gives the unsigned angle in radians,
            // from 0 to π.
            double cos = Math.Acos(Math.Clamp(CadPoint.Dot(p1, p2), -1d, 1d));
            return CadPoint.Cross(p1, p2) < 0 ? -cos : cos;
        }

        /// <summary>
        /// 点p0における直線p1-p2の角度
        /// </summary>
        public static double GetAngle(CadPoint p0, CadPoint p1, CadPoint p2)
            => GetAngle(p0, p1, p0, p2);

        /// <summary>
        /// 2角の二等分線を求める
        /// </summary>
        /// <param name="p11">線分1始点</param>
        /// <param name="p12">線分1終点</param>
        /// <param name="p21">線分2始点</param>
        /// <param name="p22">線分2終点</param>
        /// <returns>2角の二等分線(点は交点)</returns>
        public static CadPoint[] GetMidLine(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22)
        {
            // A real crossing takes the bisector branch below. The None flag (parallel lines) instead makes a
            // midline from the averaged endpoints.
            CrossPoint cp = GetCrossPoint(p11, p12, p21, p22);
            if (cp.Flag == CrossPointFlag.None)
            {
                //平行・同一線上
                CadPoint p1 = p12 - p11;
                CadPoint p2 = p22 - p21;
                // Opposed directions pair each start point with the other line's end point, so the
                // midline does not collapse. For example, (0,0)-(10,0) with (10,2)-(0,2) gives
                // (0,1) and (10,1). Pairing start with start would give (5,1) twice.
                if (CadPoint.Dot(p1, p2) < 0)
                {
                    return new CadPoint[]
                        {
                    (p11 + p22) * 0.5,
                    (p12 + p21) * 0.5,
                        };
                }
                else
                {
                    return new CadPoint[]
                        {
                    (p11 + p21) * 0.5,
                    (p12 + p22) * 0.5,
                        };
                }
            }
            else
            {
                CadPoint n11 = p11 - cp.P;
                CadPoint n12 = p12 - cp.P;
                CadPoint n21 = p21 - cp.P;
                CadPoint n22 = p22 - cp.P;
                // For each line, the endpoint farther from the crossing is used. This keeps the
                // direction non-zero when one endpoint sits on the crossing and makes it point
                // along the body of the segment.
                CadPoint n1 = n11.Hypot() < n12.Hypot() ? n12 : n11;
                CadPoint n2 = n21.Hypot() < n22.Hypot() ? n22 : n21;
                n1.Unit();
                n2.Unit();
                // Because n1 and n2 are unit vectors, n1 + n2 bisects the angle between them and
                // n1 - n2 bisects the adjacent angle. The result is the crossing point followed by
                // one point on each bisector, one unit of each direction away.
                return new CadPoint[] { cp.P, n1 + n2 + cp.P, n1 - n2 + cp.P };
            }
        }

        /// <summary>
        /// 2角の二等分線を求める
        /// </summary>
        /// <param name="p11">線分1始点</param>
        /// <param name="p12">線分1終点</param>
        /// <param name="p21">線分2始点</param>
        /// <param name="p22">線分2終点</param>
        /// <param name="p">二等分線側の点</param>
        /// <returns>2角の二等分線(点は交点)</returns>
        public static CadPoint[] GetMidLine(CadPoint p11, CadPoint p12, CadPoint p21, CadPoint p22, CadPoint p)
        {
            CrossPoint cp = GetCrossPoint(p11, p12, p21, p22);
            if (cp.Flag == CrossPointFlag.None)
            {
                //平行・同一線上
                CadPoint p1 = p12 - p11;
                CadPoint p2 = p22 - p21;
                if (CadPoint.Dot(p1, p2) < 0)
                {
                    return new CadPoint[]
                        {
                    (p11 + p22) * 0.5,
                    (p12 + p21) * 0.5,
                        };
                }
                else
                {
                    return new CadPoint[]
                        {
                    (p11 + p21) * 0.5,
                    (p12 + p22) * 0.5,
                        };
                }
            }
            else
            {
                // np is the direction from the crossing toward the selector point p. The signs of
                // its cross products with n1 and n2 pick which of the four angles p lies in.
                CadPoint np = p - cp.P;
                CadPoint n11 = p11 - cp.P;
                CadPoint n12 = p12 - cp.P;
                CadPoint n21 = p21 - cp.P;
                CadPoint n22 = p22 - cp.P;
                CadPoint n1 = n11.Hypot() < n12.Hypot() ? n12 : n11;
                CadPoint n2 = n21.Hypot() < n22.Hypot() ? n22 : n21;
                n1.Unit();
                n2.Unit();
                double c1 = CadPoint.Cross(n1, np);
                double c2 = CadPoint.Cross(np, n2);
                if (CadMath.FloatEQ(c1, 0))
                {
                    if (c2 >= 0)
                    {
                        return new CadPoint[]
                        {
                            cp.P,
                            n1 + n2 + cp.P,
                            -n1 + n2 + cp.P,
                        };
                    }
                    else
                    {
                        return new CadPoint[]
                        {
                            cp.P,
                            n1 - n2 + cp.P,
                            -n1 - n2 + cp.P,
                        };
                    }
                }
                else if (CadMath.FloatEQ(c2, 0))
                {
                    if (c1 >= 0)
                    {
                        return new CadPoint[]
                        {
                           cp.P,
                           n1 + n2 + cp.P,
                           n1 - n2 + cp.P,
                        };
                    }
                    else
                    {
                        return new CadPoint[]
                        {
                            cp.P,
                            -n1 + n2 + cp.P,
                            -n1 - n2 + cp.P,
                        };
                    }
                }
                else if (c1 >= 0 && c2 >= 0)
                {
                    // In the general case only two points come back: the crossing and one point
                    // fixing the bisector of the angle selected by the signs of c1 and c2.
                    return new CadPoint[] { cp.P, n1 + n2 + cp.P };
                }
                else if (c1 < 0 && c2 >= 0)
                {
                    return new CadPoint[] { cp.P, -n1 + n2 + cp.P };
                }
                else if (c1 >= 0 && c2 < 0)
                {
                    return new CadPoint[] { cp.P, n1 - n2 + cp.P };
                }
                else
                {
                    return new CadPoint[] { cp.P, -n1 - n2 + cp.P };
                }
            }
        }

        /// <summary>
        /// 指定点が三角形の内側にあるか
        /// </summary>
        public static bool PtInTriangle(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p)
        {
            // Each cross product gives the side of one edge on which p lies, seen from p. All
            // three agreeing means inside for either winding order of the triangle.
            bool res1 = CadMath.FloatLE(CadPoint.Cross(p1 - p, p0 - p), 0);
            bool res2 = CadMath.FloatLE(CadPoint.Cross(p2 - p, p1 - p), 0);
            bool res3 = CadMath.FloatLE(CadPoint.Cross(p0 - p, p2 - p), 0);
            return (res1 == res2) && (res2 == res3);
        }

        /// <summary>
        /// 回転後の長方形との平行性を保ったまま拡大
        /// </summary>
        /// <param name="width">長方形の幅</param>
        /// <param name="height">長方形の高さ</param>
        /// <param name="angleDeg">回転角度</param>
        /// <param name="mx">X方向の倍率</param>
        /// <param name="my">Y方向の倍率</param>
        /// <returns>回転後の長方形の幅・長さ・角度</returns>
        public static RectParameter MagnifyRotatedRectangle(double width, double height, double angleDeg, double mx, double my)
        {
            // A zero width would make pw a zero vector, with no line left for the perpendicular
            // foot below. The inputs are returned unchanged instead.
            if (CadMath.FloatEQ(width, 0))
            {
                //矩形変換をしても変わらないので入力値そのまま
                return new RectParameter(width, height, angleDeg);
            }
            CadPoint pw = new CadPoint(width, 0);
            CadPoint ph = new CadPoint(0, height);
            double rad = CadMath.DegToRad(angleDeg);
            pw.Rotate(rad);
            ph.Rotate(rad);
            // Unequal mx and my shear the rotated rectangle into a parallelogram. The code below
            // refits a rectangle that keeps the width edge's direction and length.
            pw.Magnify(mx, my);
            ph.Magnify(mx, my);
            //幅は原点からpwまでの距離
            double w = pw.Hypot();
            // The height is the distance from ph to its perpendicular foot on the line from the
            // origin through pw, i.e. the parallelogram's height over the width edge. For example,
            // width 2, height 1, angle 0, mx 3, my 2 gives w=6 and h=2.
            double h = (GetPerpPoint(new CadPoint(), pw, ph).P - ph).Hypot();
            // The new rotation is the direction of the transformed width edge, in degrees as
            // returned by GetAngle360.
            double deg = pw.GetAngle360();
            return new RectParameter(w, h, deg);
        }

        /// <summary>
        /// 回転後の長方形との平行性を保ったまま拡大
        /// </summary>
        /// <param name="width">長方形の幅</param>
        /// <param name="height">長方形の高さ</param>
        /// <param name="angleDeg">回転角度</param>
        /// <param name="m">変換行列</param>
        public static RectParameter TransformedRectangle(double width, double height, double angleDeg, Matrix2D m)
        {
            // This is the same refit as MagnifyRotatedRectangle, with an arbitrary Matrix2D in
            // place of per-axis scaling.
            if (CadMath.FloatEQ(width, 0))
            {
                //矩形変換をしても変わらないので入力値そのまま
                return new RectParameter(width, height, angleDeg);
            }
            CadPoint pw = new CadPoint(width, 0);
            CadPoint ph = new CadPoint(0, height);
            double rad = CadMath.DegToRad(angleDeg);
            pw.Rotate(rad);
            ph.Rotate(rad);
            // Both edge vectors are sent through m after rotation. Any shear or unequal scale in m
            // then turns the rectangle into a parallelogram, which the lines below refit.
            pw = m * pw;
            ph = m * ph;
            //幅は原点からpwまでの距離
            double w = pw.Hypot();
            double h = (GetPerpPoint(new CadPoint(), pw, ph).P - ph).Hypot();
            double deg = pw.GetAngle360();
            return new RectParameter(w, h, deg);
        }
        #endregion Methods
    }
}
