// Shared joins of the HUD tests: a fresh start of the program, the program's own click and object
// listing, a head turn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace Tests.Hud
{
    internal static class Hud
    {
        /// <summary>Starts the program; edit (may be null) changes a copy of the sample Root.json first.</summary>
        public static void Start(Action<JObject> edit = null, string appSetting = null, string api = null, string data = null, bool canvasHotspots = false)
        {
            string content = null;
            if (edit != null)
            {
                content = Path.Combine(Path.GetTempPath(), "tests_hud", Guid.NewGuid().ToString("N"));
                Play.CopyContent(content, edit);
            }
            Player.Boot.Start(api, data, content, appSetting, 0, canvasHotspots);
            Play.Watch();
        }

        /// <summary>Game time passes (frames), e.g. for animations and players.</summary>
        public static void Run(float seconds) => EngineLoop.RunSeconds(seconds);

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
