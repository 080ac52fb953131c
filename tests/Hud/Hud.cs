// Shared joins of the HUD tests: a fresh start of the program, frames until a condition, the
// program's own click and object listing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Xunit;

namespace Tests.Hud
{
    internal static class Hud
    {
        public static readonly List<string> exceptions = new List<string>();

        /// <summary>Starts the program; edit (may be null) changes a copy of the sample Root.json first.</summary>
        public static void Start(Action<JObject> edit = null, string appSetting = null, string api = null, string data = null)
        {
            string content = null;
            if (edit != null)
            {
                string sample = Path.Combine(AppContext.BaseDirectory, "Content");
                content = Path.Combine(Path.GetTempPath(), "tests_hud", Guid.NewGuid().ToString("N"));
                foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(sample, content)));
                    File.Copy(file, file.Replace(sample, content));
                }
                JObject root = JObject.Parse(File.ReadAllText(Path.Combine(content, "Root.json")));
                edit(root);
                File.WriteAllText(Path.Combine(content, "Root.json"), root.ToString());
            }
            Player.Boot.Start(api, data, content, appSetting);
            exceptions.Clear();
            Application.logMessageReceived += (c, s, t) => { if (t == LogType.Exception) exceptions.Add(c); };
        }

        /// <summary>Runs frames until done (downloads run on threads: real time passes too).</summary>
        public static void Until(Func<bool> done, float seconds = 30f)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out in scene " + SceneManager.GetActiveScene().name);
                EngineLoop.Step();
                Thread.Sleep(0);
            }
        }

        /// <summary>Game time passes (frames), e.g. for animations and players.</summary>
        public static void Run(float seconds) => EngineLoop.RunSeconds(seconds);

        public static void Scene(string name) => Until(() => SceneManager.GetActiveScene().name == name);

        /// <summary>The start reaches the first media scene and it has opened.</summary>
        public static MediaSceneScriptBase Opened(string scene = "30VideoScene")
        {
            Scene(scene);
            MediaSceneScriptBase script = null;
            Until(() => (script = Active<MediaSceneScriptBase>().FirstOrDefault()) != null && script.isOpened);
            return script;
        }

        public static void Click(string name) => Assert.True(Player.Program.Click(name), "click " + name);

        public static IEnumerable<T> Active<T>() => Player.Program.Active<T>();

        public static GameObject Find(string name) => Player.Program.ActiveObjects().FirstOrDefault(go => go.name == name);

        /// <summary>The headset turns the head so the gaze (camera forward) goes through the point.</summary>
        public static void LookAt(Vector3 point)
        {
            Camera camera = Active<Camera>().First();
            Quaternion world = Quaternion.LookRotation(point - camera.transform.position);
            Quaternion parent = camera.transform.parent == null ? Quaternion.identity : camera.transform.parent.rotation;
            InputTracking.SetLocalPose(XRNode.Head, Vector3.zero, Quaternion.Inverse(parent) * world);
        }

        public static object Get(object target, string field) => Player.Build.Get(target, field);
    }
}
