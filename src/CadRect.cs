/*
 * Axis-aligned rectangle stored as four public doubles. After Sort, Left/Bottom hold the smaller
 * and Right/Top the larger coordinates, so Y grows toward Top. Only the two-corner constructor and
 * Magnify sort. The edge constructor and Set keep whatever order they receive, which is why Width
 * and Height can be negative. Offset, Magnify, Spread and Inflate change the instance, while
 * OffsetRect, GetInflatedRect and SpreadRectByRotate return new ones. Containment and intersection
 * use CadMath's tolerant comparisons, so shared edges count.
 */
namespace CadMath2D
{
    #region Using Directives
    using System;
    using System.Collections.Generic;

    using static System.Math;
    #endregion Using Directives

    /// <summary>
    /// CadRect
    /// </summary>
    public class CadRect
    {
        #region Fields
        /// <summary>
        /// These are public and freely writable, and nothing keeps Left ≤ Right or Bottom ≤ Top.
        /// Calling Sort restores that order.
        /// </summary>
        public double Left;
        public double Bottom;
        public double Right;
        public double Top;
        #endregion Fields

        #region Methods
        /// <summary>
        /// 全て0で初期化
        /// </summary>
        public CadRect() { }

        /// <summary>
        /// 指定座標で初期化
        /// </summary>
        public CadRect(double left, double bottom, double right, double top)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// 角の2座標で初期化
        /// </summary>
        public CadRect(CadPoint p0, CadPoint p1)
        {
            // The corners may come in any order. For example, p0=(5,1), p1=(2,4) first store Left
            // 5, Right 2, Top 1, Bottom 4, and Sort turns them into Left 2, Right 5, Bottom 1, Top
            // 4.
            Left = p0.X;
            Top = p0.Y;
            Right = p1.X;
            Bottom = p1.Y;
            Sort();
        }

        /// <summary>
        /// 中心座標と半径で初期化
        /// </summary>
        public CadRect(CadPoint center, double radius)
        {
            // This gives a square of side 2·radius centered on center.
            Left = center.X - radius;
            Bottom = center.Y - radius;
            Right = center.X + radius;
            Top = center.Y + radius;
        }

        /// <summary>
        /// 中心座標とサイズで初期化
        /// </summary>
        public CadRect(CadPoint center, CadSize size)
        {
            // Half the size goes to each side of the center. For example, center (10,10) with size
            // 4×2 gives Left 8, Right 12, Bottom 9, Top 11.
            Left = center.X - (size.Width / 2);
            Bottom = center.Y - (size.Height / 2);
            Right = center.X + (size.Width / 2);
            Top = center.Y + (size.Height / 2);
        }

        /// <summary>
        /// 複数の座標を包含する矩形
        /// </summary>
        public CadRect(CadPoint p0, CadPoint p1, CadPoint p2, CadPoint p3)
        {
            // Min and max over all four points give the enclosing box, so the order of the points
            // does not matter and no Sort is needed.
            Left = Min(p3.X, Min(p2.X, Min(p0.X, p1.X)));
            Right = Max(p3.X, Max(p2.X, Max(p0.X, p1.X)));
            Top = Max(p3.Y, Max(p2.Y, Max(p0.Y, p1.Y)));
            Bottom = Min(p3.Y, Min(p2.Y, Min(p0.Y, p1.Y)));
        }

        /// <summary>
        /// The values are printed in the edge constructor's argument order: left, bottom, right,
        /// top.
        /// </summary>
        public override string ToString()
            => $"({this.Left} {this.Bottom} {this.Right} {this.Top})";

        /// <summary>
        /// 自分自身の複製
        /// </summary>
        public CadRect Copy() => (CadRect)this.MemberwiseClone();

        /// <summary>
        /// 矩形情報の設定
        /// </summary>
        public void Set(CadRect r)
        {
            // Copies the four values as they are, including any reversed order in r.
            this.Left = r.Left;
            this.Right = r.Right;
            this.Top = r.Top;
            this.Bottom = r.Bottom;
        }

        /// <summary>
        /// 矩形情報の設定
        /// </summary>
        public void Set(double left, double bottom, double right, double top)
        {
            this.Left = left;
            this.Right = right;
            this.Top = top;
            this.Bottom = bottom;
        }

        /// <summary>
        /// 左上の座標を取得
        /// </summary>
        public CadPoint TopLeft() => new CadPoint(this.Left, this.Top);

        /// <summary>
        /// 右上の座標を取得
        /// </summary>
        public CadPoint TopRight() => new CadPoint(this.Right, this.Top);

        /// <summary>
        /// 右下の座標を取得
        /// </summary>
        public CadPoint BottomRight() => new CadPoint(this.Right, this.Bottom);

        /// <summary>
        /// 左下の座標を取得
        /// </summary>
        public CadPoint BottomLeft() => new CadPoint(this.Left, this.Bottom);

        /// <summary>
        /// 中心座標を取得
        /// </summary>
        public CadPoint Center()
            => new CadPoint((this.Left + this.Right) / 2f, (this.Top + this.Bottom) / 2f);

        /// <summary>
        /// 矩形内座標を取得
        /// </summary>
        public CadPoint GetInternalPoint(double dx, double dy)
            => new CadPoint(
                this.Left * (1f - dx) + this.Right * dx,
                this.Bottom * (1f - dy) + this.Top * dy);

        /// <summary>
        /// ガイド用座標配列を取得(0:左下 1:中下 2:右下 3:左中 4:中中 5:右中 6:左上 7:中上 8:右上)
        /// </summary>
        public CadPoint[] GetPoints() => new CadPoint[]
        {
            this.BottomLeft(),
            (this.BottomLeft() + this.BottomRight()) * 0.5f,
            this.BottomRight(),
            (this.BottomLeft() + this.TopLeft()) * 0.5f,
            this.Center(),
            (this.BottomRight() + this.TopRight()) * 0.5f,
            this.TopLeft(),
            (this.TopLeft() + this.TopRight()) * 0.5f,
            this.TopRight(),
        };

        /// <summary>
        /// 頂点座標配列を取得(0:左下 1:右下 2:右上 3:左上)
        /// </summary>
        public CadPoint[] GetVertices() => new CadPoint[]
        {
            this.BottomLeft(),
            this.BottomRight(),
            this.TopRight(),
            this.TopLeft(),
        };

        /// <summary>
        /// 幅を取得(-値は有り得る)
        /// </summary>
        public double Width() => this.Right - this.Left;

        /// <summary>
        /// 高さを取得(-値は有り得る)
        /// </summary>
        public double Height() => this.Top - this.Bottom;

        /// <summary>
        /// 全ての座標にオフセットを付与
        /// </summary>
        public void Offset(CadPoint dp)
        {
            // Moves every edge by the same amount, so Width and Height stay the same.
            this.Left += dp.X;
            this.Top += dp.Y;
            this.Right += dp.X;
            this.Bottom += dp.Y;
        }

        /// <summary>
        /// 全ての座標にオフセットを付与
        /// </summary>
        public void Offset(double dx, double dy)
        {
            this.Left += dx;
            this.Top += dy;
            this.Right += dx;
            this.Bottom += dy;
        }

        /// <summary>
        /// 全ての座標にオフセットを付与した矩形情報を作製
        /// </summary>
        public CadRect OffsetRect(CadPoint dp)
            => new CadRect(
                this.Left + dp.X,
                this.Bottom + dp.Y,
                this.Right + dp.X,
                this.Top + dp.Y);

        /// <summary>
        /// 全ての座標にオフセットを付与した矩形情報を作製
        /// </summary>
        public CadRect OffsetRect(double dx, double dy)
            => new CadRect(
                this.Left + dx,
                this.Bottom + dy,
                this.Right + dx,
                this.Top + dy);

        /// <summary>
        /// 座標を指定倍率で拡大
        /// </summary>
        public void Magnify(CadPoint p0, double magx, double magy)
        {
            // Each edge is scaled about p0, keeping p0 fixed. A negative factor mirrors the edges
            // past one another, for example Left 2, Right 5 with magx -1 about x=0 gives Left -2,
            // Right -5, so Sort must follow.
            this.Left = (this.Left - p0.X) * magx + p0.X;
            this.Top = (this.Top - p0.Y) * magy + p0.Y;
            this.Right = (this.Right - p0.X) * magx + p0.X;
            this.Bottom = (this.Bottom - p0.Y) * magy + p0.Y;
            this.Sort();
        }

        /// <summary>
        /// 座標の大小を左下が小、右上が大になるように入れ替える
        /// </summary>
        public void Sort()
        {
            // Swaps reversed pairs so that Left ≤ Right and Bottom ≤ Top, which Contains,
            // IsIntersect and Spread compare against.
            if (this.Left > this.Right)
            {
                double a = this.Right;
                double b = this.Left;
                this.Left = a;
                this.Right = b;
            }

            if (this.Top < this.Bottom)
            {
                double b = this.Bottom;
                double a = this.Top;
                this.Top = b;
                this.Bottom = a;
            }
        }

        /// <summary>
        /// 指定点に矩形を拡張
        /// </summary>
        public void Spread(CadPoint p)
        {
            // Each edge only moves outward. A point already inside changes nothing, and (12,3)
            // against Left 0, Right 10, Bottom 0, Top 5 only moves Right to 12.
            if (this.Bottom > p.Y)
            {
                this.Bottom = p.Y;
            }

            if (this.Top < p.Y)
            {
                this.Top = p.Y;
            }

            if (this.Left > p.X)
            {
                this.Left = p.X;
            }

            if (this.Right < p.X)
            {
                this.Right = p.X;
            }
        }

        /// <summary>
        /// 指定矩形に矩形を拡張
        /// </summary>
        public void Spread(CadRect r)
        {
            // Two opposite corners are enough to cover r when r is sorted, since TopLeft and
            // BottomRight then hold its extreme coordinates.
            this.Spread(r.TopLeft());
            this.Spread(r.BottomRight());
        }

        /// <summary>
        /// 矩形を指定距離拡張
        /// </summary>
        public void Inflate(double dx, double dy)
        {
            // Grows each side by dx or dy, so the width grows by 2·dx. Negative amounts shrink the
            // rectangle and can leave Left > Right without any Sort.
            this.Left -= dx;
            this.Right += dx;
            this.Bottom -= dy;
            this.Top += dy;
        }

        /// <summary>
        /// 矩形を指定距離拡張して返す
        /// </summary>
        public CadRect GetInflatedRect(double dx, double dy)
            => new CadRect(
                this.Left - dx,
                this.Bottom - dy,
                this.Right + dx,
                this.Top + dy);

        /// <summary>
        /// この矩形を指定座標p0まわりに回転した矩形を生成
        /// </summary>
        /// <param name="p0">回転の中心</param>
        /// <param name="rad">回転角(rad)</param>
        public CadRect SpreadRectByRotate(CadPoint p0, double rad)
        {
            // The four corners are rotated about p0 and handed to the four-point constructor. The
            // result is the axis-aligned box enclosing the rotated rectangle, and the point order
            // does not matter to it.
            CadPoint lt = this.TopLeft();
            lt.Rotate(p0, rad);
            CadPoint rt = this.TopRight();
            rt.Rotate(p0, rad);
            CadPoint rb = this.BottomRight();
            rb.Rotate(p0, rad);
            CadPoint lb = this.BottomLeft();
            lb.Rotate(p0, rad);
            return new CadRect(lt, rt, rb, lb);
        }

        /// <summary>
        /// この矩形と交差しているか
        /// </summary>
        public bool IsIntersect(CadPoint p, double radius)
        {
            // The circle is tested as its enclosing square of half-side radius. A point near a
            // corner can therefore count as intersecting even when the true circle would miss.
            if (CadMath.FloatLT(p.X + radius, this.Left))
            {
                return false;
            }

            if (CadMath.FloatGT(p.X - radius, this.Right))
            {
                return false;
            }

            if (CadMath.FloatLT(p.Y + radius, this.Bottom))
            {
                return false;
            }

            if (CadMath.FloatGT(p.Y - radius, this.Top))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// この矩形と交差しているか
        /// </summary>
        public bool IsIntersect(CadRect r)
        {
            // This is a separating-axis test on the two boxes. Any strict gap on X or Y means no
            // overlap, so touching edges return true.
            if (CadMath.FloatLT(r.Right, Left))
            {
                return false;
            }

            if (CadMath.FloatGT(r.Left, Right))
            {
                return false;
            }

            if (CadMath.FloatLT(r.Top, Bottom))
            {
                return false;
            }

            if (CadMath.FloatGT(r.Bottom, Top))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 座標が内部に含まれるか
        /// </summary>
        public bool Contains(CadPoint p)
            => CadMath.FloatLE(this.Left, p.X)
            && CadMath.FloatGE(this.Right, p.X)
            && CadMath.FloatGE(this.Top, p.Y)
            && CadMath.FloatLE(this.Bottom, p.Y);

        /// <summary>
        /// 指定矩形が内部に含まれるか
        /// </summary>
        public bool Contains(CadRect r)
            => CadMath.FloatGE(this.Top, r.Top)
            && CadMath.FloatLE(this.Bottom, r.Bottom)
            && CadMath.FloatLE(this.Left, r.Left)
            && CadMath.FloatGE(this.Right, r.Right);

        /// <summary>
        /// 縦横の長さが0
        /// </summary>
        public bool IsNull()
            => CadMath.FloatEQ(this.Top, this.Bottom)
                && CadMath.FloatEQ(this.Left, this.Right);

        /// <summary>
        /// 縦横のどちらかが0
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEmpty()
            => CadMath.FloatEQ(this.Top, this.Bottom) ||
                CadMath.FloatEQ(this.Left, this.Right);

        /// <summary>
        /// バウンディングボックスの取得
        /// </summary>
        public static CadRect GetBounds(IReadOnlyList<CadPoint> points)
        {
            // An empty list has no bounds and throws. The sentinel start values are replaced by
            // the first point for any non-empty list.
            if (points.Count == 0) { throw new ArgumentException("points is empty"); }
            double minx = double.MaxValue;
            double maxx = double.MinValue;
            double miny = double.MaxValue;
            double maxy = double.MinValue;
            foreach (CadPoint p in points)
            {
                if (minx > p.X) { minx = p.X; }
                if (maxx < p.X) { maxx = p.X; }
                if (miny > p.Y) { miny = p.Y; }
                if (maxy < p.Y) { maxy = p.Y; }
            }
            // The min/max scan yields an already ordered rectangle, so the edge constructor's lack
            // of a Sort does not matter here.
            return new CadRect(minx, miny, maxx, maxy);
        }
        #endregion Methods
    }
}
