namespace CadMath2D.Parameters
{
    /// <summary>
    /// 長方形パラメータ
    /// </summary>
    public class RectParameter : IFigureParameter
    {
        /// <summary>
        /// 幅
        /// </summary>
        public double Width;
        /// <summary>
        /// 高さ
        /// </summary>
        public double Height;
        /// <summary>
        /// 角度[degree]
        /// </summary>
        public double AngleDeg;

        public RectParameter(double width, double height, double angleDeg) //コンストラクタ
        {
            Width = width;
            Height = height;
            AngleDeg = angleDeg;
        }

        public override string ToString()
        {
            return $"Rect Width:{Width} Height:{Height} AngleDeg:{AngleDeg}";
        }
    } // class
} //namespace
