/*
 * Tracks the state of one load by url through its started, finished and success flags and an error
 * message, while subclasses supply start, finish and cancel. ContextLoaderBase adds a
 * MonoBehaviour context that async loads run on, and that context can be swapped before the load
 * finishes.
 */
using UnityEngine;

namespace GalvaRio.IO
{
    public abstract class LoaderBase
    {
        public string url { get; protected set; }
        public bool started { get; protected set; } = false;
        public bool finished { get; protected set; } = false;
        public bool success { get; protected set; } = false;   // finished = success + failed
        public string errorMessage { get; protected set; } = "";
        public abstract bool isAsync { get; protected set; }

        protected LoaderBase(string _url)
        {
            this.url = _url;
            Debug.LogFormat("{0} created.\r\nurl={1}", GetType().Name, this.url);
        }

        public abstract void CancelLoad();
        protected abstract void StartLoad();
        protected abstract void LoadFinished();

        /// <summary>
        /// True only for a load that has finished without succeeding.
        /// </summary>
        public bool HasError() { return started && finished && !success; }
        protected void SetError(string _msg)
        {
            // Sets both flags so an error reads as a finished load even if it failed before
            // starting.
            this.finished = this.started = true;
            this.success = false;
            this.errorMessage = _msg;
        }
    }

    /// <summary>
    /// 持有上下文属性的加载器
    /// </summary>
    public abstract class ContextLoaderBase : LoaderBase
    {
        protected MonoBehaviour context;

        protected ContextLoaderBase(string _url, MonoBehaviour _context) : base(_url)
        {
            this.context = _context;
        }

        public void ReplaceContext(MonoBehaviour newContext)
        {
            // Ignored once the load has finished, for a null context, or for the same context. The
            // subclass is notified only when an async load is already running.
            if (finished || null == newContext || newContext == context) { return; }

            context = newContext;
            if (started && isAsync) { ContextReplaced(); }
        }

        protected abstract void ContextReplaced();
    }
}
