/*
 * Holds the completion, error and disposal logic shared by loaders whose subclasses create their
 * own specialized UnityWebRequest in uwr. Subclasses only build the request and read its content.
 * This class answers the done and error queries from uwr and aborts and releases it on disposal.
 */
using System;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    /// <summary>
    /// Base class of data loaders that use a specialized UnityWebRequest.
    /// </summary>
    public abstract class DataLoader_SpecialUnityWebRequest<T> : DataLoader<T> where T : class
    {
        protected UnityWebRequest uwr;

        protected DataLoader_SpecialUnityWebRequest(string _url, Action<T> _successCallBack, Action<string> _errorCallback, bool _asyncLoad = true)
            : base(_url, _successCallBack, _errorCallback, _asyncLoad)
        {
        }

        protected override bool IsRequestDone()
        {
            // No request exists until a subclass sends one, so the load counts as not done.
            if (this.uwr == null) return false;
            return this.uwr.isDone;
        }

        protected override bool IsRequestError()
        {
            return !string.IsNullOrEmpty(this.uwr.error);
        }

        protected override string GetErrorMessage()
        {
            return this.uwr.error;
        }

        protected override void DisposeResource()
        {
            base.DisposeResource();

            if (this.uwr != null)
            {
                // Only a request still in progress is aborted; a finished one is just disposed.
                if (!this.finished)
                    this.uwr.Abort();

                this.uwr.Dispose();
                // Clearing uwr makes a second DisposeResource call skip this block and makes
                // IsRequestDone report false from then on.
                this.uwr = null;
            }
        }
    }
}
