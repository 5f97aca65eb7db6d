/*
 * Draws parallel hatch lines at an angle inside a set of polygons. The constructor turns the
 * polygons by minus the angle about p0 so the lines become horizontal, and it records their
 * bounding box. CreateHatching cuts horizontal lines at pitch spacing through that frame with
 * CreateSingleLineHatching, then turns the segments back.
 */
using System.Collections.Generic;
using CadMath2D.Parameters;

namespace CadMath2D.Hatching
{
    public class SimpleHatching
    {
        public SimpleHatching(IReadOnlyList<IReadOnlyList<CadPoint>> polygons, CadPoint p0, double angleDeg)
        {
            mP0 = p0;
            mAngle = CadMath.DegToRad(angleDeg);
            mLeft = double.MaxValue;
            mRight = double.MinValue;
            mBottom = double.MaxValue;
            mTop = double.MinValue;
            // The bounding box is updated before Degenerate runs, so it also covers points of
            // polygons that are then dropped.
            foreach (var p in polygons)
            {
                var ps = new List<CadPoint>();
                foreach (var p1 in p)
                {
                    var p2 = p1.RotatePoint(mP0, -mAngle);
                    ps.Add(p2);
                    if (mLeft > p2.X) { mLeft = p2.X; }
                    if (mRight < p2.X) { mRight = p2.X; }
                    if (mBottom > p2.Y) { mBottom = p2.Y; }
                    if (mTop < p2.Y) { mTop = p2.Y; }
                }
                PolylineHelper.Degenerate(ps, true, false);
                // A polygon with two or fewer points left encloses no area and is not kept.
                if (ps.Count > 2) { mPolygons.Add(ps); }
            }
        }

        public List<LineParameter> CreateHatching(double pitch, double offset = 0)
        {
            var ret = new List<LineParameter>();
            // Lines go upward from p0.Y + offset while below the top, then downward from one pitch
            // lower while above the bottom. Example: p0.Y 0, offset 3, pitch 10, top 25 and bottom
            // -12 give y 3, 13, 23 and -7.
            var yStart = mP0.Y + offset;
            var y = yStart;
            while (y < mTop)
            {
                CreateSingleLineHatching(ret, y);
                y += pitch;
            }
            yStart = mP0.Y - pitch + offset;
            y = yStart;
            while (y > mBottom)
            {
                CreateSingleLineHatching(ret, y);
                y -= pitch;
            }
            // The segments were built in the turned frame, so they are rotated back by the angle
            // about p0.
            foreach (var item in ret)
            {
                item.P0.Rotate(mP0, mAngle);
                item.P1.Rotate(mP0, mAngle);
            }
            return ret;
        }

        private void CreateSingleLineHatching(List<LineParameter> dst, double y)
        {
            var ps = new List<CadPoint>();
            var p1 = new CadPoint(mLeft, y);
            var p2 = new CadPoint(mRight, y);
            foreach (var item in mPolygons)
            {
                var crossPoints = CrossPointHelper.GetLinePolylineCrossPoint(p1, p2, item, true);
                var crossPoints2 = CrossPointHelper.ConvertCrossPoints(crossPoints, x => x.Flag == CrossPointHelper.CrossPointFlag.OnLine1And2);
                ps.AddRange(crossPoints2);
            }
            // Crossings with all polygons are ordered along x. Each gap whose midpoint lies inside
            // an odd number of polygons is kept, so nested polygons cut holes.
            ps.Sort(delegate (CadPoint a, CadPoint b) { return System.Math.Sign(a.X - b.X); });
            for (var i = 0; i < ps.Count - 1; i++)
            {
                if (CadPoint.PointEQ(ps[i], ps[i + 1])) { continue; }
                var px = (ps[i] + ps[i + 1]) * 0.5;
                var cnt = 0;
                foreach (var item in mPolygons)
                {
                    if (PolylineHelper.PointInPolygon(item, px)) { cnt++; }
                }
                if ((cnt & 1) == 1)
                {
                    dst.Add(new LineParameter(ps[i].Copy(), ps[i + 1].Copy()));
                }
            }
        }

        #region Fields
        private List<List<CadPoint>> mPolygons = new List<List<CadPoint>>(); //閉じた折線(多角形)
        private double mAngle; //回転角(rad)
        private double mLeft; //左端
        private double mRight; //右端
        private double mTop; //上端
        private double mBottom; //下端
        private CadPoint mP0;
        #endregion //Fields
    } //class
} //namespace
