// Shared steps of the rig tests: a fresh player start, frames until a condition, a head turn, the loop's exceptions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PanoramaVideoDemo;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace Tests.Rig
{
    internal static class Rig
    {
        public static readonly List<string> logs = new List<string>();

        /// <summary>The player from its first scene to the built rig (splash frames run).</summary>
        public static void Start()
        {
            Player.Boot.Start();
            logs.Clear();
            Application.logMessageReceived += (c, s, t) => logs.Add(t + " " + c);
            Until(() => UserRigManager.GetActiveCameraBehaviour() != null);
            EngineLoop.RunFrames(2);
        }

        /// <summary>The player on to the first media scene (101, mono video) with its HUD and hotspots.</summary>
        public static void StartScene()
        {
            Start();
            Until(() => logs.Any(l => l.Contains("Load Scene finished")), 30f);
        }

        public static void Until(Func<bool> done, float seconds = 20f)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                EngineLoop.Step();
                Thread.Sleep(1);
            }
        }

        /// <summary>The headset turned to yaw/pitch (degrees, pitch down positive, as Euler x), one step a frame.</summary>
        public static void Head(float yaw, float pitch = 0f, int frames = 1)
        {
            Quaternion from = InputTracking.GetLocalRotation(XRNode.Head), to = Quaternion.Euler(pitch, yaw, 0f);
            for (int i = 1; i <= frames; i++)
            {
                InputTracking.SetLocalPose(XRNode.Head, Vector3.zero, Quaternion.Slerp(from, to, i / (float)frames));
                EngineLoop.Step();
            }
        }

        /// <summary>An object placed in the running scene as a loaded prefab (serialized fields filled).</summary>
        public static GameObject Spawn(string name, Vector3 position, params Type[] components)
        {
            GameObject prefab;
            using (EngineLoop.BuildAsset())
            {
                prefab = new GameObject(name, components);
            }
            return UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        }

        /// <summary>A ray target (box collider, RayInputReaction) that notes its confirms.</summary>
        public static GalvaRio.CustomInput.RayInputReaction Target(Vector3 position, Vector3 size, List<string> confirms)
        {
            GalvaRio.CustomInput.RayInputReaction target = Spawn("Target", position, typeof(BoxCollider), typeof(GalvaRio.CustomInput.RayInputReaction))
                .GetComponent<GalvaRio.CustomInput.RayInputReaction>();
            target.GetComponent<BoxCollider>().size = size;
            target.onConfirmEvent.AddListener(() => confirms.Add("confirm"));
            return target;
        }

        public static void NoExceptions()
        {
            Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
        }
    }
}
