// Jobs D1-D13: media scenes and navigation, each from the program's start (D13: the scene test path without AppManager).
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaMesh;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.SceneImage;
using PanoramaVideoDemo.SceneTest;
using TBE;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Tests.App
{
    public class SceneTests
    {
        /// <summary>
        /// The single active VideoPlayer of the program. Single throws when there is none or more
        /// than one, so tests read it only while exactly one video scene is open.
        /// </summary>
        private static VideoPlayer Video => Player.Program.Active<VideoPlayer>().Single();

        /// <summary>
        /// The main texture of the first MediaMeshController's main renderer. Tests compare its
        /// name with "DefaultBackground" to tell the fallback texture from a loaded image.
        /// </summary>
        private static Texture MediaTexture => UnityEngine.Object.FindObjectOfType<MediaMeshController>().GetMainRenderer().material.mainTexture;

        /// <summary>
        /// Simulates one key press, then runs two frames so the program can read the key and act on
        /// it before the test checks anything.
        /// </summary>
        private static void Key(KeyCode key)
        {
            Input.SimulateKey(key);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void D1_Navigation_SceneLinkOpensTheStereoSceneTurnsTheUserAndUnknownIdsAreRefused()
        {
            App.Start();
            Play.Opened();
            float yaw = UnityEngine.Object.FindObjectOfType<UserRigManager>().transform.eulerAngles.y;
            App.Click("mediaLink");
            Play.Opened("31VideoStereoScene");
            Assert.Equal(102, DataContainer.instance.selectedSceneId);
            // The scene link turns the rig by 270 degrees about y, wrapped into 0 to 360. For
            // example, a start yaw of 100 must end at 10; the check is to 3 decimal places.
            Assert.Equal((yaw + 270f) % 360f, UnityEngine.Object.FindObjectOfType<UserRigManager>().transform.eulerAngles.y, 3);

            // Id 999 is not in the content, so the request must only log a refusal while the
            // stereo scene stays active; five frames give the attempt time to run.
            NavigationManager.StartLoadScene(999);
            EngineLoop.RunFrames(5);
            Assert.True(App.Logged("sceneId doesn't exist! id=999"));
            Assert.Equal("31VideoStereoScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void D1_Navigation_ViewParam3DTBSendsAMonoVideoToTheStereoScene()
        {
            // Setting NewViewParam of the mono start scene 101 to "3DTB" makes it open in the
            // stereo scene instead of 30VideoScene.
            App.Start(root => App.SceneJson(root, 101)["meta"]["NewViewParam"] = "3DTB");
            Play.Opened("31VideoStereoScene");
            Assert.Equal(101, DataContainer.instance.selectedSceneId);
        }

        [Fact]
        public void D2_BackKey_ReturnsThroughHistoryThenAsksToQuitOnTheFirstScene()
        {
            App.Start();
            Play.Opened();
            App.Command("forward");
            // Play.Scene waits only until the stereo scene is active, not opened. The next Escape
            // therefore arrives during loading and must be logged and dropped without a quit
            // question.
            Play.Scene("31VideoStereoScene");
            Key(KeyCode.Escape);
            Assert.True(App.Logged("Current Scene not yet loaded"));
            Play.Opened("31VideoStereoScene");
            Assert.Null(App.Text("Question"));
            // Once 102 is open, Escape walks back through the history to the first scene, 101.
            Key(KeyCode.Escape);
            Play.Opened("30VideoScene");
            Assert.Equal(101, DataContainer.instance.selectedSceneId);

            // On the first scene the history is empty, so Escape asks to quit. The scene stays
            // active until OK is confirmed, and only then does the engine's quit flag get set.
            Key(KeyCode.Escape);
            Play.Until(() => App.Text("Question") == "Quit the app?");
            Assert.Equal("30VideoScene", SceneManager.GetActiveScene().name);
            App.Click("OK");
            Play.Until(() => EngineLoop.quitRequested);
        }

        [Fact]
        public void D3_Commands_ForwardPreviousAndHomeFromTheHudJumpToTheirTargets()
        {
            App.Start();
            Play.Opened();
            App.Command("forward");
            Play.Opened("31VideoStereoScene");
            App.Command("previous");
            Play.Opened("30VideoScene");
            App.Command("forward");
            Play.Opened("31VideoStereoScene");
            App.Command("home");
            Play.Opened("30VideoScene");
            Assert.Equal(101, DataContainer.instance.selectedSceneId);
            // Scene 101 is opened three times: at the start, after previous and after home. Its
            // watch count is 3, so each opening counts, returns included.
            Assert.Equal(3, App.Scenes.GetSceneData(101).watchCount);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void D3_Commands_ResetHiddenScenesClearsWatchCountsAtSceneStart(bool reset, int count)
        {
            // With resetHiddenScenes "false" the opening leaves a watch count of 1. With "true"
            // the counts are cleared at scene start, so the same opening reads 0.
            App.Start(root => App.SceneJson(root, 101)["meta"]["resetHiddenScenes"] = reset ? "true" : "false");
            Play.Opened();
            Assert.Equal(count, App.Scenes.GetSceneData(101).watchCount);
        }

        [Fact]
        public void D4_RestartHub_ClosesTheSceneAndRunsTheLoadingAgain()
        {
            App.Start();
            Play.Opened();
            // The reStart command goes back to 10Prepare and loads the hub again. Two GET
            // /api/v5/media entries in the server log prove the data was fetched a second time.
            CommandExecuter.ExecuteCommand(CommandType.reStart);
            Play.Scene("10Prepare");
            Play.Opened();
            Assert.Equal(2, App.Requests("GET /api/v5/media").Length);
        }

        [Fact]
        public void D4_LibraryReturn_BackKeyLeadsToTheProjectLibrary()
        {
            // With enableMultiHub the program starts in the project library, and HubItem opens the
            // hub. Escape on that hub's first scene must lead back to 05ProjectLibrary with no
            // scene selected.
            App.Start(setting: s => s["enableMultiHub"] = true);
            App.Click("HubItem");
            Play.Opened();
            Key(KeyCode.Escape);
            Play.Scene("05ProjectLibrary");
            Assert.Equal(0, DataContainer.instance.selectedSceneId);
        }

        [Fact]
        public void D4_ExhibitionRestart_FocusLostLongerThanTheResetTimerRestarts()
        {
            // resetTimer 50 in the content settings plus exhibitionMode in the app setting. A
            // focus loss that is regained at once must leave the scene in place.
            App.Start(root => root["settings"]["resetTimer"] = 50, setting: s => s["exhibitionMode"] = true);
            Play.Opened();
            AppManager.instance.FireAppFocusChangeEvent(false);
            AppManager.instance.FireAppFocusChangeEvent(true);
            EngineLoop.RunFrames(5);
            Assert.Equal("30VideoScene", SceneManager.GetActiveScene().name);
            AppManager.instance.FireAppFocusChangeEvent(false);
            // Sleeping 100 ms keeps focus away for longer than the reset timer set above, so
            // regaining focus restarts from 10Prepare and fetches the media list again.
            System.Threading.Thread.Sleep(100);
            AppManager.instance.FireAppFocusChangeEvent(true);
            Play.Scene("10Prepare");
            Play.Opened();
            Assert.Equal(2, App.Requests("GET /api/v5/media").Length);
        }

        [Fact]
        public void D5_MediaScene_SceneVariablesLiveWithTheSceneAndItsEndCommandRuns()
        {
            App.Start();
            Play.Opened();
            // quizTries is a variable of scene 102. It is absent on 101, exists while 102 is open
            // and is removed once 102 ends.
            Assert.False(AppLogicCenter.IsKeyExist("quizTries"));
            App.Command("forward");
            Play.Opened("31VideoStereoScene");
            Assert.True(AppLogicCenter.IsKeyExist("quizTries"));
            // Without any input, 102 runs to its end and its end command ("back", per the log)
            // returns to 30VideoScene.
            Play.Opened("30VideoScene");
            Assert.True(App.Logged("OnSceneEnd() triggered. current scene id=102, cmd type=back"));
            Assert.False(AppLogicCenter.IsKeyExist("quizTries"));
        }

        [Fact]
        public void D6_VideoScene_LinkStartTimeSeeksAndAnEndActionToItselfLoops()
        {
            App.Start(root =>
            {
                // The first hotspot of 101, the scene link, gets a start time of 1.2 seconds.
                // Scene 102's endAction names itself, so its video loops instead of leaving.
                App.SceneJson(root, 101)["hotspots"][0]["attributes"]["startTime"] = 1.2;
                App.SceneJson(root, 102)["meta"]["endAction"] = "102";
            });
            Play.Opened();
            Assert.Equal(App.Content("1_res4k_video_mono.mp4"), Video.url);
            App.Click("mediaLink");
            Play.Opened("31VideoStereoScene");
            // The lower bound of 1.1 leaves room below the requested 1.2 for where the player
            // actually lands after seeking.
            Assert.True(Video.time >= 1.1, "started at " + Video.time);
            Assert.True(Video.isLooping && Video.isPlaying);
            // Three seconds later the looping scene must still be active.
            EngineLoop.RunSeconds(3f);
            Assert.Equal("31VideoStereoScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void D6_VideoScene_UnplayableFileIsReportedWithThePlayersMessage()
        {
            // The copied sample video is overwritten with text, so the VideoPlayer cannot open it.
            App.Start(folder: f => File.WriteAllText(Path.Combine(f, "media", "video_mono.mp4"), "not a video"));
            Play.Opened();
            // Waits for the device report with error code 522. The trailing space in the match
            // keeps a longer code such as 5220 from counting.
            Play.Until(() => App.Requests("POST /api/device/report").Any(r => r.Contains("errorCode=522 ")));
            string report = App.Requests("POST /api/device/report").First(r => r.Contains("errorCode=522 "));
            Assert.Contains("userMsg=This video cannot be played.", report);
            Assert.Contains("error=VideoPlayer cannot play url", report);
            Play.Until(() => App.Shown("This video cannot be played."));
        }

        [Theory]
        [InlineData("360", "20ImageScene", true)]
        [InlineData("3DTB", "21ImageStereoScene", true)]
        [InlineData("3DTB", "21ImageStereoScene", false)]
        public void D7_ImageScene_MonoAndStereoImagesShowTheTexture(string vrType, string scene, bool stereoSetter)
        {
            App.Start(root =>
            {
                // startScene 103 opens the image scene first. The vrType of media 3 decides
                // between the mono scene and the stereo scene.
                root["settings"]["startScene"] = 103;
                App.MediaJson(root, 3)["vrType"] = vrType;
            });
            Play.Scene(scene);
            if (!stereoSetter)
            {
                // For the third case the stereo scene's stereoMatSetter is cleared before the
                // scene opens, to check the image still reaches the mesh without it.
                UnityEngine.Object.FindObjectOfType<Image3DSceneScript>().Set("stereoMatSetter", null);
            }
            Play.Opened(scene);
            // Waits until the media mesh shows something other than the fallback texture, then
            // checks the sample image's width of 64.
            Play.Until(() => MediaTexture != null && MediaTexture.name != "DefaultBackground");
            Assert.Equal(64, MediaTexture.width);
            Assert.DoesNotContain(Play.logs, l => l.Contains("SceneErrorReceived") || l.StartsWith("Exception"));
        }

        [Theory]
        [InlineData(false, "reason=DataLoader_Texture")]
        [InlineData(true, "reason=image size too big")]
        public void D7_ImageScene_UndecodableOrTooBigImageShowsTheDefaultBackground(bool tooBig, string reason)
        {
            // Opens image scene 103 with its image file replaced by either text (which cannot be
            // decoded) or a valid PNG too wide for the device.
            App.Start(root => root["settings"]["startScene"] = 103, folder: f =>
            {
                string image = Path.Combine(f, "media", "image_360.jpg");
                if (!tooBig)
                {
                    File.WriteAllText(image, "not an image");
                    return;
                }
                // A grey PNG one pixel high, wider than the device's texture limit (stb_image skips the CRCs).
                MemoryStream png = new MemoryStream();
                // The eight-byte PNG signature, followed by chunks written through Chunk.
                png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
                // Writes one chunk: a big-endian length of the body, the four-letter type, the
                // body, and four zero bytes in the checksum slot.
                void Chunk(string type, byte[] body)
                {
                    byte[] length = new byte[4];
                    System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, body.Length);
                    png.Write(length);
                    png.Write(System.Text.Encoding.ASCII.GetBytes(type));
                    png.Write(body);
                    png.Write(new byte[4]);
                }
                // IHDR body of 13 bytes: width one past the texture limit, height 1 and bit depth
                // 8. The remaining zero bytes select colour type 0, no interlace. For example, a
                // limit of 8192 gives a width of 8193.
                byte[] header = new byte[13];
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, SystemInfo.maxTextureSize + 1);
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), 1);
                header[8] = 8;
                Chunk("IHDR", header);
                MemoryStream pixels = new MemoryStream();
                // leaveOpen true keeps pixels usable after the zlib stream is disposed. Disposing
                // flushes the compressed data, so ToArray runs only after the using block.
                using (System.IO.Compression.ZLibStream zlib = new System.IO.Compression.ZLibStream(pixels, System.IO.Compression.CompressionLevel.Fastest, true))
                {
                    // One scanline holds a filter byte plus one byte per pixel: width + 1, which
                    // is maxTextureSize + 2.
                    zlib.Write(new byte[SystemInfo.maxTextureSize + 2]);
                }
                Chunk("IDAT", pixels.ToArray());
                Chunk("IEND", new byte[0]);
                File.WriteAllBytes(image, png.ToArray());
            });
            // In both cases the scene still opens with the fallback texture and sends a report
            // with code 510, whose reason tells the two failures apart.
            Play.Opened("20ImageScene");
            Assert.Equal("DefaultBackground", MediaTexture.name);
            Play.Until(() => App.Requests("POST /api/device/report").Any(r => r.Contains("errorCode=510 ")));
            string report = App.Requests("POST /api/device/report").First(r => r.Contains("errorCode=510 "));
            Assert.Contains("userMsg=This image cannot be shown.", report);
            Assert.Contains(reason, report);
        }

        [Fact]
        public void D8_UnityNativeScene_BundleObjectPlacedFromCustomData()
        {
            App.Start(root =>
            {
                // Adds bundle media 8 of 20 bytes. Scene 104 is a copy of 103 that shows media 8,
                // has no hotspots, and names the object Cube and its position "1,2,3" in its meta.
                App.AddMedia(root, 8, "application/bundle", "scene.bundle", 20);
                JObject s104 = (JObject)App.SceneJson(root, 103).DeepClone();
                s104["sceneId"] = 104;
                s104["contentMedia"] = 8;
                s104["hotspots"] = new JArray();
                s104["meta"] = new JObject { ["endAction"] = "0", ["MainObjName"] = "Cube", ["InstantiatePosition"] = "1,2,3" };
                ((JArray)root["scenes"]).Add(s104);
                // The control at index 2 of scene 101 is retargeted to 104, and the forward
                // command below then opens the native scene.
                App.SceneJson(root, 101)["controls"][2]["attr"]["targetMediaId"] = 104;
            }, folder: f => File.WriteAllText(Path.Combine(f, "media", "scene.bundle"), "{\"assets\":[\"Cube\"]}"));
            Play.Opened();
            App.Command("forward");
            Play.Opened("40UnityNativeScene");
            Assert.Equal(new Vector3(1f, 2f, 3f), App.Find("Cube").transform.position);
            // Leaving and reopening the native scene must load the bundle object again.
            Key(KeyCode.Escape);
            Play.Opened("30VideoScene");
            App.Command("forward");
            Play.Opened("40UnityNativeScene");
            Assert.NotNull(App.Find("Cube"));
        }

        [Theory]
        [InlineData("360", "MediaSphere", "viewAngle=(360.00, 180.00)")]
        [InlineData("180", "MediaSphere", "viewAngle=(180.00, 180.00)")]
        [InlineData("CUBE32", "MediaCube", "viewAngle=(0.00, 0.00)")]
        public void D9_MediaMesh_ViewTypeChoosesTheMeshAndItsSpan(string vrType, string mesh, string span)
        {
            // The vrType of media 1 selects the mesh. The logged span is 360 by 180 or 180 by 180
            // for spheres and 0 by 0 for the cube, with the sample texture of 64 by 32.
            App.Start(root => App.MediaJson(root, 1)["vrType"] = vrType);
            Play.Opened();
            Assert.NotNull(App.Find(mesh));
            Play.Until(() => App.Logged("SetMediaMeshParameter(): textureSize=(64.00, 32.00) " + span));
        }

        [Fact]
        public void D10_SceneFade_OpenShowsTheMediaAndCloseFadesToBlack()
        {
            App.Start();
            Play.Opened();
            // The open is finished once the SceneOpenCloseAnim light reaches intensity 1. At that
            // point the blocker must be transparent and the issue canvas fully visible.
            Play.Until(() => App.Find("SceneOpenCloseAnim").GetComponent<Light>().intensity >= 1f);
            MeshRenderer blocker = UnityEngine.Object.FindObjectOfType<MediaMeshController>().GetMediaBlockerRenderer();
            Assert.Equal(0f, blocker.material.color.a);
            Assert.Equal(1f, App.Find("IssueCanvas").GetComponent<CanvasGroup>().alpha);

            App.Command("forward");
            // Tracks the highest blocker alpha seen during the close. The null check covers the
            // blocker being destroyed with the old scene; a maximum of 1 means the close reached
            // full black.
            float darkest = 0f;
            Play.Until(() =>
            {
                if (blocker != null)
                {
                    darkest = Math.Max(darkest, blocker.material.color.a);
                }
                return SceneManager.GetActiveScene().name == "31VideoStereoScene";
            });
            Assert.Equal(1f, darkest);
        }

        [Fact]
        public void D11_Playback_VolumeFromTheSceneHudPlayPauseAndFocusPause()
        {
            App.Start();
            Play.Opened();
            App.Command("forward");
            Play.Opened("31VideoStereoScene");
            // Scene 102 sets the volume to 0.8 on both the player's direct audio track and its
            // AudioSource.
            Assert.Equal(0.8f, Video.GetDirectAudioVolume(0), 3);
            Assert.Equal(0.8f, Video.GetComponent<AudioSource>().volume, 3);
            Play.Until(() => Video.isPlaying);
            // BottomTrigger reveals the HUD so the play/pause button can take a confirm.
            App.Click("BottomTrigger");
            App.Click("Command_PlayPause:playPause");
            Play.Until(() => !Video.isPlaying);
            App.Click("Command_PlayPause:playPause");
            Play.Until(() => Video.isPlaying);
            // Losing app focus pauses the video, and regaining focus resumes it.
            AppManager.instance.FireAppFocusChangeEvent(false);
            Play.Until(() => !Video.isPlaying);
            AppManager.instance.FireAppFocusChangeEvent(true);
            Play.Until(() => Video.isPlaying);
        }

        [Fact]
        public void D12_SpatialAudio_DecoderFollowsTheVideoAndThePlayersTrackIsMuted()
        {
            App.Start(root =>
            {
                // Adds spatial audio media 9 and attaches it to scene 101; its file holds text
                // only.
                App.AddMedia(root, 9, "audio/tbe", "spatial.tbe", 8);
                App.SceneJson(root, 101)["spatialAudioMedia"] = 9;
            }, folder: f => File.WriteAllText(Path.Combine(f, "media", "spatial.tbe"), "TBE-DATA"));
            Play.Opened();
            SpatDecoderFile decoder = App.Find("FBSpatialAudioGroup").GetComponent<SpatDecoderFile>();
            Assert.True(App.Logged("open file status=True"));
            // While the spatial decoder plays the sound, the video's own track is muted. The
            // decoder must reach PLAY and then STOP while 101 stays open.
            Assert.True(Video.GetDirectAudioMute(0));
            Play.Until(() => decoder.getPlayState() == PlayState.PLAY);
            Play.Until(() => decoder.getPlayState() == PlayState.STOP);
            Assert.Equal("30VideoScene", SceneManager.GetActiveScene().name);
            Assert.DoesNotContain(Play.logs, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void D13_TestHarness_ApiCheckSimulatedDownloadAndSceneWithoutAppManager()
        {
            App.Start();
            // Resets the engine after the start so the harness scene below runs without the
            // program's AppManager. The content server from App.Start keeps serving at App.server.
            EngineLoop.Reset();
            SceneManager.RegisterScene("ApiV5Test", () =>
            {
                GameObject go = new GameObject("ApiV5Test");
                go.AddComponent<ApiV5TestScript>()
                    .Set("apiInput", new GameObject("ApiInput").AddComponent<InputField>())
                    .Set("startButton", new GameObject("StartButton").AddComponent<Button>())
                    .Set("apiResponseOutput", new GameObject("Response").AddComponent<Text>())
                    .Set("apiDeserializeOutput", new GameObject("Result").AddComponent<Text>());
            });
            SceneManager.LoadScene("ApiV5Test");
            EngineLoop.Step();
            // Points the API test at the content server's media endpoint.
            App.Find("ApiInput").GetComponent<InputField>().text = App.server.BaseUrl + "/api/v5/media";
            App.Click("StartButton");
            Play.Until(() => App.Text("Result") != null && App.Text("Result").Length > 0);
            // The sample content's media 1 fails the transcoding check, so the result lists it and
            // marks scene 101 invalid, and "looks good" must not appear.
            Assert.Contains("media source video transcoding not work!!!, media source id=1\r\nmedia source showed above is not valid, scene id=101", App.Text("Result"));
            Assert.DoesNotContain("looks good", App.Text("Result"));
            Assert.True(AppManager.IsSceneTestMode());

            // Reads the API test script's convertedRootModel field to feed a test scene data
            // manager with the parsed scenes, start scene and media sources.
            ConvertedRootDataModel root = (ConvertedRootDataModel)Player.Build.Get(App.Find("ApiV5Test").GetComponent<ApiV5TestScript>(), "convertedRootModel");
            SceneDataManagerTest manager = SceneDataManagerTest.CreateInstance("test");
            DataContainer.instance.InitSceneDataManager(manager);
            manager.SetNewSceneCollectionData(root.sceneDataList, root.startSceneId, root.mediaSourceDict);
            // Scene 101 is not playable before DownloadScene and is playable right after the call
            // returns.
            Assert.False(manager.IsScenePlayable(manager.GetSceneData(101)));
            manager.DownloadScene(101, null);
            Assert.True(manager.IsScenePlayable(manager.GetSceneData(101)));

            string dir = Path.Combine(Path.GetTempPath(), "tests_app", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A minimal scene file: audioVolume 50 is expected back below as a player volume of
            // 0.5.
            File.WriteAllText(Path.Combine(dir, "scene.json"), "{\"id\":1,\"name\":\"Harness\",\"mediaSourceId\":1,\"audioVolume\":50,\"commandWithUI\":[]}");
            TestSceneDataAsset data = ScriptableObject.CreateInstance<TestSceneDataAsset>();
            data.sceneDataPath = Path.Combine(dir, "scene.json");
            // The main source is the shipped mono sample video shown on a sphere, with empty
            // custom data.
            data.mainSourceData = new TestSceneDataAsset.SourceData
            {
                id = 1, sourceType = MediaSourceType.video, viewType = MediaViewType.sphere,
                uri = Path.Combine(AppContext.BaseDirectory, "Content", "media", "video_mono.mp4"), customDataKey = new string[0], customDataValue = new string[0],
            };
            data.sourceDataCollection = new TestSceneDataAsset.SourceData[0];
            data.autoPlay = true;
            Player.Prefabs.BuildAll(App.server.BaseUrl);
            SceneManager.RegisterScene("VideoTest", () =>
            {
                // Builds a bare video scene from the prefabs: a user rig with its camera
                // definition, the user HUD and the video scene.
                Player.Build.Set(Player.Build.Go("UserRig", null, typeof(UserRigManager)).GetComponent<UserRigManager>(), "cameraDefineAsset", Player.Prefabs.cameraDefine);
                Player.Scenes.UserHUD();
                Player.Scenes.VideoScene(false);
            });
            SceneManager.LoadScene("VideoTest");
            EngineLoop.Step();
            // The test data is set after one frame of the loaded scene, and the wait then needs
            // the scene opened with the video playing.
            UnityEngine.Object.FindObjectOfType<MediaSceneScriptBase>().Set("sceneTestData", data);
            Play.Until(() => MediaSceneScriptBase.currentScene.isOpened && Video.isPlaying);
            Assert.True(AppManager.IsSceneTestMode());
            Assert.EndsWith("video_mono.mp4", Video.url);
            Assert.Equal(0.5f, Video.GetDirectAudioVolume(0), 3);

            // Run alone, with no app setting loaded, an unplayable video is still reported and told to the user.
            bool told = false;
            DataContainer.instance.appToUserMessageChangedEvent += () => told = true;
            DataContainer.instance.SetAppSetting(null);
            // The uri now names the JSON file, which cannot be played, and no app setting is
            // loaded; the user message event firing ends the wait.
            data.mainSourceData.uri = Path.Combine(dir, "scene.json");
            SceneManager.LoadScene("VideoTest");
            EngineLoop.Step();
            UnityEngine.Object.FindObjectOfType<MediaSceneScriptBase>().Set("sceneTestData", data);
            Play.Until(() => told);
        }
    }

    internal static class Fields
    {
        /// <summary>
        /// Sets the named field through Player.Build.Set and returns the target, so several fields
        /// can be set in one chain, as in the ApiV5Test scene.
        /// </summary>
        public static T Set<T>(this T target, string field, object value)
        {
            Player.Build.Set(target, field, value);
            return target;
        }
    }
}
