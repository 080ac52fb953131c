// Job F8: scene menu tiles and lists. The start's menu uses the mesh tiles; the canvas tile
// (MenuMediaItemUIView) is built here as the canvas menu's prefab has it and driven as MenuBoxUIView does.
using System;
using System.Collections.Generic;
using System.Linq;
using GalvaRio.Network;
using GalvaRio.ObjectPool;
using GalvaRio.UI.Effect;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Status = PanoramaVideoDemo.Menu.MenuItemViewBase.MenuMediaItemStatus;

namespace Tests.Hud
{
    public class MenuTests
    {
        private static RectTransform UI(Transform parent, string name, params Type[] components)
        {
            return Player.Prefabs.UIChild(parent, name, components);
        }

        private static Button Button(Transform parent, string name) => UI(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();

        private static Text Text(Transform parent, string name) => UI(parent, name, typeof(Text)).GetComponent<Text>();

        /// <summary>The canvas menu's tile prefab: a 16:9 cover hanging from its top edge, groups by status.</summary>
        private static MenuMediaItemUIView TilePrefab()
        {
            using (EngineLoop.BuildAsset())
            {
                RectTransform root = UI(null, "MenuMediaItemUIView", typeof(MenuMediaItemUIView));
                RawImage cover = UI(root, "Cover", typeof(RawImage), typeof(CornerCutEffect), typeof(StreamerUIRawImage)).GetComponent<RawImage>();
                cover.rectTransform.pivot = new Vector2(0.5f, 1f);
                cover.rectTransform.sizeDelta = new Vector2(320f, 180f);
                Player.Build.Set(cover.GetComponent<StreamerUIRawImage>(), "targetImage", cover, "scaleType", StreamerUIRawImage.ScaleType.None);
                RectTransform delete = UI(root, "DeleteGroup"), size = UI(root, "FileSizeGroup"), play = UI(root, "PlayReadyGroup"),
                    ready = UI(root, "DownloadReadyGroup"), loading = UI(root, "DownloadingGroup"), wait = UI(root, "LoadingGroup");
                RectTransform download = UI(ready, "TileDownload", typeof(Image), typeof(Button));
                RectTransform stream = UI(ready, "TileStream");
                Player.Build.Set(root.GetComponent<MenuMediaItemUIView>(),
                    "titleText", Text(root, "Title"), "descriptionText", Text(root, "Description"),
                    "backgroundImage", cover, "backgroundImageStreamer", cover.GetComponent<StreamerUIRawImage>(), "cornerEffect", cover.GetComponent<CornerCutEffect>(),
                    "deleteGroup", delete.gameObject, "deleteButton", Button(delete, "TileDelete"),
                    "fileSizeGroup", size.gameObject, "totalDataSizeText", Text(size, "TotalSize"),
                    "playReadyGroup", play.gameObject, "playButton", Button(play, "TilePlay"),
                    "downloadReadyGroup", ready.gameObject, "downloadButtonGO", download.gameObject, "downloadButton", download.GetComponent<Button>(),
                    "downloadButtonText", Text(download, "Text"),
                    "streamingButtonGO", stream.gameObject, "streamingButton", Button(stream, "TileStreamButton"),
                    "downloadingGroup", loading.gameObject, "progressBarPercent", UI(loading, "Bar"), "percentText", Text(loading, "Percent"),
                    "cancalLoadButton", Button(loading, "TileCancel"), "downloadedDataSizeText", Text(loading, "Downloaded"),
                    "loadingGroup", wait.gameObject);
                return root.GetComponent<MenuMediaItemUIView>();
            }
        }

        [Fact]
        public void F8_CanvasTileCropsItsCoverToTheFrameAndGoesFromDownloadToPlayAndBackOnDelete()
        {
            Hud.Start(r => r["settings"]["startScene"] = 103);
            Play.Opened("20ImageScene");
            RectTransform page = UI(null, "MenuPage", typeof(Canvas));
            MenuMediaItemUIView tile = ObjectPoolSystem.RetrieveFromPooling(TilePrefab().gameObject, page, Vector3.zero).GetComponent<MenuMediaItemUIView>();
            List<string> played = new List<string>();
            SceneDataModel scene = DataContainer.instance.sceneDataManager.GetSceneData(101);
            tile.SetView(new MenuElementItemDataModel(101, "Mono video") { subtitle = "360 video", coverImageMediaId = 3 }, scene, (id, streaming) => played.Add(id + ":" + streaming));
            tile.InitializeStatus();
            Play.Until(() => tile.isReadyToShow && tile.currentStatus == Status.NotDownloaded);

            CornerCutEffect corner = tile.GetComponentInChildren<CornerCutEffect>();
            Assert.Equal(2f / (320f / 180f), corner.uvScaleX, 4);
            Assert.Equal(1f, corner.uvScaleY);
            Assert.Equal("Mono video", tile.transform.Find("Title").GetComponent<Text>().text);
            Assert.Equal("1 MB", tile.transform.Find("FileSizeGroup/TotalSize").GetComponent<Text>().text);
            Assert.Equal("Download", Hud.Find("TileDownload").GetComponentInChildren<Text>().text);
            Assert.Null(Hud.Find("TileStream"));
            Assert.Null(Hud.Find("PlayReadyGroup"));

            Hud.Click("TileDownload");
            Assert.Equal(Status.Downloading, tile.currentStatus);
            Play.Until(() => tile.currentStatus == Status.Downloaded);
            Assert.Equal("100%", tile.transform.Find("DownloadingGroup/Percent").GetComponent<Text>().text);
            Hud.Click("TilePlay");
            Assert.Equal(new[] { "101:False" }, played);

            Hud.Click("TileDelete");
            Play.Until(() => tile.currentStatus == Status.NotDownloaded);
            Assert.Empty(Play.exceptions);
        }
    }
}
