// Jobs C16-C17: the loading screen and the prepare scene's dialogs, run from the start.
using System.Linq;
using GalvaRio;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.SceneVideo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Keys = GalvaRio.LocalizeReader.LCKeys;

namespace Tests.Hud
{
    public class PrepareTests
    {
        /// <summary>Every media file counts 10 MB in the server's sizes: the start scene's files make 70 MB.</summary>
        private static void Sized(JObject root)
        {
            foreach (JProperty size in root["media"].SelectMany(m => ((JObject)m["filesizes"]).Properties()))
            {
                // 10485760 bytes is 10 × 1024 × 1024.
                size.Value = 10485760;
            }
        }

        private static string TextOf(string name) => Hud.Find(name)?.GetComponent<Text>().text;

        [Fact]
        public void C16_LoadingScreenRollsTheTipsWithTheirMacrosOverTheDownloadProgress()
        {
            Hud.Start(r =>
            {
                Sized(r);
                // The two tips point at each other through next and last 500 ms each. Known macros
                // are filled in, and the unknown [other] appears without its brackets.
                r["loadingStory"] = JArray.Parse("[{pos:0,text:'[percent]% of [targetmb] loaded',duration:500,next:1},{pos:1,text:'[mb] so far, [other] tag',duration:500,next:0}]");
            });
            Play.Scene("10Prepare");
            Play.Until(() => TextOf("RollingText") == "100% of 70 MB loaded");
            Assert.Equal("100%", TextOf("ProgressText"));
            // An anchorMax x of 1 is a full bar.
            Assert.Equal(new Vector2(1f, 1f), Hud.Find("ProgressBar").GetComponent<RectTransform>().anchorMax);
            Assert.NotNull(Hud.Find("LoadingAnim"));
            Assert.Null(Hud.Find("ErrorArea"));
            Play.Until(() => TextOf("RollingText") == "70 MB so far, other tag");
            int frames = 0;
            for (; TextOf("RollingText") != "100% of 70 MB loaded"; frames++)
            {
                EngineLoop.Step();
            }
            // 500 ms is 30 frames when each step advances about 1/60 s, with one frame either way
            // for where counting starts.
            Assert.InRange(frames, 29, 31);
            Play.Opened();
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void C17_BigStartSceneAsksDownloadOrStreamAndStreamingOpensItWithTheStallIndicator()
        {
            Hud.Start(r =>
            {
                Sized(r);
                // With streaming on, the dialog for a big start scene offers Stream beside
                // Download.
                r["settings"]["enableStreaming"] = true;
            });
            Play.Scene("10Prepare");
            Play.Until(() => Hud.Find("FileSize") != null);
            // The dialog's buttons get time to come up before the click.
            Hud.Run(0.5f);
            Assert.Equal(LocalizeReader.GetString(Keys.PrepareScene_DownloadFile_Notify_WithStreaming), Hud.Find("Question").GetComponent<TMPro.TextMeshPro>().text);
            Assert.Equal(LocalizeReader.GetString(Keys.PrepareScene_DownloadFile_Size, "70"), Hud.Find("FileSize").GetComponent<TMPro.TextMeshPro>().text);
            Assert.Equal(LocalizeReader.GetString(Keys.Menu_Streaming), Hud.Find("Stream").GetComponentInChildren<TMPro.TextMeshPro>().text);
            Assert.Equal(LocalizeReader.GetString(Keys.Menu_Download), Hud.Find("Download").GetComponentInChildren<TMPro.TextMeshPro>().text);
            Hud.Click("Stream");
            Play.Opened();
            // Streaming plays from a local http address.
            Assert.StartsWith("http://127.0.0.1:", VideoSceneScriptBase.GetCurrentPlayer().uri);
            Control_VideoStallLoading stall = Hud.Find("BottomArea").GetComponentInChildren<Control_VideoStallLoading>();
            // The stall indicator stays hidden while nothing stalls.
            Assert.False(stall.transform.GetChild(0).gameObject.activeSelf);
            Assert.Null(Hud.Find("DownloadDialog(Clone)"));
            Assert.Empty(Play.exceptions);
        }
    
        [Fact]
        public void C17_WithoutServerOrDownloadsTheErrorDialogRetriesOrClosesTheApp()
        {
            // No server answers at this address, and nothing has been downloaded yet.
            Hud.Start(api: "http://127.0.0.1:9");
            Play.Until(() => Hud.Find("Question") != null);
            Assert.Equal(LocalizeReader.GetString(Keys.Error_Internet_NotAvailable_MissingContent), Hud.Find("Question").GetComponent<TMPro.TextMeshPro>().text);
            Assert.Equal(LocalizeReader.GetString(Keys.Try_Again), Hud.Find("OK").GetComponentInChildren<TMPro.TextMeshPro>().text);
            Assert.Equal(LocalizeReader.GetString(Keys.Close_App), Hud.Find("Cancel").GetComponentInChildren<TMPro.TextMeshPro>().text);
            Assert.Null(Hud.Find("Progress"));
            Assert.Null(Hud.Find("RollingTextArea"));
            Assert.Null(Hud.Find("ErrorArea"));
            // Logs may be added from other threads, so the list is read under its lock.
            lock (Play.logs) Assert.Contains(Play.logs, l => l.Contains("errorId=103"));
            Hud.Run(0.5f);
            Hud.Click("OK");
            // Try again closes the dialog. The server is still missing, so the dialog shows again
            // without leaving 10Prepare.
            Play.Until(() => Hud.Find("Question") == null);
            Play.Until(() => Hud.Find("Question") != null);
            Assert.Equal("10Prepare", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Hud.Run(0.5f);
            Hud.Click("Cancel");
            Hud.Run(0.1f);
            Assert.True(EngineLoop.quitRequested);
            Assert.Empty(Play.exceptions);
        }
    }
}
