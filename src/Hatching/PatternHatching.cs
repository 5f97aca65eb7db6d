/*
 * Fills polygons with a repeated line pattern by stamping the pattern's segments at each lattice
 * point p0 + i·dp1 + j·dp2 near the polygons. The public CreateHatching walks that lattice in skew
 * coordinates and passes each lattice point, in drawing coordinates, to the private overload. The
 * private overload clips the stamped segments against all polygons together with the even-odd
 * rule. Both methods read the polygons and pattern stored by the constructor and append to one
 * result list.
 */
using System.Collections.Generic;
using CadMath2D.Parameters;

namespace CadMath2D.Hatching
{
    public class PatternHatching
    {
        public PatternHatching(IReadOnlyList<IReadOnlyList<CadPoint>> polygons, IReadOnlyList<LineParameter> pattern)
        {
            mPolygons = polygons;
            mPattern = pattern;
        }

        public List<LineParameter> CreateHatching(CadPoint p0, CadPoint dp1, CadPoint dp2)
        {
            var ret = new List<LineParameter>();
            var du1 = dp1.UnitPoint();
            var du2 = dp2.UnitPoint();
            var d1 = dp1.Hypot();
            var d2 = dp2.Hypot();

            // mtx maps skew coordinates along the unit directions of dp1 and dp2 to drawing
            // coordinates, and mtxInv maps back. Stepping a skew coordinate by d1 or d2 therefore
            // moves exactly by dp1 or dp2. Parallel directions make mtx singular, and the result
            // is then empty.
            var mtx = new Matrix2D(du1.X, du2.X, du1.Y, du2.Y);
            if (!mtx.IsInvertible)
            {
                return ret;
            }
            var mtxInv = mtx.InvertedMatrix();

            if (mPolygons.Count == 0)
            {
                return ret;
            }
            // The bounding box is taken in skew coordinates so the loops below can use plain
            // ranges. The loop conditions widen it by one step on each side so that partly
            // covering tiles are still stamped.
            var xmin = double.MaxValue;
            var xmax = double.MinValue;
            var ymin = double.MaxValue;
            var ymax = double.MinValue;
            foreach (var polygon in mPolygons)
            {
                foreach (var pt in polygon)
                {
                    var p1 = mtxInv * pt;
                    if (xmin > p1.X) { xmin = p1.X; }
                    if (xmax < p1.X) { xmax = p1.X; }
                    if (ymin > p1.Y) { ymin = p1.Y; }
                    if (ymax < p1.Y) { ymax = p1.Y; }
                }
            }
            // Rows go upward from p0's row, then downward from the row below it. Within each row,
            // columns go right from p0, then left from the column before it. Example: pp.X 0, d1
            // 5, xmin -7 and xmax 8 give columns 0, 5, 10, then -5, -10.
            var pp = mtxInv * p0;
            var p = pp.Copy();
            while (p.Y < ymax + d2)
            {
                p.X = pp.X;
                while (p.X < xmax + d1)
                {
                    var p1 = mtx * p;
                    CreateHatching(ret, p1);
                    p.X += d1;
                }
                p.X = pp.X - d1;
                while (p.X > xmin - d1)
                {
                    var p1 = mtx * p;
                    CreateHatching(ret, p1);
                    p.X -= d1;
                }
                p.Y += d2;
            }
            p.Y = pp.Y - d2;
            while (p.Y > ymin - d2)
            {
                p.X = pp.X;
                while (p.X < xmax + d1)
                {
                    var p1 = mtx * p;
                    CreateHatching(ret, p1);
                    p.X += d1;
                }
                p.X = pp.X - d1;
                while (p.X > xmin - d1)
                {
                    var p1 = mtx * p;
                    CreateHatching(ret, p1);
                    p.X -= d1;
                }
                p.Y -= d2;
            }
            return ret;
        }


        #region PrivateMethods

        /// <summary>
        /// Cuts each pattern segment, shifted by p0, at its crossings with every polygon edge. A
        /// piece is kept when its midpoint lies inside an odd number of polygons, so a polygon
        /// nested in another acts as a hole.
        /// </summary>
        private void CreateHatching(List<LineParameter> ret, CadPoint p0)
        {
            var splitPoints = new List<CadPoint>(); //線分の分割点のリスト
            foreach (var item in mPattern)
            {
                splitPoints.Clear();
                var p1 = item.P0 + p0;
                var p2 = item.P1 + p0;
                splitPoints.Add(p1);
                foreach (var polygon in mPolygons)
                {
                    var crossPoints = CrossPointHelper.GetLinePolylineCrossPoint(p1, p2, polygon, true); //交点
                    foreach (var p in crossPoints)
                    {
                        if (p.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2)
                        {
                            splitPoints.Add(p.P);
                        }
                    }
                }
                // Sorting by distance from p1 orders the cuts along the segment, and p2 is
                // appended as the far end. Example: (0,0)–(10,0) crossing a square at x 2 and x 6
                // gives pieces 0–2, 2–6 and 6–10, and only the 2–6 piece is kept.
                splitPoints.Sort(delegate (CadPoint a, CadPoint b) { return System.Math.Sign((a - p1).Hypot() - (b - p1).Hypot()); }); //始点からの距離で並び替え
                splitPoints.Add(p2);
                for (var i = 0; i < splitPoints.Count - 1; i++)
                {
                    // Coincident cut points would give a zero-length piece, so that pair is
                    // skipped.
                    if (CadPoint.PointEQ(splitPoints[i], splitPoints[i + 1])) { continue; }
                    var mcnt = 0;
                    var pc = (splitPoints[i] + splitPoints[i + 1]) * 0.5;
                    foreach (var polygon in mPolygons)
                    {
                        if (PolylineHelper.PointInPolygon(polygon, pc))
                        {
                            mcnt++;
                        }
                    }
                    if ((mcnt & 1) == 1)
                    {
                        ret.Add(new LineParameter(splitPoints[i], splitPoints[i + 1]));
                    }
                }
            }
        }

        #endregion//PrivateMethods

        #region Fields
        private IReadOnlyList<IReadOnlyList<CadPoint>> mPolygons; //閉じた折線(多角形)
        private IReadOnlyList<LineParameter> mPattern; //ハッチングパターン 座標(0,0)からの線分のリスト
        #endregion //Fields
    } //class
} //namespace
