/*
 * Holds network-related names and settings, and resolves paths for bundled asset bundles and for
 * offline import folders. GetImportPath picks the import root by platform. It uses a fixed folder
 * in the editor and external storage on Android. Other mobile platforms get an empty string, and
 * any remaining platform gets a full path.
 */
using System;
using System.IO;
using UnityEngine;

namespace GalvaRio.Network
{
    /// <summary>
    /// Network constants definitions.
    /// </summary>
    public static class NetworkConstant
    {
        public const string NAME_FOLDER_ASSETBUNDLE = "AssetBundles";

        public const string NAME_FILE_LOCAL_URL_DICT_JSON = "LocalProxyDict.json";

        public static bool SETTING_LOG_RESPONSE = false;
        public const bool SETTING_TEXTURE_DEFAULTMIPMAP = true;

        /// <summary>
        /// Folder path of asset bundle files.
        /// </summary>
        public static string PATH_ASSETBUNDLE
        {
            get
            {
                // Asset bundles are read from a subfolder of Application.streamingAssetsPath.
                return GalvaRioUtility.UnityPathCombiner(Application.streamingAssetsPath, NAME_FOLDER_ASSETBUNDLE);
            }
        }

        /// <summary>
        /// Get a import path for using offline data resources.
        /// </summary>
        public static string GetImportPath(string folderName)
        {
            if (PlatformSpec.IsEditor())
            {
                // The editor uses a fixed machine folder, independent of the project location.
                string editorImportPath = @"D:\Work\PanoramaVideoUnityDemo\FeatureTest";
                return Path.Combine(editorImportPath, folderName);
            }
            else if (PlatformSpec.IsAndroid())
            {
                AndroidJavaClass enviClass = new AndroidJavaClass("android.os.Environment");
                // JNI calls Environment.getExternalStorageDirectory() and then getPath() on the
                // returned File to get the external storage root as a string.
                IntPtr GetFilesDir = AndroidJNI.GetStaticMethodID(enviClass.GetRawClass(), "getExternalStorageDirectory", "()Ljava/io/File;");
                IntPtr file = AndroidJNI.CallStaticObjectMethod(enviClass.GetRawClass(), GetFilesDir, new jvalue[0]);
                IntPtr getPath = AndroidJNI.GetMethodID(AndroidJNI.GetObjectClass(file), "getPath", "()Ljava/lang/String;");
                var fileName = AndroidJNI.CallObjectMethod(file, getPath, new jvalue[0]);
                string path1 = AndroidJNI.GetStringUTFChars(fileName);
                // Releases the JNI local references once the path string has been copied into
                // managed memory.
                AndroidJNI.DeleteLocalRef(file);
                AndroidJNI.DeleteLocalRef(fileName);
                return Path.Combine(path1, folderName);
            }
            else if (PlatformSpec.IsMobilePlatform())
            {
                // An empty import folder makes FileDownloader.GetLocalURLFilePath return an empty
                // string, so no file is resolved locally.
                return string.Empty;
            }

            // A full path, since the import lookup puts the file prefix in front of it.
            return Path.GetFullPath(folderName);
        }
    }
}
