using UnityEngine;


namespace PanoramaVideoDemo.SceneVideo {
    /// <summary>
    /// A scene prefab that plays mono video
    /// </summary>
    public class MonoVideoSceneScript : VideoSceneScriptBase
    {
    }
}
