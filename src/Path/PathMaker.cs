/*
 * Builds a list of path elements pen-style: BeginPath sets a start, AddLine, AddBezier and AddArc
 * extend the path, and EndPath adds an end element. The element being filled is kept apart from
 * the finished list. Runs of lines, or runs of curves, gather in one element, which joins the list
 * when a different kind of segment arrives or the path ends. mCurrentPoint tracks the pen so arcs
 * know where to start. A segment call without an open path throws, and the shape helpers are built
 * from these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CadMath2D.Curves;

namespace CadMath2D.Path
{
    public class PathMaker
    {
        /// <summary>
        /// Runs the caller's code on a new instance and ends any path left open as an open path.
        /// Only the list's last entry is checked, so a lone BeginPath after a finished path is not
        /// appended.
        /// </summary>
        public static List<IPathElement> CreatePathList(Action<PathMaker> action)
        {
            var inst = new PathMaker();
            action.Invoke(inst);
            if (inst.mPathElements.Count > 0 && !(inst.mPathElements.Last() is EndPathElement))
            {
                inst.EndPath(false);
            }
            return inst.mPathElements;
        }

        #region Fields

        List<IPathElement> mPathElements = new List<IPathElement>(); //パス要素
        /// <summary>
        /// Null between paths. It reaches mPathElements only through CheckAndAddCurrentElement or
        /// EndPath.
        /// </summary>
        IPathElement? mCurrentPathElement; //現在のパス要素(Start/End/Straight/Bezier)
        CadPoint mCurrentPoint = new CadPoint(); //現在位置

        #endregion //Fields

        //--------
        //### Ctor
        //--------

        public PathMaker() //コンストラクタ
        {
        }

        //-----------
        //### Methods
        //-----------

        /// <summary>
        /// PathList取得
        /// </summary>
        /// <returns>パス要素のリストを返す。最後がEndPathElementでない場合はEndPathしてから</returns>
        public List<IPathElement> GetPathList()
        {
            // Returns the internal list itself, so later calls on this instance add to it.
            if (mPathElements.Count > 0 && !(mPathElements.Last() is EndPathElement))
            {
                EndPath(false);
            }
            return mPathElements;
        }

        /// <summary>
        /// パス要素のリストを追加する
        /// </summary>
        /// <param name="src">追加するパス要素のリスト</param>
        public void AddPathElements(IReadOnlyList<IPathElement> src)
        {
            // An open path is ended as open first so the added elements do not land inside it.
            // mCurrentPoint is left as it was.
            if (mCurrentPathElement != null)
            {
                EndPath(false);
            }
            mPathElements.AddRange(src);
            mCurrentPathElement = null;
        }

        /// <summary>
        /// パス要素の始点を設定
        /// </summary>
        /// <param name="p">始点</param>
        public void BeginPath(CadPoint p)
        {
            // A BeginPath right after another replaces the earlier start without storing it. Any
            // other open element is ended as an open path.
            if (mCurrentPathElement != null && !(mCurrentPathElement is StartPathElement))
            {
                EndPath(false);
            }
            mCurrentPoint = p.Copy();
            mCurrentPathElement = new StartPathElement(mCurrentPoint);
        }

        /// <summary>
        /// パス要素の終点を設定する
        /// </summary>
        /// <param name="close">閉じるかどうか</param>
        public void EndPath(bool close)
        {
            if (mCurrentPathElement != null)
            {
                mPathElements.Add(mCurrentPathElement);
                mPathElements.Add(new EndPathElement(close)); //終点要素を追加する
                mCurrentPathElement = null;
            }
        }

        /// <summary>
        /// パス要素に線分要素を追加する
        /// </summary>
        /// <param name="p">追加する線分の終点</param>
        public void AddLine(CadPoint p)
        {
            // An open LinePathElement takes the point. Otherwise the open element moves to the
            // list and a new line element starts, so a run of AddLine calls forms one element.
            if (!CheckAndAddCurrentElement(typeof(LinePathElement)))
            {
                mCurrentPathElement = new LinePathElement();
            }
            mCurrentPoint = p.Copy();
            (mCurrentPathElement as LinePathElement)?.AddLine(mCurrentPoint);
        }

        /// <summary>
        /// パス要素にベジエ要素を追加する
        /// </summary>
        /// <param name="cp1">追加するベジエの制御点1</param>
        /// <param name="cp2">追加するベジエの制御点2</param>
        /// <param name="p">追加するベジエの終点</param>
        public void AddBezier(CadPoint cp1, CadPoint cp2, CadPoint p)
        {
            if (!CheckAndAddCurrentElement(typeof(BezierPathElement)))
            {
                mCurrentPathElement = new BezierPathElement();
            }
            if (mCurrentPathElement is BezierPathElement pathElement)
            {
                mCurrentPoint = p.Copy();
                pathElement.AddCurve(cp1.Copy(), cp2.Copy(), mCurrentPoint);
            }
        }

        /// <summary>
        /// パス要素に折線要素を追加する
        /// </summary>
        /// <param name="points">折線要素の点列</param>
        /// <param name="isClosed">折線要素を閉じるかどうか</param>
        public void AddPolyline(IReadOnlyList<CadPoint> points, bool isClosed)
        {
            // Fewer than two points are ignored. Each polyline forms its own path, so any path
            // already open is ended first.
            if (points.Count < 2) { return; }
            BeginPath(points[0]);
            for (var i = 1; i < points.Count; i++)
            {
                AddLine(points[i]);
            }
            EndPath(isClosed);
        }

        /// <summary>
        /// パス要素に角丸矩形要素を追加する
        /// </summary>
        /// <param name="rect">追加したい矩形要素</param>
        /// <param name="rx">角丸のx方向の半径</param>
        /// <param name="ry">角丸のy方向の半径</param>
        public void AddRoundRect(CadRect rect, double rx, double ry)
        {
            var rc = rect.Copy();
            rc.Sort();
            var ps = rc.GetVertices();
            if (CadMath.FloatEQ(rx, 0) || CadMath.FloatEQ(ry, 0))
            {
                AddPolyline(ps, true);
                return;
            }
            var vx = new CadPoint(rx, 0);
            var vy = new CadPoint(0, ry);
            var flatness = ry / rx;
            // Example: if the vertices come as (0,0), (10,0), (10,6), (0,6), then with rx 2 and ry
            // 1 the path starts at (0,1) and arcs to (2,0). It runs to (8,0), arcs to (10,1),
            // rises to (10,5), arcs to (8,6), runs to (2,6), arcs to (0,5) and closes.
            BeginPath(ps[0] + vy);
            AddArc(rx, ps[0] + vx, Curves.CurveConverter.ArcDirection.Left, flatness);
            AddLine(ps[1] - vx);
            AddArc(rx, ps[1] + vy, Curves.CurveConverter.ArcDirection.Left, flatness);
            AddLine(ps[2] - vy);
            AddArc(rx, ps[2] - vx, Curves.CurveConverter.ArcDirection.Left, flatness);
            AddLine(ps[3] + vx);
            AddArc(rx, ps[3] - vy, Curves.CurveConverter.ArcDirection.Left, flatness);
            EndPath(true);
        }

        /// <summary>
        /// パス要素に円要素を追加する
        /// </summary>
        /// <param name="p0">追加したい円要素の中心</param>
        /// <param name="radius">追加したい円要素の半径</param>
        /// <param name="flatness">追加したい円要素の扁平率</param>
        /// <param name="angleDeg">追加したい円要素の角度(degree)</param>
        public void AddCircle(CadPoint p0, double radius, double flatness, double angleDeg)
        {
            // The result is a start point followed by triples of control, control and end point,
            // and each triple becomes one AddBezier. An empty result throws.
            var p = Curves.CurveConverter.CircleToBezier3(p0, radius, flatness, angleDeg);
            if (p.Length == 0) { throw new ArithmeticException("PathMaker::AddCircle() could not add circle."); }
            BeginPath(p[0]);
            for (var i = 1; i < p.Length; i += 3) { AddBezier(p[i + 0], p[i + 1], p[i + 2]); }
            EndPath(true);
        }

        /// <summary>
        /// パス要素に扇形要素を追加する
        /// </summary>
        /// <param name="center">追加したい扇形要素の中心</param>
        /// <param name="radius">追加したい扇形要素の半径</param>
        /// <param name="startDeg">追加したい扇形要素の始角(degree)</param>
        /// <param name="sweepDeg">追加したい扇形要素の開角(degree)</param>
        /// <param name="flatness">追加したい扇形要素の扁平率</param>
        /// <param name="angleDeg">追加したい扇形要素の角度(degree)</param>
        public void AddFan(CadPoint center, double radius, double startDeg, double sweepDeg, double flatness = 1d, double angleDeg = 0d)
        {
            var th = CadMath.DegToRad(angleDeg);
            var p1 = CadPoint.Pole(center, radius, flatness, CadMath.DegToRad(startDeg));
            var p2 = CadPoint.Pole(center, radius, flatness, CadMath.DegToRad(startDeg + sweepDeg));
            // Both ends are placed on the unrotated ellipse first, then turned about the center by
            // angleDeg.
            p1.Rotate(center, th);
            p2.Rotate(center, th);
            // Negative sweeps go Right and positive sweeps go Left, with the Large variant from
            // 180 degrees up. Example: a sweep of 90 gives Left, and a sweep of -270 gives
            // RightLarge.
            var dir = sweepDeg < 0 ? -sweepDeg < 180 ? Curves.CurveConverter.ArcDirection.Right : Curves.CurveConverter.ArcDirection.RightLarge
                : sweepDeg < 180 ? Curves.CurveConverter.ArcDirection.Left : Curves.CurveConverter.ArcDirection.LeftLarge;
            BeginPath(center);
            AddLine(p1);
            AddArc(radius, p2, dir, flatness, angleDeg);
            EndPath(true);
        }

        /// <summary>
        /// パス要素に弧要素を追加する
        /// </summary>
        /// <param name="radius">追加したい弧要素の半径</param>
        /// <param name="pointTo">追加したい弧要素の終点</param>
        /// <param name="direction">追加したい弧要素の回転方向</param>
        /// <param name="flatness">追加したい弧要素の扁平率</param>
        /// <param name="angleDeg">追加したい弧要素の角度(degree)</param>
        public void AddArc(double radius, CadPoint pointTo, Curves.CurveConverter.ArcDirection direction, double flatness = 1d, double angleDeg = 0d)
        {
            // The arc starts at the pen position. Two values mean one cubic; otherwise p[2] is the
            // joint of two cubics. Both branches end exactly at pointTo.
            var p = Curves.CurveConverter.ArcToBezier3(mCurrentPoint, pointTo, radius, flatness, angleDeg, direction);
            if (p.Length == 0) { throw new ArithmeticException("PathMaker::AddArc() could not add arc."); }
            else if (p.Length == 2) { AddBezier(p[0], p[1], pointTo); }
            else { AddBezier(p[0], p[1], p[2]); AddBezier(p[3], p[4], pointTo); }
        }

        #region PrivateMethods

        /// <summary>
        /// 現在のパス要素が指定した型か調べ、違う場合は現在のパス要素をリストに追加する
        /// </summary>
        /// <param name="elementType">追加するパス要素の型</param>
        /// <returns>現在のパス要素が指定した型ならtrue</returns>
        /// <exception cref="Exception">現在のパス要素がない場合</exception>
        bool CheckAndAddCurrentElement(Type elementType)
        {
            // Exact runtime types are compared, so a subclass counts as a different type. On a
            // mismatch the open element moves to the list and is cleared, and false tells the
            // caller to start a new element.
            if (mCurrentPathElement == null)
            {
                throw new Exception("No current path element. Did you forget BeginPath()?");
            }
            if (mCurrentPathElement.GetType() != elementType)
            {
                mPathElements.Add(mCurrentPathElement);
                mCurrentPathElement = null;
                return false;
            }
            return true;
        }

        #endregion //PrivateMethods
    }
}
