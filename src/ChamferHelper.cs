/*
 * Cuts a chamfer where two lines meet. FilletHelper.MakeVector supplies a tuple: Item1 is used as
 * the base point, Item2 and Item4 as the endpoints to move, and Item3 and Item5 as the direction
 * along each line. Each overload finds the two chamfer ends and moves the chosen endpoints onto
 * them through LineHelper.SetPointKeepPhase. It then returns the new segment between them. Both
 * overloads modify line1 and line2 in place.
 */
namespace CadMath2D
{
    #region Using Directives
    using CadMath2D.Parameters;
    using static CadMath2D.CadMath;
    #endregion Using Directives

    /// <summary>
    /// 面取補助
    /// </summary>
    public static class ChamferHelper
    {
        #region Methods
        /// <summary>
        /// 面取
        /// </summary>
        /// <param name="line1">直線1</param>
        /// <param name="line2">直線2</param>
        /// <param name="p">2直線の交点</param>
        /// <returns>面取した後の直線</returns>
        public static LineParameter MakeChamfer(LineParameter line1, LineParameter line2, CadPoint p)
        {
            (CadPoint, CadPoint, CadPoint, CadPoint, CadPoint) tuple = FilletHelper.MakeVector(line1, line2, p);
            // A null first item leaves both lines unchanged and yields no chamfer segment.
            if (tuple.Item1 == null)
            {
                return null;
            }

            //2方向ベクトルの和に垂直な方向
            CadPoint dp = tuple.Item3 + tuple.Item5;
            // Rotating the sum of the two directions by 90° gives a chamfer line at right angles
            // to that sum, crossing both lines at equal angles.
            dp.Rotate90();
            //各直線との交点
            CrossPointHelper.CrossPoint cp1 = CrossPointHelper.GetCrossPoint(line1.P0, line1.P1, p, p + dp);
            CrossPointHelper.CrossPoint cp2 = CrossPointHelper.GetCrossPoint(line2.P0, line2.P1, p, p + dp);
            //線分Iを移動する。
            LineHelper.SetPointKeepPhase(line1, tuple.Item2, cp1.P);
            //線分IIを移動する。
            LineHelper.SetPointKeepPhase(line2, tuple.Item4, cp2.P);
            //面取によって追加される直線
            return new LineParameter(cp1.P, cp2.P);
        }

        /// <summary>
        /// 面取
        /// </summary>
        /// <param name="line1">直線1</param>
        /// <param name="c1">直線1の移動距離</param>
        /// <param name="line2">直線2</param>
        /// <param name="c2">直線2の移動距離</param>
        /// <param name="p">2直線の交点</param>
        /// <returns>面取した後の直線</returns>
        public static LineParameter MakeChamfer(LineParameter line1, double c1, LineParameter line2, double c2, CadPoint p)
        {
            (CadPoint, CadPoint, CadPoint, CadPoint, CadPoint) tuple = FilletHelper.MakeVector(line1, line2, p);
            if (tuple.Item1 == null)
            {
                return null;
            }

            // Each chamfer end is the base point pushed c1 or c2 times the line's direction. For
            // example, base (0,0), direction (1,0) and c1 2 give (2,0).
            CadPoint new1 = tuple.Item3 * c1 + tuple.Item1;
            CadPoint new2 = tuple.Item5 * c2 + tuple.Item1;
            //線分Iを移動する。
            LineHelper.SetPointKeepPhase(line1, tuple.Item2, new1);
            //線分IIを移動する。
            LineHelper.SetPointKeepPhase(line2, tuple.Item4, new2);
            //面取によって追加される直線
            return new LineParameter(new1, new2);
        }
        #endregion Methods
    }
}
