/*
 * Static helpers used across the program: joining paths with forward slashes, casting with a
 * fallback, shuffling a list in place, rough checks on e-mail and URL text, parsing HTML colours,
 * cleaning file names, merging sets and scaling UI containers to an aspect ratio. The methods keep
 * no state and none calls another, so each can be used on its own. UnityPathCombiner is the one
 * the localisation reader uses to build its resource path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.UI;

namespace GalvaRio
{
    using UnityEngine;

    public static class GalvaRioUtility
    {
        /// <summary>
        /// Strips '/' from both ends of every part, then joins the parts with one '/'. So
        /// ("/Localization/", "LocalizationList") gives "Localization/LocalizationList" with no
        /// leading slash. An empty middle part still adds a separator, so ("a", "", "b") gives
        /// "a//b", and backslashes are not touched.
        /// </summary>
        public static string UnityPathCombiner(params string[] paths)
        {
            char usePathSeparator = '/';
            if (paths.Length == 0)
            {
                return string.Empty;
            }

            if (paths.Length == 1)
            {
                return paths[0].Trim(usePathSeparator);
            }

            string resultPath = paths[0].Trim(usePathSeparator);
            for (int i = 1; i < paths.Length; ++i)
            {
                resultPath += usePathSeparator + paths[i].Trim(usePathSeparator);
            }

            return resultPath;
        }

        /// <summary>
        /// Returns sourceObj only when the 'is' test passes; no conversion is tried, so a boxed int
        /// asked for as long yields defaultValue.
        /// </summary>
        public static T ObjectToT<T>(object sourceObj, T defaultValue)
        {
            if (sourceObj == null)
            {
                return defaultValue;
            }
            else
            {
                return (sourceObj is T) ? ((T)sourceObj) : defaultValue;
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: Next's upper bound is exclusive, so randK lies in [i,
        /// Count-1] and an item may swap with itself, giving each ordering an equal chance; lists
        /// of 0 or 1 items stay as they are.
        /// </summary>
        public static void RandomizeList(this IList targetList)
        {
            System.Random rng = new System.Random();
            for (int i = 0; i < targetList.Count; i++)
            {
                int randK = rng.Next(i, targetList.Count);
                var orgValue = targetList[i];
                targetList[i] = targetList[randK];
                targetList[randK] = orgValue;
            }
        }

        /// <summary>
        /// Uppercases only the first character by the current culture's rules and keeps the rest,
        /// so "hELLO" becomes "HELLO"; null and empty come back unchanged.
        /// </summary>
        public static string FirstLetterToUpper(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            else if (str.Length > 1)
            {
                return char.ToUpper(str[0]) + str.Substring(1);
            }
            else
            {
                return str.ToUpper();
            }
        }

        public static float MillisecondToSecond(int millis)
        {
            // Multiplying by 1f forces float division, so 1500 gives 1.5 rather than the integer
            // result 1.
            return (1f * millis) / 1000f;
        }

        /// <summary>
        /// An empty or omitted argument list holds no false item and so returns true.
        /// </summary>
        public static bool AreAllTrue(params bool[] boolArray)
        {
            foreach (var item in boolArray)
            {
                if (!item)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsEmailStringValid(string emailStr)
        {
            if (string.IsNullOrEmpty(emailStr))
            {
                return false;
            }

            if (emailStr.Contains("@") && emailStr.Contains(".")) // Simple rule set, do more strict verify in server side
            {
                string[] params_ = emailStr.Split('@');
                if (params_.Length != 2)
                {
                    return false;
                }

                if (params_[0] == null || params_[1] == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(params_[0]))
                {
                    return false;
                }

                if (!params_[1].Contains("."))
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// keep this simple. Accessibility check should actually do a quick request test.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsUrlValid(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            // Trimming first makes a whitespace-only string fail the emptiness check below and
            // lets " 0 " match the "0" test.
            url = url.Trim();

            if (url.Equals("0"))
            {
                return false;
            }

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            if (url.EndsWith("://"))
            {
                return false;
            }

            if (url.Contains("://."))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an arithmetic sequence: (4, 10, 5) gives [10, 15, 20, 25]. A count of 0 gives an
        /// empty array, and a negative count makes the allocation throw.
        /// </summary>
        public static int[] CreateIntArray(int count, int startInt = 0, int increment = 1)
        {
            int[] resultArr = new int[count];
            for (int i = 0; i < count; i++)
            {
                resultArr[i] = startInt + i * increment;
            }

            return resultArr;
        }

        /// <summary>
        /// When parsing fails, returns fully transparent black (0,0,0,0). The error is logged only
        /// for non-empty input, so null or "" fails silently.
        /// </summary>
        public static Color ParseHtmlString(string htmlStr)
        {
            Color outVal;
            if (!ColorUtility.TryParseHtmlString(htmlStr, out outVal))
            {
                if (!string.IsNullOrEmpty(htmlStr))
                {
                    Debug.LogErrorFormat("GalvaRioUtility.ParseHtmlString(): string cannot be parsed, str={0}", htmlStr);
                }
                outVal = new Color(0, 0, 0, 0);
            }

            return outVal;
        }

        // Example use:
        // print(GetFileNameFromUrl("", true)); -> ""
        // print(GetFileNameFromUrl(null, true)); -> ""
        // print(GetFileNameFromUrl("/home/user/file.txt", false)); -> "file.txt"
        public static string GetFileNameFromUrl(string url, bool useFullUrl = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            string input = useFullUrl ? url : Path.GetFileName(url);
            string removeInvalidPattern = useFullUrl ? @"[^0-9a-zA-Z_]+" : @"[^0-9a-zA-Z_.()-]+";
            return Regex.Replace(input, removeInvalidPattern, "_");
        }

        /// <summary>
        /// Changes targetSet in place; items already present stay as they are, and joinSet is only
        /// read.
        /// </summary>
        public static void HashsetUnion<T>(HashSet<T> targetSet, HashSet<T> joinSet)
        {
            foreach (var item in joinSet)
            {
                targetSet.Add(item);
            }
        }

        /// <summary>
        /// Items of exceptSet that are not in targetSet are ignored.
        /// </summary>
        public static void HashsetExcept<T>(HashSet<T> targetSet, HashSet<T> exceptSet)
        {
            foreach (var item in exceptSet)
            {
                targetSet.Remove(item);
            }
        }

        /// <summary>
        /// Returns scale factors for each axis, with one axis kept at 1: Shrink puts a factor at or
        /// below 1 on the other axis (fits inside the container) and Expand one at or above 1
        /// (covers it). Example: container 16/9 and target 4/3 take the else branch; Shrink gives
        /// (0.75, 1) and Expand gives (1, 1.333). Equal ratios give (1, 1).
        /// </summary>
        public static Vector2 ScaleContainerToTargetAspectRatio(float containerAspectRatio, float targetAspectRatio, CanvasScaler.ScreenMatchMode mode)
        {
            if (targetAspectRatio > containerAspectRatio)
            {
                if (mode == CanvasScaler.ScreenMatchMode.Shrink) // Match height
                {
                    // H = MaxH
                    // W/H = TargetAspectRatio
                    // W = H * TargetAspectRatio = MaxH * TargetAspectRatio
                    return new Vector2(1f, (1f / targetAspectRatio) / (1f / containerAspectRatio));
                }
                else if (mode == CanvasScaler.ScreenMatchMode.Expand) // Match width
                {
                    // W = MaxW
                    // W/H = TargetAspectRatio
                    // H = W / TargetAspectRatio = MaxW / TargetAspectRatio
                    return new Vector2(targetAspectRatio / containerAspectRatio, 1f);
                }
            }
            else
            {
                if (mode == CanvasScaler.ScreenMatchMode.Shrink) // Match height
                {
                    // H = MaxH
                    // W/H = TargetAspectRatio
                    // W = H * TargetAspectRatio = MaxH * TargetAspectRatio
                    return new Vector2(targetAspectRatio / containerAspectRatio, 1f);
                }
                else if (mode == CanvasScaler.ScreenMatchMode.Expand) // Match width
                {
                    // W = MaxW
                    // W/H = TargetAspectRatio
                    // H = W / TargetAspectRatio = MaxW / TargetAspectRatio
                    return new Vector2(1f, (1f / targetAspectRatio) / (1f / containerAspectRatio));
                }
            }

            // Reached for any other mode, such as MatchWidthOrHeight, which leaves the container
            // unscaled.
            return Vector2.one;
        }
    }
}
