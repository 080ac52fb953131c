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
        private const string SCENE_PROJECT_LIBRARY = "05ProjectLibrary";
        private const string SCENE_PREPARE = "10Prepare";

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

            string nextScene = SCENE_PREPARE;
            if (DataContainer.instance.enableProjectLibrary && Application.CanStreamedLevelBeLoaded(SCENE_PROJECT_LIBRARY))
            {
                nextScene = SCENE_PROJECT_LIBRARY;
            }

            Debug.LogFormat("SplashScript.OnPreStartDetectionFinished(): load scene {0}", nextScene);
            SceneManager.LoadScene(nextScene);
        }
    }
}
