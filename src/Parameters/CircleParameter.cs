namespace CadMath2D.Parameters
{
    /// <summary>
    /// 円パラメータクラス
    /// </summary>
    public class CircleParameter : IFigureParameter
    {
        /// <summary>
        /// 中心
        /// </summary>
        public CadPoint P0 = new CadPoint();
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius;

        public CircleParameter() //コンストラクタ
        {
        }

        public CircleParameter(CadPoint p0, double radius) //コンストラクタ
        {
            P0.Set(p0);
            Radius = radius;
        }

        public override string ToString()
        {
            return $"Circle P0:{P0} Radius:{Radius}";
        }

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製されたパラメータを返す</returns>
        public CircleParameter Copy()
        {
            return new CircleParameter(P0, Radius);
        }

    }//class
}//namespace
