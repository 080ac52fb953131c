// Library jobs A1–A8: web calls, the download cache, direct loads, size lookups and streamed images, against the content server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using GalvaRio.Network;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Tests.Library
{
    public class NetworkTests
    {
        public class Reply
        {
            public bool success;
            public int hubs;
            public List<object> items;
        }

        private static string Media(string file) => Path.Combine(Lib.Content, "media", file);

        private static string Cache => Path.Combine(Application.persistentDataPath, CacheProcessorBaseDefault.NAME_FOLDER_CACHE);

        private static (T value, string error) Retrieve<T>(object key, MonoBehaviour host) where T : class
        {
            T value = null;
            string error = null;
            CacheManager.RetrieveUnityObjAsync<T>(key, host, v => value = v, e => error = e);
            Play.Until(() => value != null || error != null);
            return (value, error);
        }

        private static (T value, string error) Load<T>(string url, Dictionary<string, object> param = null) where T : class
        {
            T value = null;
            string error = null;
            DataLoader.Create<T>(url, v => value = v, e => error = e, true, param);
            Play.Until(() => value != null || error != null);
            return (value, error);
        }

        [Fact] // A1
        public void JsonCall_SendsJsonAsFormFields_AndParsesTheReply()
        {
            Lib.Reset();
            string id = Guid.NewGuid().ToString("N");
            Reply reply = null;
            string raw = null, error = null;
            new BaseJsonCommunication<Reply>(Lib.Url("/api/device/report"), "POST", "{\"code\":\"" + id + "\",\"tags\":[\"x\",\"y\"],\"n\":3}", r => reply = r, e => error = e);
            new BaseJsonCommunication<string>(Lib.Url("/api/device/variables"), "GET", "{\"q\":\"" + id + "\"}", r => raw = r, e => error = e);
            Play.Until(() => (reply != null && raw != null) || error != null);

            Assert.Null(error);
            Assert.True(reply.success);
            Assert.StartsWith("{\"success\":true", raw);
            Assert.Equal(1, Lib.Requests("POST /api/device/report code=" + id + " tags[]=x,y n=3"));
            Assert.Equal(1, Lib.Requests("GET /api/device/variables q=" + id));
        }

        [Theory] // A1
        [InlineData("/api/none", "GET", "404")]
        [InlineData("/media/icon.png", "GET", "not a valid json")]
        [InlineData("/api/device", "POST", "json parser has error")]
        public void JsonCall_ReportsHttpShapeAndParseErrors(string path, string method, string expected)
        {
            Lib.Reset();
            bool ok = false;
            string error = null;
            var call = new BaseJsonCommunication<Reply>(Lib.Url(path), method, "{\"deviceCode\":\"A1\"}", r => ok = true, e => error = e);
            Play.Until(() => call.finished);

            Assert.False(ok || call.success);
            Assert.Contains(expected, error);
        }

        [Fact] // A2
        public void CachedRetrieval_DownloadsOnce_ThenServesFromMemoryAndDisk()
        {
            Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            Host host = Lib.Host();
            string id = Guid.NewGuid().ToString("N");
            string url = Lib.Url("/media/image_360.jpg?t=" + id);
            Texture2D texture = null, again = null;
            Sprite sprite = null;
            CacheManager.RetrieveUnityObjAsync<Texture2D>(url, host, t => texture = t, null);
            CacheManager.RetrieveUnityObjAsync<Sprite>(url, host, s => sprite = s, null);
            Play.Until(() => texture != null && sprite != null);

            Assert.Equal((64, 32), (texture.width, texture.height));
            Assert.Same(texture, sprite.texture);
            Assert.Equal(1, Lib.Requests("GET /media/image_360.jpg t=" + id));
            Assert.Equal(Path.Combine(Cache, "image_360.jpg_t_" + id), CacheManager.GetCachedFilePath(url));

            CacheManager.RetrieveUnityObjAsync<Texture2D>(url, host, t => again = t, null);
            Assert.Same(texture, again);

            CacheManager.ClearAllMemoryCache();
            again = Retrieve<Texture2D>(url, host).value;
            Assert.NotSame(texture, again);
            Assert.Equal(64, again.width);
            Assert.Equal(1, Lib.Requests("GET /media/image_360.jpg t=" + id));
        }

        [Fact] // A2
        public void CachedRetrieval_GivesEachType_OrTheError()
        {
            string dir = Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            Host host = Lib.Host();
            string local = Path.Combine(dir, "local.txt");
            File.WriteAllText(local, "hello");

            Assert.True(Retrieve<AudioClip>(Lib.Url("/media/audio.mp3"), host).value.length > 0f);
            Assert.Equal(File.ReadAllBytes(Media("model.fbx")), Retrieve<byte[]>(Lib.Url("/media/model.fbx"), host).value);
            Assert.Equal("hello", Retrieve<string>("file:///" + local, host).value);
            Assert.Null(CacheManager.GetCachedFilePath("file:///" + local));
            Assert.Equal("url is not valid", Retrieve<string>(" ", host).error);
            Assert.Equal("RetrieveUnityObjAsync_Internet() failed.", Retrieve<string>(Lib.Url("/media/none.txt"), host).error);
        }

        [Fact] // A3
        public void Download_GoesThroughATempFile_IntoTheCacheAndItsIndex()
        {
            string dir = Lib.Reset();
            // An index left holding null, as after an interrupted write, counts as empty.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, CacheProcessorBaseDefault.NAME_FILE_CACHELIST), "null");
            CacheManager.SetDefaultCacheProcessor();
            Host host = Lib.Host();
            string url = Lib.Url("/media/video_mono.mp4?t=" + Guid.NewGuid().ToString("N"));
            FileDownloader download = CacheManager.CacheContent(url, "clip.mp4", host);
            Assert.Same(download, CacheManager.CacheContent(url, "clip.mp4", host));
            Play.Until(() => download.finished);

            string path = Path.Combine(Cache, "clip.mp4");
            Assert.True(download.success);
            Assert.Equal(100, download.progress);
            Assert.Equal(File.ReadAllBytes(Media("video_mono.mp4")), File.ReadAllBytes(path));
            Assert.Equal(path, CacheManager.GetCachedFilePath(url));
            Assert.Equal(new[] { path }, Directory.GetFiles(Cache));
            Assert.True(FileDownloader.AreFilesDownloaded(new object[] { url, null }));
            Assert.False(FileDownloader.AreFilesDownloaded(new object[] { url, Lib.Url("/media/audio.mp3") }));
            FileDownloader cached = CacheManager.CacheContent(url, "clip.mp4", host);
            Assert.True(cached.finished && cached.success);

            // An empty cached file counts as missing and leaves the index.
            string empty = Path.Combine(dir, "empty.bin");
            File.WriteAllBytes(empty, new byte[0]);
            CacheManager.AddItem("http://host/empty.bin", empty);
            Assert.False(FileDownloader.AreFilesDownloaded(new object[] { url, "http://host/empty.bin" }));
            Assert.Null(CacheManager.GetCachedFilePath("http://host/empty.bin"));

            File.WriteAllText(Path.Combine(Cache, "old.mp4.fishtemp"), "x");
            FileDownloader.ClearDownloadCache(Cache);
            Assert.Equal(new[] { path }, Directory.GetFiles(Cache));
        }

        [Theory] // A3
        [InlineData("error")]
        [InlineData("cancel")]
        [InlineData("stop all")]
        public void Download_FailedOrCancelled_LeavesNoFileAndNoEntry(string how)
        {
            Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            Host host = Lib.Host();
            string url = Lib.Url((how == "error" ? "/media/none.mp4" : "/media/video_stereo.mp4") + "?t=" + Guid.NewGuid().ToString("N"));
            FileDownloader download = CacheManager.CacheContent(url, "clip.mp4", host);
            if (how == "cancel")
                FileDownloader.CancelDownload(url);
            if (how == "stop all")
                FileDownloader.StopAllDownload();
            Play.Until(() => download.finished);
            EngineLoop.RunFrames(10);

            Assert.False(download.success);
            Assert.NotEqual(100, download.progress);
            Assert.Null(CacheManager.GetCachedFilePath(url));
            Assert.Empty(Directory.GetFiles(Cache));
        }

        [Fact] // A4
        public void CacheIndex_IsReadBack_DropsMissingFiles_AndRemovesItems()
        {
            string dir = Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
            File.WriteAllText(a, "A");
            File.WriteAllText(b, "B");
            CacheManager.AddItem("http://host/a", a);
            CacheManager.AddItem(new Uri("http://host/b"), b);
            CacheManager.AddItem("http://host/c", Path.Combine(dir, "none.txt"));
            string index = Path.Combine(Application.persistentDataPath, CacheProcessorBaseDefault.NAME_FILE_CACHELIST);
            Lib.WaitFile(index, JsonConvert.SerializeObject(new { urlToFileDict = new Dictionary<string, string> { { "http://host/a", a }, { "http://host/b", b } } }, Formatting.Indented));

            CacheManager.SetDefaultCacheProcessor();
            Assert.Equal(a, CacheManager.GetCachedFilePath("http://host/a"));
            Assert.Equal("file:///" + b, CacheManager.GetCachedFilePath(new Uri("http://host/b"), true));
            Assert.Null(CacheManager.GetCachedFilePath("http://host/c"));
            Assert.Equal(Application.persistentDataPath, CacheManager.GetDataRootPath());

            File.Delete(a);
            Assert.Null(CacheManager.GetCachedFilePath("http://host/a"));
            CacheManager.RemoveItems(new object[] { "http://host/b" });
            Assert.False(File.Exists(b));
            Assert.Null(CacheManager.GetCachedFilePath("http://host/b"));
        }

        [Fact] // A4
        public void MemoryCache_KeepsOnlyTheMarkedKeys()
        {
            string dir = Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            Host host = Lib.Host();
            string kept = "file:///" + Path.Combine(dir, "kept.txt"), other = "file:///" + Path.Combine(dir, "other.txt");
            File.WriteAllText(Path.Combine(dir, "kept.txt"), "K");
            File.WriteAllText(Path.Combine(dir, "other.txt"), "O");
            Retrieve<string>(kept, host);
            Retrieve<string>(other, host);
            Func<string, bool> inMemory = key =>
            {
                string value = null;
                CacheManager.RetrieveUnityObjAsync<string>(key, host, v => value = v, null);
                return value != null;
            };

            CacheManager.SetKeepMemoryCache(new object[] { kept });
            CacheManager.ClearAllMemoryCache();
            CacheManager.RemoveMemoryCache(new object[] { kept });
            Assert.True(inMemory(kept));
            Assert.False(inMemory(other));
            CacheManager.ClearAllMemoryCache(true);
            Assert.False(inMemory(kept));
        }

        [Theory] // A5
        [InlineData(true)]
        [InlineData(false)]
        public void OfflineImport_CopiesTheShippedFile_InsteadOfDownloading(bool deleteSource)
        {
            string dir = Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            Host host = Lib.Host();
            string import = NetworkConstant.GetImportPath(Path.Combine(dir, "Import"));
            string source = Path.Combine(import, "media", "big.bin");
            string dict = Path.Combine(import, NetworkConstant.NAME_FILE_LOCAL_URL_DICT_JSON);
            string url = "http://127.0.0.1:9/offline/big.bin?t=" + Guid.NewGuid().ToString("N");
            byte[] data = new byte[5 * 512 * 1024];
            new System.Random(5).NextBytes(data);
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, data);
            File.WriteAllText(dict, JsonConvert.SerializeObject(new Dictionary<string, string> { { url, "media/big.bin" } }));

            FileDownloader.RetrieveLocalURLDict(import, NetworkConstant.NAME_FILE_LOCAL_URL_DICT_JSON, deleteSource);
            Assert.Equal(2.5f, UrlSizeManager.GetSize(url));
            Assert.Equal(source, FileDownloader.GetLocalURLFilePath(url));
            FileDownloader download = CacheManager.CacheContent(url, "big.bin", host);
            var progress = new HashSet<int>();
            Play.Until(() =>
            {
                progress.Add(download.progress);
                return download.finished;
            });

            Assert.True(download.success);
            Assert.Contains(progress, p => p > 0 && p < 100);
            Assert.Equal(data, File.ReadAllBytes(CacheManager.GetCachedFilePath(url)));
            Assert.Equal(!deleteSource, File.Exists(source));
            Assert.Equal(!deleteSource, File.Exists(dict));
        }

        [Fact] // A6
        public void DataLoader_LoadsEachKind_WithTheTextureSettings()
        {
            Lib.Reset();
            string image = Lib.Url("/media/image_360.jpg");
            Texture2D plain = Load<Texture2D>(image).value;
            Texture2D point = Load<Texture2D>(image, new Dictionary<string, object>
            {
                { DataLoader.Parameter_Texture_FilterMode, FilterMode.Point },
                { DataLoader.Parameter_Texture_EnableMipmap, false },
                { DataLoader.Parameter_Texture_AnisoLevel, 4 },
            }).value;
            Sprite sprite = Load<Sprite>(Lib.Url("/media/icon.png")).value;

            Assert.Equal((64, FilterMode.Bilinear, 7, 1, TextureWrapMode.Clamp), (plain.width, plain.filterMode, plain.mipmapCount, plain.anisoLevel, plain.wrapMode));
            Assert.Equal((64, FilterMode.Point, 4), (point.width, point.filterMode, point.anisoLevel));
            Assert.Equal((new Rect(0, 0, 32, 32), Vector2.zero), (sprite.rect, sprite.pivot));
            Assert.True(Load<AudioClip>(Lib.Url("/media/audio.mp3")).value.length > 0f);
            Assert.True(Load<AudioClip>(Lib.Url("/media/audio.ogg"), new Dictionary<string, object> { { DataLoader.Parameter_Audio_AudioType, AudioType.OGGVORBIS } }).value.length > 0f);
            Assert.Equal(File.ReadAllBytes(Media("model.fbx")), Load<byte[]>(Lib.Url("/media/model.fbx")).value);
            Assert.StartsWith("{\"success\":true", Load<string>(Lib.Url("/api/device/variables")).value);

            Reply typed = null;
            string raw = null, buffered = null;
            new JsonLoader<Reply>(Lib.Url("/api/device/variables"), r => typed = r, r => raw = r, null);
            TempDownloadHandler handler = null;
            handler = new TempDownloadHandler(() => buffered = handler.text);
            new UnityWebRequest(Lib.Url("/api/device/variables"), "GET", handler, null).SendWebRequest();
            Play.Until(() => raw != null && buffered != null);
            Assert.True(typed.success);
            Assert.Single(typed.items);
            Assert.Equal(raw, buffered);
        }

        [Fact] // A6
        public void DataLoader_ReportsHttpDecodeUrlAndTypeErrors()
        {
            Lib.Reset();
            Assert.Contains("404", Load<Texture2D>(Lib.Url("/media/none.jpg")).error);
            Assert.StartsWith("DataLoader_Texture", Load<Texture2D>(Lib.Url("/api/device/variables")).error);
            Assert.Equal("DataLoader: url not valid", Load<string>("").error);
            Assert.StartsWith("DataLoader: Converter is empty", Load<List<int>>(Lib.Url("/media/model.fbx")).error);
        }

        [Fact] // A7
        public void UrlSize_SumsContentLengths_AndAsksAgainOnlyForFailures()
        {
            Lib.Reset();
            string id = Guid.NewGuid().ToString("N");
            string image = Lib.Url("/media/image_360.jpg?t=" + id), icon = Lib.Url("/media/icon.png?t=" + id), missing = Lib.Url("/media/none.png?t=" + id);
            Lib.Finish(UrlSizeManager.RequestUrlSizeCoroutine(image, icon, missing, ""));
            Lib.Finish(UrlSizeManager.RequestUrlSizeCoroutine(image, missing));

            float bytes = new FileInfo(Media("image_360.jpg")).Length + new FileInfo(Media("icon.png")).Length;
            Assert.Equal(bytes / 1024 / 1024, UrlSizeManager.GetSize(image, icon, missing, "http://host/unknown"));
            Assert.Equal(1, Lib.Requests("HEAD /media/image_360.jpg t=" + id));
            Assert.Equal(2, Lib.Requests("HEAD /media/none.png t=" + id));
            Assert.Equal(0.001f, UrlSizeManager.FileSizeLongToFloatMB(0));
            Assert.Equal(1.5f, UrlSizeManager.FileSizeLongToFloatMB(1572864));
            UrlSizeManager.LoadLocalUrlSize(new Dictionary<string, float> { { missing, 3f } });
            Assert.Equal(3f, UrlSizeManager.GetSize(missing));
        }

        [Theory] // A8
        [InlineData(StreamerUIRawImage.ScaleType.None, null, 200f, 200f)]
        [InlineData(StreamerUIRawImage.ScaleType.FitParent, "cover.jpg", 200f, 100f)]
        [InlineData(StreamerUIRawImage.ScaleType.CropFill, null, 400f, 200f)]
        public void RawImageStreamer_ShowsTheTexture_AndFitsTheRect(StreamerUIRawImage.ScaleType scale, string fileName, float width, float height)
        {
            Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            RawImage image = null;
            StreamerUIRawImage streamer = null;
            Lib.Scene(() =>
            {
                var go = new GameObject("Cover", typeof(RectTransform));
                image = go.AddComponent<RawImage>();
                image.rectTransform.sizeDelta = new Vector2(200, 200);
                streamer = go.AddComponent<StreamerUIRawImage>().Set("targetImage", image).Set("scaleType", scale);
            });
            bool shown = false;
            streamer.StartRetrieveImage(Lib.Url("/media/image_360.jpg"), fileName, () => shown = true, null);
            Play.Until(() => shown);

            Assert.Equal(64, image.texture.width);
            Assert.Equal(new Vector2(width, height), image.rectTransform.rect.size);
            Assert.Equal(fileName != null, CacheManager.GetCachedFilePath(Lib.Url("/media/image_360.jpg")) != null);
            streamer.ClearContent();
            Assert.Null(image.texture);
            Assert.Equal(new Vector2(200, 200), image.rectTransform.rect.size);
        }

        [Fact] // A8
        public void ImageAndMeshStreamers_ShowTheImage_OrReportTheFailure()
        {
            Lib.Reset();
            CacheManager.SetDefaultCacheProcessor();
            Image image = null;
            MeshRenderer quad = null;
            StreamerUIImage uiStreamer = null;
            StreamerMeshImage meshStreamer = null;
            Lib.Scene(() =>
            {
                image = new GameObject("Icon", typeof(RectTransform)).AddComponent<Image>();
                uiStreamer = image.gameObject.AddComponent<StreamerUIImage>().Set("targetImage", image);
                quad = new GameObject("Quad").AddComponent<MeshRenderer>();
                meshStreamer = quad.gameObject.AddComponent<StreamerMeshImage>().Set("targetRenderer", quad).Set("defaultColor", Color.gray);
            });
            int shown = 0;
            string failure = null;
            uiStreamer.StartRetrieveImage(Lib.Url("/media/icon.png"), () => shown++, null);
            meshStreamer.StartRetrieveImage(Lib.Url("/media/image_360.jpg"), "quad.jpg", () => shown++, null);
            Play.Until(() => shown == 2);

            var block = new MaterialPropertyBlock();
            quad.GetPropertyBlock(block);
            Assert.Equal((32, Color.white), (image.sprite.texture.width, image.color));
            Assert.Same(meshStreamer.GetTexture(), block.GetTexture("_MainTex"));
            Assert.Equal(64, meshStreamer.GetTexture().width);
            meshStreamer.ClearContent();
            uiStreamer.ClearContent();
            quad.GetPropertyBlock(block);
            Assert.Equal((null, Color.gray), (block.GetTexture("_MainTex"), block.GetColor("_Color")));
            Assert.Equal((null, 0f), (image.sprite, image.color.a));

            uiStreamer.StartRetrieveImage(Lib.Url("/media/none.png"), null, e => failure = e);
            Play.Until(() => failure != null);
        }
    }
}
