/*
 * Wraps a single HTTP call made through UnityWebRequest. The constructor builds the URL from
 * BASE_ADDRESS plus a sub-path and turns the typed upload into bytes through ConvertUpload. It
 * sends those bytes as a POST body or appends them as a GET query string, then sends the request
 * at once. When Unity reports completion, OnRequestFinished checks in turn for a transport error,
 * for an error found by CheckResponseError in the body text, and for a ConvertResponse result,
 * then calls either the success or the error callback. The public finished and success flags let
 * callers poll, and CancelCommunication detaches the completion handler before aborting.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    /// <summary>
    /// D is the type handed to the success callback and U is the upload type that ConvertUpload
    /// turns into bytes.
    /// </summary>
    public abstract class BaseCommunication<D, U>
    {
        public bool finished { get; private set; }
        public bool success { get; private set; }

        protected UnityWebRequest request;
        protected UnityWebRequestAsyncOperation requestOperation;
        protected Action<D> callbackMethod;
        protected Action<string> netErrorCallbackMethod;
        protected byte[] uploadPayload;
        protected string fullURL;
        protected string requestMethod;
        protected float startTime;
        protected bool showLog;

        public abstract string POST_CONTENT_TYPE { get; }

        public abstract string BASE_ADDRESS { get; }

        /// <summary>
        /// Assigned to UnityWebRequest.timeout, which counts seconds.
        /// </summary>
        protected virtual int TIME_OUT { get { return 60; } }

        protected abstract D ConvertResponse(string responseString);

        protected abstract byte[] ConvertUpload(U uploadData);

        /// <summary>
        /// return a string for error message. 
        /// </summary>
        /// <param name="responseString"></param>
        /// <returns></returns>
        protected abstract string CheckResponseError(string responseString);

        /// <summary>
        /// Constructing an instance starts the network call, so no separate send step exists and
        /// every instance issues exactly one request.
        /// </summary>
        public BaseCommunication(string _subURL, string _method, U _uploadData, Action<D> _successCallback, Action<string> _netErrorCallback, bool _showLog = true)
        {
            finished = false;
            success = false;
            showLog = _showLog;
            // BASE_ADDRESS and ConvertUpload are overrides called from the base constructor, which
            // runs before any derived constructor body, so overrides must not rely on fields that
            // a derived constructor sets.
            this.fullURL = BASE_ADDRESS + _subURL;
            this.uploadPayload = ConvertUpload(_uploadData);
            this.requestMethod = _method;
            this.netErrorCallbackMethod = _netErrorCallback;
            startTime = Time.unscaledTime;
            request = new UnityWebRequest(fullURL, requestMethod);
            request.timeout = TIME_OUT;
            // The method string is compared exactly, so "post" or "get" falls through both
            // branches, and any other method gets neither a body nor a query string.
            if (requestMethod.Equals("POST"))
            {
                if (uploadPayload == null || uploadPayload.Length == 0)
                    Debug.LogError("BaseCommunication Post nothing is not right.");

                // The body handler is attached even when the payload is empty or null; the error
                // log above is the only reaction.
                request.uploadHandler = new UploadHandlerRaw(uploadPayload);
                request.uploadHandler.contentType = POST_CONTENT_TYPE;
            }
            else if (requestMethod.Equals("GET") && uploadPayload != null && uploadPayload.Length != 0)
            {
                // modify url if any value in upload data
                string appendedURL = System.Text.Encoding.UTF8.GetString(uploadPayload);
                request.url = request.url + "?" + appendedURL;
            }
            // Disposing the request also disposes both handlers, so the final Dispose calls
            // release all three objects.
            request.disposeDownloadHandlerOnDispose = true;
            request.disposeUploadHandlerOnDispose = true;
            request.downloadHandler = new DownloadHandlerBuffer();
            callbackMethod = _successCallback;
            // Logging happens after the handlers are attached so the upload body can be printed,
            // and before sending.
            LogRequestInfo();
            requestOperation = this.request.SendWebRequest();
            requestOperation.completed += RequestCompleted;
        }

        private void RequestCompleted(AsyncOperation obj)
        {
            OnRequestFinished();
        }

        /// <summary>
        /// Shared by the transport-error path, the body-check path and subclasses such as a JSON
        /// parse failure; finished is set only after the error callback returns, so the callback
        /// still sees finished as false.
        /// </summary>
        protected void ProcessCommunicationError(string errorMessage)
        {
            success = false;
            Debug.LogErrorFormat("BaseCommunication CommunicationDetection request.error={0}\r\n url={1}",
                errorMessage, request.url);
            if (netErrorCallbackMethod != null)
            {
                netErrorCallbackMethod(errorMessage);
            }
            finished = true;
        }

        protected virtual void OnRequestFinished()
        {
            // A non-empty request.error means a network or HTTP failure, and the body is then
            // never checked or converted.
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogErrorFormat("BaseCommunication.OnRequestFinished(), responseCode={0} Error={1}",
                    request.responseCode, request.error);
                ProcessCommunicationError(request.error);
                return;
            }

            string responseString = request.downloadHandler.text;
            if (showLog)
            {
                if (NetworkConstant.SETTING_LOG_RESPONSE)
                {
                    Debug.LogFormat("Request finished. url={0} \r\nresponseStr={1}", 
                        request.url, responseString);
                }
                else
                {
                    Debug.LogFormat("Request finished. url={0}", 
                        request.url);
                }
            }

            // The body check runs before conversion, so ConvertResponse only sees text that
            // CheckResponseError accepted.
            string responseErrorValue = CheckResponseError(responseString);
            if (!string.IsNullOrEmpty(responseErrorValue))
            {
                ProcessCommunicationError(responseErrorValue);
                return;
            }

            // success is set before conversion because ConvertResponse may call
            // ProcessCommunicationError, which clears it again; the check below then skips the
            // success callback after such a failure.
            success = true;
            D responseObject = ConvertResponse(responseString);
            if (callbackMethod != null && success)
            {
                callbackMethod(responseObject);
            }

            // finished is raised after the success callback, so code inside the callback still
            // sees finished as false.
            finished = true;
            if (request != null)
            {
                request.Dispose();
            }
        }

        public void CancelCommunication()
        {
            // The completed handler is detached first so OnRequestFinished never runs on a
            // disposed request.
            if (finished)
                return;
            requestOperation.completed -= RequestCompleted;
            Debug.LogFormat("Request aborted. \r\nurl={0}", request.url);
            success = false;
            finished = true;
            // Abort stops the transfer first, and Dispose then frees the request and, through the
            // flags set in the constructor, its handlers.
            request.Abort();
            request.Dispose();
        }


        #region log method

        /// <summary>
        /// The log shows both request.url, which may carry an appended query, and fullURL as built,
        /// followed by the upload bytes read as UTF-8 text.
        /// </summary>
        protected void LogRequestInfo()
        {
            if (!showLog)
                return;

            string log = string.Format("BaseCommunication Request=\r\n{0} {1} \r\nOriginal URL: {2} \r\n",
                                        request.method, request.url, fullURL);
            if (request.uploadHandler != null)
                log += System.Text.Encoding.UTF8.GetString(request.uploadHandler.data);
            Debug.Log(log);
        }

        #endregion

    }
}
