// Jobs E15 and F8 on the canvas set (--canvas-hotspots): the menu hotspot's MenuBoxUIView pages the
// scene tiles (MenuMediaItemUIView); the start's mesh menu is in tests/Hotspots.
using System.Linq;
using GalvaRio.UI.Effect;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Spots = Tests.Hotspots.Spots;
using Status = PanoramaVideoDemo.Menu.MenuItemViewBase.MenuMediaItemStatus;

namespace Tests.Hud
{
    public class MenuTests
    {
        [Fact]
        public void E15_F8_CanvasMenuTilesCropTheirCoversDownloadDeleteAndPlayTheirScenes()
        {
            Spots.Start(103, canvas: true);
            HotspotElementBase menu = Spots.Spot("menu");
            Assert.IsType<Hotspot_MenuBoxUI>(menu);
            // A second of gaze opens the menu, and it stays open after the user looks away.
            Spots.Look(menu, 1f);
            Spots.LookAway();
            Assert.Equal(1f, menu.GetComponentInChildren<MenuBoxUIView>().GetComponent<CanvasGroup>().alpha);
            MenuMediaItemUIView[] tiles = menu.GetComponentsInChildren<MenuMediaItemUIView>();
            // Tiles load their data first; the first tile is ready once it reports not downloaded.
            Play.Until(() => tiles[0].isReadyToShow && tiles[0].currentStatus == Status.NotDownloaded);
            Assert.Equal(new[] { "Mono video", "Stereo video" }, tiles.Select(t => t.transform.Find("Title").GetComponent<Text>().text));

            // The 2:1 cover is cropped to the 16:9 frame.
            CornerCutEffect corner = tiles[0].GetComponentInChildren<CornerCutEffect>();
            // A 2:1 cover in a 320×180 frame shows 16/9 of its width: uvScaleX = 2 / 1.778 =
            // 1.125, with the full height used.
            Assert.Equal(2f / (320f / 180f), corner.uvScaleX, 4);
            Assert.Equal(1f, corner.uvScaleY);
            Assert.Equal("1 MB", tiles[0].transform.Find("FileSizeGroup/TotalSize").GetComponent<Text>().text);
            Assert.Equal("Download", Hud.Find("TileDownload").GetComponentInChildren<Text>().text);
            Assert.Null(Hud.Find("TileStream"));

            Hud.Click("TileDownload");
            Assert.Equal(Status.Downloading, tiles[0].currentStatus);
            Play.Until(() => tiles[0].currentStatus == Status.Downloaded);
            Assert.Equal("100%", tiles[0].transform.Find("DownloadingGroup/Percent").GetComponent<Text>().text);
            // Deleting returns the tile to not downloaded, and it can then be downloaded again.
            Hud.Click("TileDelete");
            Play.Until(() => tiles[0].currentStatus == Status.NotDownloaded);
            Hud.Click("TileDownload");
            Play.Until(() => tiles[0].currentStatus == Status.Downloaded);
            Hud.Click("TilePlay");
            Play.Opened("30VideoScene");
            // The first tile is scene 101.
            Assert.Equal(101, DataContainer.instance.selectedSceneId);
            Assert.Empty(Play.exceptions);
        }
    }
}
