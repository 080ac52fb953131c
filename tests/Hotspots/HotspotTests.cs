// Jobs E1-E16 (E13: tests/Hud/SettingsTests.cs): hotspots, interactions and logic, run from the start (Player.Boot): the MIManager from
// "SceneMediaInteractive", element prefabs from its MIDefineObject, gaze and the program's click.
using System.Linq;
using GalvaRio.Network;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.MediaInteractive.SimpleMarker;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneVideo;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Hotspots.Spots;
using H = Tests.Hud.Hud;
using Status = PanoramaVideoDemo.Menu.MenuItemViewBase.MenuMediaItemStatus;

namespace Tests.Hotspots
{
    /// <summary>
    /// Tests start through Spots.Start at a scene, sometimes with a root edit or canvas views, and
    /// find elements with Spot. They drive the elements with Look, LookAway and Click, and most
    /// tests end by asserting that Play.exceptions is empty.
    /// </summary>
    public class HotspotTests
    {
        /// <summary>
        /// Scene 101's six hotspots become elements that are all loaded; five of them show, while
        /// the Welcome back text box stays hidden.
        /// </summary>
        [Fact]
        public void E1_ManagerCreatesEveryElementFromItsPrefabAndLoadsThemOneByOne()
        {
            Start();
            // The true argument includes inactive children, so the hidden Welcome back box is
            // counted too.
            MIElementBase[] elements = MIManager.instance.GetComponentsInChildren<MIElementBase>(true);
            Assert.Equal(new[] { "mediaLink", "textBox", "textBox", "imageBox", "audio", "externalLink" }, elements.Select(e => e.elementType));
            Assert.All(elements, e => Assert.True(e.loaded));
            // The externalLink type is built as a Hotspot_WebLinkPanel.
            Assert.IsType<Hotspot_WebLinkPanel>(Spot("externalLink"));
            Assert.Equal(5, elements.Count(e => e.showed));
            Assert.False(Spot("textBox", "Welcome back").gameObject.activeSelf);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// A copy of hotspot 1 with type custom gets no element; with enableWatermark on, twelve
        /// watermarks show next to the five shown hotspots.
        /// </summary>
        [Fact]
        public void E2_UnknownTypeIsSkippedAndWatermarksAreAdded()
        {
            Start(101, root =>
            {
                root["settings"]["enableWatermark"] = true;
                JObject custom = (JObject)Hotspot(root, 101, 1).DeepClone();
                custom["type"] = "custom";
                ((JArray)root["scenes"][0]["hotspots"]).Add(custom);
            });
            MIElementBase[] elements = MIManager.instance.GetComponentsInChildren<MIElementBase>(true);
            Assert.DoesNotContain(elements, e => e.elementType == "custom");
            Assert.Equal(12, elements.OfType<WatermarkSprite>().Count(w => w.showed));
            Assert.Equal(5, elements.OfType<HotspotElementBase>().Count(e => e.showed));
            // Watermarks are scaled to a quarter on x and y, with z at 0.
            Assert.Equal(new Vector3(0.25f, 0.25f, 0f), elements.OfType<WatermarkSprite>().First().transform.localScale);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// The image box gets startTime 1, so it stays hidden until playback passes 1000 ms. A seek
        /// back to 0 hides it again, while the untimed About box stays shown.
        /// </summary>
        [Fact]
        public void E3_TimedElementShowsInsideItsWindowAndHidesAfterASeekBack()
        {
            Start(101, root => Hotspot(root, 101, 3)["marker"]["startTime"] = 1);
            HotspotElementBase image = Spot("imageBox");
            PlaybackControllerBase player = VideoSceneScriptBase.GetCurrentPlayer();
            // The player's currentTime is in milliseconds, so 1000 is the 1 s start time.
            Assert.True(player.currentTime < 1000);
            Assert.False(image.showed);
            // 1100 ms is 100 ms inside the window; the extra 0.1 s lets the element update.
            Play.Until(() => player.currentTime > 1100);
            H.Run(0.1f);
            Assert.True(image.showed);
            // 0.3 s after the seek to 0, the image must be hidden again.
            player.SeekTo(0);
            H.Run(0.3f);
            Assert.False(image.showed);
            Assert.True(Spot("textBox", "About").showed);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// Opening About pauses the video; opening the image box closes About, and the video
        /// resumes without it.
        /// </summary>
        [Fact]
        public void E4_OneContentAtATimeAndPauseVideoUntilClosed()
        {
            Start(101, root => Hotspot(root, 101, 1)["attributes"]["pauseVideo"] = true);
            PlaybackControllerBase player = VideoSceneScriptBase.GetCurrentPlayer();
            HotspotElementBase text = Spot("textBox", "About");
            Look(text);
            Assert.True(text.contentActivated);
            Assert.False(player.isPlaying);
            Look(Spot("imageBox"));
            Assert.False(text.contentActivated);
            Assert.True(Spot("imageBox").contentActivated);
            // The resume needs a short run of engine time.
            H.Run(0.3f);
            Assert.True(player.isPlaying);

            // Hiding the closed pausing hotspot leaves a video that the user paused paused.
            CommandExecuter.ExecuteCommand(CommandType.pause, null);
            text.SetShow(false);
            H.Run(0.3f);
            Assert.False(player.isPlaying);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// The scene link shows its label at all times and needs a gaze delay to click, while About
        /// opens on gaze alone. The link's hover area is twice its icon's width.
        /// </summary>
        [Fact]
        public void E5_MarkerLabelsTriggersAndHoverArea()
        {
            Start();
            HotspotElementBase link = Spot("mediaLink");
            HotspotElementBase about = Spot("textBox", "About");
            Assert.True(Get<LabelTextMesh>(link, "triggerLabel").gameObject.activeSelf);
            Assert.Equal("To stereo video", Get<LabelTextMesh>(link, "triggerLabel").GetComponent<TextMeshPro>().text);
            Assert.False(Get<LabelTextMesh>(about, "triggerLabel").gameObject.activeSelf);
            // Compared to three decimal places.
            Assert.Equal(2 * Icon(link).GetSize().x, Get<InteractiveTriggerEmpty>(link, "cursorArea").GetComponent<BoxCollider>().size.x, 3);
            // The icon renderer's target texture is 32 px wide.
            Assert.Equal(32, Get<Texture2D>(Get<RendererController>(Icon(link), "iconRenderer"), "targetTexture").width);
            Assert.True(Icon(link).GetRayInputReaction().gazeDelayClickConfirm);
            Assert.False(Icon(about).GetRayInputReaction().gazeDelayClickConfirm);

            // One second of gaze does not open the link as content; 0.05 s opens About and shows
            // its label.
            Look(link, 1f);
            Assert.False(link.contentActivated);
            Look(about, 0.05f);
            Assert.True(Get<LabelTextMesh>(about, "triggerLabel").gameObject.activeSelf);
            Assert.True(about.contentActivated);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// The link opens 31VideoStereoScene and selects 102. A restart with target 999, which no
        /// scene has, removes the click confirm, and a click leaves 101 selected.
        /// </summary>
        [Fact]
        public void E6_SceneLinkLoadsItsTargetAndAnUnknownTargetIsNotClickable()
        {
            Start();
            Click("mediaLink");
            Play.Opened("31VideoStereoScene");
            Assert.Equal(102, DataContainer.instance.selectedSceneId);

            Start(101, root => Hotspot(root, 101, 0)["attributes"]["targetMediaId"] = 999);
            Assert.False(Icon(Spot("mediaLink")).GetRayInputReaction().gazeDelayClickConfirm);
            Click("mediaLink", 1f);
            Assert.Equal(101, DataContainer.instance.selectedSceneId);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// About is given media 5 as audio. Opening it shows title and content and plays the audio;
        /// closing it stops the audio, hides the panel and brings the icon back.
        /// </summary>
        [Fact]
        public void E7_TextBoxShowsItsTextsWithAudioAndCloses()
        {
            Start(101, root => Hotspot(root, 101, 1)["attributes"]["audioUrl"] = 5);
            HotspotElementBase text = Spot("textBox", "About");
            Look(text);
            TextBoxMeshPanel panel = text.GetComponentInChildren<TextBoxMeshPanel>();
            Assert.Equal("Welcome", Get<TextMeshPro>(panel, "titleText").text);
            Assert.Equal("A short demo tour in three scenes.", Get<TextMeshPro>(panel, "contentText").text);
            // The panel box measures 2 by 1.125.
            Assert.Equal(new Vector2(2f, 1.125f), panel.GetBoxSize());
            Assert.True(text.GetComponentInChildren<AudioSource>().isPlaying);
            // Gaze is moved off before the close button is clicked.
            LookAway();
            Click("CloseButton");
            Assert.False(text.contentActivated);
            Assert.False(text.GetComponentInChildren<AudioSource>().isPlaying);
            Assert.False(panel.gameObject.activeInHierarchy);
            Assert.True(Icon(text).gameObject.activeInHierarchy);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// The image box is 2 by 1 before it opens; opened, it streams a 64 px texture, and its
        /// close button closes it.
        /// </summary>
        [Fact]
        public void E8_ImageBoxLoadsItsImageAndFitsTheBox()
        {
            Start();
            HotspotElementBase image = Spot("imageBox");
            ImageBoxMeshSimple box = image.GetComponentInChildren<ImageBoxMeshSimple>(true);
            Assert.Equal(new Vector2(2f, 1f), box.GetSize());
            Look(image);
            Assert.True(box.gameObject.activeInHierarchy);
            Assert.Equal(64, Get<StreamerMeshImage>(box, "imageStreamer").GetTexture().width);
            // The close button sits below the box: half of the box height of 1, 0.5, plus a 0.48
            // gap gives -0.98.
            Assert.Equal(-0.5f - 0.48f, Get<InteractiveMeshButton>(image, "closeButton").transform.localPosition.y, 3);
            LookAway();
            Click("CloseButton");
            Assert.False(image.contentActivated);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// 0.4 s of gaze plays 5_typeOgg_audio at volume 0.8, and the icon body pulses above scale
        /// 1. A second short look keeps the clip playing, and 1.5 s later it no longer plays.
        /// </summary>
        [Fact]
        public void E10_AudioMarkPlaysItsClipAndPulses()
        {
            Start();
            HotspotElementBase audio = Spot("audio");
            AudioSource source = audio.GetComponentInChildren<AudioSource>();
            Assert.False(source.isPlaying);
            Look(audio, 0.4f);
            Assert.True(source.isPlaying);
            Assert.Equal("5_typeOgg_audio", source.clip.name);
            Assert.Equal(0.8f, source.volume, 3);
            Assert.True(Get<Transform>(Icon(audio), "buttonBody").localScale.x > 1f);
            Assert.True(Icon(audio).gameObject.activeInHierarchy);
            LookAway();
            Look(audio, 0.1f);
            Assert.True(source.isPlaying);
            H.Run(1.5f);
            Assert.False(source.isPlaying);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// The web link panel offers Open link and Cancel; Open opens the URL once and closes the
        /// panel, while Cancel opens nothing. Later visits and a standalone container view check
        /// the pooled and direct paths.
        /// </summary>
        [Fact]
        public void E11_WebLinkOpensTheUrlOrCancels()
        {
            Start(101, root =>
            {
                root["scenes"][1]["meta"]["endAction"] = "0";
                // Three copies of hotspot 5: bare, without a close button, is added to the second
                // scene; link at lon -120 and other at 120, which points at icon.png, are added to
                // the third.
                JObject link = (JObject)Hotspot(root, 101, 5).DeepClone(), other = (JObject)link.DeepClone(), bare = (JObject)link.DeepClone();
                bare["marker"]["hideCloseBtn"] = true;
                other["marker"]["label"] = "Other";
                other["marker"]["posLon"] = 120;
                other["attributes"]["url"] = "{base}/media/icon.png";
                link["marker"]["posLon"] = -120;
                ((JArray)root["scenes"][1]["hotspots"]).Add(bare);
                ((JArray)root["scenes"][2]["hotspots"]).Add(link);
                ((JArray)root["scenes"][2]["hotspots"]).Add(other);
            });
            HotspotElementBase web = Spot("externalLink");
            Look(web);
            Assert.Equal(new[] { "Open link", "Cancel" }, web.GetComponentsInChildren<LabelTextMesh>()
                .Select(l => l.GetComponent<TextMeshPro>().text));
            LookAway();
            // Clicking Open link opens the image URL and closes the panel.
            Click("WebLinkButton");
            Assert.Equal(Player.Boot.apiUrl + "/media/image_360.jpg", Application.openedURLs.Single());
            Assert.False(web.contentActivated);
            H.Run(0.5f);
            Look(web);
            LookAway();
            // Cancel is pressed through the close button's confirm; the opened list must still
            // hold a single URL.
            Get<InteractiveMeshButton>(web, "closeButton").GetRayInputReaction().Confirm();
            H.Run(0.5f);
            Assert.False(web.contentActivated);
            Assert.Single(Application.openedURLs);

            // The pooled panel serves a link without close button, then two links at once: each
            // opens its own URL.
            Go("31VideoStereoScene");
            // Reached through the stereo scene, so the panel views come from the pool.
            Go("20ImageScene");
            Look(Spot("externalLink", "Website"));
            LookAway();
            Click("WebLinkButton");
            // The Website link on the image scene adds a second copy of the same URL.
            Assert.Equal(Enumerable.Repeat(Player.Boot.apiUrl + "/media/image_360.jpg", 2), Application.openedURLs);
            Assert.Empty(Play.exceptions);

            // The link container's open button opens its URL and tells its listener.
            GameObject go = new GameObject("WeblinkContainer");
            // The object is inactive while its fields are set, so Unity delays the view's Awake
            // until activation, when the prefab and positions are already in place.
            go.SetActive(false);
            WeblinkContainerView container = go.AddComponent<WeblinkContainerView>();
            // Player.Build.Set assigns the button prefab and both positions by field name.
            Player.Build.Set(container, "buttonPrefab", Player.Prefabs.meshButton, "positionBack", go.transform, "positionOpen", go.transform);
            bool opened = false;
            container.OnWeblinkOpenedEvent += () => opened = true;
            container.SetUrl(Player.Boot.apiUrl + "/media/icon.png");
            go.SetActive(true);
            ((InteractiveMeshButton)Player.Build.Get(container, "openButton")).GetRayInputReaction().Confirm();
            Assert.True(opened);
            Assert.Equal(Player.Boot.apiUrl + "/media/icon.png", Application.openedURLs.Last());
        }

        /// <summary>
        /// Starts at scene 102 with endAction 0 set on scenes[1], then applies the caller's edit;
        /// canvas selects the canvas views.
        /// </summary>
        private static void Start102(System.Action<JObject> edit = null, bool canvas = false)
        {
            Start(102, root =>
            {
                root["scenes"][1]["meta"]["endAction"] = "0";
                edit?.Invoke(root);
            }, canvas);
        }

        /// <summary>Takes the open scene's link to the next scene; its elements come from the pool.</summary>
        private static void Go(string scene)
        {
            Click("mediaLink");
            Play.Opened(scene);
            // Waits for the new scene's MIManager to exist and report every element loaded; the
            // null check covers the moment before the new scene creates it.
            Play.Until(() => MIManager.instance != null && MIManager.instance.isAllMILoaded);
        }

        /// <summary>Round the tour back to scene 102: its elements and their pooled views are reused.</summary>
        private static void Round()
        {
            // Three links in turn lead back to 31VideoStereoScene.
            foreach (string scene in new[] { "20ImageScene", "30VideoScene", "31VideoStereoScene" })
            {
                Go(scene);
            }
        }

        /// <summary>
        /// Reads the private textureColor of the answer's renderer.
        /// </summary>
        private static Color Background(string answer) => Get<Color>(H.Find(answer).GetComponentInChildren<RendererController>(), "textureColor");

        /// <summary>
        /// An answer counts as clickable while its BoxCollider is enabled.
        /// </summary>
        private static bool Clickable(string answer) => H.Find(answer).GetComponent<BoxCollider>().enabled;

        /// <summary>
        /// Scene 102's video box plays the mono clip with three control buttons, pauses and
        /// resumes, then closes itself after play at 2000 ms. A copy without controls or close
        /// button is added to the third scene.
        /// </summary>
        [Fact]
        public void E9_VideoBoxPlaysWithItsControlBarAndClosesAfterPlay()
        {
            Start102(root =>
            {
                Hotspot(root, 102, 1)["attributes"]["closeAfterPlay"] = true;
                JObject clip = (JObject)Hotspot(root, 102, 1).DeepClone();
                clip["attributes"]["showControls"] = false;
                clip["marker"]["hideCloseBtn"] = true;
                ((JArray)root["scenes"][2]["hotspots"]).Add(clip);
            });
            HotspotElementBase video = Spot("videoBox");
            // true is passed because the player may be on an inactive child before the box opens.
            RenderHeads.Media.AVProVideo.MediaPlayer player = video.GetComponentInChildren<RenderHeads.Media.AVProVideo.MediaPlayer>(true);
            Assert.EndsWith("video_mono.mp4", player.m_VideoPath);
            Assert.False(player.Control.IsPlaying());
            Look(video, 0.3f);
            LookAway();
            Assert.True(player.Control.IsPlaying());
            // Three buttons share the VideoControlButton prefix; clicking by that name hits the
            // play toggle in this test.
            Assert.Equal(3, video.GetComponentsInChildren<InteractiveMeshButton>().Count(b => b.name.StartsWith("VideoControlButton")));
            Click("VideoControlButton", 0.3f);
            Assert.False(player.Control.IsPlaying());
            float paused = player.Control.GetCurrentTimeMs();
            // The paused time must not move during 0.3 s of engine time.
            H.Run(0.3f);
            Assert.Equal(paused, player.Control.GetCurrentTimeMs());
            Click("VideoControlButton", 0.3f);
            Assert.True(player.Control.IsPlaying());
            // closeAfterPlay closes the box by itself; the clip's time is then 2000 ms.
            Play.Until(() => !video.contentActivated);
            Assert.Equal(2000f, player.Control.GetCurrentTimeMs(), 0);

            // The pooled box serves a clip without controls and close button in the image scene;
            // back at the start each box still has its own close button.
            Go("20ImageScene");
            Go("30VideoScene");
            HotspotElementBase welcome = Spot("textBox", "Welcome back");
            Look(welcome);
            LookAway();
            Click("CloseButton");
            Assert.False(welcome.contentActivated);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// After a round trip back to scene 102, the quiz shows Two, Three and Four. A wrong click
        /// locks and colours its answer, the right one turns green and locks the rest, and the quiz
        /// closes after its audio.
        /// </summary>
        [Fact]
        public void E12_QuizStylesAChoiceWrongThenRightAndCloses()
        {
            Start102();
            Round();
            HotspotElementBase quiz = Spot("quiz");
            Look(quiz);
            LookAway();
            Assert.Equal(new[] { "Two", "Three", "Four" }, quiz.GetComponentsInChildren<PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz.QuizBoxAnswerMesh>()
                .Select(a => a.GetComponentInChildren<TextMeshPro>().text));
            Color idle = Background("Answer1");
            // Two clicks 0.2 s apart record only the first choice in choseAnswer.
            Click("Answer1", 0.2f);
            Click("Answer2", 0.2f);
            Assert.Single(Get<System.Collections.Generic.List<int>>(quiz, "choseAnswer"));
            Assert.NotEqual(idle, Background("Answer1"));
            Assert.False(Clickable("Answer1"));
            H.Run(1f);
            // After one second, Answer1 settles on the wrong-answer colour (EE, 88, 88) and stays
            // unclickable while the other answers are clickable again.
            Assert.Equal(new Color(0xEE / 255f, 0x88 / 255f, 0x88 / 255f), Background("Answer1"));
            Assert.True(Clickable("Answer2") && Clickable("Answer3") && !Clickable("Answer1"));
            // Answer2 is right: it turns (88, EE, 88) and Answer3 locks.
            Click("Answer2", 1.1f);
            Assert.Equal(new Color(0x88 / 255f, 0xEE / 255f, 0x88 / 255f), Background("Answer2"));
            Assert.False(Clickable("Answer3"));
            // The quiz's audio starts within 5 s, and the quiz is closed 2.5 s later.
            Play.Until(() => quiz.GetComponentInChildren<AudioSource>().isPlaying, 5f);
            Assert.True(quiz.contentActivated);
            H.Run(2.5f);
            Assert.False(quiz.contentActivated);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// Answers are shuffled and answer index 1 is made wrong, so no answer is right. Every
        /// click colours and locks its answer, and the quiz stays open with its close button
        /// enabled.
        /// </summary>
        [Fact]
        public void E12_ShuffledAnswersKeepTheirCorrectnessAndANoRightQuizStaysOpen()
        {
            Start102(root =>
            {
                Hotspot(root, 102, 0)["attributes"]["shuffleAnswers"] = true;
                Hotspot(root, 102, 0)["attributes"]["answers"][1]["correct"] = false;
            });
            HotspotElementBase quiz = Spot("quiz");
            Look(quiz);
            LookAway();
            string[] answers = { "Answer1", "Answer2", "Answer3" };
            // The shuffled order is compared after sorting, so only the set of texts is checked.
            Assert.Equal(new[] { "Four", "Three", "Two" }, answers.Select(a => H.Find(a).GetComponentInChildren<TextMeshPro>().text).OrderBy(t => t));
            foreach (string answer in answers)
            {
                // 1.2 s between clicks lets each wrong answer settle before the next.
                Click(answer, 1.2f);
            }
            Assert.All(answers, a => Assert.Equal(new Color(0xEE / 255f, 0x88 / 255f, 0x88 / 255f), Background(a)));
            Assert.All(answers, a => Assert.False(Clickable(a)));
            H.Run(3f);
            Assert.True(quiz.contentActivated);
            Assert.True(Get<InteractiveMeshButton>(quiz, "closeButton").GetComponent<BoxCollider>().enabled);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// The canvas quiz, reused after a round trip, must have exactly one OnUserAnsweredEvent
        /// listener; a second one from the reuse would make a click count more than once.
        /// </summary>
        [Fact]
        public void E12_CanvasQuizReusedOnALaterVisitAnswersOnce()
        {
            Start102(canvas: true);
            Round();
            HotspotElementBase quiz = Spot("quiz");
            Assert.IsType<Hotspot_QuizBoxUI>(quiz);
            Look(quiz);
            LookAway();
            var view = quiz.GetComponentInChildren<PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz.QuizBoxUIView>();
            Assert.Single(Get<System.Delegate>(view, "OnUserAnsweredEvent").GetInvocationList());
            int answered = 0;
            view.OnUserAnsweredEvent += (index, right) => answered++;
            Click("Answer1", 1.2f);
            Assert.Equal(1, answered);
            // The canvas answer shows the wrong-answer colour on its Image.
            Assert.Equal(new Color(0xEE / 255f, 0x88 / 255f, 0x88 / 255f), H.Find("Answer1").GetComponent<UnityEngine.UI.Image>().color);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// Scene 103's 3D box has its model loaded before it opens. Opened, the Model child is
        /// active, turned 90 degrees on y and at unit scale, and the close button closes it.
        /// </summary>
        [Fact]
        public void E14_ThreeDObjectFetchesItsModelAndPlacesIt()
        {
            Start(103);
            HotspotElementBase model = Spot("ThreeDBox");
            MeshView view = model.GetComponentInChildren<MeshView>(true);
            Assert.True(view.IsModelLoaded());
            Look(model);
            Transform placed = view.transform.Find("Model");
            Assert.True(placed.gameObject.activeInHierarchy);
            Assert.Equal(90f, placed.localEulerAngles.y, 2);
            Assert.Equal(Vector3.one, placed.localScale);
            LookAway();
            Click("CloseButton");
            Assert.False(model.contentActivated);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// Scene 103's menu shows the Mono video and Stereo video tiles, both not downloaded. The
        /// first tile downloads, deletes, downloads again and then plays scene 101 from the file.
        /// </summary>
        [Fact]
        public void E15_MenuTilesDownloadDeleteAndPlayTheirScenes()
        {
            Start(103);
            HotspotElementBase menu = Spot("menu");
            Look(menu, 1f);
            LookAway();
            MenuItemMeshView[] tiles = menu.GetComponentsInChildren<MenuItemMeshView>();
            Assert.Equal(new[] { "Mono video", "Stereo video" }, tiles.Select(t => t.name));
            Assert.All(tiles, t => Assert.Equal(Status.NotDownloaded, t.currentStatus));
            Assert.Equal("Download", H.Find("ActionRight").GetComponentInChildren<TextMeshPro>().text);
            // Download on ActionRight moves the first tile to Downloading at once.
            Click("ActionRight", 0.1f);
            Assert.Equal(Status.Downloading, tiles[0].currentStatus);
            Play.Until(() => tiles[0].currentStatus == Status.Downloaded);
            // Delete returns the tile to NotDownloaded and clears the scene's userDownloaded flag.
            Click("Delete", 0.1f);
            Play.Until(() => tiles[0].currentStatus == Status.NotDownloaded);
            Assert.False(tiles[0].sceneObj.userDownloaded);
            Click("ActionRight", 0.1f);
            Play.Until(() => tiles[0].currentStatus == Status.Downloaded);
            Assert.Equal("Play", H.Find("ActionLeft").GetComponentInChildren<TextMeshPro>().text);
            // With the file present, ActionLeft reads Play and opens scene 101 without streaming.
            Click("ActionLeft");
            Play.Opened("30VideoScene");
            Assert.Equal(101, DataContainer.instance.selectedSceneId);
            Assert.False(DataContainer.instance.selectedSceneStreaming);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// With streaming on, ActionLeft reads Stream and opens scene 101 as a stream.
        /// </summary>
        [Fact]
        public void E15_MenuTileStreamsWhenStreamingIsOn()
        {
            Start(103, root => root["settings"]["enableStreaming"] = true);
            Look(Spot("menu"), 1f);
            LookAway();
            Assert.Equal("Stream", H.Find("ActionLeft").GetComponentInChildren<TextMeshPro>().text);
            Click("ActionLeft");
            Play.Opened("30VideoScene");
            Assert.True(DataContainer.instance.selectedSceneStreaming);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// Six clones alternating the two original tiles give eight tiles. They fill a page of six
        /// and a page of two, with two indicators, and Next and Previous swap the active page.
        /// </summary>
        [Fact]
        public void E16_MenuPagesSlideWithNextAndPrevious()
        {
            Start(103, root =>
            {
                JArray elements = (JArray)Hotspot(root, 103, 0)["attributes"]["elements"];
                for (int i = 0; i < 6; i++)
                {
                    // i % 2 takes the originals in turn: 0, 1, 0, 1 and so on.
                    elements.Add(elements[i % 2].DeepClone());
                }
            });
            Look(Spot("menu"), 1f);
            LookAway();
            var paging = Spot("menu").GetComponentInChildren<PanoramaVideoDemo.MediaInteractive.PagingSystem.StandardPagingManager>();
            var pages = Get<System.Collections.Generic.List<PanoramaVideoDemo.MediaInteractive.PagingSystem.PagingItemBase>>(paging, "pageItemList");
            Assert.Equal(2, pages.Count);
            Assert.Equal(new[] { 6, 2 }, pages.Select(p => p.GetComponentsInChildren<MenuItemMeshView>(true).Length));
            Assert.Equal(2, H.Find("Indicators").transform.childCount);
            Assert.True(pages[0].gameObject.activeSelf && !pages[1].gameObject.activeSelf);
            Click("NextPage", 1f);
            Assert.True(!pages[0].gameObject.activeSelf && pages[1].gameObject.activeSelf);
            // The page slid in rests at its local origin.
            Assert.Equal(Vector3.zero, pages[1].transform.localPosition);
            Click("PreviousPage", 1f);
            Assert.True(pages[0].gameObject.activeSelf && !pages[1].gameObject.activeSelf);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// The canvas views behave like the mesh ones. The text box shows title and content, the
        /// image box shows the 64 px image and plays its audio, a look at the audio mark closes the
        /// image box, and the link opens the stereo scene.
        /// </summary>
        [Fact]
        public void E5_E7_E8_E10_E6_CanvasTwinsOpenTheirContentAndLink()
        {
            // Hotspot 3 is the image box; it is given media 5 as audio.
            Start(101, root => Hotspot(root, 101, 3)["attributes"]["audioUrl"] = 5, canvas: true);
            HotspotElementBase text = Spot("textBox", "About");
            Assert.IsType<Hotspot_TextBoxUI>(text);
            Assert.False(text.GetComponentInChildren<TextBoxUIView>(true).gameObject.activeSelf);
            Look(text);
            LookAway();
            // Skip(1) passes over the first Text child, leaving title and content.
            Assert.Equal(new[] { "Welcome", "A short demo tour in three scenes." }, text.GetComponentInChildren<TextBoxUIView>()
                .GetComponentsInChildren<UnityEngine.UI.Text>().Skip(1).Select(t => t.text));
            Click("CloseButton");
            Assert.False(text.contentActivated);
            Assert.False(text.GetComponentInChildren<TextBoxUIView>(true).gameObject.activeSelf);

            HotspotElementBase image = Spot("imageBox");
            Look(image);
            LookAway();
            Assert.Equal(64, image.GetComponentInChildren<ImageBoxUIView>().GetComponentInChildren<UnityEngine.UI.RawImage>().texture.width);
            Play.Until(() => image.GetComponentInChildren<AudioSource>().isPlaying, 5f);
            HotspotElementBase audio = Spot("audio");
            Look(audio);
            Assert.True(audio.GetComponentInChildren<AudioSource>().isPlaying);
            // Activating the audio mark closes the open image box.
            Assert.False(image.contentActivated);
            Click("mediaLink");
            Play.Opened("31VideoStereoScene");
            Assert.Empty(Play.exceptions);
        }
    }
}
