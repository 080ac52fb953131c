// Jobs C1-C18 (C16: tests/Hud/PrepareTests.cs): start, settings, server data, download and the loading screen, each from the program's start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Each test boots the program with App.Start, sometimes editing the server's root JSON, the
    /// device settings, the server folder or the data path first. It then runs the engine through
    /// Play and EngineLoop and checks scenes, saved files, logs and the requests that App.Requests
    /// has recorded.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Checks four things from one start: AppManager outlives scene loads, a quality level is
        /// logged, the appDevVersion setting reaches the device info, and a pause reaches
        /// onAppPauseEvent. A logged exception must then be posted as a device report.
        /// </summary>
        [Fact]
        public void C1_Bootstrap_SettingsQualityAndEventsFromAppManager()
        {
            // A distinct version string is set so the appVersion assertion below can only pass if
            // the value was copied from this setting.
            App.Start(setting: s => s["appDevVersion"] = "1.7.1");
            Play.Opened();
            // Unity reports DontDestroyOnLoad as the scene name of objects kept across scene
            // loads, so AppManager survives the splash and Prepare scene changes.
            Assert.Equal("DontDestroyOnLoad", AppManager.instance.gameObject.scene.name);
            Assert.True(App.Logged("AppManager.SetQuality(): quality set to"));
            Assert.Equal("1.7.1", DataContainer.instance.appDeviceInfo.appVersion);
            // Nullable so an event that never fired stays null, which Assert.True rejects, while a
            // fired event carries the pause flag.
            bool? paused = null;
            AppManager.onAppPauseEvent += p => paused = p;
            // The pause is sent after the handler is attached; the handler must receive true.
            EngineLoop.SendApplicationPause(true);
            Assert.True(paused);
            // The exception only goes through Unity's log; the wait below passes once a device
            // report whose body holds this message has been posted.
            Debug.LogException(new InvalidOperationException("C1 test exception"));
            Play.Until(() => App.Requests("POST /api/device/report").Any(r => r.Contains("C1 test exception")));
        }

        /// <summary>
        /// Records every active-scene change from the start, so the full order splash, Prepare and
        /// start scene can be compared as one sequence.
        /// </summary>
        [Fact]
        public void C2_FirstScene_SplashOpensPrepareThenTheStartScene()
        {
            App.Start();
            List<string> scenes = new List<string>();
            // Attached before Play.Opened runs the engine, so the first change, into
            // 03SplashSphere, is caught as well.
            SceneManager.activeSceneChanged += (from, to) => scenes.Add(to.name);
            Play.Opened();
            Assert.Equal(new[] { "03SplashSphere", "10Prepare", "30VideoScene" }, scenes);
            // Single also asserts that exactly one VideoPlayer is active.
            UnityEngine.Video.VideoPlayer video = Player.Program.Active<UnityEngine.Video.VideoPlayer>().Single();
            // The cached name joins media id, quality and media name: media 1 at res4k becomes
            // 1_res4k_video_mono.mp4, just as C10's media 7 named video_new becomes
            // 7_res4k_video_new.mp4.
            Assert.Equal(App.Content("1_res4k_video_mono.mp4"), video.url);
            // The url is a local file path, so the start video plays from the download, not from
            // the server.
            Assert.True(File.Exists(video.url));
            // Half a second of engine time must move the playback position past the time read
            // here.
            double time = video.time;
            EngineLoop.RunSeconds(0.5f);
            Assert.True(video.time > time, "the start video plays");
        }

        /// <summary>
        /// With several hubs enabled, the project library must list the demo hub, hold a saved DEV-
        /// registration code and accept or refuse serial keys. The chosen hub must then open with
        /// the debug media route.
        /// </summary>
        [Fact]
        public void C3_ProjectLibrary_RegistersListsHubsTakesSerialAndOpensTheHub()
        {
            // enableMultiHub is set before the start; the test then waits for 05ProjectLibrary and
            // its first HubItem.
            App.Start(setting: s => s["enableMultiHub"] = true);
            Play.Scene("05ProjectLibrary");
            Play.Until(() => App.Find("HubItem") != null);
            Assert.Equal("Demo tour", App.Text("HubItem"));
            Assert.Equal("Choose a project", App.Text("Description1"));
            // The registration code must already be written to Registry.json when the list shows.
            string code = DataContainer.instance.registryData.registrationCode;
            Assert.StartsWith("DEV-", code);
            Assert.Contains(code, File.ReadAllText(App.DataFile("Registry.json")));

            // The user types a key into the focused field: a known one clears it and reloads the list, an unknown one is refused.
            void Submit(string key)
            {
                // The field is clicked first so the typed string lands in it; one engine step lets
                // the field take the characters before submit is pressed.
                App.Click("SerialInput");
                Input.SimulateString(key);
                EngineLoop.Step();
                App.Click("SerialSubmit");
            }
            // A known key: the device registers again, which shows as a second device request.
            Submit("DEMO-KEY-0001");
            // The trailing space keeps /api/device/report and /api/devices out of the count; 2
            // means the first registration plus the one after the key.
            Play.Until(() => App.Requests("POST /api/device ").Length == 2);
            // The devices request carries the registration code and the key in one body.
            Assert.Contains("devices=" + code + " selfServiceKey=DEMO-KEY-0001", App.Requests("POST /api/devices").Single());
            // An unknown key leads to the general error message in the log instead of a reload.
            Submit("NO-KEY");
            Play.Until(() => Play.logs.Any(l => l.Contains("msg=Something went wrong.")));

            // Opening the hub fetches media once through the debug route and never through the
            // plain v5 route.
            App.Click("HubItem");
            Play.Opened();
            Assert.Single(App.Requests("GET /api/v5/debug/media"));
            Assert.Empty(App.Requests("GET /api/v5/media"));

            // A registration reply without settings still lists the hubs.
            App.Start(setting: s => s["enableMultiHub"] = true, folder: f => Play.Edit(Path.Combine(f, "Device.json"), d => d.Remove("settings")));
            Play.Scene("05ProjectLibrary");
            Play.Until(() => App.Find("HubItem") != null);
        }

        /// <summary>
        /// The first start writes the settings and list files; a second start on the same folder
        /// must read them back and not download media again.
        /// </summary>
        [Fact]
        public void C4_SettingsStore_SavedFilesAreReadBackByTheNextStart()
        {
            App.Start();
            Play.Opened();
            // The data path of the first start is kept so the second start can reuse it.
            string data = App.data;
            // Global files are checked together with the per-project scene and media lists under
            // Projects/127.
            foreach (string file in new[] { "UserSetting.json", "HubSetting.json", "Registry.json", "HubList.json", "Projects/127/SceneList.json", "Projects/127/MediaSourceList.json" })
            {
                // The file name is passed as the failure message so a missing file is named.
                Assert.True(File.Exists(App.DataFile(file)), file);
            }

            App.Start(dataPath: data);
            // The check stops at 10Prepare so the read-back values are seen before the start scene
            // opens.
            Play.Scene("10Prepare");
            Assert.Equal("Demo data policy: nothing is collected.", DataContainer.instance.hubSetting.dataPolicy);
            Assert.Equal(MediaQualityType.res4k, DataContainer.instance.userSettingData.maxVideoType);
            // Scene 101 counts as playable from the files cached by the first start alone.
            Assert.True(App.Scenes.IsScenePlayable(App.Scenes.GetSceneData(101)));
            Play.Opened();
            // A missing LogicSaveData is tolerated; any other missing saved data fails the check.
            Assert.DoesNotContain(Play.logs, l => l.Contains("data does not exist") && !l.Contains("LogicSaveData"));
            // The prefix GET /media/ matches every media file, so none is downloaded again.
            Assert.Empty(App.Requests("GET /media/"));
        }

        /// <summary>
        /// Three broken root replies, a refusal with code 911, a refusal with code 500 and an empty
        /// object, each paired with the errorCode that the device report must carry.
        /// </summary>
        [Theory]
        [InlineData("{\"success\":false,\"code\":911,\"reason\":\"licence expired\"}", 120)]
        [InlineData("{\"success\":false,\"code\":500}", 100)]
        [InlineData("{}", 102)]
        public void C5_ApiClient_EnvelopeErrorsGiveTheRetryDialog(string answer, int error)
        {
            // The server's Root.json is overwritten before the start, so the first root fetch gets
            // the broken reply.
            App.Start(folder: f => File.WriteAllText(Path.Combine(f, "Root.json"), answer));
            Play.Until(() => App.Text("Question") != null);
            // With nothing downloaded yet, the retry dialog explains that the content is missing
            // offline.
            Assert.Equal("No internet connection, and the content is not downloaded yet.", App.Text("Question"));
            // The OK button's Text child is relabelled Try again.
            Assert.Equal("Try again", App.Text(App.Find("OK").transform.Find("Text").gameObject));
            // The failed fetch switches the program to offline mode.
            Assert.True(DataContainer.instance.offlineMode);
            // The space after the number keeps an expected 100 from matching a report with
            // errorCode=1002, for instance.
            Play.Until(() => App.Requests("POST /api/device/report").Any(r => r.Contains("errorCode=" + error + " ")));
            // The failure holds the program on the loading scene.
            Assert.Equal("10Prepare", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// A Player360ImportData folder in the working directory acts as a local proxy.
        /// LocalProxyDict.json maps server URLs to files in that folder, and the start must use
        /// those files, send no request for them and empty the folder afterwards.
        /// </summary>
        [Fact]
        public void C6_RootFetch_ImportedRootAndMediaAreUsedAndTheirFilesDeleted()
        {
            App.Start();
            string url = App.server.BaseUrl;
            string import = Path.Combine(Environment.CurrentDirectory, "Player360ImportData");
            Directory.CreateDirectory(import);
            try
            {
                // The import root is built from the shipped Root.json with {base} replaced by the
                // server's URL, so the mapped keys equal the URLs the program asks for.
                JObject root = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "Root.json")).Replace("{base}", url));
                // success is forced to true; C5 shows that a reply without it fails the envelope
                // check.
                root["success"] = true;
                // This imprint exists only in the imported root, so seeing it proves the import
                // was used.
                root["settings"]["imprintString"] = "Imported imprint.";
                File.WriteAllText(Path.Combine(import, "root.json"), root.ToString());
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Content", "media", "video_mono.mp4"), Path.Combine(import, "mono.mp4"));
                // Keys are full URLs, the media list route and the mono video; values are file
                // names inside the import folder.
                File.WriteAllText(Path.Combine(import, "LocalProxyDict.json"),
                    new JObject { [url + "/api/v5/media"] = "root.json", [url + "/media/video_mono.mp4"] = "mono.mp4" }.ToString());

                Play.Opened();
                Assert.Equal("Imported imprint.", DataContainer.instance.hubSetting.imprint);
                // Neither mapped URL reached the server.
                Assert.Empty(App.Requests("GET /api/v5/media"));
                Assert.Empty(App.Requests("GET /media/video_mono.mp4"));
                // The imported mono.mp4 is cached under the usual 1_res4k name.
                Assert.True(File.Exists(App.Content("1_res4k_video_mono.mp4")));
                // Every import file is deleted after use.
                Assert.Empty(Directory.GetFiles(import));
            }
            finally
            {
                // The folder sits in the shared working directory, so it is removed even when an
                // assertion fails.
                Directory.Delete(import, true);
            }
        }

        /// <summary>
        /// Adds to scene 101 an imageBox whose image is media 99, which the media list lacks, then
        /// checks how scenes, media, commands, variables and texts were converted.
        /// </summary>
        [Fact]
        public void C7_ServerJson_ScenesMediaCommandsVariablesAndTextsConverted()
        {
            // The added hotspot reuses hotspot 3's marker and sets imgUrl to 99 with size 20.
            App.Start(root => ((JArray)App.SceneJson(root, 101)["hotspots"]).Add(new JObject
            {
                ["type"] = "imageBox",
                ["marker"] = App.SceneJson(root, 101)["hotspots"][3]["marker"],
                ["attributes"] = new JObject { ["imgUrl"] = 99, ["sizeValue"] = 20 },
            }));
            Play.Opened();
            SceneDataModel s101 = App.Scenes.GetSceneData(101), s102 = App.Scenes.GetSceneData(102);
            Assert.Equal(101, App.Scenes.GetStartSceneData().id);
            // Seven interactions are scene 101's six hotspots plus the added one, which is kept
            // even though its image is unknown.
            Assert.Equal(7, s101.mediaInteractions.Length);
            // The unknown id 99 adds no required resource, and looking it up returns null.
            Assert.DoesNotContain(99, s101.requiredResourcesDict.Keys);
            Assert.Null(App.Scenes.GetMediaSource(99));
            // Media 2 is converted as top-bottom stereo.
            Assert.Equal(MediaStereoType.topBottom, App.Scenes.GetMediaSource(2).stereoType);
            // commandWithUI comes out sorted by command type: the list equals its own ordered
            // copy.
            Assert.Equal(s101.commandWithUI.Select(c => (int)c.type).OrderBy(t => t), s101.commandWithUI.Select(c => (int)c.type));
            // The forward command points at scene 102, which also appears among the linked scenes.
            Assert.Equal(102, s101.commandWithUI.Single(c => c.type == CommandType.forward).parameters.targetSceneEntry.targetSceneId);
            Assert.Contains(102, s101.linkedScenes);
            // Scene 102's meta values: orientation -90, volume 80, end command back, and the logic
            // variable quizTries starting as the string 0.
            Assert.Equal(-90, s102.defaultOrientation);
            Assert.Equal(80, s102.audioVolume);
            Assert.Equal(CommandType.back, s102.endSceneCommand.type);
            Assert.Equal("0", s102.sceneLogicVariable["quizTries"]);
            // The rolling loading texts keep the server's order.
            Assert.Equal(new[] { "Loading the demo tour...", "Look around: hotspots wait in every scene." }, DataContainer.instance.loadingRollingText.Select(t => t.textContent));
        }

        /// <summary>
        /// A local LogicSaveData.json with visitedImage=1 is dated either before or after the
        /// server's values, and the newer side's value wins. The server's new persistent variable
        /// score must also be available, saved and sent.
        /// </summary>
        [Theory]
        [InlineData("2020-01-01T00:00:00+00:00", false)]
        [InlineData("2030-01-01T00:00:00+00:00", true)]
        public void C8_LogicValues_NewerOfServerAndLocalWinsAndNewKeysAreSavedAndSent(string localTime, bool localWins)
        {
            // A fresh data folder for each run makes the planted save the only earlier state.
            string data = Path.Combine(Path.GetTempPath(), "tests_app", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Projects", "127"));
            File.WriteAllText(Path.Combine(data, "Projects", "127", "LogicSaveData.json"),
                "{\"updatedTime\":\"" + localTime + "\",\"permanentVariableDict\":{\"visitedImage\":\"1\"}}");
            // score is persistent and comes only from the server list, so no local file holds it
            // yet.
            App.Start(root => ((JArray)root["variables"]).Add(new JObject { ["var"] = "score", ["value"] = "7", ["scope"] = "persistent", ["scopeObjectId"] = 0 }), data);
            Play.Opened();
            // visitedImage==1 holds only when the local save is newer; otherwise the server value
            // wins and is sent below as 0.
            Assert.Equal(localWins, AppLogicCenter.IsConditionTrue(new LogicConditionTokenModel { valName = "visitedImage", operString = "==", targetValue = "1" }));
            Assert.True(AppLogicCenter.IsConditionTrue(new LogicConditionTokenModel { valName = "score", operString = ">", targetValue = "6" }));
            // The merged variables are posted once; Single below fails on a second post.
            Play.Until(() => App.Requests("POST /api/device/variables").Any());
            string sent = App.Requests("POST /api/device/variables").Single();
            Assert.Contains("\"var\":\"score\",\"value\":\"7\"", sent);
            Assert.Contains("\"var\":\"visitedImage\",\"value\":\"" + (localWins ? "1" : "0") + "\"", sent);
            // The wait ends once the saved file also holds score.
            Play.Until(() => File.ReadAllText(App.DataFile("Projects", "127", "LogicSaveData.json")).Contains("score"));
            // After clearing, this load is given no server data and the latest possible time, and
            // score must still exist.
            AppLogicCenter.ClearAllValues();
            AppLogicCenter.LoadLogicExternData(null, DateTimeOffset.MaxValue);
            Assert.True(AppLogicCenter.IsKeyExist("score"));
        }

        /// <summary>
        /// Media 1 is offered as raw, fullHD and HD but not 4k. With res4k as the device maximum,
        /// the video must use fullHD, the next lower URL, and the audio must be stored as ogg.
        /// </summary>
        [Fact]
        public void C9_MediaQuality_VideoFallsBackToTheNextLowerUrlAndAudioToOgg()
        {
            App.Start(root => App.MediaJson(root, 1)["urls"] = new JObject
            {
                ["raw"] = "{base}/media/video_mono.mp4", ["fullHD"] = "{base}/media/video_mono.mp4", ["HD"] = "{base}/media/video_mono.mp4",
            });
            Play.Opened();
            // resFullHD in the cached name shows which URL was downloaded.
            Assert.Equal(App.Content("1_resFullHD_video_mono.mp4"), Player.Program.Active<UnityEngine.Video.VideoPlayer>().Single().url);
            Assert.True(File.Exists(App.Content("5_typeOgg_audio")));
        }

        /// <summary>
        /// A second start on the same data changes scene 102 to a new media 7 and drops scene 103.
        /// It must download the new video, delete files that only the old versions used, and delete
        /// scene 103's saved data.
        /// </summary>
        [Fact]
        public void C10_SceneCatalogue_ChangedSceneUpdatedRemovedSceneAndStaleFilesDeleted()
        {
            App.Start();
            Play.Opened();
            // The stereo video and model 6 are both cached after the first start.
            Assert.True(File.Exists(App.Content("2_res4k_video_stereo.mp4")) && File.Exists(App.Content("6_raw_model.fbx")));

            App.Start(root =>
            {
                JObject scene = App.SceneJson(root, 102);
                // A new lastUpdate marks scene 102 as changed.
                scene["lastUpdate"] = "2024-06-01 10:00:00";
                scene["contentMedia"] = 7;
                // Media 7 is a copy of media 2 with a new id and name, so its file is stored as
                // 7_res4k_video_new.mp4.
                JObject media = (JObject)App.MediaJson(root, 2).DeepClone();
                media["mediaId"] = 7;
                media["name"] = "video_new";
                ((JArray)root["media"]).Add(media);
                // Scene 103 is removed from the scene list.
                App.SceneJson(root, 103).Remove();
            }, App.data);
            // The replaced version's set of old files goes back to the pool once: no two requests share it.
            Play.Until(() => App.Logged("SaveDeleteResources() removeResourceUrls"));
            // Twenty sets are taken from the pool; had one set been returned twice, two of them
            // would be the same object and Distinct, which compares references, would count fewer
            // than twenty.
            HashSet<MediaSourceUrlStruct>[] sets = Enumerable.Range(0, 20).Select(i => MediaSourceUrlStruct.RequestHashSet()).ToArray();
            Assert.Equal(sets.Length, sets.Distinct().Count());
            Play.Opened();
            Assert.Equal(7, App.Scenes.GetSceneData(102).mediaSourceId);
            Assert.False(App.Scenes.SceneExist(103));
            Assert.True(File.Exists(App.Content("7_res4k_video_new.mp4")));
            // The old stereo file and model 6 were used only by the replaced and removed scenes,
            // so both are gone.
            Assert.False(File.Exists(App.Content("2_res4k_video_stereo.mp4")));
            Assert.False(File.Exists(App.Content("6_raw_model.fbx")));
            Assert.False(File.Exists(App.DataFile("Projects", "127", "SceneData", "Scene_103_True.json")));
            Assert.Single(App.Requests("GET /media/video_stereo.mp4"));
        }

        /// <summary>
        /// Unlink101 is applied to the root, so scene 102's video is not cached at the start. The
        /// test then downloads scene 102 by hand, deletes it and cancels a second download.
        /// </summary>
        [Fact]
        public void C11_SceneDownload_ProgressSuccessDeleteAndCancel()
        {
            App.Start(App.Unlink101);
            Play.Opened();
            Assert.False(File.Exists(App.Content("2_res4k_video_stereo.mp4")));
            SceneDataModel s102 = App.Scenes.GetSceneData(102);
            Assert.False(App.Scenes.IsScenePlayable(s102));

            bool done = false;
            List<int> progress = new List<int>();
            // The full file size is read before the download starts; progress is read below as a
            // percentage.
            App.Scenes.RetrieveFullFileSize(AppManager.instance, s102, null);
            // Any error callback fails the test with its technical message.
            App.Scenes.DownloadScene(102, () => done = true, (code, user, tech, stack) => Assert.Fail(tech));
            // Progress is sampled on every wait step until the done flag is set; the largest
            // sample must be 100.
            Play.Until(() => { progress.Add(App.Scenes.DownloadScene_GetProgress(102)); return done; });
            Assert.Equal(100, progress.Max());
            Assert.True(App.Scenes.IsScenePlayable(s102) && s102.userDownloaded);
            Assert.True(File.Exists(App.Content("2_res4k_video_stereo.mp4")));

            // Deleting scene 102 removes only its own video; scene 101's mono video stays.
            App.Scenes.DeleteScene(102);
            Assert.False(s102.userDownloaded);
            Assert.False(File.Exists(App.Content("2_res4k_video_stereo.mp4")));
            Assert.True(File.Exists(App.Content("1_res4k_video_mono.mp4")));

            bool finished = false;
            App.Scenes.DownloadScene(102, () => finished = true);
            // The download must be under way and get one engine step before it is cancelled.
            Play.Until(() => App.Scenes.IsSceneDownloading(102));
            EngineLoop.Step();
            App.Scenes.CancelDownloadScene(102);
            Assert.False(App.Scenes.IsSceneDownloading(102));
            // A second of engine time after the cancel must not invoke the finish callback.
            EngineLoop.RunSeconds(1f);
            Assert.False(finished);
        }

        /// <summary>
        /// Deleting the mono video from the server's media folder makes the start scene's download
        /// fail. The retry dialog shows on 10Prepare, the report carries code 203 and nothing is
        /// cached.
        /// </summary>
        [Fact]
        public void C11_SceneDownload_MissingMediaFileGivesTheRetryDialog()
        {
            App.Start(folder: f => File.Delete(Path.Combine(f, "media", "video_mono.mp4")));
            Play.Until(() => App.Text("Question") != null);
            Assert.Equal("10Prepare", SceneManager.GetActiveScene().name);
            Play.Until(() => App.Requests("POST /api/device/report").Any(r => r.Contains("errorCode=203 ")));
            Assert.False(File.Exists(App.Content("1_res4k_video_mono.mp4")));
        }

        /// <summary>
        /// CachedList.json in the project folder maps media id and quality to a cached path. A file
        /// that has gone missing must be downloaded again on the next start, and an empty list must
        /// not stop the start.
        /// </summary>
        [Fact]
        public void C12_CacheIndex_PerHubListPrunesMissingFiles()
        {
            App.Start();
            Play.Opened();
            JObject list = JObject.Parse(File.ReadAllText(App.DataFile("Projects", "127", "CachedList.json")));
            // Entry "1" then "res4k" is media 1 at 4k.
            Assert.Equal(App.Content("1_res4k_video_mono.mp4"), (string)list["1"]["res4k"]);
            // Mapped to file names so a failure lists any leftover .fishtemp files in Contents.
            Assert.Empty(Directory.GetFiles(App.DataFile("Projects", "127", "Contents"), "*.fishtemp").Select(Path.GetFileName));

            File.Delete(App.Content("1_res4k_video_mono.mp4"));
            App.Start(dataPath: App.data);
            Play.Opened();
            // Only the deleted mono video is fetched again; the stereo video, still on disk, is
            // not.
            Assert.Single(App.Requests("GET /media/video_mono.mp4"));
            Assert.Empty(App.Requests("GET /media/video_stereo.mp4"));

            // An empty list, as after an interrupted write, counts as no cache.
            File.WriteAllText(App.DataFile("Projects", "127", "CachedList.json"), "");
            // With the list emptied, the start must still reach the opened scene.
            App.Start(dataPath: App.data);
            Play.Opened();
        }

        /// <summary>
        /// Setting media 1's mime to model/fbx makes the start scene unplayable. The first device
        /// report must then carry the device fields, version 1.7.1, the API URL, code 411 and both
        /// messages.
        /// </summary>
        [Fact]
        public void C13_ErrorReport_AnUnplayableStartSceneIsReportedWithDeviceFields()
        {
            App.Start(root => App.MediaJson(root, 1)["mime"] = "model/fbx", setting: s => s["appDevVersion"] = "1.7.1");
            Play.Until(() => App.Text("Question") != null);
            Play.Until(() => App.Requests("POST /api/device/report").Any());
            string report = App.Requests("POST /api/device/report").First();
            // Each field is checked as a substring of the one report body.
            foreach (string field in new[] { "deviceName=", "deviceOS=", "appVersion=1.7.1", "apiUrl=" + App.server.BaseUrl, "errorCode=411", "userMsg=Something went wrong.", "techMsg=Start Scene can't be started" })
            {
                Assert.Contains(field, report);
            }
        }

        /// <summary>
        /// Starting from raw, the video check on 10Prepare lowers the maximum to res4k and writes
        /// it to UserSetting.json.
        /// </summary>
        [Fact]
        public void C14_VideoCheck_OpenVRDeviceGets4kSaved()
        {
            App.Start();
            Play.Scene("10Prepare");
            // The maximum starts as raw; the wait ends when the check changes it.
            Play.Until(() => DataContainer.instance.userSettingData.maxVideoType != MediaQualityType.raw);
            Assert.Equal(MediaQualityType.res4k, DataContainer.instance.userSettingData.maxVideoType);
            Play.Until(() => File.ReadAllText(App.DataFile("UserSetting.json")).Contains("res4k"));
        }

        /// <summary>
        /// Play.Scene stops at 10Prepare, so the time until the scene opens measures the loading
        /// screen, which must last at least three seconds.
        /// </summary>
        [Fact]
        public void C15_LoadingFlow_DownloadsWaitsThreeSecondsThenOpens()
        {
            App.Start();
            Play.Scene("10Prepare");
            float start = Time.time;
            Play.Opened();
            Assert.True(Time.time - start >= 3f, "loading screen shown " + (Time.time - start) + " s");
            // A normal load stays online.
            Assert.False(DataContainer.instance.offlineMode);
        }

        /// <summary>
        /// Both modes must fetch every scene while loading, without a download dialog. The false
        /// case turns on optionAutoDownload, and the true case turns on streaming plus the device's
        /// exhibitionMode. The 60 MB start scene is the size that C17 shows in its dialog.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void C15_LoadingFlow_DownloadAllAndExhibitionModesFetchEveryScene(bool exhibition)
        {
            App.Start(root =>
            {
                App.Unlink101(root);
                root["settings"]["optionAutoDownload"] = !exhibition;
                root["settings"]["enableStreaming"] = exhibition;
                // 62914560 bytes is 60 × 1024 × 1024, that is 60 MB.
                App.MediaJson(root, 1)["filesizes"] = new JObject { ["raw"] = 62914560, ["4k"] = 62914560 };
            }, setting: exhibition ? s => s["exhibitionMode"] = true : null);
            Play.Opened();
            Assert.Null(App.Find("DownloadDialog"));
            Assert.True(App.Scenes.AreAllScenesPlayable());
            Assert.True(File.Exists(App.Content("2_res4k_video_stereo.mp4")));
            // In exhibition mode the user setting keeps streaming on while the container's
            // enableStreaming is off; in auto-download mode this expression must be false.
            Assert.Equal(exhibition, DataContainer.instance.userSettingData.enableStreaming && !DataContainer.instance.enableStreaming);
        }

        /// <summary>
        /// With streaming on and a 60 MB start scene, the download dialog appears. Choosing
        /// Download fetches the scene and plays it from the file instead of streaming it.
        /// </summary>
        [Fact]
        public void C17_DownloadDialog_OverTheSizeLimitAsksAndDownloadDownloadsTheStartScene()
        {
            App.Start(root =>
            {
                root["settings"]["enableStreaming"] = true;
                App.MediaJson(root, 1)["filesizes"] = new JObject { ["raw"] = 62914560, ["4k"] = 62914560 };
            });
            Play.Until(() => App.Find("DownloadDialog") != null);
            // 62914560 divided by 1024 twice is 60, shown as 60 MB.
            Assert.Equal("Download size: 60 MB", App.Text("FileSize"));
            App.Click("Download");
            Play.Opened();
            // Downloading clears the streaming choice for the selected scene.
            Assert.False(DataContainer.instance.selectedSceneStreaming);
            Assert.Equal(App.Content("1_res4k_video_mono.mp4"), Player.Program.Active<UnityEngine.Video.VideoPlayer>().Single().url);
            Assert.True(File.Exists(App.Content("1_res4k_video_mono.mp4")));
        }

        /// <summary>
        /// Old-layout files and a Videos folder are planted in a fresh data folder; the start must
        /// remove them and keep the screen from sleeping.
        /// </summary>
        [Fact]
        public void C18_Housekeeping_LegacyFilesRemovedAndSleepHeld()
        {
            string data = Path.Combine(Path.GetTempPath(), "tests_app", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Videos"));
            string[] legacy = { "Setting.json", "CachedList.dat", "root.json", "SceneEntryStatus.json", "MenuDownloadStatus.json" };
            foreach (string file in legacy)
            {
                // The content {} is enough, since only the files' presence is checked.
                File.WriteAllText(Path.Combine(data, file), "{}");
            }
            App.Start(dataPath: data);
            Play.Opened();
            Assert.DoesNotContain(legacy, f => File.Exists(Path.Combine(data, f)));
            Assert.False(Directory.Exists(Path.Combine(data, "Videos")));
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        }
    }
}
