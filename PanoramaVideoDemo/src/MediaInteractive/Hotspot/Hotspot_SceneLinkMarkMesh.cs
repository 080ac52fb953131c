/*
 * Marks a point that jumps to another scene. Load_Step_Immediate leaves the trigger unclickable
 * when the target scene cannot be found. ActivateContent acts only on show: under the main app it
 * starts loading the target scene, and otherwise it only logs the target.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MEC;
using GalvaRio;
using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Model;
using UnityEngine.Events;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_SceneLinkMarkMesh : HotspotElementMeshBase
    {
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            // The second argument passed to SceneExist is false; when that lookup fails, clicking
            // is turned off, so ActivateContent is not reached through the trigger.
            if (DataContainer.instance.sceneDataManager.SceneExist(model.sceneEntry.targetSceneId, false) == false)
            {
                triggerIcon.SetClickable(false);
            }
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            // Hiding does nothing here; base.ActivateContent is not called.
            if (show == true)
            {
                Debug.LogFormat("Hotspot_SceneLinkMarkUI.ActivateContent(true): Ready to jump scene. targetSceneId={0} startTimeMS={1}",
                    model.sceneEntry.targetSceneId, model.sceneEntry.targetSceneStartTimeMs);

                //This is main scene
                if (AppManager.instance != null)
                {
                    // Loads the target with its start time, keeps the back history and autoplays.
                    // The streaming choice is taken from the current selection.
                    NavigationManager.StartLoadScene(
                        sceneId: model.sceneEntry.targetSceneId, 
                        useStream: DataContainer.instance.selectedSceneStreaming,
                        startTime: model.sceneEntry.targetSceneStartTimeMs,
                        processStack: true,
                        autoPlay: true,
                        overrideEndAction: null);

                    // Runs the trigger handling only after the scene load has been started.
                    ActivateContent_TriggerLogic(show);
                }
                //This is test scene
                else
                {
                    // Without an AppManager the jump is not made; only the target id is logged.
                    Debug.LogError("This is test scene. medialink target is " + model.sceneEntry.targetSceneId);
                }
            }
        }
    }
}
