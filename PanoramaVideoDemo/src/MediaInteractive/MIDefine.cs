/*
 * Looks up interactive-element prefabs by string key and defines the abstract pooled MonoBehaviour
 * those prefabs derive from. A caller gets a prefab from GetElementPrefab and calls
 * InstantiateMIElement on it. That call pulls an instance from the object pool, resets it, applies
 * position, rotation and extra data, and only then marks it initialized. Showing an element starts
 * a one-time load: a synchronous step, then an async MEC coroutine. Unload clears the flags and
 * bumps a version counter, so a load still in flight never marks the element loaded.
 */
using GalvaRio.ExComponent;
using PanoramaVideoDemo.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive
{
    [CreateAssetMenu(fileName = "MIList", menuName = "Player360/InteractiveList")]
    public class MIDefineObject : ScriptableObject
    {
        /// <summary>
        /// keys and elements are parallel: the prefab for keys[i] is elements[i].
        /// </summary>
        [SerializeField]
        private List<string> keys;
        [SerializeField]
        private MIElementBase[] elements;

        public MIElementBase GetElementPrefab(string key)
        {
            // Returns null for an unknown key, or when elements is shorter than keys. With
            // duplicate keys IndexOf returns the first match, so later duplicates are never
            // reached.
            if(!keys.Contains(key))
                return null;

            var index = keys.IndexOf(key);
            if(elements.Length <= index)
                return null;

            return elements[index];
        }
    }

    public abstract class MIElementBase : MonoBehaviour, GalvaRio.ObjectPool.IRecyclableGameObject
    {
        public string elementType { get; protected set; }
        public bool loaded { get; protected set; }
        public bool showed { get; protected set; }
        protected bool initCalled;
        protected bool loadStarted;
        private int loadVersion;
        protected ObjectInfo info;

        public MIElementBase InstantiateMIElement(Transform parent, MediaInteractionDataModel miData, Action<bool> onElementShowSetAction = null)
        {
            var physicData = miData.miPhysicData;

            // Runs on the prefab this method is called on, so the prefab itself also gets the
            // element type.
            this.elementType = miData.miType;

            // The prefab's gameObject is the pool template; the returned item is the instance
            // configured below.
            var item = GalvaRio.ObjectPool.ObjectPoolSystem.RetrieveFromPooling<MIElementBase>(
                                gameObject, 
                                parent, 
                                Vector3.zero, 
                                false);

            // Hides the reused instance and clears its load and init flags before new data is
            // applied.
            item.SetInitialStatus();

            item.SetInitData(
                physicData.position,
                physicData.size,
                physicData.rotation
                );
            
            item.SetAdditionalData(miData.miAdditionalData);
            // Plain assignment replaces any handler left from an earlier use of this pooled
            // instance.
            item.OnElementShowSetEvent = onElementShowSetAction;
            item.elementType = miData.miType;

            if(item.info != null)
            {
                item.info.SetInfo(true);
                item.AddInfo($"type: {miData.miType}", $"Position :{miData.miPhysicData.position}", $"Size: {miData.miPhysicData.size}");
                if(miData.miTimeData != null)
                {
                    item.AddInfo( $"time: {new Vector2(miData.miTimeData.startTimeMS, miData.miTimeData.endTimeMS)}");
                }
            }

            // Set last, so SetShow calls made during setup do not raise OnElementShowSetEvent.
            item.initCalled = true;

            return item;
        }

        protected Vector3 initialPosition { get; private set; }
        protected Vector3 initialSize { get; private set; }
        protected Quaternion initialRotation { get; private set; }
        /// <summary>
        /// 최초에 <see cref="MIElementBase.SetInitData(Vector3, Vector3, Quaternion)"/> 호출 시 설정됩니다.
        /// </summary>
        protected float initialDistance { get; private set; }

        protected event Action<bool> OnElementShowSetEvent;

        protected void SetInitData(Vector3 initPos, Vector3 initSize, Quaternion initRotation)
        {
            this.initialPosition = initPos;
            this.initialSize = initSize;
            this.initialRotation = initRotation;
            // Distance of the local position from the parent's origin; e.g. (3, 0, 4) gives 5.
            this.initialDistance = initPos.magnitude;
            ApplyInitialPhysicData();
        }

        protected abstract void SetAdditionalData(Dictionary<string, object> additionalData);

        protected virtual void SetInitialStatus()
        {
            SetShow(false);
            initCalled = false;
            loadStarted = false;
            loaded = false;
        }

        protected virtual void Awake()
        {
            // info is fetched only in the editor with the object-info log option on; elsewhere it
            // stays null and AddInfo does nothing.
            if (Application.isEditor && !AppFeatureOption.LogOptions.DISABLE_OBJECTINFO)
                info = GetComponent<ObjectInfo>();
        }

        public virtual void ResetValue()
        {
        }

        public void AddInfo(params string[] values)
        {
            if(info != null)
            {
                info.SetInfo(false, values);
            }
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// The base version applies only position and rotation; initialSize is left for subclasses
        /// to use.
        /// </summary>
        protected virtual void ApplyInitialPhysicData()
        {
            transform.localPosition = initialPosition;
            transform.localRotation = initialRotation;
        }

        public void Load()
        {
            // A call made while a load is running or finished does nothing; Unload clears both
            // flags so a later call loads again.
            if(loaded || loadStarted)
                return;

            loadStarted = true;
            Timing.RunCoroutine(Load_Coroutine());
        }

        protected IEnumerator<float> Load_Coroutine()
        {
            // Snapshot of loadVersion; if Unload runs before the async step ends, the counter
            // differs and loaded stays false.
            var version = loadVersion;
            Load_Step_Immediate();
            // Waits one MEC frame between the immediate and async steps.
            yield return float.NegativeInfinity;
            yield return Timing.WaitUntilDone( Timing.RunCoroutine(Load_Step_Async()) );
            if (version == loadVersion)
                loaded = true;
        }

        protected virtual void Load_Step_Immediate()
        {
        }

        protected virtual IEnumerator<float> Load_Step_Async()
        {
            yield return float.NegativeInfinity;
        }

        public virtual void Unload()
        {
            if (showed)
                SetShow(false);

            initCalled = false;
            this.loaded = false;
            loadStarted = false;
            // Makes any Load_Coroutine still running finish without setting loaded.
            loadVersion++;
        }

        /// <summary>
        /// 처음 Active 요청에는 자동으로 Load를 호출하며,
        /// 다음 활성화 요청 때는 Load가 완료되어있지 않으면 활성화를 하지 않습니다.
        /// </summary>
        /// <param name="show"></param>
        public void SetShow(bool show)
        {
            // The non-short-circuit & still calls Load only when show is true and nothing is
            // loaded. The object is activated right away either way, without waiting for the load.
            if(!loaded & show)
                Load();

            gameObject.SetActive(show);
            SetShow_Impl(show);

            // Set after SetShow_Impl, so overrides still read the previous value of showed.
            this.showed = show;

            if (initCalled && OnElementShowSetEvent != null)
            {
                OnElementShowSetEvent(show);
            }
        }

        protected virtual void SetShow_Impl(bool show)
        {
        }

        public virtual bool SetShowAllowed()
        {
            return true;
        }
    }
}
