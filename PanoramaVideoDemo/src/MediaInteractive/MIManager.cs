/*
 * Holds the media-interaction setup for the scene and hands the work to one processor chosen at
 * run time, either a static one or one that follows a time reference. The order of calls is
 * CreateProcessor, SetMIData, CreateMIElements, LoadMIElements, then StartShowMediaInteraction.
 * Most entry points do nothing, or only log, while no processor exists. Each frame Update forwards
 * to the processor, and OnDestroy disposes it so it drops its event subscription. A static helper
 * builds a shared list of twelve watermark sprite models placed around the viewer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalvaRio.ExComponent;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.MediaInteractive.SimpleMarker;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive
{
    public class MIManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened MIManager is the one reachable here.
        /// </summary>
        public static MIManager instance;

        [SerializeField]
        protected MIDefineObject preDefinedElementsObject;

        [SerializeField]
        protected Transform parentContainer;

        [SerializeField]
        protected SimpleSwitchAnimationBase simpleSwitchAnim;

        public bool isAllMILoaded { get; private set; }

        public bool isAllMICreated { get; private set; }

        protected MIProcessorType processorType;

        protected MIManagerProcesserBase managerProcessor;

        protected TimeRef timeRef;

        protected void Awake()
        {
            instance = this;
            // Both flags start false and are only set true later, by CreateMIElements and by the
            // load coroutine.
            isAllMILoaded = false;
            isAllMICreated = false;
            
            // With no container assigned in the inspector, created elements are parented under
            // this object's own transform.
            if (parentContainer == null)
            {
                //Use itself as parent container
                parentContainer = GetComponent<Transform>();
            }
        }

        /// <summary>
        /// Create and initialize MIProcessor.
        /// </summary>
        /// <param name="pType"></param>
        /// <param name="newTimeRef"></param>
        public void CreateProcessor(MIProcessorType pType, TimeRef newTimeRef)
        {
            processorType = pType;
            timeRef = newTimeRef;

            // The still processor takes no time reference, so newTimeRef matters only for
            // simpleTimer. An unknown type only logs, and managerProcessor keeps whatever it held
            // before.
            switch (pType)
            {
                case MIProcessorType.still:
                    managerProcessor = new MIProcessorStatic(preDefinedElementsObject, parentContainer);
                    break;
                case MIProcessorType.simpleTimer:
                    managerProcessor = new MIProcessorSimpleTimeRef(preDefinedElementsObject, parentContainer, timeRef);
                    break;
                default:
                    Debug.LogErrorFormat("MIManager type not implemented! type={0}", processorType);
                    break;
            }
        }


        private void OnDestroy()
        {
            if (managerProcessor != null)
            {
                // Dispose lets the processor unsubscribe from AppLogicCenter.ValueChangedEvent;
                // the field is then nulled so the Update and pause forwarding stop.
                managerProcessor.Dispose();
                managerProcessor = null;
            }
        }

        /// <summary>
        /// Set elements data.
        /// </summary>
        /// <param name="dataCollection"></param>
        public void SetMIData(params MediaInteractionDataModel[] dataCollection)
        {
            if (managerProcessor == null)
            {
                Debug.LogError("MIManager.SetMIData() managerProcessor is empty!");
                return;
            }
            
            // The array is only stored here; no elements exist until CreateMIElements runs.
            managerProcessor.SetMIData(dataCollection);
        }

        /// <summary>
        /// Create actual MI element game objects.
        /// </summary>
        public void CreateMIElements()
        {
            if (managerProcessor == null)
            {
                return;
            }
            // Creation is synchronous and is followed by a Unity coroutine for post-processing.
            // The time-reference processor uses it to wait for video data and adjust element
            // times.
            managerProcessor.CreateMIElements();
            StartCoroutine(managerProcessor.CreateMIElements_PostProcess());
            // This is set as soon as the synchronous creation returns, before the post-process
            // coroutine has finished.
            isAllMICreated = true;
        }

        /// <summary>
        /// Clear all previously created MI element objects.
        /// </summary>
        public void ClearMIElements()
        {
            if (managerProcessor == null)
            {
                return;
            }
            
            managerProcessor.ClearMIElements();
        }

        /// <summary>
        /// Call load method on instantiated elements.
        /// Most element need loading screenshot from root player. It is a async operation.
        /// </summary>
        public void LoadMIElements()
        {
            // Runs as an MEC coroutine tied to this GameObject, so loading stops together with it.
            Timing.RunCoroutine(LoadMIElements_Coroutine().CancelWith(gameObject));
        }

        private IEnumerator<float> LoadMIElements_Coroutine()
        {
            // The order comes from the processor. The time-reference processor returns elements
            // sorted by start time and leaves out those without time data, so those are not loaded
            // here.
            List<MIElementBase> allMIElements = managerProcessor.GetSortedElementList();
            if (allMIElements != null && allMIElements.Count > 0)
            {
                foreach (var mieb in allMIElements)
                {
                    mieb.Load();
                    // Elements load one at a time: the next one starts only once this one reports
                    // loaded. If one element never finishes, every later element waits and
                    // isAllMILoaded stays false.
                    yield return Timing.WaitUntilDone(new WaitUntil(() => mieb.loaded));
                }
            }
            // Also reached when the list is empty or null, so an empty scene still counts as fully
            // loaded.
            isAllMILoaded = true;
        }

        public void StartShowMediaInteraction()
        {
            managerProcessor?.StartShowMediaInteraction();
            if (simpleSwitchAnim != null)
            {
                // The switch animation runs alongside the processor's show logic, with the first
                // argument true here and false in StopShowMediaInteraction.
                simpleSwitchAnim.Switch(true, false);
            }
        }

        public void StopShowMediaInteraction()
        {
            managerProcessor?.StopShowMediaInteraction();
            if (simpleSwitchAnim != null)
            {
                simpleSwitchAnim.Switch(false, false);
            }
        }

        protected void Start()
        {

        }

        protected void Update()
        {
            managerProcessor?.UpdateMediaInteraction();
        }

        protected void OnApplicationPause(bool pause)
        {
            // In scene test mode pause and resume are not forwarded, so element visibility is left
            // alone.
            if (AppManager.IsSceneTestMode())
            {
                return;
            }

            managerProcessor?.OnApplicationPause(pause);
        }

        /// <summary>
        /// Static, so every MIManager and caller shares one list. It is built lazily on the first
        /// call that finds it empty.
        /// </summary>
        private static List<MediaInteractionDataModel> watermarkModelList;

        //Marker model list
        public static List<MediaInteractionDataModel> GetWatermarkerModelList()
        {
            if (watermarkModelList == null)
            {
                watermarkModelList = new List<MediaInteractionDataModel>();
            }

            // If a caller empties the returned list, the next call rebuilds all twelve entries
            // into the same list object.
            if (watermarkModelList.Count <= 0)
            {
                // All markers sit 6 units away at size 0.25. Four use a second coordinate of 45
                // and four use -45, each with first coordinates 0, 90, -90 and 180. The last four
                // use 0 with first coordinates of ±45 and ±135, which fills the gaps between the
                // other rows.
                float watermarkDistance = 6f;
                Vector3 watermarkTextSize = new Vector3(0.25f, 0.25f);
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(0f, 45f), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(90f, 45f), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(-90f, 45f), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(180f, 45f), watermarkDistance, watermarkTextSize));

                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(0f, -45f), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(90f, -45f), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(-90f, -45f), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(180f, -45f), watermarkDistance, watermarkTextSize));

                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(-45f, 0), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(45f, 0), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(-135f, 0), watermarkDistance, watermarkTextSize));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkMeshDataModel(new Vector2(135f, 0), watermarkDistance, watermarkTextSize));
            }

            return watermarkModelList;
        }
    }
}
