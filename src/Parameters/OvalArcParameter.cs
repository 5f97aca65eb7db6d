/*
 * Holds an elliptical arc. The point at parameter angle t is radius·(cos t, flatness·sin t),
 * rotated by Angle and moved to P0. Scale and Transform change the ellipse through OvalParameter's
 * static helpers. They then rebuild the start and sweep by sending two sample points of the arc
 * through the same change.
 */
using System;

namespace CadMath2D.Parameters
{
    /// <summary>
    /// 楕円弧パラメータクラス
    /// </summary>
    public class OvalArcParameter : IFigureParameter
    {
        /// <summary>
        /// 座標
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
        public double Angle; //角度
        /// <summary>
        /// 始角
        /// </summary>
        public double StartAngle;
        /// <summary>
        /// 開角
        /// </summary>
        public double SweepAngle;

        public OvalArcParameter() //コンストラクタ
        {
            P0 = new CadPoint();
        }

        public OvalArcParameter(CadPoint p0, double radius, double flatness, double angleDeg, double startDeg, double sweepDeg) //コンストラクタ
        {
            P0 = p0.Copy();
            Radius = radius;
            Flatness = flatness;
            Angle = angleDeg;
            StartAngle = startDeg;
            SweepAngle = sweepDeg;
        }

        //-----------
        //### Methods
        //-----------

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製されたパラメータを返す</returns>
        public OvalArcParameter Copy()
        {
            return new OvalArcParameter(P0.Copy(), Radius, Flatness, Angle, StartAngle, SweepAngle);
        }

        /// <summary>
        /// 回転する
        /// </summary>
        /// <param name="p0">回転の中心</param>
        /// <param name="rad">回転角度[radian]</param>
        public void Rotate(CadPoint p0, double rad)
        {
            // Only Angle changes here, because start and sweep are measured in the ellipse's own
            // frame.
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
            var th0 = CadMath.DegToRad(Angle);
            var th1 = CadMath.DegToRad(StartAngle);
            // The samples are taken at the start and a quarter of the way along the sweep. A full
            // turn keeps them at most 90 degrees apart, so four times their measured difference
            // after the change gives back the sweep.
            var th2 = CadMath.DegToRad(StartAngle + (SweepAngle / 4));
            var line = new[] { new CadPoint(Math.Cos(th1), Flatness * Math.Sin(th1)), new CadPoint(Math.Cos(th2), Flatness * Math.Sin(th2)) };
            foreach (var p in line)
            {
                p.Rotate(th0);
                p.Magnify(mx, my);
            }

            P0.Magnify(p0, mx, my);
            var scaled = OvalParameter.Scale(Radius, Flatness, Angle, mx, my);
            Radius = scaled.Radius;
            Flatness = scaled.Flatness;
            Angle = scaled.Angle;

            var th3 = CadMath.DegToRad(Angle);
            foreach (var p in line)
            {
                // Rotating by the new angle and dividing y by the new flatness turns the samples
                // into directions whose angles are the new parameter angles. Example: mx = my = 2
                // on a circle arc with start 30 and sweep 120 keeps the samples at 30 and 60
                // degrees, so the start stays 30 and the sweep stays 4 × 30 = 120.
                p.Rotate(-th3);
                p.Y /= Flatness;
            }
            var p21 = line[1].RotatePoint(-line[0].GetAngle());
            StartAngle = line[0].GetAngle360();
            SweepAngle = CadMath.RadToDeg(p21.GetAngle()) * 4;
        }

        /// <summary>
        /// 変形する
        /// </summary>
        /// <param name="m">変形行列</param>
        public void Transform(TransformMatrix m)
        {
            P0 = m * P0;
            // Only the linear part of m reshapes the ellipse; the full matrix has already moved
            // the center.
            var mtxA = new Matrix2D(m.A, m.B, m.C, m.D);
            if (!mtxA.IsInvertible)
            {
                throw new ArithmeticException("OvalParameter.Transform : Matrix2D can not invert");
            }

            var th0 = CadMath.DegToRad(Angle);
            var th1 = CadMath.DegToRad(StartAngle);
            var th2 = CadMath.DegToRad(StartAngle + (SweepAngle / 4));
            var line = new[] { new CadPoint(Math.Cos(th1), Flatness * Math.Sin(th1)), new CadPoint(Math.Cos(th2), Flatness * Math.Sin(th2)) };
            foreach (var p in line)
            {
                p.Rotate(th0);
                p.Set(mtxA * p);
            }
            var transformed = OvalParameter.TransformOval(Radius, Flatness, Angle, mtxA);
            Radius = transformed.Radius;
            Flatness = transformed.Flatness;
            Angle = transformed.Angle;
            // Normalize runs before th3 is read, so a result with flatness 1 is measured against
            // an angle of 0.
            Normalize();

            var th3 = CadMath.DegToRad(Angle);
            foreach (var p in line)
            {
                p.Rotate(-th3);
                p.Y /= Flatness;
            }
            var p21 = line[1].RotatePoint(-line[0].GetAngle());
            StartAngle = line[0].GetAngle360();
            SweepAngle = CadMath.RadToDeg(p21.GetAngle()) * 4;
        }

        /// <summary>
        /// 始点を返す
        /// </summary>
        /// <returns>始点</returns>
        public CadPoint GetStartPoint()
        {
            return GetPoint(StartAngle);
        }

        /// <summary>
        /// 終点を返す
        /// </summary>
        /// <returns>終点</returns>
        public CadPoint GetEndPoint()
        {
            return GetPoint(StartAngle + SweepAngle);
        }

        /// <summary>
        /// 全周の場合に開角を0に調整する
        /// </summary>
        /// <returns>調整したかどうか</returns>
        public bool Normalize()
        {
            bool ret = false;
            var start = StartAngle;
            var sweep = SweepAngle;
            // Start and sweep are normalized on copies and written back only when a change is
            // reported. The return value covers only that step.
            if (CadMath.NormalizeArcAngle(ref start, ref sweep))
            {
                StartAngle = start;
                SweepAngle = sweep;
                ret = true;
            }
            Angle = CadMath.NormalizeAngle360(Angle);
            // Turning a circle by Angle equals shifting its start angle, so Angle is folded into
            // StartAngle. Example: start 10 with Angle 30 becomes start 40 with Angle 0.
            if (CadMath.FloatEQ(Flatness, 1) && !CadMath.FloatEQ(Angle, 0))
            {
                StartAngle = CadMath.NormalizeAngle360(start + Angle);
                Angle = 0;
            }

            return ret;
        }

        private CadPoint GetPoint(double deg)
        {
            var p = CadPoint.Pole(CadMath.DegToRad(deg)) * Radius;
            p.Magnify(1, Flatness);
            var th = CadMath.DegToRad(Angle);
            p.Rotate(th);
            p.Offset(P0);
            return p;
        }
    } //class
} //namespace
