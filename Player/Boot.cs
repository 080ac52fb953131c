// This program plays the Unity player's part: a fresh player start — engine, data folder, content
// server, the app's statics as a new process has them, the assets and scenes — then the first scene.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using ApiServer;
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.IO;
using GalvaRio.Network;
using GalvaRio.ObjectPool;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Boot
    {
        /// <summary>
        /// The content server stand-in started by the last Start, or null when an api url was given.
        /// </summary>
        public static ContentServer server { get; private set; }
        public static string apiUrl { get; private set; }

        private static bool started;

        /// <summary>
        /// Starts the player: apiUrl null starts the content server on a free port (content: its folder,
        /// null = the sample); dataPath null uses a fresh temp folder; appSetting: the app-setting JSON
        /// file (null = the shipped one); port 0 = a free one; canvasHotspots: the MIManager maps the canvas
        /// hotspot set. The first scene loads in the first frame. Returns the api url.
        /// </summary>
        public static string Start(string apiUrl = null, string dataPath = null, string content = null, string appSetting = null, int port = 0, bool canvasHotspots = false)
        {
            if (started)
            {
                StopDownloads();
            }
            Stop();
            EngineLoop.Reset();

            Application.persistentDataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "Player360_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.persistentDataPath);
            if (apiUrl == null)
            {
                server = new ContentServer(content ?? Build.DataFile("Content"));
                apiUrl = server.Start(port);
            }
            Boot.apiUrl = apiUrl;

            ResetAppState();
            started = true;

            Prefabs.BuildAll(apiUrl, appSetting, canvasHotspots);
            Scenes.RegisterAll();
            SceneManager.LoadScene(AppAssetConstant.SCENE_NAME_SPLASH);
            Debug.LogFormat("Boot.Start(): apiUrl={0} persistentDataPath={1}", apiUrl, Application.persistentDataPath);
            return apiUrl;
        }

        public static void Stop()
        {
            if (server != null)
            {
                server.Stop();
                server = null;
            }
        }

        private static void StopDownloads()
        {
            try
            {
                FileDownloader.StopAllDownload();
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("Boot.StopDownloads(): {0}", e.Message);
            }
        }

        /// <summary>
        /// The app keeps state in statics for the life of its process. A later start in the same process
        /// gets them as a new process would: static events empty, stores and pools empty, the settings
        /// singleton read again from the new data folder, the navigation singleton subscribed again to
        /// the (reset) scene manager.
        /// </summary>
        private static void ResetAppState()
        {
            foreach (Assembly assembly in new[] { typeof(AppManager).Assembly, typeof(LocalizeReader).Assembly })
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsGenericTypeDefinition || type.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        continue;
                    }
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsInitOnly && !field.IsLiteral && typeof(Delegate).IsAssignableFrom(field.FieldType))
                        {
                            field.SetValue(null, null);
                        }
                    }
                }
            }

            if (!started)
            {
                // First start: the static constructors have not run; they run at first use.
                return;
            }

            ObjectPoolSystem.ClearObjectPooling();
            ClearStatic(typeof(FileDownloader), "downloaders");
            ClearStatic(typeof(FileDownloader), "urlLocalDict");
            ClearStatic(typeof(UrlSizeManager), "urlSizeRequestDict");
            ClearStatic(typeof(DeviceManager), "deviceList");
            ClearStatic(typeof(AssetBundleContainer), "loadedAssetBundle");
            ClearStatic(typeof(AppLogicCenter), "valueDict");
            ClearStatic(typeof(AppLogicCenter), "permanentKeySet");
            SetStatic(typeof(AppLogicCenter), "isLocked", false);
            ClearStatic(typeof(VRSystemManager), "vrModeChangedListenerList");
            ClearStatic(typeof(VRSystemManager), "<xrNodeList>k__BackingField");
            SetStatic(typeof(LocalizeReader), "_instance", null);
            SetStatic(typeof(HotspotElementBase), "currentShowHotspot", null);
            SetStatic(typeof(HotspotElementBase), "newShowHotspot", null);
            SetStatic(typeof(DataContainer), "<instance>k__BackingField", Activator.CreateInstance(typeof(DataContainer), true));
            ClearStatic(typeof(CommandExecuter), "commandOverride");
            SetStatic(typeof(NavigationManager), "instance", Activator.CreateInstance(typeof(NavigationManager), true));
        }

        private static FieldInfo StaticField(Type type, string name)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
            {
                throw new MissingFieldException(type.FullName, name);
            }
            return field;
        }

        private static void SetStatic(Type type, string name, object value)
        {
            StaticField(type, name).SetValue(null, value);
        }

        private static void ClearStatic(Type type, string name)
        {
            object collection = StaticField(type, name).GetValue(null);
            collection.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(collection, null);
        }
    }
}
