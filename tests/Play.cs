// Shared joins of all tests: the logs of a fresh engine, frames until a condition, the program's
// scenes, a copy of the sample content.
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
using Xunit;

namespace Tests
{
    internal static class Play
    {
        public static readonly List<string> logs = new List<string>();
        public static readonly List<string> exceptions = new List<string>();

        /// <summary>Notes the logs ("Log ...", "Warning ...") of the engine since its reset, its exceptions apart too.</summary>
        public static void Watch()
        {
            logs.Clear();
            exceptions.Clear();
            Application.logMessageReceived += (c, s, t) =>
            {
                lock (logs) logs.Add(t + " " + c);
                if (t == LogType.Exception) exceptions.Add(c);
            };
        }

        /// <summary>Runs frames until done (downloads and requests run on threads: real time passes too).</summary>
        public static void Until(Func<bool> done, float seconds = 30f)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    lock (logs) Assert.Fail("timed out in scene " + SceneManager.GetActiveScene().name + ", last logs:\n" + string.Join("\n", logs.Skip(logs.Count - 12)));
                }
                EngineLoop.Step();
                Thread.Sleep(0);
            }
        }

        public static void Scene(string name) => Until(() => SceneManager.GetActiveScene().name == name);

        /// <summary>The media scene of that name is loaded and open.</summary>
        public static MediaSceneScriptBase Opened(string scene = "30VideoScene")
        {
            Scene(scene);
            Until(() => MediaSceneScriptBase.currentScene != null && MediaSceneScriptBase.currentScene.isOpened);
            return MediaSceneScriptBase.currentScene;
        }

        /// <summary>Copies the sample content to the folder and edits its Root.json there.</summary>
        public static void CopyContent(string content, Action<JObject> root)
        {
            string sample = Path.Combine(AppContext.BaseDirectory, "Content");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string to = content + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            Edit(Path.Combine(content, "Root.json"), root);
        }

        public static void Edit(string jsonFile, Action<JObject> edit)
        {
            if (edit == null)
            {
                return;
            }
            JObject json = JObject.Parse(File.ReadAllText(jsonFile));
            edit(json);
            File.WriteAllText(jsonFile, json.ToString());
        }
    }
}
