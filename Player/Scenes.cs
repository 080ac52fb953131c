// This program plays the Unity player's part: Unity builds each scene from its scene file; here each
// scene the code loads by name is built in code with its components and the inspector fields the code uses.
using System.Collections.Generic;
using GalvaRio.CustomInput;
using GalvaRio.ProceduralMesh;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneImage;
using PanoramaVideoDemo.SceneLibrary;
using PanoramaVideoDemo.ScenePrepare;
using PanoramaVideoDemo.SceneSplash;
using PanoramaVideoDemo.SceneUnity;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.UserHUD;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Player
{
    /// <summary>
    /// Builds each scene in code. Every builder makes its objects with Build.Go, Build.Child or
    /// Build.Add, then writes private fields by name with Build.Set, passing field-name and value
    /// pairs. RegisterAll maps the scene names to these builders.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Maps each scene-name constant to its builder. The 2D and 3D image names share
        /// ImageScene, and the 2D and 3D video names share VideoScene; the lambdas fix the stereo
        /// flag for each name.
        /// </summary>
        public static void RegisterAll()
        {
            SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_SPLASH, SplashSphere);
            SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_PREPARE, Prepare);
            // Both image names build a root called "ImageScene". Only the stereo flag changes
            // which scene script and extra component that root gets.
            SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_IMAGE, () => ImageScene(false));
            SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_IMAGE_3D, () => ImageScene(true));
            SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_VIDEO, () => VideoScene(false));
            SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_VIDEO_3D, () => VideoScene(true));
            SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_NATIVE, UnityNativeScene);
            // The library scene is in the build only with multi-hub.
            if (PanoramaVideoDemo.Service.APICommunicationService.GetAppSettingFromText(Prefabs.appSetting.text).enableMultiHub)
            {
                // The library builder is registered only when the app setting parsed from
                // Prefabs.appSetting has enableMultiHub set. Otherwise its scene name gets no
                // builder from this method.
                SceneManager.RegisterScene(AppAssetConstant.SCENE_NAME_PROJECT_LIBRARY, ProjectLibrary);
            }
        }

        #region 03SplashSphere
        /// <summary>
        /// Builds the app's long-lived pieces in order: AppManager with its back-key input, the
        /// user rig, the HUD, and then the splash script.
        /// </summary>
        public static void SplashSphere()
        {
            GameObject app = Build.Go("AppManager", null, typeof(KeyInputDevice), typeof(KeyInputReaction), typeof(AppManager));
            // The object pool is a child of the AppManager object, so it is created, moved and
            // destroyed together with it.
            Transform pool = Build.Go("ObjectPool", app.transform).transform;
            Build.Set(app.GetComponent<KeyInputReaction>(), "autoBindSource", app);
            Build.Set(app.GetComponent<AppManager>(),
                "appSettingTextAsset", Prefabs.appSetting,
                "hubDefaultSettingTextAsset", Prefabs.hubDefaultSetting,
                "backButtonInputDevice", app.GetComponent<KeyInputDevice>(),
                "backButtonInputReaction", app.GetComponent<KeyInputReaction>(),
                "objectPoolContainer", pool);

            GameObject rig = Build.Go("UserRig", null, typeof(UserRigManager));
            // The rig manager only receives the two define assets here. It makes no camera itself
            // in this builder.
            Build.Set(rig.GetComponent<UserRigManager>(), "cameraDefineAsset", Prefabs.cameraDefine, "nodeControllerDefineAsset", Prefabs.nodeControllerDefine);

            // The HUD is made only here. No other builder in this class calls UserHUD.
            UserHUD();

            // The splash object holds only its script, and no fields are set on it.
            Build.Go("Splash", null, typeof(SplashScript));
        }

        /// <summary>
        /// Builds the HUD under one position-tracking follower in three groups: the world HUD with
        /// its bottom bar, the screen overlay canvas, and persistent world dialogs. Each group is
        /// wired first, and UserHUDManager is given all of them last.
        /// </summary>
        public static void UserHUD()
        {
            GameObject hud = Build.Go("UserHUD", null, typeof(UserHUDManager));
            // Every follower made through Follower only has trackPosition switched on. Its other
            // settings stay at the component's defaults.
            TransformFollower hudFollower = Follower(hud.transform, "HUDFollower");

            // World HUD: messages ahead, the control bar below the view, revealed by its trigger.
            UserHUDWorldGroup world = Build.Child<UserHUDWorldGroup>(hudFollower.transform, "WorldHUD");
            Transform messageContainer = Build.Go("MessageContainer", world.transform).transform;
            // The offset is in the world group's local space: 0.3 m up and 1.5 m ahead.
            messageContainer.localPosition = new Vector3(0f, 0.3f, 1.5f);
            TransformFollower bottomFollower = Follower(world.transform, "BottomFollower");
            // The bar sits 0.7 m below and 1.2 m ahead of the bottom follower. Its grid cells are
            // 0.25 by 0.25, with no depth.
            Grid bottomArea = Build.Child<Grid>(bottomFollower.transform, "BottomArea", new Vector3(0f, -0.7f, 1.2f));
            bottomArea.cellSize = new Vector3(0.25f, 0.25f, 0f);
            CurvedViewDriver curvedView = Build.Add<CurvedViewDriver>(bottomArea.gameObject);
            HUDWorldFadeAnimation fadeAnim = Build.Add<HUDWorldFadeAnimation>(bottomArea.gameObject);
            InteractiveMeshButton trigger = Object.Instantiate(Prefabs.meshButton, bottomFollower.transform, false);
            trigger.name = "BottomTrigger";
            trigger.transform.localPosition = new Vector3(0f, -0.7f, 1.2f);
            GameObject panel = Build.Go("BottomCursorPanel", bottomFollower.transform, typeof(BoxCollider), typeof(RayInputReaction));
            // In front of the curved bar (nearer than its outer buttons): the panel takes the ray without blocking it.
            panel.transform.localPosition = new Vector3(0f, -0.7f, 0.9f);
            // This is a thin box, 1.6 m wide, 0.6 m tall and 1 cm deep, set 0.3 m nearer than the
            // bar's centre.
            panel.GetComponent<BoxCollider>().size = new Vector3(1.6f, 0.6f, 0.01f);
            RayInputReaction panelReaction = panel.GetComponent<RayInputReaction>();
            panelReaction.blockRay = false;
            panelReaction.lowPriority = true;
            // The world group gets the bottom follower as camFollower, along with the bar, its
            // curved-view driver, fade, trigger and panel collider. The message prefab and its
            // container come from the steps above.
            Build.Set(world,
                "prefabDefine", Prefabs.worldHUDDefine,
                "userMessagePrefab", Prefabs.userMessageMesh,
                "userMessageContainer", messageContainer,
                "camFollower", bottomFollower,
                "bottomAreaContainer", bottomArea,
                "bottomAreaCurvedView", curvedView,
                "bottomTrigger", trigger,
                "bottomCursorPanel", panel.GetComponent<BoxCollider>(),
                "bottomFadeAnim", fadeAnim);
            // Inspector event wiring: gazing at the trigger shows it, confirming it (gaze dwell) reveals the bar,
            // leaving the panel hides the bar again.
            RayInputReaction triggerReaction = trigger.GetRayInputReaction();
            // The confirm comes from gaze dwell. The gaze RayInputDevice made for each camera in
            // RigPrefabs has enableGazeDelayClick turned on, and this flag lets the trigger accept
            // that delayed click.
            triggerReaction.gazeDelayClickConfirm = true;
            Listen(triggerReaction, "onRayInEvent", world.SetTriggerShow);
            Listen(triggerReaction, "onRayOutEvent", world.SetTriggerFade);
            Listen(triggerReaction, "onConfirmEvent", world.ShowBottomArea);
            // Hiding listens to the panel, not the trigger. The bar therefore stays up while the
            // ray is anywhere on the 1.6 by 0.6 panel, and it hides only when the ray leaves that
            // panel.
            Listen(panelReaction, "onRayOutEvent", world.HideBottomArea);

            // Overlay HUD (no VR view): anchors by command type, VR switch button, edge ray blocker.
            RectTransform overlay = Prefabs.UIChild(hudFollower.transform, "OverlayHUD", typeof(Canvas), typeof(CanvasGroup), typeof(UserHUDOverlayGroup), typeof(PersistantOverlayUIManager));
            // In screen-space overlay mode, the canvas is drawn over the screen. The HUD
            // follower's pose does not place it.
            overlay.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            Dictionary<string, RectTransform> anchors = new Dictionary<string, RectTransform>();
            // Each key is both a field name on UserHUDOverlayGroup and the source of the object
            // name. For example, "topLeftRT" minus its last two characters gives an object called
            // "topLeft", which is later stored in the field topLeftRT.
            foreach (string anchor in new[] { "topLeftRT", "topCenterRT", "topRightRT", "bottomLeftRT", "bottomCenterRT", "centerRT", "centerSmallRT" })
            {
                anchors[anchor] = Prefabs.UIChild(overlay, anchor.Substring(0, anchor.Length - 2));
            }
            RectTransform switchVR = Prefabs.UIChild(overlay, "SwitchVRButton", typeof(Image), typeof(Button));
            RectTransform edgeBlocker = Prefabs.UIChild(overlay, "EdgeRayBlocker", typeof(Image), typeof(CanvasGroup));
            UserHUDOverlayGroup overlayGroup = overlay.GetComponent<UserHUDOverlayGroup>();
            // The centre anchor is also the message container. It gets set a second time by the
            // loop below, under its own field name centerRT.
            Build.Set(overlayGroup,
                "prefabDefine", Prefabs.overlayHUDDefine,
                "userMessagePrefab", Prefabs.userMessageUI,
                "userMessageContainer", anchors["centerRT"],
                "parentCanvasGroup", overlay.GetComponent<CanvasGroup>());
            foreach (KeyValuePair<string, RectTransform> anchor in anchors)
            {
                // Each of the seven anchors goes into the overlay group field named by its key.
                // Any key that does not match a field is left to Build.Set to handle.
                Build.Set(overlayGroup, anchor.Key, anchor.Value);
            }
            // The switch button and the edge blocker are plain UI children. Only their Button and
            // CanvasGroup are handed over.
            Build.Set(overlay.GetComponent<PersistantOverlayUIManager>(), "switchVRButton", switchVR.GetComponent<Button>(), "edgeRayBlocker", edgeBlocker.GetComponent<CanvasGroup>());

            // Dialogs in the world, kept through scene loads.
            TransformFollower dialogFollower = Follower(hudFollower.transform, "PersistWorldHUD");
            // The persistent manager sits on its own follower under the HUD follower. Dialogs are
            // parented to a container 1.5 m ahead of that follower.
            PersistantWorldHUDManager persist = Build.Add<PersistantWorldHUDManager>(dialogFollower.gameObject);
            Transform dialogContainer = Build.Go("DialogContainer", dialogFollower.transform).transform;
            dialogContainer.localPosition = new Vector3(0f, 0f, 1.5f);
            Build.Set(persist, "camFollower", dialogFollower, "dialogContainer", dialogContainer, "simpleDialogPrefab", Prefabs.simpleDialog);

            // The manager is wired last, once the follower and all three groups exist with their
            // fields set.
            Build.Set(hud.GetComponent<UserHUDManager>(),
                "hudFollower", hudFollower,
                "worldHUDGroup", world,
                "overlayHUDGroup", overlayGroup,
                "persistWorldHUDManager", persist);
        }

        private static TransformFollower Follower(Transform parent, string name)
        {
            TransformFollower follower = Build.Child<TransformFollower>(parent, name);
            Build.Set(follower, "trackPosition", true);
            return follower;
        }

        /// <summary>
        /// A listener set in the inspector; the loader creates the event when the field holds none yet.
        /// </summary>
        private static void Listen(RayInputReaction reaction, string eventField, UnityAction action)
        {
            // The field is read through Build.Get and cast to UnityEvent. A field of any other
            // type makes this cast throw an InvalidCastException.
            UnityEvent unityEvent = (UnityEvent)Build.Get(reaction, eventField);
            if (unityEvent == null)
            {
                unityEvent = new UnityEvent();
                // The new event is written back into the field. This way the listener below sits
                // on the event the reaction actually holds, not on a detached copy.
                Build.Set(reaction, eventField, unityEvent);
            }
            unityEvent.AddListener(action);
        }
        #endregion

        #region 05ProjectLibrary
        /// <summary>
        /// Hub list (a button per hub, named by its text), description texts and the serial entry; the
        /// scene's EventSystem keeps the selection, so a click elsewhere deselects the field.
        /// </summary>
        public static void ProjectLibrary()
        {
            // Only the EventSystem component is added here. No input module is placed on it in
            // this builder.
            Build.Go("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
            // The library script sits on the canvas itself. All of its UI children and the serial
            // field hang under that canvas.
            RectTransform canvas = ViewCanvas("LibraryCanvas", typeof(Canvas), typeof(ProjectLibrarySceneScript));
            Text hubItem;
            // The hub item is made with no parent inside EngineLoop.BuildAsset's using scope, as
            // the template passed as hubItemPrefab. The scope closes before any scene object below
            // is created.
            using (EngineLoop.BuildAsset())
            {
                hubItem = Prefabs.UIChild(null, "HubItem", typeof(Image), typeof(Button), typeof(Text)).GetComponent<Text>();
            }
            // The box collider and RayInputReaction let the ray hit the serial field.
            // TextInputController ties that reaction to the modified TMP input field.
            GameObject serial = Build.Go("SerialInput", canvas, typeof(BoxCollider), typeof(RayInputReaction), typeof(TMPro.TMP_InputField_Modified), typeof(TextInputController));
            // A confirm on the field binds it again after a submit or deselect released it (the device keeps it bound).
            serial.GetComponent<RayInputReaction>().duplicateBind = true;
            // The focus indicator is an empty child of the field. The placeholder is a
            // Prefabs.Label at the field's local origin.
            Build.Set(serial.GetComponent<TextInputController>(),
                "inputField", serial.GetComponent<TMPro.TMP_InputField_Modified>(),
                "rayInputReaction", serial.GetComponent<RayInputReaction>(),
                "focusIndicator", Build.Go("FocusIndicator", serial.transform),
                "placeHolderText", Prefabs.Label(serial.transform, "Placeholder", Vector3.zero));
            // Each description text, the hub list, the template, the serial controller and the
            // submit button are created inline as arguments. They are made in the order the pairs
            // are written.
            Build.Set(canvas.GetComponent<ProjectLibrarySceneScript>(),
                "descriptionText1", Prefabs.UIChild(canvas, "Description1", typeof(Text)).GetComponent<Text>(),
                "descriptionText2", Prefabs.UIChild(canvas, "Description2", typeof(Text)).GetComponent<Text>(),
                "hubListContainer", Prefabs.UIChild(canvas, "HubList"),
                "hubItemPrefab", hubItem,
                "serialInput", serial.GetComponent<TextInputController>(),
                "serialSubmitButton", Prefabs.UIChild(canvas, "SerialSubmit", typeof(Image), typeof(Button)).GetComponent<Button>());
        }

        /// <summary>
        /// A world-space canvas 2 m ahead of the view, 2 mm a unit.
        /// </summary>
        private static RectTransform ViewCanvas(string name, params System.Type[] components)
        {
            // With no parent, the local values are world values. The canvas is at (0, 0, 2), and
            // at a scale of 0.002, a 1000-unit-wide canvas spans 2 m.
            RectTransform canvas = Prefabs.UIChild(null, name, components);
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            canvas.localPosition = new Vector3(0f, 0f, 2f);
            canvas.localScale = Vector3.one * 0.002f;
            return canvas;
        }
        #endregion

        #region 10Prepare
        public static void Prepare()
        {
            // The prepare script and its dialog processor share one root. The processor is handed
            // to the script in the last Set.
            GameObject root = Build.Go("PrepareScene", null, typeof(PrepareSceneScript), typeof(PrepareSceneDialogProcessor));
            APIUpdater apiUpdater = Build.Go("APIUpdater", null, typeof(APIUpdater)).GetComponent<APIUpdater>();
            // This is the video compatibility check. The player does not start on load, and the
            // test clips come from Prefabs.testClips.
            GameObject videoTest = Build.Go("VideoTest", null, typeof(VideoPlayer), typeof(AudioSource), typeof(CheckVideoCompatScript));
            videoTest.GetComponent<VideoPlayer>().playOnAwake = false;
            Build.Set(videoTest.GetComponent<CheckVideoCompatScript>(), "player", videoTest.GetComponent<VideoPlayer>(), "testClips", Prefabs.testClips);

            DynamicUVSphere sphere = Build.Go("SplashSphere", null, typeof(DynamicUVSphere), typeof(MeshRenderer), typeof(DefaultSphereTextureSetter)).GetComponent<DynamicUVSphere>();
            // The splash sphere has a 10 m radius at quality 60, set before its renderer and
            // texture setter are wired.
            Build.Set(sphere, "radius", 10f, "quality", 60);
            MeshRenderer sphereRenderer = sphere.GetComponent<MeshRenderer>();
            // A fresh Unlit/Texture material is made for each build of the scene. The texture
            // setter receives the renderer that holds it.
            sphereRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "SplashSphere" };
            Build.Set(sphere.GetComponent<DefaultSphereTextureSetter>(), "meshRenderer", sphereRenderer);

            // Loading screen: animation, rolling tips, progress bar and percent, error text.
            RectTransform canvas = ViewCanvas("LoadingCanvas", typeof(Canvas), typeof(CanvasGroup), typeof(PrepareStatusController));
            RectTransform loadingAnim = Prefabs.UIChild(canvas, "LoadingAnim", typeof(Image));
            RectTransform rollingArea = Prefabs.UIChild(canvas, "RollingTextArea");
            RollingTextScript rolling = Prefabs.UIChild(rollingArea, "RollingText", typeof(Text), typeof(RollingTextScript)).GetComponent<RollingTextScript>();
            Build.Set(rolling, "rollingText", rolling.GetComponent<Text>());
            RectTransform progress = Prefabs.UIChild(canvas, "Progress");
            RectTransform progressBar = Prefabs.UIChild(progress, "ProgressBar", typeof(Image));
            Text progressText = Prefabs.UIChild(progress, "ProgressText", typeof(Text)).GetComponent<Text>();
            RectTransform errorArea = Prefabs.UIChild(canvas, "ErrorArea");
            Text errorText = Prefabs.UIChild(errorArea, "ErrorText", typeof(Text)).GetComponent<Text>();
            PrepareStatusController status = canvas.GetComponent<PrepareStatusController>();
            // Each status field takes an array, and each array here holds exactly one element.
            Build.Set(status,
                "loadingAnimGOGroup", new[] { loadingAnim.gameObject },
                "rollingTextArea", new[] { rollingArea.gameObject },
                "rollingTexts", new[] { rolling },
                "progressObj", new[] { progress.gameObject },
                "progressIndicator", new[] { progressBar },
                "progressText", new[] { progressText },
                "errorAreaObject", new[] { errorArea.gameObject },
                "errorText", new[] { errorText });

            // This scene's fade starts on (defaultOn true) and covers the loading canvas. The
            // media scenes pass false instead.
            MediaSceneOnOffAnim fade = SceneFade(true, new List<CanvasGroup> { canvas.GetComponent<CanvasGroup>() });

            // The two textures are Build.Blank textures named MultiHubSphere and Splash.
            Build.Set(root.GetComponent<PrepareSceneScript>(),
                "apiUpdater", apiUpdater,
                "videoTestScript", videoTest.GetComponent<CheckVideoCompatScript>(),
                "prepareController", status,
                "textureSetter", sphere.GetComponent<DefaultSphereTextureSetter>(),
                "multiHubSphereTexture", Build.Blank("MultiHubSphere"),
                "splashTexture", Build.Blank("Splash"),
                "sceneOpenCloseAnim", fade,
                "downloadDialogPrefab", Prefabs.downloadDialog,
                "dialogProcessor", root.GetComponent<PrepareSceneDialogProcessor>());
        }
        #endregion

        #region Media scenes
        /// <summary>
        /// The scene's open/close fade: light, canvases and a black blocker sphere around the view.
        /// </summary>
        private static MediaSceneOnOffAnim SceneFade(bool defaultOn, List<CanvasGroup> canvasGroups)
        {
            // The light and the fade script share one object. A small black sphere is added as its
            // child, and the given canvas groups are handed to the fade.
            GameObject go = Build.Go("SceneOpenCloseAnim", null, typeof(Light), typeof(MediaSceneOnOffAnim));
            DynamicUVSphere blocker = Build.Child<DynamicUVSphere>(go.transform, "Blocker");
            // The blocker is 0.5 m in radius at quality 8, which is far coarser than the splash
            // sphere's 60. It uses an Unlit/Color material tinted black.
            Build.Set(blocker, "radius", 0.5f, "quality", 8);
            MeshRenderer blockerRenderer = Build.Add<MeshRenderer>(blocker.gameObject);
            blockerRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "SceneBlocker", color = Color.black };
            MediaSceneOnOffAnim anim = go.GetComponent<MediaSceneOnOffAnim>();
            Build.Set(anim, "defaultOn", defaultOn, "mediaBlocker", blockerRenderer, "canvasGroup", canvasGroups, "sceneLight", go.GetComponent<Light>());
            return anim;
        }

        /// <summary>
        /// The shared parts of every media scene: mesh asset, fade, issue text.
        /// </summary>
        private static T MediaScene<T>(string name, params System.Type[] extra) where T : MediaSceneScriptBase
        {
            // The extra component types go on the root before the script is added. Because of
            // this, the image builder can fetch AVProStereoMaterialSetter from the script's
            // object.
            GameObject root = Build.Go(name, null, extra);
            T script = Build.Add<T>(root);
            // Each media scene gets its own issue canvas, 2 m ahead, with one text. Its canvas
            // group is faded by this scene's fade, which starts off.
            RectTransform canvas = ViewCanvas("IssueCanvas", typeof(Canvas), typeof(CanvasGroup));
            Text errorText = Prefabs.UIChild(canvas, "IssueText", typeof(Text)).GetComponent<Text>();
            MediaSceneOnOffAnim fade = SceneFade(false, new List<CanvasGroup> { canvas.GetComponent<CanvasGroup>() });
            Build.Set(script, "mediaMeshAssetObject", Prefabs.mediaMeshAsset, "sceneOpenCloseAnim", fade, "errorText", errorText);
            return script;
        }

        public static void ImageScene(bool stereo)
        {
            if (stereo)
            {
                Image3DSceneScript script = MediaScene<Image3DSceneScript>("ImageScene", typeof(AVProStereoMaterialSetter));
                // Only the 3D image scene passes AVProStereoMaterialSetter as an extra type and
                // hands that component to its script.
                Build.Set(script, "defaultBackgroundTexture", Build.Blank("DefaultBackground"), "stereoMatSetter", script.GetComponent<AVProStereoMaterialSetter>());
            }
            else
            {
                Image2DSceneScript script = MediaScene<Image2DSceneScript>("ImageScene");
                Build.Set(script, "defaultBackgroundTexture", Build.Blank("DefaultBackground"));
            }
        }

        public static void VideoScene(bool stereo)
        {
            GameObject playerGO = Build.Go("VideoPlayer", null, typeof(VideoPlayer), typeof(AudioSource), typeof(UnityPlayerController));
            // Neither the video nor the audio plays on load. Playback is left to
            // UnityPlayerController, which the scene script receives.
            playerGO.GetComponent<VideoPlayer>().playOnAwake = false;
            playerGO.GetComponent<AudioSource>().playOnAwake = false;
            // The mesh applier is a separate root object and is not part of the scene script's
            // root.
            ApplyToMesh meshApplier = Build.Go("MeshApplier", null, typeof(ApplyToMesh)).GetComponent<ApplyToMesh>();
            VideoSceneScriptBase script;
            if (stereo)
            {
                script = MediaScene<StereoVideoSceneScript>("VideoScene");
                UpdateStereoMaterial stereoUpdater = Build.Go("StereoUpdater", null, typeof(UpdateStereoMaterial)).GetComponent<UpdateStereoMaterial>();
                // Only the stereo video scene gets a StereoUpdater object, which is set as its
                // script's stereoUpdater.
                Build.Set(script, "stereoUpdater", stereoUpdater);
            }
            else
            {
                script = MediaScene<MonoVideoSceneScript>("VideoScene");
            }
            // The player and mesh applier are set through the base type after the branch, so both
            // the mono and stereo scripts receive them.
            Build.Set(script, "player", playerGO.GetComponent<UnityPlayerController>(), "meshApplier", meshApplier);
        }

        public static void UnityNativeScene()
        {
            // The native scene uses the base script type and gets only the shared parts: mesh
            // asset, fade and issue text.
            MediaScene<UnitySceneScriptBase>("UnityScene");
        }
        #endregion
    }
}
