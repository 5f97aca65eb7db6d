/*
 * Holds a polyline as a list of points and a flag telling whether it is closed.
 */
using System.Collections.Generic;

namespace CadMath2D.Parameters
{
    /// <summary>
    /// ポリラインパラメータクラス
    /// </summary>
    public class PolylineParameter : IFigureParameter
    {
        /// <summary>
        /// 点列
        /// </summary>
        public List<CadPoint> Points;
        /// <summary>
        /// 閉じているかどうか
        /// </summary>
        public bool IsClosed;

        public PolylineParameter() //コンストラクタ
        {
            Points = new List<CadPoint>();
            IsClosed = false;
        }

        public PolylineParameter(IReadOnlyList<CadPoint> points, bool isClosed) //コンストラクタ
        {
            // This constructor, and Copy through it, builds Points with PolylineHelper.CopyPoints.
            // Points stays a public field that callers can change afterwards.
            Points = PolylineHelper.CopyPoints(points);
            IsClosed = isClosed;
        }

        public override string ToString()
        {
            return $"Polyline size:{Points.Count} IsClosed:{IsClosed}";
        }

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製したパラメータを返す</returns>
        public PolylineParameter Copy()
        {
            return new PolylineParameter(Points, IsClosed);
        }

    } //class
} //namespace
