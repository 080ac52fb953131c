/*
 * Scene link hotspot: activating its content with show set logs the target and starts loading the
 * linked scene at its start time, keeping the currently selected streaming option; hiding does
 * nothing, and the base ActivateContent is not called.
 */
using UnityEngine;
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    
    public class Hotspot_SceneLinkMarkUI : HotspotElementUIBase
    {
        public override void ActivateContent(bool show, bool immediate = false)
        {
            if (show)
            {
                Debug.Log($"{nameof(Hotspot_SceneLinkMarkUI)}.{nameof(ActivateContent)}(true): Ready to jump scene. targetSceneId={model.sceneEntry.targetSceneId} startTimeMS={model.sceneEntry.targetSceneStartTimeMs}");
                // Without an AppManager only an error is logged and no scene is loaded.
                if (AppManager.instance != null)
                {
                    NavigationManager.StartLoadScene(model.sceneEntry.targetSceneId, DataContainer.instance.selectedSceneStreaming, model.sceneEntry.targetSceneStartTimeMs, true, true, null);
                }
                else
                {
                    Debug.LogError($"This is test scene. medialink target is {model.sceneEntry.targetSceneId}");
                }
            }
        }
    }
}
