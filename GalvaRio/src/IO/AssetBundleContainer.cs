/*
 * Loads Unity asset bundles from the bundle folder the first time each is asked for, keeps them
 * cached by name, and loads single assets of type T from them either at once or through a
 * coroutine. An AssetBundleLoader constructor starts the load immediately. Both paths get the
 * bundle from AssetBundleContainer, store the asset in loadedData and end in LoadFinished, which
 * marks the load finished and successful and hands the asset to the callback. An exception thrown
 * while starting is caught and logged, and the callback still runs at most once with whatever
 * loadedData holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using GalvaRio.Network;

namespace GalvaRio.IO
{
    public static class AssetBundleContainer
    {

        /// <summary>
        /// Cache keyed by bundle file name. An entry stays until UnloadBundle removes it, so
        /// repeated GetBundle calls reuse one AssetBundle instead of reading the file again.
        /// </summary>
        static Dictionary<string, AssetBundle> loadedAssetBundle = new Dictionary<string, AssetBundle>();

        static void AddBundle(string bundleName)
        {
            // Loads synchronously from NetworkConstant.PATH_ASSETBUNDLE joined with the name. The
            // result is stored even if the load returns null, and Add throws if the name is
            // already present.
            loadedAssetBundle.Add(bundleName, AssetBundle.LoadFromFile(Path.Combine(NetworkConstant.PATH_ASSETBUNDLE, bundleName)));
        }

        public static AssetBundle GetBundle(string bundleName)
        {
            // Only the first request for a name touches the disk; later requests read the cached
            // entry.
            if (false == loadedAssetBundle.ContainsKey(bundleName))
            {
                AddBundle(bundleName);
            }
            return loadedAssetBundle[bundleName];
        }

        public static void UnloadBundle(string bundleName)
        {
            // Unload(false) frees the bundle but leaves assets already loaded from it alive. The
            // name must be in the cache, because the indexer throws otherwise.
            loadedAssetBundle[bundleName].Unload(false);
            loadedAssetBundle.Remove(bundleName);
        }
    }

    public class AssetBundleLoader<T> : ContextLoaderBase where T : Object
    {
        System.Action<T> callBack;
        AssetBundleRequest request;
        public T loadedData { get; private set; }
        public override bool isAsync { get; protected set; }
        /// <summary>
        /// normal load
        /// </summary>
        /// <param name="url"></param>
        /// <param name="_callBack"></param>
        public AssetBundleLoader( string assetBundleName, string resourceName, System.Action<T> _callBack):this(null, assetBundleName, resourceName, _callBack, false)
        {
        }

        /// <summary>
        /// use MonoBehaviour context to run Load(StarTCoroutine)
        /// Ex: 
        /// use case -> 
        /// var req = new AssetBundleLoader(HairBundleName, hairAssemblyPath, Hair_LoadFinish);自訂method,
        /// hairInst = (Mesh)req.loadedData;
        /// 
        /// </summary>
        /// <param name="_context"></param>
        /// <param name="url"></param>
        /// <param name="_callBack"></param>
        public AssetBundleLoader(MonoBehaviour _context, string assetBundleName, string resourceName, System.Action<T> _callBack, bool _isAsync = true) : base(resourceName, _context)
        {
            this.callBack = _callBack;
            isAsync = _isAsync;
            bundleName = assetBundleName;
            // Loading begins inside the constructor, so on the sync path the callback has already
            // run before the caller receives this object. bundleName is assigned just above
            // because StartLoad reads it.
            StartLoad();
        }


        string bundleName;

        protected override void StartLoad()
        {
            try
            {
                // The short constructor passes a null context with isAsync false, so only the sync
                // path works without a MonoBehaviour. The async path needs context to start its
                // coroutine.
                if (isAsync)
                {
                    StartLoadAsync();
                }
                else
                {
                    StartLoadSync();
                }
                // Reached only when starting did not throw; on failure started is left unchanged.
                started = true;
            }
            catch
            {
                Debug.LogErrorFormat("AssetBundleLoader: load failed, name={0} bundlename={1}", url, bundleName);
                // finished prevents a second callback when the exception came after LoadFinished
                // had already run, for example from inside the callback itself.
                if (!finished)
                {
                    finished = true;
                    if (null != callBack)
                    {
                        // loadedData is still null here unless the sync load assigned it before
                        // the failure.
                        callBack(loadedData);
                    }
                }
            }
        }

        void StartLoadAsync()
        {
            // The inherited url holds the asset's name inside the bundle, not a web address.
            request = AssetBundleContainer.GetBundle(bundleName).LoadAssetAsync<T>(url);
            context.StartCoroutine(StartDownloadIEnum());
        }

        void StartLoadSync()
        {
            loadedData = AssetBundleContainer.GetBundle(bundleName).LoadAsset<T>(url);
            LoadFinished();
        }

        IEnumerator StartDownloadIEnum()
        {
            // Yielding the AssetBundleRequest resumes the coroutine only after the asset load has
            // completed.
            yield return request;
            // request.asset is null when the bundle has no asset of that name and type. The cast
            // then gives null and the callback still runs.
            loadedData = (T)request.asset;
            LoadFinished();
        }

        protected override void ContextReplaced()
        {
            // Restarts the wait on the new context with the existing request, without issuing
            // another load.
            context.StartCoroutine(StartDownloadIEnum());
        }

        protected override void LoadFinished()
        {
            // success is set whether or not loadedData came back null.
            finished = success = true;
            // jut load binary, don't need to request for hash
            if(null!= callBack)
            {
                callBack(loadedData);
            }
        }

        public override void CancelLoad()
        {
        }
    }
}
