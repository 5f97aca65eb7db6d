/*
 * Holds an ellipse as a center, a radius along its own x axis, a flatness that gives the other
 * semi-axis as radius × flatness, and a rotation angle in degrees. Rotate, Scale and Transform
 * move the center and recompute radius, flatness and angle. The static TransformOval and Scale do
 * the shape math and are also used by OvalArcParameter.
 */
using System;

namespace CadMath2D.Parameters
{
    /// <summary>
    /// 長円パラメータクラス
    /// </summary>
    public class OvalParameter : IFigureParameter
    {
        /// <summary>
        /// 中心
        /// </summary>
        public CadPoint P0;
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius;
        /// <summary>
        /// 扁平率
        /// </summary>
        public double Flatness;
        /// <summary>
        /// 角度[degree]
        /// </summary>
        public double Angle;

        public OvalParameter() //コンストラクタ
        {
            P0 = new CadPoint();
        }

        public OvalParameter(CadPoint p0, double radius, double flatness, double angleDeg) //コンストラクタ
        {
            P0 = p0.Copy();
            Radius = radius;
            Flatness = flatness;
            Angle = angleDeg;
        }

        //-----------
        //### Methods
        //-----------

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製したパラメータを返す</returns>
        public OvalParameter Copy()
        {
            return new OvalParameter(P0.Copy(), Radius, Flatness, Angle);
        }

        /// <summary>
        /// 扁平率が1の場合は角度を0にし、扁平率が1以外の場合は角度が90度の倍数になったら、扁平率の逆数にして角度を0にする
        /// </summary>
        public void Normalize()
        {
            // An ellipse is unchanged by a 180 degree turn, and a 90 degree turn equals swapping
            // its axes. Example: radius 10, flatness 0.5 and angle 90 become radius 5, flatness 2
            // and angle 0. Angles that are not multiples of 90 are kept.
            Angle = CadMath.NormalizeAngle360(Angle);
            if (CadMath.FloatEQ(Angle, 0)) { return; }
            if (CadMath.FloatEQ(Flatness, 1)) { Angle = 0; return; }
            if (CadMath.FloatEQ(Angle % 180, 0)) { Angle = 0; return; }
            if (CadMath.FloatEQ(Angle % 90, 0))
            {
                Angle = 0;
                Radius *= Flatness;
                Flatness = 1 / Flatness;
                return;
            }
        }

        /// <summary>
        /// 回転する
        /// </summary>
        /// <param name="p0">回転の中心</param>
        /// <param name="rad">回転角度[radian]</param>
        public void Rotate(CadPoint p0, double rad)
        {
            var deg = CadMath.RadToDeg(rad);
            Angle = CadMath.NormalizeAngle360(Angle + deg);
            P0.Rotate(p0, rad);
        }

        /// <summary>
        /// 拡縮する
        /// </summary>
        /// <param name="p0">拡縮の中心</param>
        /// <param name="mx">拡縮率x</param>
        /// <param name="my">拡縮率y</param>
        public void Scale(CadPoint p0, double mx, double my)
        {
            P0.Magnify(p0, mx, my);
            var scaled = Scale(Radius, Flatness, Angle, mx, my);
            Radius = scaled.Radius;
            Flatness = scaled.Flatness;
            Angle = scaled.Angle;
        }

        /// <summary>
        /// 変形する
        /// </summary>
        /// <param name="m">変形行列</param>
        public void Transform(TransformMatrix m)
        {
            P0 = m * P0;
            // The translation has already moved the center, so only the linear part remains. A
            // singular linear part is refused with an exception.
            var mtxA = new Matrix2D(m.A, m.B, m.C, m.D);
            if (!mtxA.IsInvertible)
            {
                throw new ArithmeticException("OvalParameter.Transform : Matrix2D can not invert");
            }
            var transformed = TransformOval(Radius, Flatness, Angle, mtxA);
            Radius = transformed.Radius;
            Flatness = transformed.Flatness;
            Angle = transformed.Angle;
            Normalize();
        }

        /// <summary>
        /// 楕円を行列で変形した後の楕円の大きさと角度を返す
        /// </summary>
        /// <param name="radius">変形する楕円の半径</param>
        /// <param name="flatness">変形する楕円の扁平率</param>
        /// <param name="angleDeg">変形する楕円の角度[degree]</param>
        /// <param name="m">変形する行列</param>
        /// <returns>変形後の楕円</returns>
        /// <exception cref="Exception">行列が逆行列を持たないか、固有値がない場合</exception>
        internal static (double Radius, double Flatness, double Angle) TransformOval(double radius, double flatness, double angleDeg, Matrix2D m)
        {
            if (!m.IsInvertible)
            {
                throw new Exception("TransformOval:Matrix not Invertible, so not transform.");
            }
            var minv = m.InvertedMatrix();  //逆行列
            //----
            var a = 1.0;  //長軸半径
            var b = flatness; // 短軸半径
            var th1 = -CadMath.DegToRad(angleDeg); //回転角[radian]
            var cth = Math.Cos(th1);
            var sth = Math.Sin(th1);
            // P is the quadratic form of the radius-1 ellipse turned by angleDeg, so its points x
            // satisfy xᵀ·P·x = 1. Negating the angle gives the off-diagonal term the sign that
            // this rotation needs.
            var p11 = cth * cth / (a * a) + sth * sth / (b * b);
            var p12 = sth * sth / (a * a) + cth * cth / (b * b);
            var p22 = cth * sth * (-1 / (a * a) + 1 / (b * b));
            var P = new Matrix2D(p11, p22, p22, p12);
            // Mapped points are y = m·x, so x = minv·y and the new form is minvᵀ·P·minv.
            var PP = minv.TransposedMatrix() * P * minv;
            // The eigenvalues of the symmetric form solve λ² − trace·λ + det = 0. Each eigenvalue
            // equals 1/semi-axis², so each semi-axis is 1/√λ.
            var delta2 = Solvers.QuadEq(1, -(PP.A11 + PP.A22), PP.A11 * PP.A22 - PP.A12 * PP.A12); //２次方程式の解
            if (delta2.Length == 0)
            {
                throw new Exception("TransformOval: No eigenvalues, so not transform.");
            }
            //----
            double A; //長軸半径
            double B; //短軸半径
            // One root means equal eigenvalues, so the form is a multiple of the identity.
            // Example: flatness 1 with m = 2·identity gives 0.25·identity, so A = 2, B = √4 / 2 =
            // 1, and the radius doubles.
            if (delta2.Length == 1)
            {
                A = Math.Sqrt(1 / PP.A11);
                B = Math.Sqrt(1 / PP.A22) / A;
            }
            else
            {
                // B is the ratio of the second semi-axis to the first. A scales the input radius
                // because P was built for radius 1.
                A = Math.Sqrt(1 / delta2[0]);
                B = Math.Sqrt(1 / delta2[1]) / A;
            }
            //----
            var cy = PP.A11 - 1 / (A * A);
            var ct = -PP.A12;
            var th2 = CadMath.FloatEQ(cy, 0) ? 0 : CadMath.FloatEQ(ct, 0) ? 90 : CadMath.RadToDeg360(Math.Atan2(cy, ct));
            return (Radius: A * radius, Flatness: B, Angle: th2);
        }

        /// <summary>
        /// 楕円を拡縮した後の楕円の大きさと角度を返す
        /// </summary>
        /// <param name="radius">拡縮する楕円の半径</param>
        /// <param name="flatness">拡縮する楕円の扁平率</param>
        /// <param name="angleDeg">拡縮する楕円の角度[degree]</param>
        /// <param name="mx">x方向の拡縮率</param>
        /// <param name="my">y方向の拡縮率</param>
        /// <returns>拡縮後の楕円</returns>
        internal static (double Radius, double Flatness, double Angle) Scale(double radius, double flatness, double angleDeg, double mx, double my)
        {
            // A circle is treated as unrotated, since its angle does not matter. When the axes lie
            // along x and y, each semi-axis is simply stretched by the factor along it. Example:
            // radius 10, flatness 0.5, angle 0, mx 2 and my 3 give radius 20, flatness 0.75 and
            // angle 0.
            var th1 = CadMath.FloatEQ(flatness, 1) ? 0 : CadMath.DegToRad(angleDeg); //回転角[radian]
            var cth = Math.Cos(th1);
            var sth = Math.Sin(th1);
            // At 90 or 270 degrees the radius lies along y, so my scales it and flatness scales by
            // mx/my.
            if (CadMath.FloatEQ(cth, 0))
            {
                return (Math.Abs(radius * my), Math.Abs(flatness * mx / my), angleDeg);
            }
            if (CadMath.FloatEQ(sth, 0))
            {
                return (Math.Abs(radius * mx), Math.Abs(flatness * my / mx), 0);
            }
            // For other angles, the new axis direction comes from tth, b becomes the new flatness
            // and a the radius factor. A near-zero tth returns the input unchanged. Absolute
            // values keep the results positive when a factor is negative.
            var r1 = mx * (cth - flatness * flatness * cth) / (my * (sth + (flatness * cth * flatness * cth) / sth));
            var r2 = mx * (cth + flatness * sth * flatness * sth / cth) / (my * (sth - flatness * flatness * sth));
            var r3 = Math.Sqrt(-2 * r1 * r2 + 4 * r1 * r1 + r1 * r1 * r2 * r2 + 1);
            var tth = 1 / r1 * (-r1 * r2 + r3 + 1) / 2;
            if (CadMath.FloatEQ(tth, 0))
            {
                return (radius, flatness, angleDeg);
            }
            var th2 = Math.Atan(tth);
            var sth2 = Math.Sin(th2);
            var cth2 = Math.Cos(th2);
            var b = Math.Sqrt((-cth2 * cth2 + r2 * cth2 * sth2) / (r2 * cth2 * sth2 + sth2 * sth2));
            //-------
            var f0 = sth / Math.Sqrt(flatness * flatness * cth * cth + sth * sth);
            var f1 = flatness * cth / Math.Sqrt(flatness * flatness * cth * cth + sth * sth);
            var g0 = sth2 / Math.Sqrt(b * b * cth2 * cth2 + sth2 * sth2);
            var g1 = b * cth2 / Math.Sqrt(b * b * cth2 * cth2 + sth2 * sth2);
            var a = mx * (f0 * cth - flatness * f1 * sth) / (g0 * cth2 - b * g1 * sth2); //長軸の拡縮
            return (Math.Abs(radius * a), Math.Abs(b), CadMath.RadToDeg360(th2));
        }
    } //class
} //namespace
