/*
 * Loads one asset of type T from Unity Resources by path and passes it to a callback. The load
 * runs either at once inside the constructor or through a coroutine on the context. The short
 * constructor is synchronous and has no context, so its callback has already run when the
 * constructor returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.IO
{
    public class ResourceLoader<T> : ContextLoaderBase where T : UnityEngine.Object
    {
        public T loadedData { get; private set; } = null;
        public override bool isAsync { get; protected set; }
        private Action<T> callBack; 
        ResourceRequest request;

        public ResourceLoader(string resourceSubPath, Action<T> _callBack) : this(null, resourceSubPath, _callBack, false) { }

        public ResourceLoader(MonoBehaviour _context, string resourceSubPath, Action<T> _callBack, bool _isAsync = true) : base(resourceSubPath, _context)
        {
            this.callBack = _callBack;
            this.isAsync = _isAsync;
            // Loading starts in the constructor, so callers receive a loader that is already
            // running or already done.
            StartLoad();
        }
        protected override void StartLoad()
        {
            if (isAsync) { StartLoadAsync(); }
            else { StartLoadSync(); }
            // On the sync path this is set only after LoadFinished has already run.
            started = true;
        }
        void StartLoadAsync()
        {
            request = Resources.LoadAsync<T>(url);
            // Requires a non-null context, because the coroutine runs on that MonoBehaviour.
            context.StartCoroutine(StartDownloadIEnum());
        }
        void StartLoadSync()
        {
            loadedData = Resources.Load<T>(url);
            LoadFinished();
        }
        IEnumerator StartDownloadIEnum()
        {
            yield return new WaitUntil(() => request.isDone);
            // loadedData is null when no asset of type T is found at the path; the callback still
            // receives it.
            loadedData = request.asset as T;
            LoadFinished();
        }

        /// <summary>
        /// Starts a new wait for the same request on the new context.
        /// </summary>
        protected override void ContextReplaced() { context.StartCoroutine(StartDownloadIEnum()); }
        protected override void LoadFinished()
        {
            finished = true;
            success = true;
            callBack?.Invoke(loadedData);
        }
        public override void CancelLoad() { }
    }
}
