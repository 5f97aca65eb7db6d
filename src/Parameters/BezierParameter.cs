/*
 * Stores a cubic Bézier path as one flat list: a first point, then triples of control point 1,
 * control point 2 and end point. A path of n curves therefore holds 1 + 3n points.
 */
using System.Collections.Generic;
using System.Linq;

namespace CadMath2D.Parameters
{
    /// <summary>
    /// ベジエパラメータクラス
    /// </summary>
    public class BezierParameter : IFigureParameter
    {
        /// <summary>
        /// 点列
        /// </summary>
        private List<CadPoint> mPoints;
        public IReadOnlyList<CadPoint> Points => mPoints; //読み出し専用プロパティ

        public BezierParameter() //コンストラクタ
        {
            mPoints = new List<CadPoint>();
        }

        public BezierParameter(IReadOnlyList<CadPoint> points) //コンストラクタ
        {
            mPoints = PolylineHelper.CopyPoints(points);
        }

        /// <summary>
        /// 点列をクリアする
        /// </summary>
        public void ClearPoints()
        {
            mPoints.Clear();
        }

        /// <summary>
        /// 点列に点を追加する
        /// </summary>
        /// <param name="p">追加する点</param>
        public void AddPoint(CadPoint p)
        {
            if (Points.Count == 0)
            {
                mPoints.Add(p); return;
            }
            // A straight step becomes a cubic whose control points are copies of its two ends.
            // Example: AddPoint(a) then AddPoint(b) stores a, a copy of a, a copy of b, and b.
            AddCurve(Points.Last().Copy(), p.Copy(), p);
        }

        /// <summary>
        /// 点列に3次ベジエ曲線を追加する
        /// </summary>
        /// <param name="cp1">制御点1</param>
        /// <param name="cp2">制御点2</param>
        /// <param name="p">終点</param>
        public void AddCurve(CadPoint cp1, CadPoint cp2, CadPoint p)
        {
            // On an empty list only the end point is stored and both control points are dropped,
            // which keeps the 1 + 3n layout.
            if (mPoints.Count == 0)
            {
                mPoints.Add(p); return;
            }
            mPoints.Add(cp1);
            mPoints.Add(cp2);
            mPoints.Add(p);
        }


        public override string ToString()
        {
            return $"Bezier size:{mPoints.Count}";
        }

        /// <summary>
        /// 複製する
        /// </summary>
        /// <returns>複製されたパラメータを返す</returns>
        public BezierParameter Copy()
        {
            return new BezierParameter(mPoints);
        }
    } //class
} //namespace
