// Stand-in for the content server: serves the v5 API and the media files of a content folder over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Content folder: Root.json (the project, media urls written as "{base}/media/&lt;file&gt;"),
    /// DeviceVariables.json {timestamp, items}, Device.json (device registry reply), SelfServiceKeys.json
    /// (accepted keys) and media/. "{base}" is replaced by the server's own base url when served.
    /// </summary>
    public class ContentServer
    {
        /// <summary>One line per handled request: "METHOD path field=value ...". Lock it to read.</summary>
        public readonly List<string> Log = new List<string>();
        public string BaseUrl { get; private set; }

        private readonly string contentFolder;
        private readonly JArray variables;
        private long variablesTimestamp;
        private HttpListener listener;

        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>
        {
            { ".mp4", "video/mp4" }, { ".jpg", "image/jpeg" }, { ".png", "image/png" },
            { ".mp3", "audio/mpeg" }, { ".ogg", "audio/ogg" }, { ".json", "application/json" },
        };

        public ContentServer(string contentFolder)
        {
            this.contentFolder = contentFolder;
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(contentFolder, "DeviceVariables.json")));
            variables = (JArray)seed["items"];
            variablesTimestamp = (long)seed["timestamp"];
        }

        /// <summary>Starts listening on 127.0.0.1 (port 0 = a free one) and returns the base url.</summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            var running = listener;
            new Thread(() => Listen(running)) { IsBackground = true, Name = "ContentServer" }.Start();
            return BaseUrl;
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private void Listen(HttpListener running)
        {
            while (running.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = running.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        Handle(context);
                    }
                    catch (Exception)
                    {
                        // The client went away or the server stopped mid-request: nothing is left to answer.
                    }
                });
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            NameValueCollection form = request.HttpMethod == "POST"
                ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd())
                : HttpUtility.ParseQueryString(request.Url.Query);
            string fields = string.Concat(form.AllKeys.Select(k => " " + k + "=" + string.Join(",", form.GetValues(k))));
            lock (Log)
            {
                Log.Add((request.HttpMethod + " " + path + fields).Replace("\r", "").Replace("\n", " "));
            }

            try
            {
                switch (request.HttpMethod + " " + path)
                {
                    case "GET /api/v5/media":
                    case "GET /api/v5/debug/media":
                        WriteJson(context, 200, Envelope(true, 200, "OK", JObject.Parse(ReadContent("Root.json"))));
                        break;
                    case "GET /api/device/variables":
                        lock (variables)
                        {
                            WriteJson(context, 200, Envelope(true, 200, "OK", new JObject { ["items"] = variables, ["timestamp"] = variablesTimestamp }));
                        }
                        break;
                    case "POST /api/device/variables":
                        StoreVariables(JArray.Parse(form["variables"]));
                        WriteJson(context, 200, new JObject { ["success"] = true });
                        break;
                    case "POST /api/device/report":
                        WriteJson(context, 200, new JObject { ["success"] = true });
                        break;
                    case "POST /api/device":
                        var device = JObject.Parse(ReadContent("Device.json"));
                        device["deviceCode"] = string.IsNullOrEmpty(form["deviceCode"]) ? "DEV-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant() : form["deviceCode"];
                        WriteJson(context, 200, device);
                        break;
                    case "POST /api/devices":
                        RegisterDevices(context, form["devices"], form["selfServiceKey"]);
                        break;
                    default:
                        if ((request.HttpMethod == "GET" || request.HttpMethod == "HEAD") && path.StartsWith("/media/"))
                        {
                            WriteFile(context, Path.Combine(contentFolder, "media", Path.GetFileName(path)));
                        }
                        else
                        {
                            WriteJson(context, 404, Envelope(false, 404, "Not found: " + path, new JObject()));
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                WriteJson(context, 500, Envelope(false, 500, e.Message, new JObject()));
            }
        }

        private string ReadContent(string fileName)
        {
            return File.ReadAllText(Path.Combine(contentFolder, fileName)).Replace("{base}", BaseUrl);
        }

        private static JObject Envelope(bool success, int code, string reason, JObject body)
        {
            var reply = new JObject { ["success"] = success, ["code"] = code, ["reason"] = reason };
            reply.Merge(body);
            return reply;
        }

        private void StoreVariables(JArray posted)
        {
            lock (variables)
            {
                foreach (JObject item in posted)
                {
                    variables.Where(v => (string)v["var"] == (string)item["var"]).ToList().ForEach(v => v.Remove());
                    variables.Add(item);
                }
                variablesTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
        }

        private void RegisterDevices(HttpListenerContext context, string devices, string key)
        {
            var keys = JArray.Parse(File.ReadAllText(Path.Combine(contentFolder, "SelfServiceKeys.json"))).Select(k => (string)k);
            if (string.IsNullOrEmpty(key) || !keys.Contains(key))
            {
                WriteJson(context, 200, Envelope(false, 403, "Unknown self service key", new JObject { ["insertCount"] = 0 }));
                return;
            }
            int count = (devices ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;
            WriteJson(context, 200, new JObject { ["insertCount"] = count, ["success"] = count >= 1 });
        }

        private static void WriteJson(HttpListenerContext context, int status, JObject body)
        {
            Write(context, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None)));
        }

        private static void WriteFile(HttpListenerContext context, string filePath)
        {
            if (!File.Exists(filePath))
            {
                WriteJson(context, 404, Envelope(false, 404, "No such media file", new JObject()));
                return;
            }
            mimeTypes.TryGetValue(Path.GetExtension(filePath).ToLowerInvariant(), out string mime);
            Write(context, 200, mime ?? "application/octet-stream", File.ReadAllBytes(filePath));
        }

        private static void Write(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }
    }
}
