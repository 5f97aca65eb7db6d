/*
 * Holds a complex number as two public mutable doubles and supplies the arithmetic CornerHelper
 * uses to compare directions. Dividing one point by another and taking Arg gives the signed angle
 * from the second to the first.
 */
using System;

namespace CadMath2D
{
    /// <summary>
    /// 虚数計算。回転だけに必要な機能だけ備える
    /// </summary>
    public class Complex
    {
        /// <summary>
        /// 実数部
        /// </summary>
        public double Re;

        /// <summary>
        /// 虚数部
        /// </summary>
        public double Im;

        /// <summary>
        /// コンストラクタ(Default)
        /// </summary>
        public Complex()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="re">実数部</param>
        /// <param name="im">虚数部</param>
        public Complex(
            double re,
            double im)
        {
            Re = re;
            Im = im;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            return $"({Re}, {Im})";
        }

        /// <summary>
        /// 共役複素数
        /// </summary>
        /// <returns>共役複素数</returns>
        public Complex Conj()
        {
            // Negates the imaginary part into a new object, mirroring the point across the real
            // axis.
            return new Complex(Re, -Im);
        }

        /// <summary>
        /// 絶対値
        /// </summary>
        /// <returns>絶対値</returns>
        public double Norm()
        {
            return Math.Sqrt(Re * Re + Im * Im);
        }

        /// <summary>
        /// 偏角
        /// </summary>
        /// <returns>偏角</returns>
        public double Arg()
        {
            // Atan2 gives radians between −π and π, signed by which side of the positive real axis
            // the point lies on.
            return Math.Atan2(Im, Re);
        }

        /// <summary>
        /// 極形式からの複素数生成
        /// </summary>
        /// <param name="r">動径</param>
        /// <param name="rad">偏角</param>
        /// <returns>生成した複素数</returns>
        public static Complex Polar(double r, double rad)
        {
            // Polar(1, rad) is a unit rotor: multiplying a point by it rotates the point by rad
            // radians about the origin.
            var re = r * Math.Cos(rad);
            var im = r * Math.Sin(rad);
            return new Complex(re, im);
        }

        /// <summary>
        /// 単項＋演算
        /// </summary>
        /// <param name="a">複素数</param>
        /// <returns>演算結果</returns>
        public static Complex operator +(Complex a)
        {
            // Returns the same instance, not a new one, so with mutable fields a change through
            // the result also changes a.
            return a;
        }

        /// <summary>
        /// 単項－演算
        /// </summary>
        /// <param name="a">複素数</param>
        /// <returns>演算結果</returns>
        public static Complex operator -(Complex a)
        {
            return new Complex(-a.Re, -a.Im);
        }

        /// <summary>
        /// 二項＋演算
        /// </summary>
        /// <param name="a">左辺</param>
        /// <param name="b">右辺</param>
        /// <returns>演算結果</returns>
        public static Complex operator +(Complex a, Complex b)
        {
            var re = a.Re + b.Re;
            var im = a.Im + b.Im;
            return new Complex(re, im);
        }

        /// <summary>
        /// 二項－演算
        /// </summary>
        /// <param name="a">左辺</param>
        /// <param name="b">右辺</param>
        /// <returns>演算結果</returns>
        public static Complex operator -(Complex a, Complex b)
        {
            var re = a.Re - b.Re;
            var im = a.Im - b.Im;
            return new Complex(re, im);
        }

        /// <summary>
        /// 二項＊演算
        /// </summary>
        /// <param name="a">左辺</param>
        /// <param name="b">右辺</param>
        /// <returns>演算結果</returns>
        public static Complex operator *(Complex a, Complex b)
        {
            // Rotates and scales: the angles add and the norms multiply, so (0,1) times (0,1)
            // gives (−1,0), two quarter turns.
            var re = a.Re * b.Re - a.Im * b.Im;
            var im = a.Re * b.Im + a.Im * b.Re;
            return new Complex(re, im);
        }

        /// <summary>
        /// 二項／演算
        /// </summary>
        /// <param name="a">左辺</param>
        /// <param name="b">右辺</param>
        /// <returns>演算結果</returns>
        public static Complex operator /(Complex a, Complex b)
        {
            // Multiplies by the conjugate of b over its squared norm. For (1,2)/(3,4), d is 25, re
            // is 11/25 = 0.44 and im is 2/25 = 0.08. A zero b gives d zero, and double division
            // then yields infinities or NaN instead of throwing.
            var d = b.Re * b.Re + b.Im * b.Im;
            var re = (a.Re * b.Re + a.Im * b.Im) / d;
            var im = (-a.Re * b.Im + a.Im * b.Re) / d;
            return new Complex(re, im);

        }

        /// <summary>
        /// 二項＊演算
        /// </summary>
        /// <param name="a">左辺</param>
        /// <param name="b">右辺</param>
        /// <returns>演算結果</returns>
        public static Complex operator *(Complex a, double b)
        {
            // Scales both parts by the real factor, keeping the angle when b is positive.
            var re = a.Re * b;
            var im = a.Im * b;
            return new Complex(re, im);
        }

        /// <summary>
        /// 二項／演算
        /// </summary>
        /// <param name="a">左辺</param>
        /// <param name="b">右辺</param>
        /// <returns>演算結果</returns>
        public static Complex operator /(Complex a, double b)
        {
            // Divides both parts by b; a zero b yields infinities or NaN.
            var re = a.Re / b;
            var im = a.Im / b;
            return new Complex(re, im);
        }
    }
}
