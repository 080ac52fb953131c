using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PanoramaVideoDemo.SceneSplash
{
    /// <summary>
    /// First scene's start: runs the publish platform's pre-start check, then opens the project
    /// library (multi-hub) or the prepare scene. A failed check shows its message and quits.
    /// </summary>
    public class SplashScript : MonoBehaviour
    {
        private void Start()
        {
            PublisherPlatformService.publishApi.PreStartDetection(this, OnPreStartDetectionFinished);
        }

        private void OnPreStartDetectionFinished(bool success, string message)
        {
            if (!success)
            {
                Debug.LogErrorFormat("SplashScript.OnPreStartDetectionFinished(): pre-start check failed, app will quit. msg={0}", message);
                UserHUDManager.instance.ShowSimpleDialog(message, false, x => Application.Quit());
                return;
            }

            string nextScene = AppAssetConstant.SCENE_NAME_PREPARE;
            if (DataContainer.instance.enableProjectLibrary && Application.CanStreamedLevelBeLoaded(AppAssetConstant.SCENE_NAME_PROJECT_LIBRARY))
            {
                nextScene = AppAssetConstant.SCENE_NAME_PROJECT_LIBRARY;
            }

            Debug.LogFormat("SplashScript.OnPreStartDetectionFinished(): load scene {0}", nextScene);
            SceneManager.LoadScene(nextScene);
        }
    }
}
