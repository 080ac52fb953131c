// Shared joins of the hotspot tests: a start in a chosen scene, the hotspots of the open scene, the
// headset gaze on a marker, the program's own click.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using UnityEngine;
using H = Tests.Hud.Hud;

namespace Tests.Hotspots
{
    internal static class Spots
    {
        public static readonly string[] SceneNames = { "30VideoScene", "31VideoStereoScene", "20ImageScene" };

        /// <summary>Starts the program in scene 101, 102 or 103 (edit changes the sample Root.json) until its hotspots are loaded.</summary>
        public static void Start(int scene = 101, Action<JObject> edit = null, bool canvas = false)
        {
            H.Start(root =>
            {
                root["settings"]["startScene"] = scene;
                edit?.Invoke(root);
            }, canvasHotspots: canvas);
            Play.Opened(SceneNames[scene - 101]);
            Play.Until(() => MIManager.instance != null && MIManager.instance.isAllMILoaded);
            H.Run(0.5f);
        }

        /// <summary>The sample's hotspot JSON: scene 101..103, index in its list.</summary>
        public static JObject Hotspot(JObject root, int scene, int index) => (JObject)root["scenes"][scene - 101]["hotspots"][index];

        /// <summary>A hotspot of the open scene by type (and label), shown or not.</summary>
        public static HotspotElementBase Spot(string type, string label = null)
        {
            return MIManager.instance.GetComponentsInChildren<HotspotElementBase>(true)
                .First(h => h.elementType == type && (label == null || h.model.label == label));
        }

        public static T Get<T>(object target, string field) => (T)Player.Build.Get(target, field);

        public static InteractiveMeshButton Icon(HotspotElementBase spot) => Get<InteractiveMeshButton>(spot, "triggerIcon");

        /// <summary>The user turns the head to the marker: the gaze ray enters it (an instant marker opens).</summary>
        public static void Look(HotspotElementBase spot, float seconds = 0.5f)
        {
            H.LookAt(Get<Component>(spot, "triggerIcon").transform.position);
            H.Run(seconds);
        }

        /// <summary>The user looks straight up, at no hotspot.</summary>
        public static void LookAway()
        {
            H.LookAt(new Vector3(0f, 10f, 0.01f));
            H.Run(0.2f);
        }

        public static void Click(string name, float seconds = 0.5f)
        {
            H.Click(name);
            H.Run(seconds);
        }

        /// <summary>A logic variable's current value (null: none).</summary>
        public static string Var(string key)
        {
            var values = (System.Collections.Generic.Dictionary<string, string>)typeof(AppLogicCenter)
                .GetField("valueDict", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            return values.TryGetValue(key, out string value) ? value : null;
        }
    }
}
