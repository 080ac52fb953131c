// Library jobs A26–A28: the on/off switch animation, platform detection, the utilities and small components.
using System.Collections.Generic;
using System.Linq;
using GalvaRio;
using GalvaRio.ExComponent;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Library
{
    /// <summary>
    /// Records each value the base class hands to UpdateValue, in call order, so the test can read
    /// back the whole animated sequence.
    /// </summary>
    public class Fader : SimpleSwitchAnimationBase
    {
        public readonly List<float> values = new List<float>();
        protected override void UpdateValue(float value) => values.Add(value);
    }

    public class UtilityTests
    {
        [Fact] // A26
        public void Switch_LerpsTowardTheTarget_AndFlipsAtItsThreshold()
        {
            Lib.Reset();
            Fader fader = null;
            Lib.Scene(() => fader = new GameObject("Panel").AddComponent<Fader>());
            // Right after being added the component is off and has already pushed the value 0
            // once.
            Assert.Equal((false, 0f), (fader.isOn, fader.values.Last()));

            fader.values.Clear();
            fader.Switch(true);
            EngineLoop.RunFrames(3);
            // The values fit a step of 20% of the remaining gap a frame: 0.2, then 0.2 + 0.2 × 0.8
            // = 0.36, then 0.36 + 0.2 × 0.64 = 0.488. Rounding to three decimals keeps float noise
            // out of the comparison.
            Assert.Equal(new[] { 0.2f, 0.36f, 0.488f }, fader.values.Select(v => Mathf.Round(v * 1000f) / 1000f));
            // Mid-way isOn is still false, because the state flips only at the threshold.
            Assert.True(fader.isDoingAnim && !fader.isOn);
            EngineLoop.RunSeconds(1f);
            // After a second the value lands exactly on 1 and the animation stops.
            Assert.Equal((1f, true, false), (fader.values.Last(), fader.isOn, fader.isDoingAnim));

            fader.Switch(false);
            EngineLoop.RunFrames(2);
            Assert.True(fader.isDoingAnim && !fader.isOn);
            // A true second argument applies the switch at once, with no frame run, even over a
            // switch-off that is still animating.
            fader.Switch(true, true);
            Assert.Equal((1f, true, false), (fader.values.Last(), fader.isOn, fader.isDoingAnim));
            fader.gameObject.SetActive(false);
            Assert.Equal((0f, false), (fader.values.Last(), fader.isOn));
        }

        [Fact] // A27
        public void Platform_IsTheWindowsPlayer_WithLocalStorage()
        {
            Assert.Equal((true, false, false, false, false, false), (PlatformSpec.IsWindows(), PlatformSpec.IsAndroid(), PlatformSpec.IsApple(), PlatformSpec.IsWebGL(), PlatformSpec.IsEditor(), PlatformSpec.IsMobilePlatform()));
            Assert.Equal(("file:///", true, "Windows"), (PlatformSpec.fileProtocol, PlatformSpec.hasLocalStorage, PlatformSpec.GetShortOSName()));
        }

        [Fact] // A28
        public void VectorHelpers_SetOneAxis_ByEitherAxisName()
        {
            var v = new Vector3(1f, 2f, 3f);
            // Each line starts from the same (1, 2, 3), so setting an axis returns a changed
            // vector and leaves v alone.
            Assert.Equal(new Vector3(9f, 2f, 3f), v.SetOneValue(MethodExtend.CoordinateAxis.X, 9f));
            Assert.Equal(new Vector3(1f, 9f, 3f), v.SetOneValue(MethodExtend.CoordinateAxis.Y, 9f));
            // Lowercase z here, uppercase Z below and Y printing as "y" show that both spellings
            // name one axis.
            Assert.Equal(new Vector3(1f, 2f, 9f), v.SetOneValue(MethodExtend.CoordinateAxis.z, 9f));
            Assert.Equal(new Vector3(1f, 2f, 12f), v.AddOneValue(MethodExtend.CoordinateAxis.Z, 9f));
            Assert.Equal("y", MethodExtend.CoordinateAxis.Y.ToString());
            Assert.Equal(new Vector3(4f, 5f, 0f), new Vector2(4f, 5f).ToVector3());
            // True sorts by descending z, so 1, 3 comes back as 3, 1.
            Assert.Equal(new[] { new Vector3(0f, 0f, 3f), new Vector3(0f, 0f, 1f) }, new[] { new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, 3f) }.SortVector3Array(MethodExtend.CoordinateAxis.Z, true));
        }

        [Theory] // A28
        [InlineData(55f, 10f, 100f, 1000f, 2000f, 1500f)]
        [InlineData(5f, 10f, 100f, 1000f, 2000f, 1000f)]
        [InlineData(200f, 10f, 100f, 1000f, 2000f, 2000f)]
        [InlineData(55f, 100f, 10f, 1000f, 2000f, 1500f)]
        [InlineData(0f, 100f, 10f, 1000f, 2000f, 2000f)]
        public void Mapping_ScalesIntoTheNewRange_Clamped(float value, float fromLeft, float fromRight, float toLeft, float toRight, float expected)
        {
            // 55 lies halfway from 10 to 100, so it maps to 1500. Inputs 5 and 200 clamp to 1000
            // and 2000. With the source reversed, 55 is still halfway, and 0, past the 10 end,
            // clamps to 2000.
            Assert.Equal(expected, value.Mapping(fromLeft, fromRight, toLeft, toRight), 3);
        }

        [Fact] // A28
        public void RandomizeList_ShufflesInPlace_AsAnExtension()
        {
            var orders = new HashSet<string>();
            for (int i = 0; i < 50; i++)
            {
                var list = new List<int> { 1, 2, 3, 4, 5 };
                list.RandomizeList();
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, list.OrderBy(x => x));
                orders.Add(string.Join(",", list));
            }
            // The sorted check above shows each shuffle keeps the same five numbers. More than 10
            // distinct orders in 50 runs shows the order really varies.
            Assert.True(orders.Count > 10);
        }

        [Theory] // A28
        [InlineData("http://host/a.jpg", true)]
        [InlineData("", false)]
        [InlineData("   ", false)]
        [InlineData("0", false)]
        [InlineData("http://", false)]
        [InlineData("http://.host", false)]
        public void UrlCheck_RejectsEmptyAndHostlessUrls(string url, bool valid)
        {
            // A URL needs a scheme and a host. Blank text, "0", a bare scheme and a host starting
            // with a dot all fail.
            Assert.Equal(valid, GalvaRioUtility.IsUrlValid(url));
        }

        [Theory] // A28
        [InlineData(16f / 9f, 2f, CanvasScaler.ScreenMatchMode.Shrink, 1f, 0.8889f)]
        [InlineData(16f / 9f, 2f, CanvasScaler.ScreenMatchMode.Expand, 1.125f, 1f)]
        [InlineData(2f, 1.5f, CanvasScaler.ScreenMatchMode.Shrink, 0.75f, 1f)]
        [InlineData(2f, 1.5f, CanvasScaler.ScreenMatchMode.Expand, 1f, 1.3333f)]
        [InlineData(2f, 1.5f, CanvasScaler.ScreenMatchMode.MatchWidthOrHeight, 1f, 1f)]
        public void AspectScale_FitsOrFillsTheContainer(float container, float target, CanvasScaler.ScreenMatchMode mode, float x, float y)
        {
            // Shrink scales one axis down to fit, so 16/9 into 2 gives y = (16/9)/2 ≈ 0.8889.
            // Expand scales the other axis up to fill, giving x = 2/(16/9) = 1.125.
            // MatchWidthOrHeight leaves (1, 1).
            Vector2 scale = GalvaRioUtility.ScaleContainerToTargetAspectRatio(container, target, mode);
            Assert.Equal((x, y), (Mathf.Round(scale.x * 10000f) / 10000f, Mathf.Round(scale.y * 10000f) / 10000f));
        }

        [Fact] // A28
        public void TextHelpers_ParseColoursNamesAndPaths()
        {
            Color parsed = GalvaRioUtility.ParseHtmlString("#FF000080");
            // The alpha byte 0x80 is 128/255 ≈ 0.502. Text that is not a colour gives transparent
            // black.
            Assert.Equal((1f, 0f, 0f, 0.502f), (parsed.r, parsed.g, parsed.b, Mathf.Round(parsed.a * 1000f) / 1000f));
            Assert.Equal(new Color(0f, 0f, 0f, 0f), GalvaRioUtility.ParseHtmlString("not a colour"));
            // Without the flag only the last segment is kept, with its space made an underscore.
            // With true the whole URL becomes the name.
            Assert.Equal("clip_(1).mp4", GalvaRioUtility.GetFileNameFromUrl("http://host/media/clip (1).mp4"));
            Assert.Equal("http_host_a_jpg", GalvaRioUtility.GetFileNameFromUrl("http://host/a.jpg", true));
            Assert.Equal("Localization/en-US", GalvaRioUtility.UnityPathCombiner("Localization/", "/en-US"));
        }

        [Fact] // A28
        public void SortingLayerSetter_AppliesItsLayerAndOrder_AtStart()
        {
            Lib.Reset();
            MeshRenderer renderer = null;
            Lib.Scene(() =>
            {
                renderer = new GameObject("Sign").AddComponent<MeshRenderer>();
                renderer.gameObject.AddComponent<MeshRenderSortingLayerSetter>().Set("sortingLayerId", 2).Set("sortingLayerOrder", 7);
            });
            // One frame runs the setter's start, which is when it copies its layer id and order
            // onto the renderer on the same object.
            EngineLoop.Step();
            Assert.Equal((2, 7), (renderer.sortingLayerID, renderer.sortingOrder));
        }
    }
}
