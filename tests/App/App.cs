// Shared joins of the app tests: a fresh start of the program (content, data folder and app setting
// variants), the program's own click, the app's log and the server's log.
using System;
using System.IO;
using System.Linq;
using ApiServer;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using UnityEngine;

namespace Tests.App
{
    internal static class App
    {
        public static string data;
        public static ContentServer server;
        private static int port;

        /// <summary>
        /// Starts the program with its content server. root edits a copy of the sample Root.json (folder:
        /// more changes to that copy); data null = a fresh data folder, else the server keeps the last
        /// port as a real server keeps its address; setting edits the shipped app setting.
        /// </summary>
        public static void Start(Action<JObject> root = null, string dataPath = null, Action<JObject> setting = null, Action<string> folder = null)
        {
            string content = null, settingFile = null;
            string temp = Path.Combine(Path.GetTempPath(), "tests_app", Guid.NewGuid().ToString("N"));
            if (root != null || folder != null)
            {
                content = Path.Combine(temp, "Content");
                Play.CopyContent(content, root);
                folder?.Invoke(content);
            }
            if (setting != null)
            {
                settingFile = Path.Combine(temp, "AppSetting.json");
                Directory.CreateDirectory(temp);
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Settings", "AppSetting.json"), settingFile);
                Play.Edit(settingFile, setting);
            }
            data = dataPath ?? Path.Combine(temp, "data");
            Player.Boot.Start(null, data, content, settingFile, dataPath == null ? 0 : port);
            server = Player.Boot.server;
            port = new Uri(server.BaseUrl).Port;
            Play.Watch();
        }

        /// <summary>Confirms the object of that name as soon as it takes a confirm (dialogs open animated).</summary>
        public static void Click(string name) => Play.Until(() => Player.Program.Click(name));

        /// <summary>Reveals the world HUD bar and confirms a command button on it, e.g. "forward".</summary>
        public static void Command(string type)
        {
            Click("BottomTrigger");
            EngineLoop.Step();
            Click("Command:" + type);
        }

        public static GameObject Find(string name) => Player.Program.ActiveObjects().FirstOrDefault(go => go.name == name || go.name == name + "(Clone)");

        /// <summary>The text shown on the active object of that name, or null.</summary>
        public static string Text(string name) => Text(Find(name));

        public static string Text(GameObject go) => go == null ? null : go.GetComponent<TMPro.TMP_Text>()?.text ?? go.GetComponent<UnityEngine.UI.Text>()?.text ?? go.GetComponent<TextMesh>()?.text;

        public static bool Shown(string text) => Player.Program.ActiveObjects().Any(go => Text(go) == text);

        public static bool Logged(string part)
        {
            lock (Play.logs) return Play.logs.Any(l => l.Contains(part));
        }

        public static string[] Requests(string prefix)
        {
            lock (server.Log) return server.Log.Where(l => l.StartsWith(prefix)).ToArray();
        }

        public static string DataFile(params string[] parts) => Path.Combine(data, Path.Combine(parts));

        /// <summary>A downloaded media file of the hub, e.g. "1_res4k_video_mono.mp4".</summary>
        public static string Content(string file) => DataFile("Projects", "127", "Contents", file);

        public static JObject SceneJson(JObject root, int id) => (JObject)root["scenes"].First(s => (int)s["sceneId"] == id);

        public static JObject MediaJson(JObject root, int id) => (JObject)root["media"].First(m => (int)m["mediaId"] == id);

        /// <summary>Adds a 2D media entry with only a raw url, served from media/file.</summary>
        public static void AddMedia(JObject root, int id, string mime, string file, long size) => ((JArray)root["media"]).Add(new JObject
        {
            ["mediaId"] = id, ["name"] = Path.GetFileNameWithoutExtension(file), ["mime"] = mime, ["vrType"] = "2D",
            ["urls"] = new JObject { ["raw"] = "{base}/media/" + file }, ["filesizes"] = new JObject { ["raw"] = size },
        });

        /// <summary>Scene 101 without its links to 102 (scene link hotspot, forward control): the start downloads 101 alone.</summary>
        public static void Unlink101(JObject root)
        {
            JObject scene = SceneJson(root, 101);
            scene["hotspots"] = new JArray(scene["hotspots"].Where(h => (string)h["type"] != "mediaLink"));
            scene["controls"] = new JArray(scene["controls"].Where(c => (string)c["type"] != "forward"));
        }

        public static SceneDataManagerBase Scenes => DataContainer.instance.sceneDataManager;
    }
}
