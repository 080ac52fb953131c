/*
 * Prepares the runtime before data is read. It removes files left by older installs by checking
 * marker paths under the persistent data folder, sets Json.NET default converters for Unity types,
 * and references generic types so IL2CPP builds keep them for JSON use. The converter setup must
 * run before any JsonConvert call that relies on the default settings.
 */
using GalvaRio.IO;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WanzyeeStudio.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Utilities;

namespace PanoramaVideoDemo.Service
{
    public static class CompatibilityHelperService
    {
        /// <summary>
        /// Clear legacy file from old app after upgrade.
        /// <para>This function is run before other io operation.</para>
        /// </summary>
        public static void TransferDeprecatedData()
        {
            // CachedList.dat is deleted by the final loop and is also the marker for the first
            // cleanup, so the check below must come before that loop.
            string[] deprecatedFiles = new string[] { "Setting.json", "CachedList.dat", "root.json", "SceneEntryStatus.json", "MenuDownloadStatus.json" };

            //Clear legacy data if update from version before P4.2.22
            if (FileManager.ExistFile(Path.Combine(Application.persistentDataPath, "CachedList.dat"), false))
            {
                //Clear all downloaded streaming media
                string sourceFolderPath = Path.Combine(Application.persistentDataPath, "Videos");
                // Existence is checked first because Directory.Delete throws on a missing folder;
                // the true flag removes all of its contents.
                if (Directory.Exists(sourceFolderPath))
                {
                    Directory.Delete(sourceFolderPath, true);
                }

                // ROCK_CACHE is also cleared by the next block. Each delete is guarded, so both
                // blocks can run on the same start without error.
                string sourceMetadataFolderPath = Path.Combine(Application.persistentDataPath, "ROCK_CACHE");
                if (Directory.Exists(sourceMetadataFolderPath))
                {
                    Directory.Delete(sourceMetadataFolderPath, true);
                }
            }

            //Clear legacy data if update from version before P4.3.1
            if (Directory.Exists(Path.Combine(Application.persistentDataPath, "SceneData")))
            {
                //Clear downloaded streaming media
                string sourceMetadataFolderPath = Path.Combine(Application.persistentDataPath, "ROCK_CACHE");
                if (Directory.Exists(sourceMetadataFolderPath))
                {
                    Directory.Delete(sourceMetadataFolderPath, true);
                }

                // SceneData is this block's marker and is removed here, so the block is skipped on
                // the next start.
                string sceneDataFolderPath = Path.Combine(Application.persistentDataPath, "SceneData");
                if (Directory.Exists(sceneDataFolderPath))
                {
                    Directory.Delete(sceneDataFolderPath, true);
                }

                FileManager.DeleteFile(Path.Combine(Application.persistentDataPath, "CachedList.json"));
                FileManager.DeleteFile(Path.Combine(Application.persistentDataPath, "MediaSourceList.json"));
            }

            //Remove deprecated files
            foreach (string fileName in deprecatedFiles)
            {
                FileManager.DeleteFile(Path.Combine(Application.persistentDataPath, fileName));
            }
        }

        public static void SetupUnityJsonConverter()
        {
            // DefaultSettings holds a factory that Json.NET calls for each JsonConvert call made
            // without explicit settings. Every such call therefore gets these converters for Unity
            // vector, color and quaternion types and writes enums by name.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> {
                    new Vector2Converter(),
                    new Vector3Converter(),
                    new ColorConverter(),
                    new QuaternionConverter(),
                    new StringEnumConverter()
                }
            };
        }

        /// <summary>
        /// JSON converter need this to work
        /// </summary>
        public static void AOTResolver()
        {
            //Ensure all model class used in AOT is generated
            new SceneDataModel();
            // Each object is created and dropped at once. Only the type references matter, and
            // they let IL2CPP keep the constructors Json.NET calls by reflection.
            new HubLibraryData();
            new MediaSourceDataCollection();
            new RegistryData();
            new SceneListData();
            new UserSettingData();

            //Prevent Il2CPP remove List
            AotHelper.EnsureList<int>();
            AotHelper.EnsureList<HubInfoModel>();
            AotHelper.EnsureList<SceneDataModel>();
            AotHelper.EnsureList<MediaSourceDataCollection>();
            AotHelper.EnsureList<RegistryData>();
            AotHelper.EnsureList<SceneListData>();
            AotHelper.EnsureList<UserSettingData>();

            AotHelper.EnsureList<MediaQualityType>();
            AotHelper.EnsureList<MediaSourceUrlStruct>();

            //Prevent Il2CPP remove HashSet
            AotHelper.EnsureType<HashSet<MediaQualityType>>();
            AotHelper.EnsureType<HashSet<MediaSourceUrlStruct>>();

            //Prevent Il2CPP remove Dictionary
            AotHelper.EnsureDictionary<int, string>();
            AotHelper.EnsureDictionary<int, int>();
            AotHelper.EnsureDictionary<string, string>();
            AotHelper.EnsureDictionary<int, MediaSourceData>();
            AotHelper.EnsureDictionary<string, object>();
            AotHelper.EnsureDictionary<string, MediaQualityType>();
            AotHelper.EnsureDictionary<int, HashSet<MediaQualityType>>();
        }
    }
}
