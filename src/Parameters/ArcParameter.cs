/*
 * Holds a circular arc as a center, a radius, and start and sweep angles in degrees. It provides
 * copying, its two end points and angle normalization.
 */
namespace CadMath2D.Parameters
{
    /// <summary>
    /// 円弧パラメータクラス
    /// </summary>
    public class ArcParameter : IFigureParameter
    {
        /// <summary>
        /// 円弧中心
        /// </summary>
        public CadPoint P0 = new CadPoint();
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius;
        /// <summary>
        /// 始角[degree]
        /// </summary>
        public double StartAngle;
        /// <summary>
        /// 開角[degree]
        /// </summary>
        public double SweepAngle;

        public ArcParameter() //コンストラクタ
        {
        }

        public ArcParameter(CadPoint p0, double radius, double startDeg, double sweepDeg) //コンストラクタ
        {
            P0.Set(p0);
            Radius = radius;
            StartAngle = startDeg;
            SweepAngle = sweepDeg;
        }

        //-----------
        //### Methods
        //-----------

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製された円弧パラメータを返す</returns>
        public ArcParameter Copy()
        {
            return new ArcParameter(P0, Radius, StartAngle, SweepAngle);
        }

        /// <summary>
        /// 始点を返す
        /// </summary>
        /// <returns>始点を返す</returns>
        public CadPoint GetStartPoint()
        {
            return CadPoint.Pole(P0, Radius, 1, CadMath.DegToRad(StartAngle));
        }

        /// <summary>
        /// 終点を返す
        /// </summary>
        /// <returns>終点を返す</returns>
        public CadPoint GetEndPoint()
        {
            // The end lies at StartAngle + SweepAngle, so a negative sweep runs the other way.
            // Example: start 30 and sweep 60 give the point at 90 degrees from the center, at
            // distance Radius.
            return CadPoint.Pole(P0, Radius, 1, CadMath.DegToRad(StartAngle + SweepAngle));
        }

        /// <summary>
        /// 全周の場合に開角を0に調整する
        /// </summary>
        /// <returns>調整したかどうか</returns>
        public bool Normalize()
        {
            // The fields are passed by reference, so NormalizeArcAngle updates them in place.
            return CadMath.NormalizeArcAngle(ref StartAngle, ref SweepAngle);
        }

        public override string ToString()
        {
            return $"Arc P0:{P0} R:{Radius} SA:{StartAngle} SW:{SweepAngle}";
        }

    } //class
} //namespace
