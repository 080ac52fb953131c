using System.Collections;
using System.Collections.Generic;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.Networking;

namespace PanoramaVideoDemo.SceneUnity {
    public class UnitySceneScriptBase : MediaSceneScriptBase
    {
        protected AssetBundle myLoadedAssetBundle = null;

        protected override bool shouldFilePathWithPrefix {
            get {
                return false; 
            }
        }

        protected override void LoadMediaMesh() {
            // don't load sphere mesh
        }

        protected override void LoadSceneMedia() {
            // load asset bundle
            StartCoroutine(LoadMainGObjectCoroutine());
        }

        /// <summary>
        /// loadingCount is decremented when loading finishes, whether or not the bundle loads.
        /// </summary>
        protected IEnumerator LoadMainGObjectCoroutine() 
        {
            loadingCount++;    // started loading
            
            yield return null;
            
            // load the asset bundle
            myLoadedAssetBundle = AssetBundle.LoadFromFile(mediaFileLocalPath);
            
            if (myLoadedAssetBundle == null) {
                Debug.Log("UnitySceneScriptBase.LoadMainGObjectCoroutine() Failed to load AssetBundle!");
                loadingCount--;
                yield break;
            }

            // customData must hold "MainObjName" and "InstantiatePosition" ("x,y,z"); a missing
            // key throws and loading stops after the count is lowered.
            try {
                var obj = myLoadedAssetBundle.LoadAsset<GameObject>(usedScene.customData["MainObjName"]);
                var position = AppUtility.ParseVector3(usedScene.customData["InstantiatePosition"]);
                
                // instantiate the prefab
                Instantiate(obj, position, Quaternion.identity);
            } catch {
                loadingCount--;
                throw;
            }
            
            yield return null;
            
            loadingCount--;   // finished loading
        }

        /// <summary>
        /// Unity scenes have no video timeline, so only the still processor is created.
        /// </summary>
        protected override void LoadMediaInteraction_InitManager() { 
            // create all processor
            mediaInteractiveManager.CreateProcessor(MIProcessorType.still, this.timeRef);
        }

        /// <summary>
        /// Unload(true) also destroys objects loaded from the bundle, including the instantiated
        /// prefab's assets, before the base close runs.
        /// </summary>
        public override void CloseCurrentScene(bool immediate = false) {
            // Unload bundle
            if (myLoadedAssetBundle != null)
                myLoadedAssetBundle.Unload(true);

            base.CloseCurrentScene(immediate);
        }

    }
}
