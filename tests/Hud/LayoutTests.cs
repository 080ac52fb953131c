// Jobs F9-F10 and the menu list rules: components the scenes' prefabs carry (no code caller), wired
// here as a prefab does, in the running program (user rig present).
using System.Collections.Generic;
using System.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;

namespace Tests.Hud
{
    public class LayoutTests
    {
        /// <summary>The start's first media scene is open: objects built now stay until the user leaves it.</summary>
        private static void StartRig()
        {
            Hud.Start();
            Play.Opened();
        }

        /// <summary>
        /// Adds the component, then sets its private fields from name/value pairs; callers add it
        /// to an inactive object when the fields must be in place before Unity runs Awake on
        /// activation.
        /// </summary>
        private static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            Player.Build.Set(component, fields);
            return component;
        }

        [Fact]
        public void F9_CurvedLayoutGridsTheChildrenAndBendsThemOntoACylinderAroundTheUser()
        {
            StartRig();
            // The world-space canvas is scaled 0.01 at 4 m ahead, so 100 layout units are 1 m and
            // the curve's radius is 4 m.
            RectTransform canvas = Player.Prefabs.UIChild(null, "Canvas", typeof(Canvas));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            canvas.position = new Vector3(0f, 0f, 4f);
            canvas.localScale = Vector3.one * 0.01f;
            RectTransform panel = Player.Prefabs.UIChild(canvas, "CurvedPanel");
            List<RectTransform> items = Enumerable.Range(0, 6).Select(i => Player.Prefabs.UIChild(panel, "Item" + i)).ToList();
            // maxRows 2 with six items gives 2 rows of 3; both look-at flags turn each item to
            // face the centre.
            CurvedLayout layout = Add<CurvedLayout>(panel.gameObject, "enableCurve", true, "m_layoutMode", UILayoutMode.Grid,
                "itemXDistance", 100, "itemYDistance", 100, "maxRows", 2, "lookatViewCenter", true, "itemLookAtCenter", true);
            Hud.Run(0.1f);

            // 2 rows x 3 columns, 1 m apart, bent onto a 4 m cylinder around the head: arc length kept.
            Assert.Equal(0.5f, items[0].position.y, 3);
            Assert.Equal(-0.5f, items[5].position.y, 3);
            // The first column is 1 m left of centre along the arc; on a 4 m radius that is 1/4 =
            // 0.25 rad, so x = -4 * sin(0.25) ≈ -0.99 m.
            Assert.Equal(-4f * Mathf.Sin(0.25f), items[0].position.x, 3);
            Assert.Equal(0f, items[1].position.x, 3);
            foreach (RectTransform item in items)
            {
                Vector3 flat = new Vector3(item.position.x, 0f, item.position.z);
                Assert.Equal(4f, flat.magnitude, 3);
                // Each item must face along the line from the origin through itself, i.e. away
                // from the user at the cylinder's centre.
                Assert.True(Vector3.Angle(item.forward, item.position) < 0.1f);
            }

            // curveMode 1 is expected to bend onto a sphere: the full distance, not only the
            // horizontal one, becomes 4 m, including for rows above and below.
            Player.Build.Set(layout, "curveMode", 1);
            // Rebuilding at once applies the new mode without waiting for the next frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(panel);
            Assert.All(items, item => Assert.Equal(4f, item.position.magnitude, 3));
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void F9_TheCylinderCentresOnThePanelAlsoWhenThePanelSitsAwayFromItsCanvasOrigin()
        {
            StartRig();
            RectTransform canvas = Player.Prefabs.UIChild(null, "Canvas", typeof(Canvas));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            canvas.position = new Vector3(0f, 0f, 3f);
            canvas.localScale = Vector3.one * 0.01f;
            RectTransform panel = Player.Prefabs.UIChild(canvas, "CurvedPanel");
            // 100 local units at scale 0.01 move the panel 1 m forward, from 3 m to 4 m, so the
            // radius must follow the panel, not the canvas.
            panel.localPosition = new Vector3(0f, 0f, 100f);
            List<RectTransform> items = Enumerable.Range(0, 3).Select(i => Player.Prefabs.UIChild(panel, "Item" + i)).ToList();
            Add<CurvedLayout>(panel.gameObject, "enableCurve", true, "m_layoutMode", UILayoutMode.Horizontal, "itemXDistance", 100, "lookatViewCenter", true);
            Hud.Run(0.1f);
            // Item 2 is 1 m right along the arc: 4 * sin(0.25) ≈ 0.99 m.
            Assert.Equal(4f * Mathf.Sin(0.25f), items[2].position.x, 3);
            Assert.All(items, item => Assert.Equal(4f, item.position.magnitude, 3));
        }

        [Fact]
        public void F10_LookAtUserTurnsWithTheUserAndBackAndTheFocusAnimationsEaseInAndOut()
        {
            StartRig();
            GameObject sign = new GameObject("Sign");
            // Kept inactive so alwaysUpdateLooking is set before the component's first run.
            sign.SetActive(false);
            sign.transform.position = new Vector3(2f, 0f, 2f);
            Add<SimpleLookAtUser>(sign, "alwaysUpdateLooking", true);
            sign.SetActive(true);
            Hud.Run(0.2f);
            Assert.True(Vector3.Angle(sign.transform.forward, new Vector3(2f, 0f, 2f)) < 0.1f);
            // With the head moved to (2, 0, 0) the sign is straight ahead of it, so its forward
            // must become world forward.
            InputTracking.SetLocalPose(XRNode.Head, new Vector3(2f, 0f, 0f), Quaternion.identity);
            Hud.Run(0.2f);
            Assert.True(Vector3.Angle(sign.transform.forward, Vector3.forward) < 0.1f);
            InputTracking.SetLocalPose(XRNode.Head, Vector3.zero, Quaternion.identity);
            Hud.Run(0.2f);
            Assert.True(Vector3.Angle(sign.transform.forward, new Vector3(2f, 0f, 2f)) < 0.1f);

            GameObject card = new GameObject("Card");
            card.SetActive(false);
            // Focus moves the card to z = -0.1 and scales it by 1 + 0.2 = 1.2; the card stays
            // inactive until every component is set.
            SimpleFocusAnimation focus = Add<SimpleFocusAnimation>(card, "focusPos", new Vector3(0f, 0f, -0.1f), "focusScaleMultiplier", 0.2f);
            CanvasGroup group = card.AddComponent<CanvasGroup>();
            SimpleCanvasGroupAnimation fade = Add<SimpleCanvasGroupAnimation>(card, "switchInteractable", true);
            RotateThroughPointer tilt = card.AddComponent<RotateThroughPointer>();
            card.SetActive(true);
            Hud.Run(0.1f);
            // The canvas group animation starts hidden and not interactable.
            Assert.Equal(0f, group.alpha);
            Assert.False(group.interactable);
            focus.SetFocusOn();
            fade.Switch(true);
            // The tilt is expected to end between 354 and 356.5 degrees around y, i.e. a small
            // turn to the left.
            tilt.ApplyRotate(new Vector3(0.2f, 0f, 0f));
            Hud.Run(1.5f);
            Assert.Equal(new Vector3(0f, 0f, -0.1f), card.transform.localPosition);
            Assert.Equal(1.2f, card.transform.localScale.x, 4);
            Assert.Equal(1f, group.alpha);
            Assert.True(group.interactable);
            Assert.InRange(card.transform.localEulerAngles.y, 354f, 356.5f);
            focus.SetFocusOff();
            tilt.Revert();
            Hud.Run(1.5f);
            Assert.Equal(Vector3.zero, card.transform.localPosition);
            Assert.Equal(1f, card.transform.localScale.x, 4);
            // Revert must bring the rotation back to within one degree of identity, as the easing
            // may stop just short.
            Assert.True(Quaternion.Angle(card.transform.localRotation, Quaternion.identity) <= 1f);

            RectTransform tile = Player.Prefabs.UIChild(null, "Tile");
            tile.localPosition = new Vector3(10f, 0f, 0f);
            SimpleFocusableUIAnimation pop = Add<SimpleFocusableUIAnimation>(tile.gameObject, "deltaPos", 20f);
            // One frame runs before focusing so the tile's starting position of (10, 0, 0) is
            // taken as its rest position.
            Hud.Run(0.1f);
            pop.SetFocusOn();
            Hud.Run(1.5f);
            // Focus pulls the tile 20 units toward the viewer, to z = -20, keeping x.
            Assert.Equal(new Vector3(10f, 0f, -20f), tile.localPosition);

            RectTransform canvas = Player.Prefabs.UIChild(null, "SafeCanvas");
            RectTransform corner = Player.Prefabs.UIChild(canvas, "TopLeft");
            corner.sizeDelta = new Vector2(200f, 100f);
            canvas.gameObject.SetActive(false);
            RectTransform[] none = new RectTransform[0];
            // Mode 2 with only a top-left corner; the canvas is inactive so every array is set
            // before the component first runs, and empty arrays stand for unused corners.
            Add<ScreenSafeArea>(canvas.gameObject, "mode", 2, "topLeftRT", new[] { corner }, "topRightRT", none, "bottomLeftRT", none, "bottomRightRT", none);
            canvas.gameObject.SetActive(true);
            Hud.Run(0.1f);
            // In this run the corner is expected to keep its 200 x 100 size.
            Assert.Equal(new Vector2(200f, 100f), corner.sizeDelta);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void F8_MenuListDropsWatchedScenesShufflesAndCapsAndTheGridCentresItsItems()
        {
            StartRig();
            // Marks scene 102 as watched so the first menu pass must drop it.
            DataContainer.instance.sceneDataManager.GetSceneData(102).watchCount = 1;
            MenuElementItemDataModel[] entries = new[] { 101, 102, 103 }.Select(id => new MenuElementItemDataModel(id, "S" + id)).ToArray();
            List<MenuElementItemDataModel> list = entries.ToList();
            // With a cap of 1 the list keeps one of the unwatched scenes, 101 or 103; which one
            // may vary since the list is shuffled.
            MenuUtility.ProcessMenuList(ref list, new SceneMenuDataModel(entries, "default", true, 1, true));
            Assert.Single(list);
            Assert.Contains(list[0], new[] { entries[0], entries[2] });
            list = entries.ToList();
            // With the last flag false and a count of 0 all three entries stay, including watched
            // 102; sorting by title lets a shuffled order still pass.
            MenuUtility.ProcessMenuList(ref list, new SceneMenuDataModel(entries, "default", true, 0, false));
            Assert.Equal(entries.OrderBy(e => e.title), list.OrderBy(e => e.title));

            GridHelper grid = new GridHelper(5, 1f, 2f);
            // Five items in the default grid put item 0 at (-1, 1) and item 4 at (0, -1), so rows
            // are 2 apart.
            Assert.Equal(new Vector2(-1f, 1f), grid.GetPosition(0));
            Assert.Equal(new Vector2(0f, -1f), grid.GetPosition(4));
            // Limiting to one row lays all five items out 1 apart centred on zero: x = -2, -1, 0,
            // 1, 2 at y = 0.
            grid.SetMaxRowColumn(1, 0);
            Assert.Equal(new Vector2(-2f, 0f), grid.GetPosition(0));
            Assert.Equal(new Vector2(2f, 0f), grid.GetPosition(4));
            Assert.Empty(Play.exceptions);
        }
    }
}
