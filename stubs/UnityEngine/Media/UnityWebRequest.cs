// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through a shared HttpClient on a background task,
// file:// urls read local files; data reaches the download handler and completion is raised on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        /// <summary>
        /// The url and method setters still accept new values after SendWebRequest, and the running
        /// request never sees them; Unity throws InvalidOperationException here instead.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return !isNetworkError && responseCode >= 400; } }
        public ulong downloadedBytes { get; private set; }
        /// <summary>
        /// Upload progress in this stub only jumps from 0 to 1 once the response headers arrive,
        /// while Unity reports the fraction of the body sent so far.
        /// </summary>
        public float uploadProgress { get { return isDone || headersDelivered ? 1f : 0f; } }

        public float downloadProgress
        {
            get
            {
                if (isDone) return 1f;
                if (contentLength > 0) return Mathf.Clamp01((float)downloadedBytes / contentLength);
                return 0f;
            }
        }

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        private Dictionary<string, string> responseHeaders;
        private readonly ConcurrentQueue<byte[]> chunks = new ConcurrentQueue<byte[]>();
        private CancellationTokenSource cts;
        private UnityWebRequestAsyncOperation operation;
        private volatile bool taskFinished, headersReady, aborted;
        private bool headersDelivered, disposed;
        private long contentLength = -1, bgCode;
        private string bgError;
        private bool bgNetworkError;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            if (responseHeaders == null) return null;
            foreach (KeyValuePair<string, string> kv in responseHeaders)
            {
                if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            }
            return null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be changed");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(timeout * 1000);
            byte[] body = uploadHandler?.data;
            string contentType = uploadHandler?.contentType;
            Dictionary<string, string> headers = new Dictionary<string, string>(requestHeaders);
            string u = url, m = method ?? kHttpVerbGET;
            Task.Run(() => Run(u, m, body, contentType, headers, cts.Token));
            MediaPump.Add(Pump);
            return operation;
        }

        public void Abort()
        {
            if (operation == null || isDone) return;
            aborted = true;
            cts.Cancel();
        }

        /// <summary>Disposing a running request aborts it; its completed event is then not raised.</summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (operation != null && !isDone)
            {
                Abort();
                downloadHandler?.InvokeAbort();
            }
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        private async Task Run(string u, string m, byte[] body, string contentType, Dictionary<string, string> headers, CancellationToken ct)
        {
            try
            {
                string path = MediaPump.LocalPath(u);
                if (path != null)
                {
                    if (!File.Exists(path))
                    {
                        bgNetworkError = true;
                        bgError = "Cannot connect to destination host";
                        return;
                    }
                    using (FileStream fs = File.OpenRead(path))
                    {
                        bgCode = 200;
                        contentLength = fs.Length;
                        responseHeaders = new Dictionary<string, string> { { "Content-Length", fs.Length.ToString() } };
                        headersReady = true;
                        if (m != kHttpVerbHEAD) await ReadBody(fs, ct);
                    }
                    return;
                }
                using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(m), u))
                {
                    if (body != null)
                    {
                        req.Content = new ByteArrayContent(body);
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType ?? "application/octet-stream");
                    }
                    foreach (KeyValuePair<string, string> kv in headers)
                    {
                        if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(kv.Key);
                            req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                        }
                    }
                    using (HttpResponseMessage resp = await MediaPump.http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct))
                    {
                        bgCode = (int)resp.StatusCode;
                        Dictionary<string, string> h = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, IEnumerable<string>> kv in resp.Headers) h[kv.Key] = string.Join(", ", kv.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> kv in resp.Content.Headers) h[kv.Key] = string.Join(", ", kv.Value);
                        responseHeaders = h;
                        contentLength = resp.Content.Headers.ContentLength ?? -1;
                        if (bgCode >= 400) bgError = string.Format("HTTP/{0} {1} {2}", resp.Version, bgCode, resp.ReasonPhrase);
                        headersReady = true;
                        if (m != kHttpVerbHEAD)
                        {
                            using (Stream s = await resp.Content.ReadAsStreamAsync(ct)) await ReadBody(s, ct);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                bgNetworkError = true;
                bgError = aborted ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                bgNetworkError = true;
                SocketException se = e.InnerException as SocketException;
                bgError = se != null && (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.NoData)
                    ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                bgNetworkError = true;
                bgError = e.Message;
            }
            finally
            {
                taskFinished = true;
            }
        }

        private async Task ReadBody(Stream s, CancellationToken ct)
        {
            byte[] buffer = new byte[65536];
            int n;
            while ((n = await s.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
            {
                byte[] chunk = new byte[n];
                Buffer.BlockCopy(buffer, 0, chunk, 0, n);
                chunks.Enqueue(chunk);
            }
        }

        /// <summary>Main thread, once a frame: hand the body to the download handler, then finish.</summary>
        private bool Pump()
        {
            if (disposed) return true;
            if (headersReady && !headersDelivered)
            {
                headersDelivered = true;
                if (contentLength >= 0) downloadHandler?.InvokeContentLength((ulong)contentLength);
            }
            bool done = taskFinished;
            byte[] chunk;
            while (!aborted && chunks.TryDequeue(out chunk))
            {
                downloadedBytes += (ulong)chunk.Length;
                if (downloadHandler != null && !downloadHandler.InvokeReceiveData(chunk, chunk.Length))
                    Abort();
            }
            operation.progress = downloadProgress;
            if (!done || !chunks.IsEmpty && !aborted) return false;

            responseCode = bgNetworkError ? 0 : bgCode;
            isNetworkError = bgNetworkError;
            error = bgError;
            if (aborted)
            {
                isNetworkError = true;
                error = "Request aborted";
                downloadHandler?.InvokeAbort();
            }
            else
            {
                downloadHandler?.InvokeComplete();
            }
            isDone = true;
            operation.SetDone();
            return true;
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// This stub always returns 1; in Unity the handler reports how much of its data has been
        /// sent.
        /// </summary>
        public float progress { get { return 1f; } }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
