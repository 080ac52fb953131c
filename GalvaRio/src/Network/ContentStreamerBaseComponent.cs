using GalvaRio.IO;
using System;
using UnityEngine;

namespace GalvaRio.Network
{
    /// <summary>
    /// Generally will get content for url and set for itself. unless special case - create new gameobject 
    /// </summary>
    public abstract class ContentStreamerBaseComponent : MonoBehaviour
    {
        [SerializeField]
        protected bool noCache = false;

        protected object mediaKey;
        protected string url;
        protected MonoBehaviour useContext;

        protected event Action successEvent;
        protected event Action<string> failEvent;

        public abstract void ClearContent();

        public void SetContext(MonoBehaviour newContext)
        {
            useContext = newContext;
        }

        /// <summary>
        /// Callbacks add up over calls; both success and fail callbacks are cleared once OnSuccess or
        /// OnFail fires.
        /// </summary>
        protected void SetInitialParameter(object targetKey, Action successCallback, Action<string> failCallback)
        {
            successEvent += successCallback;
            failEvent += failCallback;

            mediaKey = targetKey;
            url = CacheManager.KeyToUrl(targetKey);
        }

        protected void OnSuccess()
        {
            failEvent = null;
            successEvent?.Invoke();
            successEvent = null;
        }

        protected void OnFail(string msg)
        {
            successEvent = null;
            failEvent?.Invoke(msg);
            failEvent = null;
        }
    }
}
