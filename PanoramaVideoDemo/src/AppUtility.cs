/*
 * Stateless conversion helpers: camera field-of-view conversion, loose conversion of deserialized
 * JSON values into typed results, string parsing into enums, booleans, media quality and vectors,
 * shaping of version and size numbers, spherical-to-local position math, and building a scene
 * hierarchy path. The only shared state is a read-only epoch constant, so the helpers can be
 * called in any order. Several report bad input in the Unity console and return a fallback, while
 * GetUrlRoot and ParseVector3 let parse exceptions through to the caller.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO.Compression;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.Networking;


namespace PanoramaVideoDemo
{
    public static class AppUtility
    {
        /// <summary>
        /// Unix epoch as a DateTime of UTC kind.
        /// </summary>
        public static readonly DateTime DATE_UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Uses hFOV = 2·atan(tan(v/2)·aspect) with a default 16:9 aspect, truncated to int. For
        /// example, v=60 gives tan(30°)=0.577, times 1.7778 is 1.026, atan is 45.75°, doubled is
        /// 91.5, which returns 91.
        /// </summary>
        public static int CalculateHorizontalFOV(int verticalFOV, float camAspect = 1.7778f)
        {
            return (int)(Mathf.Atan(Mathf.Tan(verticalFOV * Mathf.Deg2Rad * 0.5f) * camAspect) * 2 * Mathf.Rad2Deg);
        }

        public static int CalculateVerticalFOV(int horizontalFOV, float camAspect = 1.7778f)
        {
            // Inverse of CalculateHorizontalFOV, dividing by the aspect. Both truncate, so a round
            // trip can lose a degree: 60 becomes 91, and 91 comes back as 59.
            return (int)(2 * Mathf.Atan(Mathf.Tan(horizontalFOV * Mathf.Deg2Rad * 0.5f) / camAspect) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// A source already of type T is returned as is. An int target accepts a long, which is how
        /// JSON integers usually arrive, and narrows it. Enums are parsed from the source's text,
        /// case-sensitively, so an unknown name throws. Any other T requires source to be a JToken.
        /// </summary>
        public static T JObjectToObject<T>(object source)
        {
            T result = default(T);

            if (source is T)
                return (T)source;

            // special conversion
            if (typeof(T) == typeof(int)) {
                if (source is long)
                    return (T)(object)(int)(long)source;
            } else if(typeof(T).IsEnum) {
                string sourceStr = source.ToString();

                return (T)Enum.Parse(typeof(T), sourceStr);
            } else {
                // try to convert it
                result = ((JToken)source).ToObject<T>();
            }


            // A boxed value type is never a null reference, so this log fires only for a
            // reference-type T that converted to null. An int target given neither an int nor a
            // long silently returns 0.
            if (object.ReferenceEquals(result, null))
                Debug.LogError("AppUtility.JObjectToObject(): source can't be converted!");

            return result;
        }

        /// <summary>
        /// Parse a string into enum type.
        /// The parsing is not case-sensitive.
        /// </summary>
        public static T ParseStringToEnum<T>(string targetStr, T defaultValue) where T: struct, IConvertible
        {
            // The struct and IConvertible constraint does not limit T to enums, so that case is
            // rejected here at runtime.
            if (targetStr == null || !typeof(T).IsEnum)
            {
                Debug.LogError("AppUtility.ParseStringToEnum(): string is null!! or T is not Enum");
                return defaultValue;
            }

            // prepare default value
            T convertedEnum = defaultValue;

            try {
                // Parsing ignores case. A failed parse, such as an unknown name or an empty
                // string, is caught and leaves defaultValue.
                convertedEnum = (T)Enum.Parse(typeof(T), targetStr, true);
            } catch {
                Debug.LogErrorFormat("AppUtility.ParseStringToEnum(): string is not defined in this Enum type. targetStr={0} type={1}", targetStr, typeof(T).Name);
            }

            return convertedEnum;
        }

        /// <summary>
        /// Input is whole seconds since the epoch, and the result has a zero offset.
        /// </summary>
        public static DateTimeOffset ConvertEpochTimestamp(long originalTimeLong) {
            return DateTimeOffset.FromUnixTimeSeconds(originalTimeLong);
        }

        public static bool ParseStringToBool(string sourceStr, bool defaultValue) {
            bool convertedBool = false;
            // TryParse accepts "true" or "false" in any letter case. Null or any other text gives
            // defaultValue.
            if (Boolean.TryParse(sourceStr, out convertedBool))
                return convertedBool;
            else
                return defaultValue;
        }

        public static string GetUrlRoot(string sourceUrl) {
            Uri uri = new Uri(sourceUrl);

            // Keeps the scheme, host and any non-default port, and drops the path and query. A
            // relative or malformed string makes the Uri constructor throw.
            return uri.GetLeftPart(UriPartial.Authority);
        }

        public static int GetMBIntFromFloat(float realSize) {
            // The cast truncates toward zero, so any size below 1 (for example 0.4) is reported as
            // 1, and 2.9 becomes 2.
            int intSize = (int)realSize;
            if (intSize == 0)
                intSize = 1;

            return intSize;
        }

        // convert API mod version string to an integer, eg. A.B.C -> ABC00
        public static int GetVersionCode(string versionStr) {
            if (string.IsNullOrEmpty(versionStr))
                return 0;
            
            // "1.2.3" becomes "123" and returns 12300. If parsing fails, versionNum stays 0, so
            // the result is 0.
            int.TryParse(versionStr.Replace(".", ""), out int versionNum);
            
            return versionNum * 100;
        }
        
        public static MediaQualityType ConvertStrToMediaQuality(string sourceStr, MediaQualityType defaultType) {
            if (sourceStr == null)
                return defaultType;

            // Matches only the exact spellings listed, with case significant. "Hd", for example,
            // falls through to the warning and defaultType.
            switch (sourceStr) {
            case "type_4k":
            case "type_4K":
            case "4K":
            case "4k":
                return MediaQualityType.res4k;
                
            case "type_3k":
            case "type_3K":
            case "3K":
            case "3k":
                return MediaQualityType.res3k;

            case "type_fullHD":
            case "fullHD":
            case "FullHD":
                return MediaQualityType.resFullHD;

            case "type_HD":
            case "HD":
            case "hd":
                return MediaQualityType.resHD;                                
            }
            
            Debug.LogWarningFormat("AppUtility.ConvertStrToMediaQuality() quality string not valid. string={0} using default={1}", sourceStr, defaultType);
            
            // default
            return defaultType;
        }

        public static Vector3 ParseVector3(string vStr) {
            var splitStrArr = vStr.Split(',');
            
            // The error is only logged. Fewer than three parts then throws on indexing, and extra
            // parts are ignored.
            if (splitStrArr.Length != 3) 
                Debug.LogError("AppUtility.ParseVector3() target string split count is not 3 !!");
            
            // The invariant culture makes "." the decimal separator whatever the device locale:
            // "1.5,0,2" gives (1.5, 0, 2).
            return new Vector3(float.Parse(splitStrArr[0], CultureInfo.InvariantCulture),
                float.Parse(splitStrArr[1], CultureInfo.InvariantCulture),
                float.Parse(splitStrArr[2], CultureInfo.InvariantCulture));
        }

        public static Vector3 GeoCoordToLocalPosCoord(float lonPos, float latPos, float distance)
        {
            Quaternion yAngle = Quaternion.AngleAxis(lonPos, Vector3.up);
            Quaternion xAngle = Quaternion.AngleAxis(latPos, -Vector3.right);

            // Latitude pitches forward about -right, then longitude yaws it about up. lon=90,
            // lat=0, distance 10 gives (10, 0, 0), and lat=90 points straight up.
            Vector3 targetPos = (yAngle * xAngle) * Vector3.forward;
            
            return targetPos * distance;
        }
        
        /// <summary>
        /// rotate the \targetTranform, face to \lookAtPosition local coordinate
        /// </summary>
        /// <param name="targetTransform"></param>
        /// <param name="lookAtPosition">the position target to look at</param> 
        /// <param name="refTransform">\targetPosition reference transform</param>
        public static void TransformLookAt(Transform targetTransform, Vector3 lookAtPosition, Transform refTransform = null) {
            // transform to universe coord, in case we need it
            if(refTransform != null)
                lookAtPosition = refTransform.TransformPoint(lookAtPosition); 

            // look at
            Vector3 forwardVec = targetTransform.position - lookAtPosition;
            // Forward is set to the vector running from the look-at point to the object, so its +Z
            // axis points away from that point.
            targetTransform.forward = forwardVec;
        }        

        // gets the full hierarchy path of a game object
        public static string GetGameObjectFullPathName(GameObject go)
        {
            if (go == null)
                return String.Empty;

            String path = go.name;
            
            // Walks up the parents and prepends each name, giving "Root/Child/Leaf". A null object
            // gives an empty string.
            while(go.transform.parent != null) {
                go = go.transform.parent.gameObject;
                path = go.name + "/" + path;
            }

            return path;
        }
    }
}
