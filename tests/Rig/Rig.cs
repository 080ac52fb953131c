// Shared steps of the rig tests: a fresh player start, a head turn, ray targets.
using System;
using System.Collections.Generic;
using System.Linq;
using PanoramaVideoDemo;
using UnityEngine;
using UnityEngine.XR;

namespace Tests.Rig
{
    internal static class Rig
    {
        /// <summary>The player from its first scene to the built rig (splash frames run).</summary>
        public static void Start()
        {
            Player.Boot.Start();
            Play.Watch();
            Play.Until(() => UserRigManager.GetActiveCameraBehaviour() != null);
            EngineLoop.RunFrames(2);
        }

        /// <summary>The player on to the first media scene (101, mono video) with its HUD and hotspots.</summary>
        public static void StartScene()
        {
            Start();
            Play.Until(() => Play.logs.Any(l => l.Contains("Load Scene finished")));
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
    }
}
