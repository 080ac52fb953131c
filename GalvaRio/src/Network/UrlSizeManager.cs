/*
 * Finds and caches the download size of URLs in megabytes, either from HEAD requests that read the
 * Content-Length header or from a dictionary of known sizes. Each URL maps to one
 * UrlSizeRequestStatus in a shared static dictionary. RequestUrlSizeCoroutine starts requests for
 * URLs that lack a finished successful entry and waits until every tracked one is done; GetSize
 * then sums the recorded sizes. URLs that are unknown, still pending or failed add 0 to the sum.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{

    public static class UrlSizeManager
    {
        public class UrlSizeRequestStatus
        {
            /// <summary>
            /// Stays 0 until a request succeeds, which is why failed or pending entries add nothing
            /// in GetSize.
            /// </summary>
            public float contentSizeResultMB { get; private set; }

            public bool isDone { get; private set; }
            public bool isSuccess { get; private set; }

            private string url;
            private UnityWebRequest request;
            private UnityWebRequestAsyncOperation requestOperation;

            /// <summary>
            /// Invoked at most once; the event is cleared after it fires.
            /// </summary>
            private event System.Action successEvent;
            private event System.Action<string> failEvent;
            /// <summary>
            /// get size from request
            /// </summary>
            /// <param name="newUrl"></param>
            /// <param name="successCallback"></param>
            /// <param name="failCallback"></param>
            public UrlSizeRequestStatus(string newUrl, System.Action successCallback, System.Action<string> failCallback)
            {
                url = newUrl;
                successEvent += successCallback;
                this.failEvent += failCallback;

                // HEAD asks only for headers, so the size is learned without downloading the body.
                request = UnityWebRequest.Head(url);
                requestOperation = request.SendWebRequest();
                // The handler fills in the result when the operation finishes; callers poll isDone
                // rather than waiting on the operation.
                requestOperation.completed += RequestOperation_Completed;
                Debug.LogFormat("UrlSizeManager.UrlSizeRequestStatus.UrlSizeRequestStatus(): Ctor, url={0}", url);
            }

            /// <summary>
            /// for local data
            /// </summary>
            /// <param name="newUrl"></param>
            /// <param name="urlSize"></param>
            public UrlSizeRequestStatus(string newUrl, float urlSize)
            {
                url = newUrl;
                contentSizeResultMB = urlSize;
                // Marked done and successful at once, so CreateSizeWebRequest never requests again
                // a URL loaded from local data.
                isDone = isSuccess = true;
            }

            private void RequestOperation_Completed(AsyncOperation obj)
            {
                var responseHeaders = request.GetResponseHeaders();
                // Success needs a Content-Length header and neither a network nor an HTTP error;
                // anything else takes the fail path.
                if (null != responseHeaders
                    && responseHeaders.ContainsKey("Content-Length")
                    && false == request.isNetworkError && false == request.isHttpError
                    )
                {
                    // long.Parse expects a plain decimal header value; for example, "1572864"
                    // becomes 1.5 MB.
                    long fileSizeLong = long.Parse(responseHeaders["Content-Length"]);
                    this.contentSizeResultMB = FileSizeLongToFloatMB(fileSizeLong);
                    isSuccess = true;
                    Debug.LogFormat("UrlSizeManager.UrlSizeRequestStatus.RequestOperation_Completed() url size retrieve success. size mb={0}", contentSizeResultMB);
                    if( null != successEvent)
                    {
                        successEvent();
                    }
                    // Clearing the event means the callbacks run once and this object no longer
                    // keeps their targets alive.
                    successEvent = null;
                }
                else
                {
                    if(null==responseHeaders)
                    {
                        // Replaced by an empty dictionary so the log line has headers to format.
                        responseHeaders = new Dictionary<string, string>();
                    }
                    Debug.LogErrorFormat("UrlSizeManager.UrlSizeRequestStatus.RequestOperation_Completed() error, \r\nheader={0}", responseHeaders.EnumerableToString(false));
                    isSuccess = false;
                    if(null!= failEvent)
                    {
                        failEvent("UrlSizeManager.UrlSizeRequestStatus.RequestOperation_Completed() error");
                    }
                    failEvent = null;
                }
                if( null != request)
                {
                    request.Dispose();
                }
                request = null;

                // Set last, after the size, the success flag and disposal, so a coroutine that
                // sees isDone reads final values.
                isDone = true;
            }
        }

        /// <summary>
        /// dictionary for UrlRequet status and UrlSize
        /// </summary>
        static Dictionary<string, UrlSizeRequestStatus> urlSizeRequestDict = new Dictionary<string, UrlSizeRequestStatus>();

        /// <summary>
        /// load local url sizes
        /// </summary>
        /// <param name="urlSizeLocalDict"></param>
        public static void LoadLocalUrlSize(Dictionary<string, float> urlSizeLocalDict)
        {
            // Indexer assignment overwrites any entry for the same URL, including one still
            // waiting on a request.
            urlSizeLocalDict.ToList().ForEach(x => urlSizeRequestDict[x.Key] = new UrlSizeRequestStatus(x.Key, x.Value));
            Debug.LogFormat("UrlSizeManager LoadLocalUrlSize, size from local url dictionary loaded. size are: \r\n{0}", urlSizeLocalDict.EnumerableToString(true));
        }

        /// <summary>
        /// sum url size from IUrlSizeCalculatable load method
        /// </summary>
        /// <param name="urls"></param>
        /// <returns></returns>
        public static float GetSize(params string[] urls)
        {
            float sumTempSize = 0f;
            foreach (var url in urls)
            {
                // URLs never requested or loaded add nothing; for example, entries of 1.5 and 0.25
                // MB plus one unknown URL sum to 1.75.
                if (urlSizeRequestDict.ContainsKey(url))
                {
                    sumTempSize += urlSizeRequestDict[url].contentSizeResultMB;
                }
            }
            return sumTempSize;
        }

        /// <summary>
        /// request urls
        /// </summary>
        /// <param name="urls"></param>
        /// <returns></returns>
        public static IEnumerator RequestUrlSizeCoroutine(params string[] urls)
        {
            List<string> urlIniList = new List<string>(urls);
            // An empty call ends the coroutine at once without starting anything.
            if (urlIniList.Count <= 0)
            {
                yield break;
            }

            var urlLists = urlIniList.ToArray();
            urlIniList.Clear();

            // All requests are started first and waited on afterwards, so they run at the same
            // time instead of one after another.
            foreach (var url in urlLists)
            {
                // URLs that fail IsUrlValid get no request. They are waited on below only if an
                // entry for them already exists.
                if( GalvaRioUtility.IsUrlValid(url))
                {
                    CreateSizeWebRequest(url);
                }

            }

            foreach (var url in urlLists)
            {
                UrlSizeRequestStatus uwr;
                if (false == urlSizeRequestDict.TryGetValue(url, out uwr))
                {
                    continue;
                }
                // Polls once per frame until the completion handler sets isDone.
                while (!uwr.isDone)
                {
                    yield return null;
                }
            }

            yield return null;
        }

        private static void CreateSizeWebRequest(string url)
        {
            // An in-flight entry or a finished successful one is kept. Only a missing entry or a
            // finished failed one leads to a new request, which replaces the failed entry.
            if (urlSizeRequestDict.ContainsKey(url))
            {
                var uwr = urlSizeRequestDict[url];
                if (uwr.isDone)
                {
                    if (uwr.isSuccess)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

            }

            // The callbacks are null because results are read through the dictionary, and the
            // completion handler checks each event for null before invoking it.
            urlSizeRequestDict[url] = new UrlSizeRequestStatus(url, null, null);
        }

        public static float FileSizeLongToFloatMB(long sizeLong)
        {
            // Bytes to megabytes; for example, 1572864 bytes gives 1.5.
            float sizeRaw = 1f * sizeLong / 1024 / 1024;
            // size zero??
            if(sizeRaw == 0)
            {
                // A zero-byte size becomes 0.001 MB, so a successful lookup never records exactly
                // 0.
                sizeRaw = 0.001f;
            }

            return sizeRaw;
        }
    }

}
