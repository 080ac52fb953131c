using System;
using System.Collections.Generic;

namespace PanoramaVideoDemo {
    /// <summary>
    /// Collection of app-custom string utilities
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Shared static cache, not thread-safe; it grows by one entry per distinct enum value ever
        /// requested.
        /// </summary>
        static Dictionary<Enum, string> enumStringDict = new Dictionary<Enum, string>();

        /// <summary>
        /// Faster.ToString() for enums;
        /// </summary>
        /// <param name="en"></param>
        /// <returns></returns>
        public static string GetEnumString(Enum en)
        {
            if (!enumStringDict.ContainsKey(en)) {
                enumStringDict.Add(en, en.ToString()); // cache enum string for faster performance
            }

            return enumStringDict[en];
        }

    }
}
