// Jobs G10–G11: transform and renderer components; theme and feature assets.
using System.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.XR;
using Xunit;

namespace Tests.Rig
{
    public class ComponentTests
    {
        [Fact]
        public void G10_FollowPlaceTintAndCopyTextures()
        {
            Rig.Start();
            // The prepare scene's sphere shows the first texture it is given (the splash).
            Play.Scene("10Prepare");
            // Two frames give the setter time to apply its first texture.
            EngineLoop.RunFrames(2);
            MeshRenderer sphere = Player.Program.Active<DefaultSphereTextureSetter>().First().GetComponent<MeshRenderer>();
            Assert.Equal("Splash", sphere.material.mainTexture.name);

            // The HUD follows the head's position, each axis to within its dead zone.
            InputTracking.SetLocalPose(XRNode.Head, new Vector3(0f, 0.5f, 1f), Quaternion.identity);
            // A second of frames lets the follower catch up with the new head pose.
            EngineLoop.RunSeconds(1f);
            Transform hud = Player.Program.Active<TransformFollower>().First().transform;
            Vector3 gap = new Vector3(0f, 0.5f, 1f) - hud.position;
            // The HUD must be past 0.8 m forward and within 0.15 m of the head on every axis, the
            // slack its dead zone leaves.
            Assert.True(hud.position.z > 0.8f && Mathf.Max(Mathf.Abs(gap.x), Mathf.Abs(gap.y), Mathf.Abs(gap.z)) <= 0.15f);

            // A sphere coordinate places its object; a tint and alpha colour the renderer.
            GameObject marker = Rig.Spawn("Marker", Vector3.zero, typeof(MeshRenderer), typeof(PositionDriver), typeof(RendererController));
            // A coordinate of (90, 0) at distance 2 lands the object 2 m along +x.
            marker.GetComponent<PositionDriver>().sphereCoord = new Vector2(90f, 0f);
            marker.GetComponent<PositionDriver>().distance = 2f;
            RendererController tint = marker.GetComponent<RendererController>();
            tint.SetColor(new Color(1f, 0.5f, 0.5f, 1f));
            tint.SetNewColorTint(new Color(0.5f, 1f, 1f, 0.2f));
            // Colour (1, 0.5, 0.5, 1) times tint (0.5, 1, 1, 0.2) gives (0.5, 0.5, 0.5, 0.2). The
            // alpha override then replaces 0.2 with 0.5.
            tint.SetAlphaOverride(0.5f);
            EngineLoop.Step();
            Assert.True(Vector3.Distance(new Vector3(2f, 0f, 0f), marker.transform.localPosition) < 1e-4f);
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            marker.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            // The result is read from the renderer's property block, not from its material.
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), block.GetColor("_Color"));

            // A playing video's texture is copied to renderers and to a raw image.
            GameObject video = Rig.Spawn("Video", Vector3.zero, typeof(VideoPlayer), typeof(TextureApplyer), typeof(RawImage), typeof(UIMovieTextureApply));
            // Fields are filled by name: the sphere becomes the applier's target, and the player
            // and raw image go to the UI applier.
            Player.Build.Set(video.GetComponent<TextureApplyer>(), "targetMeshRenderer", new[] { sphere });
            Player.Build.Set(video.GetComponent<UIMovieTextureApply>(), "player", video.GetComponent<VideoPlayer>(), "rawImage", video.GetComponent<RawImage>());
            VideoPlayer player = video.GetComponent<VideoPlayer>();
            player.url = Player.Build.DataFile("Content", "media", "video_mono.mp4");
            player.Play();
            // Decoding runs on threads, so frames run until the first texture exists. One more
            // frame lets both appliers copy it.
            Play.Until(() => player.texture != null);
            EngineLoop.Step();
            // The check is for the same reference: the texture object itself is shared, not
            // duplicated.
            Assert.Same(player.texture, sphere.material.mainTexture);
            Assert.Same(player.texture, video.GetComponent<RawImage>().texture);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G11_ThemeColoursIconsAndFeaturePrefabs()
        {
            Rig.Start();
            // The theme's primary colour, given as 0–255 channels.
            Assert.Equal(new Color(0f, 156 / 255f, 246 / 255f), DefaultMediaAssetContainer.colorPrimary);
            Assert.Equal("homeButtonTexture", DefaultMediaAssetContainer.GetTextureByCommand(CommandType.home).name);
            Assert.Equal("backButtonTexture", DefaultMediaAssetContainer.GetTextureByCommand(CommandType.previous).name);
            Assert.Equal("playButtonTexture", DefaultMediaAssetContainer.GetTextureByCommand(CommandType.playPause).name);
            // A command without an icon gives null.
            Assert.Null(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.reStart));

            Transform parent = new GameObject("Parent").transform;
            // The new instance takes the given name, parent and world position.
            MIManager manager = AppFeatureAsset.CreateObjectInstance<MIManager>("SceneMediaInteractive", parent, new Vector3(0f, 1f, 0f), "MI");
            Assert.Equal("MI", manager.name);
            Assert.Same(parent, manager.transform.parent);
            Assert.Equal(new Vector3(0f, 1f, 0f), manager.transform.position);
            // An unknown feature name and a feature lacking the requested component both give
            // null.
            Assert.Null(AppFeatureAsset.CreateObjectInstance<MIManager>("NoSuchFeature", parent));
            Assert.Null(AppFeatureAsset.CreateObjectInstance<Camera>("SceneMediaInteractive", parent));
            // Neither failed call leaves an object under the parent.
            Assert.Equal(1, parent.childCount);
            Assert.Empty(Play.exceptions);
        }
    }
}
