using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LORDEVEL.PublicFunc.Util
{
    public abstract class MathUtility
    {

        #region 比较大小

        /// <summary>
        /// 判断两个double的值是否不相等
        /// </summary>
        /// <param name="a">double值1</param>
        /// <param name="b">double值2</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleUnEqual(double a, double b, double eps = 0.001)
        {
            // Exact negation of DoubleEqual, so a difference exactly equal to eps counts as
            // unequal.
            return !DoubleEqual(a, b, eps);
        }

        /// <summary>
        /// 判断两个double的值是否相等
        /// </summary>
        /// <param name="a">double值1</param>
        /// <param name="b">double值2</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleEqual(double a, double b, double eps = 0.001)
        {
            // Strict less-than with the absolute tolerance: for 1.0 and 1.001 with eps 0.001 the
            // difference equals eps and the result is false. A negative eps behaves like its
            // absolute value.
            return Math.Abs(a - b) < Math.Abs(eps);
        }

        /// <summary>
        /// 判断a是否小于b
        /// </summary>
        /// <param name="a">double值1</param>
        /// <param name="b">double值2</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleLess(double a, double b, double eps = 0.001)
        {
            // Requires a gap of at least eps, so 1.0 is not less than 1.0005 with the default eps.
            return DoubleUnEqual(a, b, eps) && a < b;
        }

        /// <summary>
        /// 判断a是否小于等于b
        /// </summary>
        /// <param name="a">double值1</param>
        /// <param name="b">double值2</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleLessEqual(double a, double b, double eps = 0.001)
        {
            // Within tolerance or clearly smaller, so 1.0005 counts as less-or-equal to 1.0.
            return DoubleEqual(a, b, eps) || DoubleLess(a, b, eps);
        }

        /// <summary>
        /// 判断a是否大于b
        /// </summary>
        /// <param name="a">double值1</param>
        /// <param name="b">double值2</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleGreater(double a, double b, double eps = 0.001)
        {
            // Requires a gap of at least eps, mirroring DoubleLess.
            return DoubleUnEqual(a, b, eps) && a > b;
        }

        /// <summary>
        /// 判断a是否大于等于b
        /// </summary>
        /// <param name="a">double值1</param>
        /// <param name="b">double值2</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleGreaterEqual(double a, double b, double eps = 0.001)
        {
            return DoubleEqual(a, b, eps) || DoubleGreater(a, b, eps);
        }

        /// <summary>
        /// 判断是否为0
        /// </summary>
        /// <param name="x">double值</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleIsZero(double x, double eps = 0.001)
        {
            // Uses less-or-equal and the raw eps, unlike DoubleEqual: 0.001 is zero here, but
            // DoubleEqual(0.001, 0) is false. A negative eps makes every value non-zero.
            return Math.Abs(x) <= eps;
        }

        /// <summary>
        /// 判断是否位于区间
        /// </summary>
        /// <param name="x">double值，待判断值</param>
        /// <param name="min">double值，最小值</param>
        /// <param name="max">double值，最大值</param>
        /// <param name="eps">误差范围</param>
        /// <param name="includeBorder">是否包含边界</param>
        /// <returns></returns>
        public static bool DoubleIsBetween(double x, double min, double max, double eps = 0.001, bool includeBorder = true)
        {
            // With borders included, values up to eps outside the range still pass; without
            // borders, values within eps of either end fail.
            if (includeBorder)
            {
                return DoubleGreaterEqual(x, min, eps) && DoubleLessEqual(x, max, eps);
            }
            else
            {
                return DoubleGreater(x, min, eps) && DoubleLess(x, max, eps);
            }

        }

        /// <summary>
        /// 判断两组double数据集是否相等
        /// </summary>
        /// <param name="dblArray1">数据集1</param>
        /// <param name="dblArray2">数据集2</param>
        /// <param name="eps">误差范围</param>
        /// <returns></returns>
        public static bool DoubleArrayEqual(List<double> dblArray1, List<double> dblArray2, double eps = 0.001)
        {
            // Lists of different lengths are never equal; two empty lists are equal. A null list
            // throws.
            if (dblArray1.Count != dblArray2.Count)
            {
                return false;
            }

            for (int i = 0; i < dblArray1.Count; i++)
            {
                // Compares pairwise by position, so the same values in another order are unequal.
                if (!DoubleEqual(dblArray1.ElementAt(i), dblArray2.ElementAt(i), eps))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion


        #region 判断是否数字

        /// <summary>
        /// 判断是否为非负整数
        /// </summary>
        /// <param name="input">输入的值</param>
        /// <returns></returns>
        public static bool IsNotNagtive(string input)
        {
            // Only ASCII-style digit runs match; empty strings, signs and decimal points fail. A
            // null input throws.
            Regex regetive = new Regex("^\\d+$");
            return regetive.IsMatch(input);
        }

        /// <summary>
        /// 判断整数正负均可
        /// </summary>
        /// <param name="input">输入的值</param>
        /// <returns></returns>
        public static bool IsNumber(string input)
        {
            // Accepts an optional leading minus and an optional fractional part, but no plus sign,
            // exponent or bare leading point.
            Regex thenumber = new Regex("^-?\\d+$|^(-?\\d+)(\\.\\d+)?$");
            return thenumber.IsMatch(input);
        }


        /// <summary>
        /// 判断是否为数字+字母
        /// </summary>
        /// <param name="input">输入的值</param>
        /// <returns></returns>
        public static bool IsNumAndEnCh(string input)
        {
            Regex isNumAndEm = new Regex("^[A-Za-z0-9]+$");
            return isNumAndEm.IsMatch(input);
        }


        /// <summary>
        /// Null, empty and all-whitespace strings give true.
        /// </summary>
        public static bool IsNullOrWhiteSpace(string value)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (!char.IsWhiteSpace(value[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

    }
}
