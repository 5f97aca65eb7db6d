namespace CadMath2D.Parameters
{
    /// <summary>
    /// 線分パラメータクラス
    /// </summary>
    public class LineParameter : IFigureParameter
    {
        /// <summary>
        /// 始点
        /// </summary>
        public CadPoint P0;
        /// <summary>
        /// 終点
        /// </summary>
        public CadPoint P1;

        public LineParameter() //コンストラクタ
        {
            P0 = new CadPoint();
            P1 = new CadPoint();
        }

        public LineParameter(CadPoint p0, CadPoint p1) //コンストラクタ
        {
            P0 = p0.Copy();
            P1 = p1.Copy();
        }

        public LineParameter(double x1, double y1, double x2, double y2) : this(new CadPoint(x1, y1), new CadPoint(x2, y2)) //コンストラクタ
        {
        }

        public override string ToString()
        {
            return $"Line P0:{P0} P1:{P1}";
        }

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製されたパラメータを返す</returns>
        public LineParameter Copy()
        {
            return new LineParameter(P0, P1);
        }

        /// <summary>
        /// 平行移動する
        /// </summary>
        /// <param name="dp">移動量</param>
        public void Offset(CadPoint dp)
        {
            P0.Offset(dp);
            P1.Offset(dp);
        }

        /// <summary>
        /// 回転する
        /// </summary>
        /// <param name="p">回転の中心</param>
        /// <param name="angleRad">回転角度[radian]</param>
        public void Rotate(CadPoint p, double angleRad)
        {
            P0.Rotate(p, angleRad);
            P1.Rotate(p, angleRad);
        }

        /// <summary>
        /// 拡縮する
        /// </summary>
        /// <param name="p">拡縮の中心</param>
        /// <param name="mx">拡縮率x</param>
        /// <param name="my">拡縮率y</param>
        public void Scale(CadPoint p, double mx, double my)
        {
            P0.Magnify(p, mx, my);
            P1.Magnify(p, mx, my);
        }

        /// <summary>
        /// 変形する
        /// </summary>
        /// <param name="m">変形行列</param>
        public void Transform(TransformMatrix m)
        {
            P0 = m * P0;
            P1 = m * P1;
        }
        public static CrossPointHelper.CrossPoint GetCrossPoint(LineParameter lp0, LineParameter lp1)
        {
            return CrossPointHelper.GetCrossPoint(lp0.P0, lp0.P1, lp1.P0, lp1.P1);
        }
    } //class
}//namespace
