// This program plays the Unity player's part: it starts the app as the player would, runs its frames
// in real time and takes what a user does with a headset as typed commands, one a line, on stdin:
//   key NAME       a key press (KeyCode name, e.g. Escape)
//   click NAME     gaze/controller confirm on the active object of that name, or on an interactive
//                  element as show labels it, e.g. Command:home (uGUI: a pointer click)
//   wait SECONDS   let the frames run that long before the next command
//   head YAW [PITCH]  turn the headset to these angles (degrees; pitch down positive)
//   type TEXT      type into the focused input field, as a keyboard does
//   hand left|right on|off          connect or disconnect that hand controller (XR node and SteamVR pose)
//   aim left|right YAW [PITCH]      point that hand to these angles (degrees, as head)
//   press left|right ACTION         press a SteamVR action (InteractUI, GrabGrip, Teleport) for a moment
//   show           the scene, active objects with their texts, the playing media and its time
//   quit           end (the end of input ends too, after the pending wait)
// Options: --api URL (use this content server instead of the built-in one), --data DIR (data folder),
// --content DIR (the built-in server's content folder), --port N (its port, e.g. the same one for a
// second run on the same data), --app-setting FILE (the app-setting JSON), --canvas-hotspots (the scenes'
// MIManager maps the canvas hotspot set).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.Model;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.XR;
using Valve.VR;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string api = null;
            string data = null;
            string content = null;
            string appSetting = null;
            int port = 0;
            bool canvasHotspots = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--canvas-hotspots")
                {
                    canvasHotspots = true;
                }
                else if (i + 1 == args.Length)
                {
                    break;
                }
                else if (args[i] == "--api")
                {
                    api = args[++i];
                }
                else if (args[i] == "--data")
                {
                    data = args[++i];
                }
                else if (args[i] == "--content")
                {
                    content = args[++i];
                }
                else if (args[i] == "--app-setting")
                {
                    appSetting = args[++i];
                }
                else if (args[i] == "--port")
                {
                    port = int.Parse(args[++i]);
                }
            }

            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            });
            reader.IsBackground = true;

            Boot.Start(api, data, content, appSetting, port, canvasHotspots);
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            long frames = 0;
            double waitLeft = 0;
            bool quit = false;
            while (!quit && !EngineLoop.quitRequested)
            {
                while (waitLeft <= 0 && !quit)
                {
                    string line;
                    if (!commands.TryTake(out line))
                    {
                        quit = commands.IsCompleted;
                        break;
                    }
                    quit = !Execute(line.Trim(), ref waitLeft);
                }
                if (quit)
                {
                    break;
                }

                EngineLoop.Step();
                frames++;
                waitLeft -= EngineLoop.frameTime;
                ReleasePresses();
                double ahead = frames * EngineLoop.frameTime - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }

            Print("end after {0:0.00} s of frames", frames * EngineLoop.frameTime);
            Boot.Stop();
            return 0;
        }

        /// <summary>
        /// Runs one command line; false ends the run.
        /// </summary>
        private static bool Execute(string line, ref double waitLeft)
        {
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            int space = line.IndexOf(' ');
            string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            Print("> {0}", line);
            switch (command)
            {
                case "quit":
                    return false;
                case "wait":
                    double seconds;
                    if (double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    {
                        waitLeft = seconds;
                    }
                    else
                    {
                        Print("wait: not a number of seconds: {0}", argument);
                    }
                    return true;
                case "key":
                    KeyCode key;
                    if (Enum.TryParse(argument, true, out key))
                    {
                        Input.SimulateKey(key);
                    }
                    else
                    {
                        Print("key: no key named {0}", argument);
                    }
                    return true;
                case "click":
                    Click(argument);
                    return true;
                case "head":
                    if (!TryRotation(argument.Split(' ', StringSplitOptions.RemoveEmptyEntries), out Quaternion headRotation))
                    {
                        Print("head: YAW [PITCH] in degrees: {0}", argument);
                        return true;
                    }
                    InputTracking.SetLocalPose(XRNode.Head, Vector3.zero, headRotation);
                    return true;
                case "type":
                    Input.SimulateString(argument);
                    return true;
                case "hand":
                case "aim":
                case "press":
                    Hand(command, argument);
                    return true;
                case "show":
                    Show();
                    return true;
                default:
                    Print("unknown command: {0} (key NAME, click NAME, type TEXT, wait SECONDS, head YAW [PITCH], hand|aim|press left|right ..., show, quit)", command);
                    return true;
            }
        }

        #region hands
        private static readonly List<KeyValuePair<SteamVR_Input_Sources, SteamVR_Action_Boolean>> pressed = new List<KeyValuePair<SteamVR_Input_Sources, SteamVR_Action_Boolean>>();
        private static int pressFrames;

        /// <summary>
        /// A user's hand controller: hand SIDE on|off, aim SIDE YAW [PITCH], press SIDE ACTION. The hand
        /// is held 20 cm to its side, 30 cm below and 20 cm before the head.
        /// </summary>
        private static void Hand(string command, string argument)
        {
            string[] words = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool left = words.Length > 0 && words[0].Equals("left", StringComparison.OrdinalIgnoreCase);
            if (words.Length < 2 || (!left && !words[0].Equals("right", StringComparison.OrdinalIgnoreCase)))
            {
                Print("{0}: left|right, then on|off (hand), YAW [PITCH] (aim) or InteractUI|GrabGrip|Teleport (press): {1}", command, argument);
                return;
            }
            XRNode node = left ? XRNode.LeftHand : XRNode.RightHand;
            SteamVR_Input_Sources source = left ? SteamVR_Input_Sources.LeftHand : SteamVR_Input_Sources.RightHand;
            Vector3 position = new Vector3(left ? -0.2f : 0.2f, -0.3f, 0.2f);
            if (command == "hand")
            {
                bool on = words[1].Equals("on", StringComparison.OrdinalIgnoreCase);
                if (!on && !words[1].Equals("off", StringComparison.OrdinalIgnoreCase))
                {
                    Print("hand: left|right on|off: {0}", argument);
                    return;
                }
                if (on)
                {
                    InputTracking.SetLocalPose(node, position, InputTracking.GetLocalRotation(node));
                    InputTracking.AddNode(node);
                }
                else
                {
                    InputTracking.RemoveNode(node);
                }
                SteamVR_Actions.default_Pose.SetConnected(source, on, left ? 1u : 2u);
            }
            else if (command == "aim")
            {
                if (!TryRotation(words.Skip(1), out Quaternion aim))
                {
                    Print("aim: left|right YAW [PITCH] in degrees: {0}", argument);
                    return;
                }
                InputTracking.SetLocalPose(node, position, aim);
            }
            else
            {
                SteamVR_Action_Boolean action = words[1].ToLowerInvariant() switch
                {
                    "interactui" => SteamVR_Actions.default_InteractUI,
                    "grabgrip" => SteamVR_Actions.default_GrabGrip,
                    "teleport" => SteamVR_Actions.default_Teleport,
                    _ => null,
                };
                if (action == null)
                {
                    Print("press: no action named {0} (InteractUI, GrabGrip, Teleport)", words[1]);
                    return;
                }
                action.SetState(source, true);
                pressed.Add(new KeyValuePair<SteamVR_Input_Sources, SteamVR_Action_Boolean>(source, action));
                pressFrames = 6;
            }
        }

        /// <summary>
        /// YAW [PITCH] in degrees (pitch down positive) as a headset or hand rotation; false unless one or two numbers.
        /// </summary>
        private static bool TryRotation(IEnumerable<string> words, out Quaternion rotation)
        {
            float[] angles = words.Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
            rotation = Quaternion.identity;
            if (angles.Length == 0 || angles.Length > 2 || angles.Any(float.IsNaN))
            {
                return false;
            }
            rotation = Quaternion.Euler(angles.Length > 1 ? angles[1] : 0f, angles[0], 0f);
            return true;
        }

        /// <summary>
        /// Lets pressed actions go a few frames after the last press.
        /// </summary>
        private static void ReleasePresses()
        {
            if (pressed.Count > 0 && --pressFrames <= 0)
            {
                pressed.ForEach(p => p.Value.SetState(p.Key, false));
                pressed.Clear();
            }
        }
        #endregion

        #region click
        /// <summary>
        /// Confirms the object of that name as a gaze dwell or a controller's confirm button does
        /// (RayInputDevice: Confirm on the reaction, then bind it); a uGUI Button or Toggle gets a mouse
        /// click (pointer down, which selects it, up, click).
        /// </summary>
        public static bool Click(string name)
        {
            List<GameObject> found = ActiveObjects()
                .Where(go => SameName(go.name, name) || (go.GetComponent<MIElementBase>() != null && SameName(ElementLabel(go), name))).ToList();
            foreach (GameObject go in found)
            {
                RayInputReaction reaction = Reactions(go).OrderBy(r => r.lowPriority).FirstOrDefault(r => RayInputReaction.IsReactionAlive(r) && ColliderOn(r));
                if (reaction != null)
                {
                    RayInputDevice gaze = Active<RayInputDevice>().FirstOrDefault(d => d.isActiveAndEnabled);
                    if (gaze != null && gaze.isPause)
                    {
                        Print("click: input is paused");
                        return false;
                    }
                    Print("click: confirm {0}", PathOf(reaction.gameObject));
                    reaction.Confirm();
                    if (gaze != null)
                    {
                        gaze.BindReaction(reaction);
                    }
                    return true;
                }
                Selectable selectable = go.GetComponentsInChildren<Selectable>().FirstOrDefault(s => s.IsInteractable());
                if (selectable is IPointerClickHandler clickHandler)
                {
                    Print("click: pointer click {0}", PathOf(selectable.gameObject));
                    PointerEventData pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
                    selectable.OnPointerDown(pointer);
                    selectable.OnPointerUp(pointer);
                    clickHandler.OnPointerClick(pointer);
                    return true;
                }
            }
            Print(found.Count == 0 ? "click: no active object named {0}" : "click: {0} takes no confirm now", name);
            return false;
        }

        private static bool SameName(string objectName, string name)
        {
            return string.Equals(objectName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(objectName.Replace("(Clone)", string.Empty), name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// What an interactive element or HUD control is, e.g. "Command:home" or "textBox".
        /// </summary>
        private static string ElementLabel(GameObject go)
        {
            MIElementBase element = go.GetComponentInParent<MIElementBase>();
            if (element == null)
            {
                return null;
            }
            SceneCommandModel command = element is MIControlElementBase ? (SceneCommandModel)Build.Get(element, "sceneCommand") : null;
            return command == null ? element.elementType : element.elementType + ":" + command.type;
        }

        private static IEnumerable<RayInputReaction> Reactions(GameObject go)
        {
            return go.GetComponents<RayInputReaction>()
                .Concat(go.GetComponentsInChildren<RayInputReaction>())
                .Concat(go.GetComponentsInParent<RayInputReaction>());
        }

        private static bool ColliderOn(Component component)
        {
            Collider collider = component.GetComponent<Collider>();
            return collider == null || collider.enabled;
        }
        #endregion

        #region show
        public static void Show()
        {
            StringBuilder text = new StringBuilder();
            text.AppendFormat("[Player] scene: {0}, time {1:0.00} s", SceneManager.GetActiveScene().name, Time.time).AppendLine();
            text.AppendLine("[Player] objects ([click] = takes a confirm, <element> = what an interactive element is; both work as click NAME):");
            foreach (GameObject go in ActiveObjects())
            {
                List<string> texts = Texts(go);
                bool clickable = go.GetComponents<RayInputReaction>().Any(r => RayInputReaction.IsReactionAlive(r) && ColliderOn(r))
                    || go.GetComponents<Selectable>().Any(s => s.isActiveAndEnabled && s.IsInteractable());
                if (texts.Count > 0 || clickable)
                {
                    string label = ElementLabel(go);
                    text.AppendFormat("  {0}{1}{2}{3}", PathOf(go), clickable ? " [click]" : string.Empty, label == null ? string.Empty : " <" + label + ">",
                        string.Concat(texts.Select(t => " \"" + t.Replace("\n", "\\n") + "\""))).AppendLine();
                }
            }
            foreach (RayInputDevice ray in Active<RayInputDevice>().Where(d => d.isActiveAndEnabled))
            {
                text.AppendFormat("[Player] ray {0}: {1}", PathOf(ray.gameObject), ray.GetStatusInfo()).AppendLine();
            }
            text.AppendLine("[Player] media:");
            foreach (VideoPlayer video in Active<VideoPlayer>())
            {
                text.AppendFormat("  video {0}: {1} prepared={2} playing={3} time={4:0.00}/{5:0.00} s frame={6}/{7}",
                    PathOf(video.gameObject), video.source == VideoSource.Url ? video.url : (video.clip != null ? video.clip.name : "-"),
                    video.isPrepared, video.isPlaying, video.time, video.length, video.frame, video.frameCount).AppendLine();
            }
            foreach (MediaPlayer media in Active<MediaPlayer>())
            {
                text.AppendFormat("  avpro {0}: {1} playing={2} time={3:0.00}/{4:0.00} s",
                    PathOf(media.gameObject), media.m_VideoPath, media.Control != null && media.Control.IsPlaying(),
                    media.Control != null ? media.Control.GetCurrentTimeMs() / 1000f : 0f, media.Info != null ? media.Info.GetDurationMs() / 1000f : 0f).AppendLine();
            }
            foreach (AudioSource audio in Active<AudioSource>())
            {
                if (audio.clip != null)
                {
                    text.AppendFormat("  audio {0}: {1} playing={2} time={3:0.00}/{4:0.00} s",
                        PathOf(audio.gameObject), audio.clip.name, audio.isPlaying, audio.time, audio.clip.length).AppendLine();
                }
            }
            Console.Write(text.ToString());
        }

        private static List<string> Texts(GameObject go)
        {
            return go.GetComponents<Text>().Where(t => t.enabled).Select(t => t.text)
                .Concat(go.GetComponents<TMP_Text>().Where(t => t.enabled).Select(t => t.text))
                .Concat(go.GetComponents<TMP_InputField>().Select(t => t.text))
                .Concat(go.GetComponents<TextMesh>().Select(t => t.text))
                .Where(t => !string.IsNullOrEmpty(t)).ToList();
        }

        /// <summary>
        /// The active objects of the active scene and of the DontDestroyOnLoad scene.
        /// </summary>
        public static List<GameObject> ActiveObjects()
        {
            List<Scene> scenes = new List<Scene> { SceneManager.GetActiveScene() };
            if (AppManager.instance != null)
            {
                scenes.Add(AppManager.instance.gameObject.scene);
            }
            return scenes.Distinct().SelectMany(scene => scene.GetRootGameObjects()).Where(root => root.activeSelf)
                .SelectMany(root => root.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).ToList();
        }

        public static IEnumerable<T> Active<T>()
        {
            return ActiveObjects().SelectMany(go => go.GetComponents<T>());
        }

        private static string PathOf(GameObject go)
        {
            string path = go.name;
            for (Transform parent = go.transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            return path;
        }
        #endregion

        private static void Print(string format, params object[] args)
        {
            Console.WriteLine("[Player] " + string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
