/*
 * Extension methods and one enum for Unity vectors, quaternions, colours, int and Vector3 arrays,
 * enumerables, mapping floats between ranges and matching strings. The CoordinateAxis enum picks
 * the component that SetOneValue, AddOneValue and SortVector3Array work on. PrintEnumerable gets
 * its text from EnumerableToString, and the other methods stand alone and keep no state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

namespace GalvaRio
{
    public static class MethodExtend
    {
        /// <summary>
        /// The values are powers of two, but the methods below compare with ==, so a combined value
        /// such as x | y matches no branch; the uppercase names are aliases with the same values.
        /// </summary>
        public enum CoordinateAxis
        {
            x = 1,
            y = 2,
            z = 4,
            X = x,
            Y = y,
            Z = z
        }

        #region Quaternion, Vector2, Vector3
        public static Vector2 ToVector2(this Vector3 _v3) { return new Vector2(_v3.x, _v3.y); }
        public static Vector3 ToVector3(this Vector2 _v2, float valueZ = 0f) { return new Vector3(_v2.x, _v2.y, valueZ); }

        /// <summary>
        /// Turns eulerAngles.z, which lies in [0, 360), into a signed angle with its sign flipped:
        /// 30 gives -30, 350 gives 10 and 180 gives -180.
        /// </summary>
        public static float GetZRotationAngle(this Quaternion _quat)
        {
            float angle = _quat.eulerAngles.z;
            if (angle > 180)
            {
                angle = 360f - angle;
            }
            else
            {
                angle *= -1f;
            }
            return angle;
        }
        //two vectors relative to origin
        public static float GetVectorAngle(this Vector2 _vector, Vector2 _baseVector)
        {
            // Vector2.Angle gives the unsigned angle in [0, 180]. The z of the cross product is
            // positive when _vector lies counterclockwise of _baseVector, and that case is made
            // negative, so base (1,0) and vector (0,1) give -90.
            float angle = Vector2.Angle(_baseVector, _vector);
            float sign = Vector3.Cross(_baseVector, _vector).z;
            if (angle > 180)
            {
                angle = 360f - angle;
            }
            if (sign > 0)
            {
                angle *= -1f;
            }
            return angle;
        }

        public static Vector3 SetOneValue(this Vector3 _v3, CoordinateAxis _axis, float value)
        {
            float x = _v3.x, y = _v3.y, z = _v3.z;
            // Starts as the input, so an axis value that matches none of x, y or z returns the
            // vector unchanged.
            Vector3 targetV3 = _v3;
            if (_axis == CoordinateAxis.x)
                targetV3 = new Vector3(value, y, z);
            else if (_axis == CoordinateAxis.y)
                targetV3 = new Vector3(x, value, z);
            else if (_axis == CoordinateAxis.z)
                targetV3 = new Vector3(x, y, value);
            return targetV3;
        }

        public static Vector3 AddOneValue(this Vector3 _v3, CoordinateAxis _axis, float value)
        {
            float x = _v3.x, y = _v3.y, z = _v3.z;
            Vector3 targetV3 = _v3;
            if (_axis == CoordinateAxis.x)
                targetV3 = new Vector3(x + value, y, z);
            else if (_axis == CoordinateAxis.y)
                targetV3 = new Vector3(x, y + value, z);
            else if (_axis == CoordinateAxis.z)
                targetV3 = new Vector3(x, y, z + value);
            return targetV3;
        }
        #endregion

        #region Color
        public static Color SetAlpha(this Color _color, float value)
        {
            return new Color(_color.r, _color.g, _color.b, value);
        }

        /// <summary>
        /// Compares the four channels as exact floats, so colours that differ only by tiny rounding
        /// count as different.
        /// </summary>
        public static bool EqualColor(this Color _color, Color targetColor)
        {
            if (_color.r == targetColor.r && _color.g == targetColor.g && _color.b == targetColor.b && _color.a == targetColor.a)
                return true;
            return false;
        }
        #endregion

        #region [int] array
        public static int[] InitIntArray(this int[] _arr, int _value = 0)
        {
            for (int i = 0; i < _arr.Length; i++)
            {
                _arr[i] = _value;
            }
            return _arr;
        }

        /// <summary>
        /// Sorts the caller's array itself and returns that same array for chaining, as
        /// InitIntArray does.
        /// </summary>
        public static int[] SortArray(this int[] _arr)
        {
            Array.Sort(_arr);
            return _arr;
        }

        public static Vector3[] SortVector3Array(this Vector3[] _arr, CoordinateAxis _axis, bool _reverse = false)
        {
            // Copying into a list leaves the caller's array in its order and returns a new array.
            // An axis that matches none of the branches yields an unsorted copy, reversed when
            // _reverse is set.
            List<Vector3> list = new List<Vector3>(_arr);
            if (_axis == CoordinateAxis.x)
                list.Sort((x, y) => x.x.CompareTo(y.x));
            if (_axis == CoordinateAxis.y)
                list.Sort((x, y) => x.y.CompareTo(y.y));
            if (_axis == CoordinateAxis.z)
                list.Sort((x, y) => x.z.CompareTo(y.z));
            if (_reverse)
                list.Reverse();

            return list.ToArray();
        }
        #endregion

        #region List, IEnumerable
        public static void PrintEnumerable<T>(this IEnumerable<T> _li, bool eachItemNewLine = false)
        {
            Debug.LogFormat("Enumerable: \r\n{0}", _li.EnumerableToString(eachItemNewLine));
        }

        public static string EnumerableToString<T>(this IEnumerable<T> _li, bool eachItemNewLine = false)
        {
            // A null enumerable gives an empty string; items are joined with ", " or, with
            // eachItemNewLine, with a comma and CRLF.
            if (_li == null) return string.Empty;
            string[] joinArr = _li.Select(x => x.ToString()).ToArray();
            if (eachItemNewLine)
                return string.Join(",\r\n", joinArr);
            else
                return string.Join(", ", joinArr);
        }
        #endregion

        #region number property
        /// <summary>
        /// 2019-10-30 instance.Mapping(10, 100, 1000, 2000) = 1555
        /// </summary>
        public static float Mapping(this float value, float originRangeLeft, float originRangeRight, float newRangeLeft, float newRangeRight)
        {
            // Clamps first: a value outside the source range returns the nearer target end, and a
            // source range given high to low swaps the comparisons, so equal source ends never
            // reach the division. Example: Mapping(50, 0, 100, 1000, 2000) = 1000 + 50 × 1000 /
            // 100 = 1500, while 150 returns 2000.
            bool isReverse = originRangeRight < originRangeLeft;
            if (!isReverse)
            {
                if (value <= originRangeLeft) return newRangeLeft;
                if (value >= originRangeRight) return newRangeRight;
            }
            else
            {
                if (value >= originRangeLeft) return newRangeLeft;
                if (value <= originRangeRight) return newRangeRight;
            }

            // newRangeLeft:originRangeLeft = X : OriginValue     X=newRangeLeft+(OriginValue-originRangeLeft)*(newRangeRight-newRangeLeft)/(originRangeRight-originRangeLeft)            
            return newRangeLeft + (value - originRangeLeft) * (newRangeRight - newRangeLeft) / (originRangeRight - originRangeLeft);
        }

        public static bool IsEven(this int value)
        {
            // C#'s % keeps the dividend's sign, so -3 gives -1 and counts as odd, while -4 counts
            // as even.
            return (value % 2) == 0;
        }
        #endregion

        #region string
        /// <summary>
        /// Determines whether a string contains any/all of the values in the other testValue.
        /// </summary>
        /// <returns>true if a string contains any/all of the values in the other testValue; otherwise, false.</returns>
        public static bool Contains(this string value, IEnumerable<string> testValue, bool isEither = true)
        {
            // A null or empty value returns false before testValue is read. For other values, an
            // empty testValue gives false in the any mode and true in the all mode.
            if (string.IsNullOrEmpty(value)) return false;

            if (isEither)
            {
                foreach (string str in testValue)
                {
                    if (value.Contains(str)) return true;
                }

                return false;
            }
            else
            {
                foreach (string str in testValue)
                {
                    if (!value.Contains(str)) return false;
                }

                return true;
            }
        }
        #endregion
    }
}
