/*
 * Builds a hotspot from a pooled mesh trigger icon and a text label, placed under the marker area
 * or, when none is assigned, under the parent container. Load_Step_Immediate runs its helpers in a
 * fixed order: the label model is prepared, the marker and content areas are registered with the
 * on/off animator, the icon is taken from the pool and sized, the label is built from the text the
 * icon step filled in, and label visibility is wired last. The async step may add a cursor area
 * twice the trigger size, then streams the icon image and moves the label below the icon once the
 * image arrives. Unload undoes each step, returning pooled objects and releasing the Addressables
 * instance.
 */
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.ExComponent;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class HotspotElementMeshBase : HotspotElementBase
    {
        /// <summary>
        /// Text size given to the label model when it is first created.
        /// </summary>
        protected const int LABEL_SIZE = 3;
        
        protected static readonly Vector2 CLOSE_BUTTON_SIZE = new Vector2(0.64f, 0.64f);
        
        /// <summary>
        /// Gap in local units between the bottom edge of the icon and the top of the label; see
        /// ResetLabelTransform.
        /// </summary>
        protected const float LABEL_DELTA_Y = 0.3f;
        
        protected const float CLOSE_BUTTON_DELTA_Y = 0.48f;
        [Header("HotspotElementMeshBase")]
        [SerializeField] protected InteractiveMeshButton triggerIconPrefab;
        [SerializeField] protected LabelTextMesh triggerLabelPrefab;
        [SerializeField] protected HotspotMeshOnOffAnimation contentSwitcher;
        /// <summary>
        /// Parent for the pooled icon and label, and the transform the animator treats as the
        /// marker; when left empty both fall back to parentContainer and no marker is registered.
        /// </summary>
        [SerializeField] protected Transform markerArea;
        [SerializeField] protected Transform contentArea;
        /// <summary>
        /// Created through Addressables rather than the pool, so Unload_CursorArea releases it with
        /// Addressables.ReleaseInstance; stays null when the extra-field option is off.
        /// </summary>
        protected InteractiveTriggerEmpty cursorArea;
        protected InteractiveMeshButton triggerIcon;
        protected LabelTextMesh triggerLabel;
        
        /// <summary>
        /// Copy of initialSize taken while the icon loads; the cursor area is sized from it.
        /// </summary>
        protected Vector2 initialTriggerSize;
        
        /// <summary>
        /// Created once and kept across reloads, since Unload does not clear it; text and color are
        /// written on every load, while the text size is only set when the model is created.
        /// </summary>
        protected TextContentModel labelTextContent;
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            
            if (labelTextContent == null)
            {
                labelTextContent = new TextContentModel();
                labelTextContent.textSize = LABEL_SIZE;
            }
            
            // Order matters: LoadTrigger writes labelTextContent.text before LoadLabelText hands
            // the model to the label, and SetLabelShow needs both triggerIcon and triggerLabel to
            // exist.
            Load_Step_Immediate_ContentSwitcher();
            Load_Step_Immediate_LoadTrigger();
            Load_Step_Immediate_LoadLabelText();
            Load_Step_Immediate_SetLabelShow();
        }
        
        protected void Load_Step_Immediate_ContentSwitcher()
        {
            if (contentSwitcher != null)
            {
                if (markerArea != null)
                {
                    contentSwitcher.AddMarkerTransform(markerArea);
                }
                if (contentArea != null)
                {
                    contentSwitcher.AddContentTransform(contentArea);
                }
            }
        }
        
        protected void Load_Step_Immediate_LoadTrigger()
        {
            var targetParent = markerArea == null ? parentContainer : markerArea;
            // The icon comes from a pool, so it is reset and moved to the local origin before use.
            triggerIcon = ObjectPoolSystem.RetrieveFromPooling<InteractiveMeshButton>(triggerIconPrefab.gameObject, targetParent, Vector3.zero, true);
            triggerIcon.ResetValue();
            triggerIcon.transform.localPosition = Vector3.zero;
            
            // 设置HotspotElement的Label
            labelTextContent.text = model.label;
            // 设置Trigger的大小
            initialTriggerSize = initialSize;
            triggerIcon.SetSize(initialTriggerSize);
            // 设置Trigger的瞬时触发开关
            triggerIcon.SetInstantTrigger(model.markerTrigger == HotspotTriggerType.instant);
            
            labelTextContent.textColor = DefaultMediaAssetContainer.colorLightShade;
            // The icon's ResetValue drops this handler, and Unload resets the icon before it goes
            // back to the pool.
            triggerIcon.interactiveConfirmedEvent += OnFeatureTrigger;
        }
        
        public void Load_Step_Immediate_SetLabelShow()
        {
            // With no ray reaction, the onHover case only hides the label and nothing will show it
            // again.
            var iri = triggerIcon.GetRayInputReaction();
            switch (model.labelShow)
            {
                case HotspotLabelShowType.show:
                    // Removing the hover listeners first means switching away from onHover leaves
                    // no handler that could toggle the label against the fixed setting.
                    Unload_InOutEvent();
                    EnableLabel();
                    break;
                case HotspotLabelShowType.notShow:
                    Unload_InOutEvent();
                    DisableLabel();
                    break;
                case HotspotLabelShowType.onHover:
                    // The label starts hidden; it is shown on ray-in and hidden again on ray-out.
                    DisableLabel();
                    if (iri != null)
                    {
                        iri.onRayInEvent.AddListener(EnableLabel);
                        iri.onRayOutEvent.AddListener(DisableLabel);
                    }
                    break;
            }
        }
        
        protected void Load_Step_Immediate_LoadLabelText()
        {
            Transform targetParent = markerArea == null ? parentContainer : markerArea;
            triggerLabel = ObjectPoolSystem.RetrieveFromPooling<LabelTextMesh>(triggerLabelPrefab.gameObject, targetParent, Vector3.zero, true);
            triggerLabel.ResetValue();
            triggerLabel.SetText(labelTextContent);
            // Places the label against the icon's current size; it runs again once the icon image
            // has loaded.
            ResetLabelTransform();
        }
        
        protected override IEnumerator<float> Load_Step_Async()
        {
            // The cursor area is loaded and fully awaited before the icon image starts streaming.
            if (AppFeatureOption.DefaultBehaviourOptions.HOTSPOT_EXTRA_FIELD)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_LoadCursorArea()));
            }
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_LoadTriggerImage()));
        }
        
        protected IEnumerator<float> Load_Step_Async_LoadCursorArea()
        {
            // Placed under parentContainer rather than the marker area; trackHandle is true so
            // Addressables.ReleaseInstance can later release it from its GameObject alone.
            AsyncOperationHandle<GameObject> loadHandle = Addressables.InstantiateAsync("Assets/Core/MediaInteractive/BasicElements/InteractiveTrigger/InteractiveEmptyPrefab.prefab", parentContainer, false, true);
            while (loadHandle.IsDone == false)
            {
                // In MEC, float.NegativeInfinity is Timing.WaitForOneFrame, so the handle is
                // polled once per frame.
                yield return float.NegativeInfinity;
            }
            cursorArea = loadHandle.Result.GetComponent<InteractiveTriggerEmpty>();
            cursorArea.transform.localPosition = Vector3.zero;
            // Twice the trigger size, e.g. a 1 x 1 trigger gets a 2 x 2 cursor area.
            cursorArea.SetSize(initialTriggerSize * 2);
        }
        
        protected IEnumerator<float> Load_Step_Async_LoadTriggerImage()
        {
            bool triggerIconLoaded = false;
            // Without a scene data manager nothing is streamed and the step ends at once.
            if (DataContainer.instance.sceneDataManager != null)
            {
                // 获取Icon的url
                var markerIconUrlStruct = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(
                    model.markerIconSourceId, MediaQualityType.thumb);
                yield return float.NegativeInfinity;
                
                // An empty URL or a missing icon marks the step finished straight away, so the
                // wait below does not block.
                if (triggerIcon != null && !string.IsNullOrEmpty(markerIconUrlStruct.url))
                {
                    // Both callbacks raise the flag, so a failed download still ends the step;
                    // only success re-places the label, against the icon size at that moment.
                    triggerIcon.StreamImageFromUrl(markerIconUrlStruct, markerIconUrlStruct.fileName,
                        () =>
                        {
                            triggerIconLoaded = true;
                            ResetLabelTransform();
                        }, (errorStr) =>
                        {
                            triggerIconLoaded = true;
                        },
                        MIManager.instance);
                }
                else
                {
                    triggerIconLoaded = true;
                }
                yield return Timing.WaitUntilDone(new WaitUntil(() => { return triggerIconLoaded; }));
            }
        }
        
        protected void ResetLabelTransform()
        {
            if (triggerLabel != null)
            {
                // y = -(icon height / 2) - LABEL_DELTA_Y puts the label just below the icon; e.g.
                // an icon 1 unit tall gives y = -0.5 - 0.3 = -0.8. triggerIcon is read without a
                // null check, so this must only run while the icon exists.
                triggerLabel.transform.localPosition = new Vector3(0f,
                    -triggerIcon.GetSize().y / 2 - LABEL_DELTA_Y, 0f);
            }
        }
        
        public override void Unload()
        {
            base.Unload();
            
            // Unload_InOutEvent returns early when triggerIcon is null, so it has to run before
            // that field is cleared below.
            Unload_CursorArea();
            Unload_ContentSwitcher();
            Unload_InOutEvent();

            // 释放触发区，标志Marker
            if (triggerIcon != null)
            {
                HotspotHelper.Unload_Universal(triggerIcon, triggerIconPrefab.gameObject, triggerIcon.gameObject);
            }
            if (triggerLabel != null)
            {
                HotspotHelper.Unload_Universal(triggerLabel, triggerLabelPrefab.gameObject, triggerLabel.gameObject);
            }

            // 清除对自身的引用，最后才能销毁HotspotElement的游戏物体
            triggerIcon = null;
            triggerLabel = null;
        }
        
        /// <summary>
        /// 清理由Addressable实例化的凝视区
        /// </summary>
        protected void Unload_CursorArea()
        {
            if (cursorArea != null)
            {
                Addressables.ReleaseInstance(cursorArea.gameObject);
                cursorArea = null;
            }
        }
        
        protected void Unload_ContentSwitcher()
        {
            if (contentSwitcher != null)
            {
                // Clearing here keeps the next load from adding the same marker and content areas
                // again, since the animator's lists accept duplicates.
                contentSwitcher.ClearTransforms();
            }
        }
        
        protected void Unload_InOutEvent()
        {
            if (triggerIcon == null) return;
            var iri = triggerIcon.GetRayInputReaction();
            if (iri != null)
            {
                // Removing a listener that was never added has no effect, so this can run whatever
                // labelShow mode was used.
                iri.onRayDownEvent.RemoveListener(EnableLabel);
                iri.onRayInEvent.RemoveListener(EnableLabel);
                iri.onRayUpEvent.RemoveListener(DisableLabel);
                iri.onRayOutEvent.RemoveListener(DisableLabel);
            }
        }
        
        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);
            // 展示触发效果时，如果有ContentSwitcherLeader，则触发它的表演动画
            if (contentSwitcher != null)
            {
                contentSwitcher.Switch(show, immediate);
            }
        }
        
        protected override void SetShow_Impl(bool show)
        {
            base.SetShow_Impl(show);
            // Before init has been called, only the base class reacts to the show change.
            if (initCalled == false) return;
            if (triggerIcon != null)
            {
                triggerIcon.SetInteractable(show);
            }
        }

        /// <summary>
        /// Used as ray in/out listeners and dereferences triggerLabel, so those listeners must be
        /// removed through Unload_InOutEvent before the label is pooled and the field cleared.
        /// </summary>
        private void EnableLabel()
        {
            triggerLabel.gameObject.SetActive(true);
        }
        
        private void DisableLabel()
        {
            triggerLabel.gameObject.SetActive(false);
        }
        
        public override string ToString()
        {
            return $"HotspotElementMeshBase type={model.type}";
        }
    }
}
