// Stand-in for UnityEngine.AssetBundle / AssetBundleRequest. Unity's bundle format can't be read here, so the stand-in's
// bundle file is a tiny JSON file {"assets": ["ObjName", ...]}; LoadAsset<GameObject>(name) gives an empty prefab
// GameObject of that name (built inside EngineLoop.BuildAsset(), no art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; private set; }
        public Object[] allAssets { get { return asset == null ? new Object[0] : new[] { asset }; } }

        internal void Finish(Object loaded)
        {
            asset = loaded;
            SetDone();
        }
    }

    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private string path;
        private readonly List<string> assetNames = new List<string>();
        private readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Null (with an error log) when the file is missing, unreadable or already loaded.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            loaded.RemoveAll(b => b == null);
            // Duplicates are caught here only by identical full path, while Unity refuses a second
            // load of the same bundle even when it sits at another path.
            if (loaded.Exists(b => b.path == full))
            {
                Debug.LogErrorFormat("The AssetBundle '{0}' can't be loaded because another AssetBundle with the same files is already loaded.", path);
                return null;
            }
            AssetBundle bundle = new AssetBundle { path = full, name = Path.GetFileName(path) };
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(full)))
                {
                    foreach (JsonElement e in doc.RootElement.GetProperty("assets").EnumerateArray()) bundle.assetNames.Add(e.GetString());
                }
            }
            catch (Exception)
            {
                Debug.LogErrorFormat("Unable to open archive file: {0}", path);
                Destroy(bundle);
                return null;
            }
            loaded.Add(bundle);
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            // Only GameObject or one of its base types is served here, and any other requested
            // type gives null, whereas Unity returns assets of other types stored in the bundle.
            if (path == null || !type.IsAssignableFrom(typeof(GameObject)) || !assetNames.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                return null;
            GameObject go;
            if (!built.TryGetValue(name, out go) || go == null)
            {
                using (EngineLoop.BuildAsset())
                {
                    go = new GameObject(name);
                }
                built[name] = go;
            }
            return go;
        }

        /// <summary>Done on the next frame.</summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            AssetBundleRequest request = new AssetBundleRequest();
            MediaPump.Add(() =>
            {
                request.Finish(LoadAsset<T>(name));
                return true;
            });
            return request;
        }

        /// <summary>true also destroys the assets loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (GameObject go in built.Values)
                {
                    if (go != null) DestroyImmediate(go, true);
                }
            }
            built.Clear();
            path = null;
            loaded.Remove(this);
            Destroy(this);
        }
    }
}
