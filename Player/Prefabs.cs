// This program plays the Unity player's part: the prefabs and assets Unity loads from the project's
// asset files (inspector references, Resources, Addressables) are built here in code. Missing art is a
// blank texture.
using System.Collections.Generic;
using GalvaRio.CustomInput;
using GalvaRio.Localization;
using GalvaRio.Network;
using GalvaRio.ProceduralMesh;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.MediaMesh;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.ScenePrepare;
using PanoramaVideoDemo.UserHUD.HUDDialog;
using PanoramaVideoDemo.UserHUD.UserMessage;
using PanoramaVideoDemo.UserRig.VRCamera;
using PanoramaVideoDemo.UserRig.VRInput;
using PanoramaVideoDemo.UserRig.VRInput.SteamVRInput;
using PanoramaVideoDemo.VRSystem;
using TBE;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.XR;
using Valve.VR;

namespace Player
{
    /// <summary>
    /// Every public static field starts null and is filled only when BuildAll runs. Code that reads
    /// these fields therefore has to run after BuildAll.
    /// </summary>
    public static class Prefabs
    {
        #region Assets the scenes refer to
        public static TextAsset appSetting;
        public static TextAsset hubDefaultSetting;
        public static CameraDefineAsset cameraDefine;
        public static NodeControllerDefineAsset nodeControllerDefine;
        public static MIDefineObject worldHUDDefine;
        public static MIDefineObject overlayHUDDefine;
        /// <summary>
        /// Holds whichever hotspot define BuildAll picked from its canvasHotspots flag. The
        /// MIManager prefab registered under FeatureAssetCollection points at this same object.
        /// </summary>
        public static MIDefineObject miDefine;
        public static UserMessageController_Mesh userMessageMesh;
        public static UserMessageController_UI userMessageUI;
        public static SimpleDialogMesh simpleDialog;
        public static DownloadDialogScript downloadDialog;
        public static InteractiveMeshButton meshButton;
        public static MediaMeshAsset mediaMeshAsset;
        /// <summary>
        /// Filled in the order 4k, 3k, full HD, HD, so an index into this array depends on that
        /// order.
        /// </summary>
        public static UnityEngine.Video.VideoClip[] testClips;
        #endregion

        /// <summary>
        /// Builds every asset and registers the loadable ones with Resources and Addressables.
        /// </summary>
        public static void BuildAll(string apiUrl, string appSettingFile = null, bool canvasHotspots = false)
        {
            // Every asset below is built, and every Resources and Addressables entry is
            // registered, inside this one BuildAsset scope.
            using (EngineLoop.BuildAsset())
            {
                // A null appSettingFile falls back to Settings/AppSetting.json in the data folder.
                // The file must hold a JSON object, since JObject.Parse throws on anything else,
                // and ReadAllText throws if the file is missing.
                JObject setting = JObject.Parse(System.IO.File.ReadAllText(appSettingFile ?? Build.DataFile("Settings", "AppSetting.json")));
                // Any apiUrl value in the file is overwritten here. A null apiUrl is stored as a
                // JSON null rather than removing the key.
                setting["apiUrl"] = apiUrl;
                // Formatting.None writes the edited setting back as one compact line of JSON under
                // the name AppSetting.
                appSetting = Build.Text("AppSetting", setting.ToString(Formatting.None));
                hubDefaultSetting = Build.Text(Build.DataFile("Settings", "HubDefaultSetting.json"));

                // The mesh button must be built before the world HUD define, because
                // WorldHUDDefine reads the static meshButton field as its trigger icon prefab.
                meshButton = MeshButton();
                cameraDefine = CameraDefine();
                nodeControllerDefine = NodeControllerDefine();
                worldHUDDefine = WorldHUDDefine();
                overlayHUDDefine = OverlayHUDDefine();
                userMessageMesh = UserMessageMesh();
                userMessageUI = UserMessageUI();
                simpleDialog = SimpleDialog();
                downloadDialog = DownloadDialog();
                mediaMeshAsset = ScriptableObject.CreateInstance<MediaMeshAsset>();
                mediaMeshAsset.name = "DefaultMediaMeshAsset";
                // Both prefabs come from MediaMesh, and the flag picks the mesh. true gives a
                // radius-10 sphere mesh, and false gives a bare MeshFilter with no mesh assigned.
                Build.Set(mediaMeshAsset, "sphereMeshPrefab", MediaMesh("MediaSphere", true), "cubeMeshPrefab", MediaMesh("MediaCube", false));
                testClips = new[] { TestClip("test_4k"), TestClip("test_3k"), TestClip("test_fullHD"), TestClip("test_HD") };

                Resources.Register("DefaultMediaAsset", DefaultMediaAsset());
                miDefine = canvasHotspots ? Hotspots.BuildCanvasHotspotDefine() : Hotspots.BuildHotspotDefine();
                Resources.Register("FeatureAssetCollection", FeatureAssetCollection(MIManagerPrefab(miDefine)));
                RegisterLocalization();

                // An empty interactive trigger is registered under its addressable path, so it can
                // be loaded like the other interactive elements.
                Addressables.Register(AppAssetConstant.ADDRESSABLE_PATH_BASEELEMENT_INTERACTIVE_EMPTY, EmptyTrigger());
                Addressables.Register(AppAssetConstant.ADDRESSABLE_PATH_FBAUDIOENGINE, Build.Go("FBSpatialAudioEngine", null, typeof(AudioEngineManager)));
                GameObject fbGroup = Build.Go("FBSpatialAudioGroup", null, typeof(SpatDecoderFile), typeof(FBSpatialAudioFollowController));
                Build.Set(fbGroup.GetComponent<FBSpatialAudioFollowController>(), "fbSpatialPlayer", fbGroup.GetComponent<SpatDecoderFile>());
                Addressables.Register(AppAssetConstant.ADDRESSABLE_PATH_TBEAUDIO, fbGroup);
            }
        }

        #region Small parts
        /// <summary>
        /// A rounded quad with its RendererController, as the mesh UI pieces use.
        /// </summary>
        public static RendererController Quad(Transform parent, string name, Vector2 size, float z = 0f)
        {
            // The quad is placed at (0, 0, z) under the parent. Callers pass a small negative z,
            // such as -0.01 for the button icon, so a piece sits off the plane of a background at
            // z 0.
            RoundCornerQuad quad = Build.Child<RoundCornerQuad>(parent, name, new Vector3(0f, 0f, z));
            quad.quadSize = size;
            // Each corner is 10% of the shorter side. For a 1.2 by 0.7 dialog background, that is
            // 0.7 × 0.1 = 0.07 on both axes.
            quad.cornerSize = Vector2.one * Mathf.Min(size.x, size.y) * 0.1f;
            quad.AutoApplyColliderSize = false;
            // The RendererController is returned rather than the quad. Callers that need the
            // RoundCornerQuad fetch it again with GetComponent, as MeshButton and SimpleDialog do.
            return Build.Add<RendererController>(quad.gameObject);
        }

        /// <summary>
        /// A TextMeshPro child at the given local position. The default font size of 1 suits the
        /// metre-scale mesh dialogs built below.
        /// </summary>
        public static TextMeshPro Label(Transform parent, string name, Vector3 localPosition, float fontSize = 1f)
        {
            TextMeshPro text = Build.Child<TextMeshPro>(parent, name, localPosition);
            text.fontSize = fontSize;
            return text;
        }

        /// <summary>
        /// A gaze/controller target: box collider, RayInputReaction (dwell confirm), a background quad and a text on it.
        /// </summary>
        public static RayInputReaction RayButton(Transform parent, string name, Vector3 localPosition, Vector2 size, out RendererController background, out TextMeshPro text)
        {
            // The collider and the reaction sit on the button's own object, with the visuals as
            // children. A found reaction therefore has its collider on the same object, which is
            // what Program.ColliderOn checks.
            GameObject go = Build.Go(name, parent, typeof(BoxCollider), typeof(RayInputReaction));
            go.transform.localPosition = localPosition;
            // The collider matches the visible size in x and y and is 0.02 deep. A 0.4 by 0.12
            // button gets a 0.4 × 0.12 × 0.02 box.
            go.GetComponent<BoxCollider>().size = new Vector3(size.x, size.y, 0.02f);
            background = Quad(go.transform, "Background", size);
            // The text is offset -0.01 on z from the background quad at z 0, so the two do not
            // share a plane.
            text = Label(go.transform, "Text", new Vector3(0f, 0f, -0.01f));
            RayInputReaction reaction = go.GetComponent<RayInputReaction>();
            reaction.gazeDelayClickConfirm = true;
            return reaction;
        }

        public static RectTransform UIChild(Transform parent, string name, params System.Type[] components)
        {
            // The RectTransform is added first, so the later uGUI components land on a rect-based
            // object. The extra types are then added in the order given.
            GameObject go = Build.Go(name, parent, typeof(RectTransform));
            foreach (System.Type type in components)
            {
                Build.Add(go, type);
            }
            return go.GetComponent<RectTransform>();
        }

        /// <summary>
        /// keyElements alternates key and element: Define("X", "a", e1, "b", e2) gives keys [a, b]
        /// and elements [e1, e2]. An odd count throws on keyElements[i + 1], and a non-string key
        /// throws on the cast.
        /// </summary>
        public static MIDefineObject Define(string name, params object[] keyElements)
        {
            MIDefineObject define = ScriptableObject.CreateInstance<MIDefineObject>();
            define.name = name;
            List<string> keys = new List<string>();
            List<MIElementBase> elements = new List<MIElementBase>();
            for (int i = 0; i < keyElements.Length; i += 2)
            {
                keys.Add((string)keyElements[i]);
                elements.Add((MIElementBase)keyElements[i + 1]);
            }
            // Keys are stored as a list and elements as an array. The two are parallel by index,
            // so a key's element sits at the same position.
            Build.Set(define, "keys", keys, "elements", elements.ToArray());
            return define;
        }

        private static UnityEngine.Video.VideoClip TestClip(string name)
        {
            // Each clip is read from Content/media/NAME.mp4 in the data folder. For example,
            // "test_HD" becomes test_HD.mp4.
            return new UnityEngine.Video.VideoClip(Build.DataFile("Content", "media", name + ".mp4"));
        }
        #endregion

        #region Interactive elements
        public static InteractiveMeshButton MeshButton()
        {
            // The root carries the 1 × 1 × 0.02 collider and the reaction. The visuals go under a
            // separate Body child, which the button receives as buttonBody.
            GameObject root = Build.Go("InteractiveMeshButton", null, typeof(BoxCollider), typeof(RayInputReaction), typeof(InteractiveMeshButton));
            root.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.02f);
            Transform body = Build.Go("Body", root.transform).transform;
            RendererController background = Quad(body, "Background", Vector2.one);
            // The icon sits at z -0.01 on top of the background. Its StreamerMeshImage is given
            // the icon's own MeshRenderer as target, with white as the default colour.
            RendererController icon = Quad(body, "Icon", Vector2.one, -0.01f);
            StreamerMeshImage streamer = Build.Add<StreamerMeshImage>(icon.gameObject);
            Build.Set(streamer, "targetRenderer", icon.GetComponent<MeshRenderer>(), "defaultColor", Color.white);
            InteractiveMeshButton button = root.GetComponent<InteractiveMeshButton>();
            Build.Set(button,
                "buttonBody", body,
                "backgroundQuad", background.GetComponent<RoundCornerQuad>(),
                "backgroundRenderer", background,
                "iconQuad", icon.GetComponent<RoundCornerQuad>(),
                "iconRenderer", icon,
                "iconStreamer", streamer);
            return button;
        }

        private static GameObject EmptyTrigger()
        {
            // The empty trigger lets rays pass through, since blockRay is false. With lowPriority
            // true, Program.Click orders reactions by lowPriority and tries this kind only after
            // normal reactions on the same object.
            GameObject root = Build.Go("InteractiveEmptyPrefab", null, typeof(BoxCollider), typeof(RayInputReaction), typeof(InteractiveTriggerEmpty));
            RayInputReaction reaction = root.GetComponent<RayInputReaction>();
            reaction.blockRay = false;
            reaction.lowPriority = true;
            return root;
        }
        #endregion

        #region User rig
        private static CameraDefineAsset CameraDefine()
        {
            CameraDefineAsset asset = ScriptableObject.CreateInstance<CameraDefineAsset>();
            asset.name = "DefaultCameraAsset";
            RigPrefabs.Cameras(asset);
            return asset;
        }

        private static NodeControllerDefineAsset NodeControllerDefine()
        {
            // nodeList and nodeObjectList are parallel: LeftHand maps to the left controller
            // prefab and RightHand to the right one. The whole group applies to OpenVR with the
            // generic SteamVR controller type.
            NodeControllerDefineAsset.NodeControllerGroup group = new NodeControllerDefineAsset.NodeControllerGroup
            {
                xrSystemType = XRSystemType.OpenVR,
                controllerType = XRControllerDeviceType.SteamVRGenericController,
                nodeList = new List<XRNode> { XRNode.LeftHand, XRNode.RightHand },
                nodeObjectList = new List<GameObject> { SteamVRController(XRNode.LeftHand), SteamVRController(XRNode.RightHand) },
            };
            NodeControllerDefineAsset asset = ScriptableObject.CreateInstance<NodeControllerDefineAsset>();
            asset.name = "DefaultNodeControllerAsset";
            Build.Set(asset, "controllerGroupList", new List<NodeControllerDefineAsset.NodeControllerGroup> { group });
            return asset;
        }

        private static GameObject SteamVRController(XRNode node)
        {
            // The node is part of the name, so the two prefabs come out as
            // SteamVRController_LeftHand and SteamVRController_RightHand.
            GameObject root = Build.Go("SteamVRController_" + node, null, typeof(KeyInputDevice), typeof(KeyInputReaction), typeof(SteamVRControllerInput));
            RayInputDevice pointer = Build.Child<RayInputDevice>(root.transform, "Pointer");
            // ~0 sets every bit of the mask, so the pointer's ray includes all layers out to 100
            // units.
            Build.Set(pointer, "rayLength", 100f, "includedLayers", (LayerMask)(~0));
            GameObject model = Build.Go("Model", root.transform, typeof(SteamVR_RenderModel));
            GameObject defaultGroup = Build.Go("Default", root.transform);
            // The key reaction binds to its own root, so key input and reaction live on one
            // object.
            Build.Set(root.GetComponent<KeyInputReaction>(), "autoBindSource", root);
            // The layout text maps the SteamVR action InteractUI to Confirm and GrabGrip to Grab.
            // These are the same action names Program's press command sets.
            Build.Set(root.GetComponent<SteamVRControllerInput>(),
                "controllerNode", node,
                "controllerKeyInput", root.GetComponent<KeyInputDevice>(),
                "controllerKeyReaction", root.GetComponent<KeyInputReaction>(),
                "controllerGazeInput", pointer,
                "buttonActionLayoutText", Build.Text("SteamVRButtonLayout", "{\"InteractUI\":\"Confirm\",\"GrabGrip\":\"Grab\"}"),
                "defaultGOGroup", defaultGroup,
                "renderModelGO", model,
                "poseAction", SteamVR_Actions.default_Pose);
            // Runs last, after the root's input fields point at the model and the default group
            // built above.
            RigPrefabs.ControllerParts(root, model);
            return root;
        }
        #endregion

        #region HUD
        private static MIDefineObject WorldHUDDefine()
        {
            // The command and play/pause controls share meshButton as their trigger icon. The
            // stall control gets a parentless 1 × 1 quad as its loading indicator.
            Control_CommandMesh command = Build.Go("Control_CommandMesh", null, typeof(Control_CommandMesh)).GetComponent<Control_CommandMesh>();
            Build.Set(command, "triggerIconPrefab", meshButton);
            Control_MainMediaPlayPauseMesh playPause = Build.Go("Control_MainMediaPlayPauseMesh", null, typeof(Control_MainMediaPlayPauseMesh)).GetComponent<Control_MainMediaPlayPauseMesh>();
            Build.Set(playPause, "triggerIconPrefab", meshButton);
            GameObject indicator = Quad(null, "LoadingIndicator", Vector2.one).gameObject;
            Control_VideoStallLoading stall = Build.Go("Control_VideoStallLoading", null, typeof(Control_VideoStallLoading)).GetComponent<Control_VideoStallLoading>();
            Build.Set(stall, "loadingIndicatorPrefab", indicator);
            // The keys are the three MI_TYPE constants, each paired with its control, so a lookup
            // by type finds the matching prefab.
            return Define("HUDWorldList", ControlElementConstant.MI_TYPE_COMMAND, command, ControlElementConstant.MI_TYPE_COMMAND_PLAYPAUSE, playPause,
                ControlElementConstant.MI_TYPE_STREAM_STALL, stall);
        }

        /// <summary>
        /// The overlay set uses the same three keys as the world set but with uGUI controls, so
        /// either define answers the same type lookups.
        /// </summary>
        private static MIDefineObject OverlayHUDDefine()
        {
            Control_CommandUI command = CommandUI<Control_CommandUI>("Control_CommandUI");
            Control_MainMediaPlayPauseUIButton playPause = CommandUI<Control_MainMediaPlayPauseUIButton>("Control_MainMediaPlayPauseUIButton");
            GameObject indicator = UIChild(null, "LoadingIndicator", typeof(Image)).gameObject;
            Control_VideoStallLoading stall = UIChild(null, "Control_VideoStallLoading", typeof(Control_VideoStallLoading)).GetComponent<Control_VideoStallLoading>();
            Build.Set(stall, "loadingIndicatorPrefab", indicator);
            return Define("HUDOverlayList", ControlElementConstant.MI_TYPE_COMMAND, command, ControlElementConstant.MI_TYPE_COMMAND_PLAYPAUSE, playPause,
                ControlElementConstant.MI_TYPE_STREAM_STALL, stall);
        }

        /// <summary>
        /// The constraint allows Control_MainMediaPlayPauseUIButton here, so that control type
        /// derives from Control_CommandUI and shares its three fields.
        /// </summary>
        private static T CommandUI<T>(string name) where T : Control_CommandUI
        {
            RectTransform root = UIChild(null, name, typeof(Image), typeof(Button), typeof(T));
            // The root is 80 × 80 units. Bottom is added before Top, and uGUI draws later siblings
            // over earlier ones, so Top is drawn over Bottom.
            root.sizeDelta = new Vector2(80f, 80f);
            RawImage bottom = UIChild(root, "Bottom", typeof(RawImage)).GetComponent<RawImage>();
            RawImage top = UIChild(root, "Top", typeof(RawImage)).GetComponent<RawImage>();
            T control = root.GetComponent<T>();
            Build.Set(control, "controlButton", root.GetComponent<Button>(), "bottomImage", bottom, "topImage", top);
            return control;
        }

        private static UserMessageController_Mesh UserMessageMesh()
        {
            GameObject root = Build.Go("UserMessageController_Mesh", null, typeof(UserMessageController_Mesh));
            // The 1 × 0.2 background sits at z 0.01 while the text stays at z 0, which keeps the
            // background and text off one plane.
            RendererController background = Quad(root.transform, "Background", new Vector2(1f, 0.2f), 0.01f);
            TextMesh text = Build.Child<TextMesh>(root.transform, "Text");
            Build.Set(root.GetComponent<UserMessageController_Mesh>(),
                "backgroundMesh", background,
                "backgroundQuad", background.GetComponent<RoundCornerQuad>(),
                "textMesh", text,
                "textMeshRenderer", Build.Add<MeshRenderer>(text.gameObject));
            return root.GetComponent<UserMessageController_Mesh>();
        }

        private static UserMessageController_UI UserMessageUI()
        {
            RectTransform root = UIChild(null, "UserMessageController_UI", typeof(CanvasGroup), typeof(UserMessageController_UI));
            Text text = UIChild(root, "Text", typeof(Text)).GetComponent<Text>();
            Build.Set(root.GetComponent<UserMessageController_UI>(), "canvasGroup", root.GetComponent<CanvasGroup>(), "textUI", text);
            return root.GetComponent<UserMessageController_UI>();
        }

        private static SimpleDialogMesh SimpleDialog()
        {
            GameObject root = Build.Go("SimpleDialogMesh", null, typeof(DialogMeshOnOffAnim), typeof(SimpleDialogMesh));
            Transform body = Build.Go("Body", root.transform).transform;
            RendererController background = Quad(body, "Background", new Vector2(1.2f, 0.7f));
            TextMeshPro question = Label(body, "Question", new Vector3(0f, 0.12f, -0.01f));
            // OK sits at x 0.25 and Cancel at x -0.25. Each is 0.4 wide, so their inner edges are
            // at ±0.05, leaving a 0.1 gap, and their outer edges are at ±0.45, inside the 1.2-wide
            // background.
            RayInputReaction ok = RayButton(body, "OK", new Vector3(0.25f, -0.2f, -0.01f), new Vector2(0.4f, 0.12f), out RendererController okBackground, out TextMeshPro okText);
            RayInputReaction cancel = RayButton(body, "Cancel", new Vector3(-0.25f, -0.2f, -0.01f), new Vector2(0.4f, 0.12f), out RendererController cancelBackground, out TextMeshPro cancelText);
            // The on/off animation gets every renderer, collider and text of the dialog. Anything
            // added to the dialog later has to be listed in these groups as well.
            Build.Set(root.GetComponent<DialogMeshOnOffAnim>(),
                "targetTransform", body,
                "renderControllerGroup", new[] { background, okBackground, cancelBackground },
                "colliderGroup", new[] { ok.GetComponent<BoxCollider>(), cancel.GetComponent<BoxCollider>() },
                "textGroup", new[] { question, okText, cancelText });
            SimpleDialogMesh dialog = root.GetComponent<SimpleDialogMesh>();
            Build.Set(dialog,
                "onOffAnim", root.GetComponent<DialogMeshOnOffAnim>(),
                "dialogBackground", background,
                "questionText", question,
                "okGroup", ok.gameObject,
                "cancelGroup", cancel.gameObject,
                "okReaction", ok,
                "cancelReaction", cancel,
                "okText", okText,
                "cancelText", cancelText);
            return dialog;
        }

        private static DownloadDialogScript DownloadDialog()
        {
            // Built like SimpleDialog, but 0.8 tall with a second label for the file size at y
            // 0.05. The buttons sit at y -0.22, so their 0.12 height ends at -0.28, inside the
            // background's lower edge at -0.4.
            GameObject root = Build.Go("DownloadDialog", null, typeof(DialogMeshOnOffAnim), typeof(DownloadDialogScript));
            Transform body = Build.Go("Body", root.transform).transform;
            RendererController background = Quad(body, "Background", new Vector2(1.2f, 0.8f));
            TextMeshPro question = Label(body, "Question", new Vector3(0f, 0.2f, -0.01f));
            TextMeshPro fileSize = Label(body, "FileSize", new Vector3(0f, 0.05f, -0.01f));
            RayInputReaction download = RayButton(body, "Download", new Vector3(0.25f, -0.22f, -0.01f), new Vector2(0.4f, 0.12f), out RendererController downloadBackground, out TextMeshPro downloadText);
            RayInputReaction stream = RayButton(body, "Stream", new Vector3(-0.25f, -0.22f, -0.01f), new Vector2(0.4f, 0.12f), out RendererController streamBackground, out TextMeshPro streamText);
            // The text group lists four texts here against three in SimpleDialog, because the
            // file-size label is included.
            Build.Set(root.GetComponent<DialogMeshOnOffAnim>(),
                "targetTransform", body,
                "renderControllerGroup", new[] { background, downloadBackground, streamBackground },
                "colliderGroup", new[] { download.GetComponent<BoxCollider>(), stream.GetComponent<BoxCollider>() },
                "textGroup", new[] { question, fileSize, downloadText, streamText });
            DownloadDialogScript dialog = root.GetComponent<DownloadDialogScript>();
            Build.Set(dialog,
                "onOffAnim", root.GetComponent<DialogMeshOnOffAnim>(),
                "dialogBackground", background,
                "mainQuestionText", question,
                "fileSizeShowText", fileSize,
                "buttonDownload", download,
                "buttonStream", stream,
                "buttonDownloadText", downloadText,
                "buttonStreamText", streamText);
            return dialog;
        }
        #endregion

        #region Media
        private static MediaMeshController MediaMesh(string name, bool sphere)
        {
            GameObject root = Build.Go(name, null, typeof(MediaMeshController));
            MeshRenderer main;
            if (sphere)
            {
                MediaSphereMesh mesh = Build.Child<MediaSphereMesh>(root.transform, "Mesh");
                // The sphere variant has radius 10 and quality 60, and its renderer is added next
                // to the sphere mesh component. The cube variant adds a MeshFilter but gives it no
                // mesh here.
                Build.Set(mesh, "radius", 10f, "quality", 60);
                main = Build.Add<MeshRenderer>(mesh.gameObject);
            }
            else
            {
                main = Build.Child<MeshRenderer>(root.transform, "Mesh");
                Build.Add<MeshFilter>(main.gameObject);
            }
            // The blocker is a small sphere of radius 0.5 and quality 8, drawn with black
            // Unlit/Color. It is separate from the main renderer.
            DynamicUVSphere blocker = Build.Child<DynamicUVSphere>(root.transform, "Blocker");
            Build.Set(blocker, "radius", 0.5f, "quality", 8);
            MeshRenderer blockerRenderer = Build.Add<MeshRenderer>(blocker.gameObject);
            blockerRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "MediaBlocker", color = Color.black };
            // Mono and stereo materials are both supplied, one on Unlit/Texture and one on
            // Player360/StereoTexture, so the controller can use either for the main renderer.
            Build.Set(root.GetComponent<MediaMeshController>(),
                "mainRenderer", main,
                "blockerRenderer", blockerRenderer,
                "monoMaterial", new Material(Shader.Find("Unlit/Texture")) { name = "MediaMono" },
                "stereoMaterial", new Material(Shader.Find("Player360/StereoTexture")) { name = "MediaStereo" });
            return root.GetComponent<MediaMeshController>();
        }

        private static DefaultMediaAssetContainer DefaultMediaAsset()
        {
            DefaultMediaAssetContainer asset = ScriptableObject.CreateInstance<DefaultMediaAssetContainer>();
            asset.name = "DefaultMediaAsset";
            // Colours are given as 0–255 channels divided by 255. For example, the primary colour
            // (0, 156, 246) becomes about (0, 0.612, 0.965).
            Build.Set(asset,
                "primaryColor", new Color(0 / 255f, 156 / 255f, 246 / 255f),
                "darkShade", new Color(20 / 255f, 20 / 255f, 20 / 255f),
                "lightShade", Color.white,
                "darkAccent", new Color(62 / 255f, 76 / 255f, 85 / 255f),
                "lightAccent", new Color(222 / 255f, 232 / 255f, 239 / 255f),
                "successColor", Color.green,
                "failColor", Color.red);
            // All eleven button and mark textures are blanks named after their own field, so
            // "playButtonTexture" gets a blank called playButtonTexture.
            foreach (string field in new[] { "closeButtonTexture", "playButtonTexture", "pauseButtonTexture", "homeButtonTexture", "backButtonTexture",
                "forwardButtonTexture", "libraryButtonTexture", "fastForwardButtonTexture", "fastBackwardButtonTexture", "successMarkTexture", "failMarkTexture" })
            {
                Build.Set(asset, field, Build.Blank(field));
            }
            // The default sound has 4410 samples, one channel at 44100 Hz, and is not streamed,
            // giving 4410 / 44100 = 0.1 s.
            Build.Set(asset, "defaultSound", AudioClip.Create("DefaultSound", 4410, 1, 44100, false));
            return asset;
        }

        private static GameObject MIManagerPrefab(MIDefineObject define)
        {
            GameObject root = Build.Go("MIManager", null, typeof(MIManager));
            // The manager's predefined elements are the define passed in, which BuildAll picks
            // from the canvasHotspots flag.
            Build.Set(root.GetComponent<MIManager>(), "preDefinedElementsObject", define);
            return root;
        }

        private static AppFeatureAsset FeatureAssetCollection(GameObject miManager)
        {
            AppFeatureAsset asset = ScriptableObject.CreateInstance<AppFeatureAsset>();
            asset.name = "FeatureAssetCollection";
            // There is one parallel key and element: the media-interactive feature key maps to the
            // MIManager prefab.
            Build.Set(asset, "keys", new List<string> { AppConstant.FEATURE_KEY_MEDIAINTERACTIVE }, "elements", new[] { miManager });
            return asset;
        }
        #endregion

        #region Localization
        private static void RegisterLocalization()
        {
            LocalizationAvailableList list = ScriptableObject.CreateInstance<LocalizationAvailableList>();
            list.name = "LocalizationList";
            // The list's fields are filled from LocalizationList.json. availableLanCodeList then
            // decides which per-language files are read below.
            JsonConvert.PopulateObject(System.IO.File.ReadAllText(Build.DataFile("Settings", "Localization", "LocalizationList.json")), list);
            Resources.Register("Localization/LocalizationList", list);
            // Each code needs a Settings/Localization/CODE.json file, and Build.Text reads it. The
            // asset is registered under Localization/CODE with empty extra-text arrays.
            foreach (string code in list.availableLanCodeList)
            {
                LocalizationAsset asset = ScriptableObject.CreateInstance<LocalizationAsset>();
                asset.name = code;
                asset.baseText = Build.Text(Build.DataFile("Settings", "Localization", code + ".json"));
                asset.extraText = new TextAsset[0];
                asset.extraTextHeader = new string[0];
                Resources.Register("Localization/" + code, asset);
            }
        }
        #endregion
    }
}
