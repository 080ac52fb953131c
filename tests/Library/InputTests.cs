// Library jobs A16–A25: ray, gaze, screen, key, axis and grab input, the VR controller assembly, the ray cursor and the uGUI wrappers.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalvaRio.CustomInput;
using GalvaRio.CustomInput.Wrapper;
using GalvaRio.ExComponent;
using GalvaRio.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;

namespace Tests.Library
{
    /// <summary>A gaze cursor whose dwell timer confirms, as the app's gaze cursor does.</summary>
    public class DwellCursor : RayCursorDefault
    {
        /// <summary>
        /// The pending dwell, kept so that it can be stopped when the gaze leaves.
        /// </summary>
        private Coroutine dwell;

        public override void StartGazeClickDelay() => StartGazeClickDelay(1500);
        /// <summary>
        /// The delay comes in milliseconds and the wait in seconds, so 1500 becomes 1.5.
        /// </summary>
        public override void StartGazeClickDelay(int customDelayTimeMS) => dwell = StartCoroutine(Dwell(customDelayTimeMS / 1000f));

        public override void StopGazeClickDelay()
        {
            // This is null until a dwell has been started.
            if (dwell != null)
                StopCoroutine(dwell);
        }

        private IEnumerator Dwell(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // Reached only if the dwell was not stopped first.
            ConfirmGazeClick();
        }
    }

    public class InputTests
    {
        private class Rig
        {
            public Transform head;
            public RayInputDevice ray;
            public KeyInputDevice keys;
            public KeyInputReaction keyReaction;
            public Renderer cursorEnd;
        }

        /// <summary>A head looking along +z with a ray device, a cursor and a key device whose reaction binds itself.</summary>
        private static Rig BuildRig<TCursor>(string name = "Head") where TCursor : RayCursorDefault
        {
            var rig = new Rig { head = new GameObject(name).transform };
            // The end marker sits under the cone, so it moves with the cone along the ray.
            GameObject cone = Lib.Child("Cursor", rig.head, Vector3.zero), end = Lib.Child("End", cone.transform, Vector3.zero);
            rig.cursorEnd = end.AddComponent<MeshRenderer>();
            TCursor cursor = cone.AddComponent<TCursor>().Set("rayCone", cone.transform).Set("rayEndCursor", end.transform);
            // A mask of -1 sets every bit, so every layer can be hit.
            rig.ray = rig.head.gameObject.AddComponent<RayInputDevice>().Set("includedLayers", (LayerMask)(-1)).Set("cursor", cursor);
            rig.keys = rig.head.gameObject.AddComponent<KeyInputDevice>();
            // The reaction binds to the key device on the same head.
            rig.keyReaction = rig.head.gameObject.AddComponent<KeyInputReaction>().Set("autoBindSource", rig.head.gameObject);
            return rig;
        }

        /// <summary>After the scene is up: Return is the confirm key.</summary>
        private static void Wire(Rig rig)
        {
            rig.keys.AddKeyAction("Return", InputConstant.Key_Confirm);
            // The ray's confirm comes from the key reaction's confirm action.
            rig.ray.SetConfirmButtonClick(rig.keyReaction);
        }

        private static RayInputReaction Target(string name, Vector3 position, Transform parent = null)
        {
            // The ray hits this unit box collider.
            var go = new GameObject(name, typeof(BoxCollider));
            // The target is parented without keeping its world position, and the world position is
            // set afterwards.
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            return go.AddComponent<RayInputReaction>();
        }

        private static List<string> Watch(params RayInputReaction[] targets)
        {
            var log = new List<string>();
            foreach (RayInputReaction r in targets)
            {
                // The name is captured so that entries read like "Target in".
                string n = r.name + " ";
                r.onRayInEvent.AddListener(() => log.Add(n + "in"));
                r.onRayOutEvent.AddListener(() => log.Add(n + "out"));
                r.onRayDownEvent.AddListener(() => log.Add(n + "down"));
                r.onRayUpEvent.AddListener(() => log.Add(n + "up"));
                r.onConfirmEvent.AddListener(() => log.Add(n + "confirm"));
                r.onBindEvent.AddListener(() => log.Add(n + "bind"));
                r.onUnbindEvent.AddListener(() => log.Add(n + "unbind"));
            }
            return log;
        }

        private static void Press(KeyCode key)
        {
            Input.SimulateKey(key);
            // Two frames: the key goes down in one and up in the next.
            EngineLoop.RunFrames(2);
        }

        [Fact] // A16
        public void RayPointing_EntersTheTarget_AndConfirmsAPressThatStaysOnIt()
        {
            Lib.Reset();
            Rig rig = null;
            RayInputReaction target = null;
            Lib.Scene(() =>
            {
                rig = BuildRig<RayCursorDefault>();
                target = Target("Target", new Vector3(0f, 0f, 5f));
            });
            Wire(rig);
            List<string> log = Watch(target);
            Vector3 stay = Vector3.one;
            target.onRayStayEvent.AddListener(p => stay = p);
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "Target in" }, log);
            // The ray meets the unit box at z 4.5, 0.5 before its centre at z 5. The stay point is
            // given relative to the target: (0, 0, -0.5).
            Assert.Equal(new Vector3(0f, 0f, -0.5f), stay);

            Press(KeyCode.Return);
            // A click gives down, up and confirm, then binds the target.
            Assert.Equal(new[] { "Target in", "Target down", "Target up", "Target confirm", "Target bind" }, log);

            log.Clear();
            // The key is held down while the head turns off the target and back.
            Input.SimulateKey(KeyCode.Return, true);
            EngineLoop.Step();
            rig.head.rotation = Quaternion.Euler(0f, 90f, 0f);
            EngineLoop.Step();
            rig.head.rotation = Quaternion.identity;
            EngineLoop.Step();
            Input.SimulateKey(KeyCode.Return, false);
            EngineLoop.Step();
            // Leaving with the key down gives up, then out. On return there is an in, and the
            // release gives a second up but no confirm.
            Assert.Equal(new[] { "Target down", "Target up", "Target out", "Target in", "Target up" }, log);
        }

        [Theory] // A16
        [InlineData(true, false, false, "Near", false)]
        [InlineData(false, false, false, "Near", true)]
        [InlineData(false, true, false, "Far", true)]
        [InlineData(true, false, true, "Far", true)]
        public void RayPointing_PicksTheTopTarget_ByDistancePriorityAndBlocking(bool nearBlocks, bool nearLow, bool farHigh, string top, bool farHit)
        {
            Lib.Reset();
            Rig rig = null;
            RayInputReaction near = null, far = null;
            Lib.Scene(() =>
            {
                rig = BuildRig<RayCursorDefault>();
                near = Target("Near", new Vector3(0f, 0f, 3f));
                far = Target("Far", new Vector3(0f, 0f, 6f));
                near.blockRay = nearBlocks;
                near.lowPriority = nearLow;
                far.highPriority = farHigh;
            });
            Wire(rig);
            List<string> log = Watch(near, far);
            EngineLoop.Step();
            Assert.Equal(farHit, log.Contains("Far in"));
            // Near is always entered; the closer target confirms unless priority says otherwise.
            Assert.Contains("Near in", log);

            Press(KeyCode.Return);
            // Only one target confirms per click.
            Assert.Equal(new[] { top + " confirm" }, log.Where(l => l.EndsWith("confirm")));
        }

        [Theory] // A17
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void GazeDwell_ConfirmsAfterTheDelay_AndWaitsForAHeadTurnWhenProtected(bool protection, int confirms)
        {
            Lib.Reset();
            Rig rig = null;
            RayInputReaction target = null;
            Lib.Scene(() =>
            {
                rig = BuildRig<DwellCursor>();
                rig.ray.Set("enableGazeClickProtection", protection);
                // The head starts turned away, so the target is entered through a head turn.
                rig.head.rotation = Quaternion.Euler(0f, 90f, 0f);
                target = Target("Target", new Vector3(0f, 0f, 5f));
                // The custom 1000 ms delay replaces the cursor's 1500 ms.
                target.gazeDelayClickConfirm = target.gazeDelayClickConfirmUseCustomTime = true;
                target.gazeDelayClickConfirmCustomTimeMS = 1000;
            });
            rig.ray.SetEnableGazeClick(true);
            List<string> log = Watch(target);
            EngineLoop.Step();
            rig.head.rotation = Quaternion.Euler(0f, 80f, 0f);
            EngineLoop.Step();
            rig.head.rotation = Quaternion.identity;
            // 0.9 s gives no confirm and 1.1 s does, so the 1000 ms custom delay is what counts.
            EngineLoop.RunSeconds(0.9f);
            Assert.DoesNotContain("Target confirm", log);
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal(new[] { "Target in", "Target confirm", "Target bind" }, log);

            // The target leaves and comes back under a still head. Without protection the dwell
            // runs again and confirms a second time; with protection, no confirm comes without a
            // head turn.
            target.gameObject.SetActive(false);
            EngineLoop.Step();
            target.gameObject.SetActive(true);
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal(confirms, log.Count(l => l == "Target confirm"));
        }

        [Fact] // A18
        public void ScreenPointing_HoversAndConfirmsAClick_ButNotADrag()
        {
            Lib.Reset();
            RayInputReaction target = null;
            Lib.Scene(() =>
            {
                var camera = new GameObject("Camera").AddComponent<Camera>();
                camera.gameObject.AddComponent<ScreenInputDevice>().Set("attachedCamera", camera).Set("enableMouse", true).Set("includedLayers", (LayerMask)(-1));
                target = Target("Target", new Vector3(0f, 0f, 5f));
            });
            List<string> log = Watch(target);
            // 960, 540 is the centre of a 1920×1080 screen, which points the default camera along
            // +z at the target.
            Input.mousePosition = new Vector3(960f, 540f);
            EngineLoop.Step();
            Input.SimulateMouseButton(0, true);
            EngineLoop.Step();
            Input.SimulateMouseButton(0, false);
            EngineLoop.Step();
            Assert.Equal(new[] { "Target in", "Target down", "Target up", "Target confirm", "Target bind" }, log);

            log.Clear();
            Input.SimulateMouseButton(0, true);
            EngineLoop.Step();
            // A 30-pixel move while pressed is a drag: an up follows, but no confirm.
            Input.mousePosition = new Vector3(990f, 540f);
            EngineLoop.Step();
            Input.SimulateMouseButton(0, false);
            EngineLoop.Step();
            // Moving the pointer off the target gives out.
            Input.mousePosition = new Vector3(100f, 100f);
            EngineLoop.Step();
            Assert.Equal(new[] { "Target down", "Target up", "Target out" }, log);
        }

        [Fact] // A18
        public void ScreenPointing_OffTarget_GivesRawClicksAndDrags_AndUIBlocksTheRay()
        {
            Lib.Reset();
            RayInputReaction target = null;
            RawScreenInputReaction raw = null;
            Lib.Scene(() =>
            {
                var camera = new GameObject("Camera").AddComponent<Camera>();
                camera.gameObject.AddComponent<ScreenInputDevice>().Set("attachedCamera", camera).Set("enableMouse", true).Set("includedLayers", (LayerMask)(-1));
                raw = new GameObject("Raw").AddComponent<RawScreenInputReaction>().Set("autoBindSource", camera.gameObject);
                new GameObject("EventSystem", typeof(EventSystem), typeof(EventSystemThresholdSetter));
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(GraphicRaycaster)).GetComponent<Canvas>();
                // A 200×200 panel covers the screen centre, so the centre click hits the UI and
                // not the target.
                var panel = new GameObject("Panel", typeof(RectTransform)).AddComponent<Image>();
                panel.transform.SetParent(canvas.transform, false);
                panel.rectTransform.sizeDelta = new Vector2(200f, 200f);
                target = Target("Target", new Vector3(0f, 0f, 5f));
            });
            List<string> log = Watch(target);
            raw.onRawClickEvent.AddListener(p => log.Add("click " + p));
            raw.onRawDragEvent.AddListener(d => log.Add("drag " + d));
            foreach (Vector2 at in new[] { new Vector2(960f, 540f), new Vector2(100f, 100f) })
            {
                Input.mousePosition = at;
                EngineLoop.Step();
                Input.SimulateMouseButton(0, true);
                EngineLoop.Step();
                Input.SimulateMouseButton(0, false);
                EngineLoop.Step();
            }
            // The centre click reaches neither the target nor the raw reaction; only the
            // off-target click at (100, 100) is reported.
            Assert.Equal(new[] { "click " + new Vector2(100f, 100f) }, log);

            log.Clear();
            Input.SimulateMouseButton(0, true);
            EngineLoop.Step();
            for (int i = 0; i < 2; i++)
            {
                // Two 8-pixel moves give two drags of (8, 0) each, and the release after a drag is
                // not a click.
                Input.mousePosition += new Vector3(8f, 0f);
                EngineLoop.Step();
            }
            Input.SimulateMouseButton(0, false);
            EngineLoop.Step();
            Assert.Equal(new[] { "drag " + new Vector2(8f, 0f), "drag " + new Vector2(8f, 0f) }, log);
        }

        [Fact] // A19
        public void RayTargets_KeepOneBinding_AndLeaveWhenTheLastRayLeaves()
        {
            Lib.Reset();
            Rig first = null, second = null;
            RayInputReaction a = null, b = null;
            Lib.Scene(() =>
            {
                // Both rigs stand at the origin looking along +z, so both rays start on A.
                first = BuildRig<RayCursorDefault>("First");
                second = BuildRig<RayCursorDefault>("Second");
                a = Target("A", new Vector3(0f, 0f, 5f));
                b = Target("B", new Vector3(5f, 0f, 0f));
            });
            List<string> log = Watch(a, b);
            EngineLoop.Step();
            // A device keeps one binding. Binding B unbinds A, and binding B again does nothing
            // until duplicateBind allows it.
            first.ray.BindReaction(a);
            first.ray.BindReaction(b);
            first.ray.BindReaction(b);
            b.duplicateBind = true;
            first.ray.BindReaction(b);
            Assert.Equal(new[] { "A in", "A in", "A bind", "A unbind", "B bind", "B bind" }, log);

            log.Clear();
            first.head.rotation = Quaternion.Euler(0f, 90f, 0f);
            EngineLoop.Step();
            // A gets no out while the second ray is still on it.
            Assert.Equal(new[] { "B in" }, log);
            second.head.rotation = Quaternion.Euler(0f, 90f, 0f);
            EngineLoop.Step();
            // A gets its out only when the last ray leaves it.
            Assert.Equal(new[] { "B in", "B in", "A out" }, log);

            log.Clear();
            // Disabling the device unbinds at once, with no frame needed; B gets its in again on
            // the next step after re-enabling.
            first.ray.enabled = false;
            Assert.Equal(new[] { "B unbind" }, log);
            first.ray.enabled = true;
            EngineLoop.Step();
            Assert.Equal(new[] { "B unbind", "B in" }, log);
        }

        /// <summary>
        /// Reports only named keys as down, never up or held, in place of the device's own key
        /// reading.
        /// </summary>
        private class NamedButtons : IKeyInputProcessor
        {
            public readonly HashSet<string> down = new HashSet<string>();
            public bool GetKeyDown(string keyName) => down.Contains(keyName);
            public bool GetKeyUp(string keyName) => false;
            public bool GetKeyHold(string keyName) => false;
        }

        [Fact] // A20
        public void Keys_RaiseDownHoldUpAndClick_ForTheirNamedAction()
        {
            Lib.Reset();
            KeyInputDevice keys = null;
            KeyInputReaction reaction = null;
            Lib.Scene(() =>
            {
                keys = new GameObject("Keys").AddComponent<KeyInputDevice>();
                reaction = new GameObject("Reaction").AddComponent<KeyInputReaction>().Set("autoBindSource", keys.gameObject);
            });
            var log = new List<string>();
            reaction.AddKeyDownUpEvent("Jump", () => log.Add("down"), () => log.Add("up"));
            reaction.AddKeyHoldEvent("Jump", () => log.Add("hold"));
            reaction.AddClickEvent("Jump", () => log.Add("click"));
            reaction.AddClickEvent("Fire", () => log.Add("fire"));
            keys.AddKeyAction("F", "Fire");
            // The defaults are only stored here and take effect on RestoreDefaultKeyAction.
            // NoSuchKey names no key and must not throw.
            keys.SetDefaultKeyAction(new Dictionary<string, string> { { "Space", "Jump" }, { "NoSuchKey", "Fire" } });
            // Space is not mapped yet, so this press logs nothing; the F press gives fire.
            Press(KeyCode.Space);
            Press(KeyCode.F);
            // Restoring keeps only the defaults, so the F mapping added before is gone.
            keys.RestoreDefaultKeyAction();
            Input.SimulateKey(KeyCode.Space, true);
            // The key is held for three frames: down in the first, hold in the other two.
            EngineLoop.RunFrames(3);
            // The release gives up and click; the F press after it logs nothing.
            Input.SimulateKey(KeyCode.Space, false);
            Press(KeyCode.F);
            // While input is paused, the Space press is ignored.
            keys.SetInputPause(true);
            Press(KeyCode.Space);
            keys.SetInputPause(false);
            var named = new NamedButtons();
            // With the processor in place, keys are read by name, so Space down gives down.
            keys.SetInputProcessor(named);
            named.down.Add("Space");
            EngineLoop.Step();
            Assert.Equal(new[] { "fire", "down", "hold", "hold", "up", "click", "down" }, log);
            Assert.Empty(Play.exceptions);
        }

        [Fact] // A21
        public void Axis_ReportsEachChange_AndTriggersOnceAboveTheThreshold()
        {
            Lib.Reset();
            AxisInputDevice axes = null;
            AxisInputReaction reaction = null;
            Lib.Scene(() =>
            {
                axes = new GameObject("Axes").AddComponent<AxisInputDevice>();
                reaction = new GameObject("Reaction").AddComponent<AxisInputReaction>().Set("autoBindSource", axes.gameObject);
            });
            var log = new List<string>();
            reaction.AddAxisValueChangeEvent("Throttle", v => log.Add(v.ToString()));
            reaction.AddAxisActionEvent("Throttle", () => log.Add("trigger"));
            // Axis 3 drives the Throttle action.
            axes.AddAxisActionDict(new Dictionary<int, string> { { 3, "Throttle" } });
            EngineLoop.Step();
            // The repeated 0.5 is no change and is not reported. 0.5 triggers, 0.6 does not
            // trigger again, the drop to 0.2 re-arms it and 0.9 triggers, so the threshold lies
            // above 0.2 and at most 0.5.
            foreach (float value in new[] { 0.1f, 0.5f, 0.5f, 0.6f, 0.2f, 0.9f })
            {
                Input.SimulateAxis(InputConstant.Axis_Name_ID(3), value);
                EngineLoop.Step();
            }
            Assert.Equal(new[] { "0.1", "0.5", "trigger", "0.6", "0.2", "0.9", "trigger" }, log);
        }

        [Fact] // A22
        public void Grab_MovesTheObjectWithTheHand_AndThrowsItOnRelease()
        {
            Lib.Reset();
            GrabInputDevice hand = null;
            GrabInputReaction ball = null;
            KeyInputDevice keys = null;
            KeyInputReaction buttons = null;
            Lib.Scene(() =>
            {
                // A trigger collider on a kinematic body gives the hand overlap events with the
                // ball.
                var handGo = new GameObject("Hand", typeof(BoxCollider));
                handGo.GetComponent<BoxCollider>().isTrigger = true;
                handGo.AddComponent<Rigidbody>().isKinematic = true;
                hand = handGo.AddComponent<GrabInputDevice>();
                keys = handGo.AddComponent<KeyInputDevice>();
                buttons = handGo.AddComponent<KeyInputReaction>().Set("autoBindSource", handGo);
                var ballGo = new GameObject("Ball", typeof(BoxCollider));
                // The ball's unit box touches the hand's at z 0.5.
                ballGo.transform.position = new Vector3(0f, 0f, 0.5f);
                ballGo.AddComponent<Rigidbody>().useGravity = false;
                ball = ballGo.AddComponent<GrabInputReaction>();
            });
            var log = new List<string>();
            ball.onGrabOnEvent.AddListener(() => log.Add("grab"));
            ball.onReleaseEvent.AddListener(() => log.Add("release"));
            hand.replaceControllerEvent += (on, go, text, reaction) => log.Add("replace");
            hand.SetGrabButton(buttons);
            keys.AddKeyAction("G", InputConstant.Key_Grab);
            // A few frames let physics register the overlap before the grab.
            EngineLoop.RunFrames(3);

            Input.SimulateKey(KeyCode.G, true);
            EngineLoop.Step();
            hand.transform.SetPositionAndRotation(new Vector3(1f, 2f, 3f), Quaternion.Euler(0f, 90f, 0f));
            EngineLoop.Step();
            // The ball takes the hand's pose exactly and does not keep its 0.5 offset.
            Assert.True(ball.transform.position == new Vector3(1f, 2f, 3f) && ball.transform.rotation == Quaternion.Euler(0f, 90f, 0f));

            // On release the hand's velocities are handed to the ball's rigidbody.
            hand.SetVelocity(new Vector3(0f, 0f, 4f), Vector3.up);
            Input.SimulateKey(KeyCode.G, false);
            EngineLoop.Step();
            Assert.Equal((new Vector3(0f, 0f, 4f), Vector3.up), (ball.targetRigidbody.velocity, ball.targetRigidbody.angularVelocity));
            // With no key override, the controller is not replaced.
            Assert.Equal(new[] { "grab", "release" }, log);
            Assert.Empty(Play.exceptions);
        }

        private static VRControllerInputCombinerBase BuildController(GameObject model, SimpleSwitchAnimationBase onOffAnim = null)
        {
            GameObject cursorPrefab;
            // The cursor prefab is built as an asset, outside the scene, and the controller clones
            // it.
            using (EngineLoop.BuildAsset())
            {
                cursorPrefab = new GameObject("CursorPrefab");
                GameObject end = Lib.Child("End", cursorPrefab.transform, Vector3.zero);
                end.AddComponent<MeshRenderer>();
                cursorPrefab.AddComponent<RayCursorDefault>().Set("rayCone", cursorPrefab.transform).Set("rayEndCursor", end.transform);
            }
            var controller = new GameObject("RightHand", typeof(BoxCollider));
            controller.GetComponent<BoxCollider>().isTrigger = true;
            controller.AddComponent<Rigidbody>().isKinematic = true;
            model.transform.SetParent(controller.transform, false);
            // The tip, 0.1 in front of the controller, holds the cloned cursor.
            GameObject tip = Lib.Child("Tip", controller.transform, new Vector3(0f, 0f, 0.1f));
            // The layout maps Return to confirm and G to grab; Space is not mapped.
            return controller.AddComponent<VRControllerInputCombinerBase>()
                .Set("controllerKeyInput", controller.AddComponent<KeyInputDevice>())
                .Set("controllerKeyReaction", controller.AddComponent<KeyInputReaction>().Set("autoBindSource", controller))
                .Set("controllerGazeInput", controller.AddComponent<RayInputDevice>().Set("includedLayers", (LayerMask)(-1)))
                .Set("controllerGrabInput", controller.AddComponent<GrabInputDevice>())
                .Set("buttonActionLayoutText", new TextAsset("{\"Return\":\"Confirm\",\"G\":\"Grab\"}"))
                .Set("defaultGOGroup", model)
                .Set("cursorPrefab", cursorPrefab.GetComponent<RayCursorDefault>())
                .Set("cursorRelativeHolder", tip.transform)
                .Set("onOffAnim", onOffAnim);
        }

        [Fact] // A23
        public void Controller_FollowsItsPose_ConfirmsFromItsLayout_AndSwapsKeysWhileHoldingATool()
        {
            Lib.Reset();
            VRControllerInputCombinerBase controller = null;
            GameObject model = null;
            RayInputReaction target = null;
            KeyInputReaction toolKeys = null;
            Lib.Scene(() =>
            {
                model = new GameObject("Model");
                controller = BuildController(model);
                controller.transform.SetParent(new GameObject("Rig").transform, false);
                // The target sits straight ahead of the controller's tracked position (0.1, 0.2).
                target = Target("Target", new Vector3(0.1f, 0.2f, 5f));
                var tool = new GameObject("Tool", typeof(BoxCollider));
                tool.transform.position = new Vector3(0.1f, 0.2f, 0.3f);
                toolKeys = tool.AddComponent<KeyInputReaction>();
                GrabInputReaction grab = tool.AddComponent<GrabInputReaction>();
                // While the tool is held, its key map replaces the controller's: G still grabs,
                // Space fires and Return is not mapped.
                grab.overrideKeyInput = true;
                grab.newKeyInputDictText = new TextAsset("{\"G\":\"Grab\",\"Space\":\"Fire\"}");
                grab.newKeyReaction = toolKeys;
            });
            // The tracked pose becomes the controller's local position under the rig.
            InputTracking.SetLocalPose(XRNode.RightHand, new Vector3(0.1f, 0.2f, 0.3f), Quaternion.identity);
            List<string> log = Watch(target);
            toolKeys.AddClickEvent("Fire", () => log.Add("fire"));
            EngineLoop.RunFrames(3);

            Transform tip = controller.transform.Find("Tip");
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), controller.transform.localPosition);
            // The cursor clone sits at the tip itself.
            Assert.Equal(Vector3.zero, tip.GetChild(0).localPosition);
            Assert.NotNull(tip.GetComponentInChildren<RayCursorDefault>());
            Press(KeyCode.Return);
            // Space is not in the controller's layout, so it logs nothing here.
            Press(KeyCode.Space);
            Assert.Equal(new[] { "Target in", "Target down", "Target up", "Target confirm", "Target bind" }, log);

            log.Clear();
            Input.SimulateKey(KeyCode.G, true);
            EngineLoop.Step();
            // Holding the tool hides the controller's model.
            Assert.False(model.activeSelf);
            Press(KeyCode.Space);
            Press(KeyCode.Return);
            Input.SimulateKey(KeyCode.G, false);
            EngineLoop.Step();
            Assert.True(model.activeSelf);
            Press(KeyCode.Space);
            Press(KeyCode.Return);
            // While the tool is held, Space fires and Return gives nothing. After release Return
            // clicks again, with no new in or bind, because the target stayed entered and bound.
            Assert.Equal(new[] { "fire", "Target down", "Target up", "Target confirm" }, log);
            Assert.Empty(Play.exceptions);
        }

        [Fact] // A23
        public void Controller_FadesItsModelAndCursor_OutAndBackIn()
        {
            Lib.Reset();
            VRControllerInputCombinerBase controller = null;
            MeshRenderer renderer = null;
            var opaque = new Material(Shader.Find("Standard"));
            var fade = new Material(Shader.Find("Standard"));
            fade.SetFloat("_Mode", 2f);
            Lib.Scene(() =>
            {
                var model = new GameObject("Model");
                renderer = model.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = opaque;
                var shader = model.AddComponent<StandardShaderEditingWrapper>().Set("defaultMat", opaque).Set("fadeMat", fade);
                var anim = new GameObject("Anim").AddComponent<VRControllerOnOffAnim>().Set("meshShaderWrapper", shader).Set("useDisableRender", true);
                controller = BuildController(model, anim);
            });
            EngineLoop.Step();
            RayCursorDefault cursor = controller.GetComponentInChildren<RayCursorDefault>(true);

            controller.SetShowController(false);
            // Five frames in, the fade material is on and partly transparent.
            EngineLoop.RunFrames(5);
            Assert.Same(fade, renderer.sharedMaterial);
            Assert.InRange(fade.color.a, 0.05f, 0.95f);
            EngineLoop.RunSeconds(1f);
            // Fully faded out: the renderer is off, alpha is 0 and the cursor is hidden.
            Assert.Equal((false, 0f, false), (renderer.enabled, fade.color.a, cursor.gameObject.activeSelf));

            controller.SetShowController(true);
            EngineLoop.RunSeconds(1f);
            Assert.Equal((true, true), (renderer.enabled, cursor.gameObject.activeSelf));
            // After fading back in, the opaque material is restored.
            Assert.Same(opaque, renderer.sharedMaterial);
        }

        [Theory] // A24
        [InlineData("self", 5, 6)]
        [InlineData("parent renderer", 5, 6)]
        [InlineData("parent canvas", 7, 8)]
        public void RayCursor_SitsBeforeTheHit_SortedAboveTheSurface(string source, int surfaceOrder, int cursorOrder)
        {
            Lib.Reset();
            Rig rig = null;
            Lib.Scene(() =>
            {
                rig = BuildRig<RayCursorDefault>();
                var parent = new GameObject("Surface");
                if (source == "parent canvas")
                {
                    Canvas canvas = parent.AddComponent<Canvas>();
                    canvas.renderMode = RenderMode.WorldSpace;
                    canvas.sortingLayerID = 3;
                    canvas.sortingOrder = surfaceOrder;
                }
                // The unit box at 2.5 is hit at 2.0.
                RayInputReaction target = Target("Target", new Vector3(0f, 0f, 2.5f), parent.transform);
                target.autoSetSurfaceSorting = true;
                target.autoSetDeepSearch = source != "self";
                if (source != "parent canvas")
                {
                    Renderer surface = (source == "self" ? target.gameObject : parent).AddComponent<MeshRenderer>();
                    surface.sortingLayerID = 3;
                    surface.sortingOrder = surfaceOrder;
                }
            });
            EngineLoop.RunFrames(2);
            Transform end = rig.cursorEnd.transform;
            Assert.Equal((3, cursorOrder), (rig.cursorEnd.sortingLayerID, rig.cursorEnd.sortingOrder));
            // The cursor end sits 0.05 before the hit: 2.0 - 0.05 = 1.95. Its scale is distance ×
            // 0.04 = 0.078.
            Assert.Equal(new Vector3(0f, 0f, 1.95f), end.localPosition);
            Assert.Equal(Vector3.one * (1.95f * 0.04f), end.localScale);

            rig.head.rotation = Quaternion.Euler(0f, 90f, 0f);
            EngineLoop.Step();
            // With no hit the sorting goes back to (0, 0), and the end sits at 4.95, 0.05 short of
            // a 5 m ray.
            Assert.Equal((0, 0), (rig.cursorEnd.sortingLayerID, rig.cursorEnd.sortingOrder));
            Assert.Equal(new Vector3(0f, 0f, 4.95f), end.localPosition);
        }

        [Fact] // A25
        public void WorldButton_IsPressedByARayConfirm_OnItsRectCollider()
        {
            Lib.Reset();
            Rig rig = null;
            Button button = null;
            BoxCollider box = null;
            Lib.Scene(() =>
            {
                rig = BuildRig<RayCursorDefault>();
                // At 0.01 scale the 200×100 button, with its pivot at the corner, spans x 0 to 2
                // and y 0 to 1 at z 5. The head at (1, 0.5) therefore points at its centre.
                rig.head.position = new Vector3(1f, 0.5f, 0f);
                var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.transform.SetPositionAndRotation(new Vector3(0f, 0f, 5f), Quaternion.identity);
                canvas.transform.localScale = Vector3.one * 0.01f;
                var go = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(BoxCollider), typeof(UIColliderSetter));
                go.transform.SetParent(canvas.transform, false);
                ((RectTransform)go.transform).sizeDelta = new Vector2(200f, 100f);
                ((RectTransform)go.transform).pivot = Vector2.zero;
                button = go.AddComponent<Button>();
                box = go.GetComponent<BoxCollider>();
                go.AddComponent<RayInputReaction>();
                go.AddComponent<ButtonWrapper>();
            });
            Wire(rig);
            var reaction = button.GetComponent<RayInputReaction>();
            reaction.onConfirmEvent.AddListener(button.GetComponent<ButtonWrapper>().Click);
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            EngineLoop.Step();
            // The collider setter fits the box to the rect as a trigger: size (200, 100), with the
            // centre moved to (100, 50) by the corner pivot.
            Assert.Equal((new Vector3(200f, 100f, 1f), new Vector3(100f, 50f, 0f), true), (box.size, box.center, box.isTrigger));

            Press(KeyCode.Return);
            // A button that is not interactable ignores the confirm.
            button.interactable = false;
            Press(KeyCode.Return);
            Assert.Equal(1, clicks);
            ((RectTransform)button.transform).sizeDelta = new Vector2(300f, 100f);
            // The box follows the resized rect on the next step.
            EngineLoop.Step();
            Assert.Equal(new Vector3(300f, 100f, 1f), box.size);
        }

        [Fact] // A25
        public void Wrappers_FlipTheToggle_OpenAndCloseTheList_AndScrollAtSpeed()
        {
            Lib.Reset();
            Toggle toggle = null;
            ModifiedDropdownUI dropdown = null;
            ScrollRect scroll = null;
            Canvas canvas = null;
            Lib.Scene(() =>
            {
                canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
                toggle = new GameObject("Toggle", typeof(RectTransform), typeof(ToggleWrapper)).GetComponent<Toggle>();
                var template = new GameObject("Template", typeof(RectTransform));
                var item = new GameObject("Item", typeof(RectTransform), typeof(Toggle));
                Lib.Child("Label", item.transform, Vector3.zero).AddComponent<Text>();
                item.transform.SetParent(template.transform, false);
                var go = new GameObject("Dropdown", typeof(RectTransform));
                go.transform.SetParent(canvas.transform, false);
                template.transform.SetParent(go.transform, false);
                dropdown = go.AddComponent<ModifiedDropdownUI>();
                dropdown.template = (RectTransform)template.transform;
                dropdown.AddOptions(new List<string> { "A", "B" });
                go.AddComponent<DropdownWrapper>();
                scroll = new GameObject("Scroll", typeof(RectTransform)).AddComponent<ScrollRect>();
                scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
                scroll.content.SetParent(scroll.transform, false);
                scroll.movementType = ScrollRect.MovementType.Unrestricted;
                scroll.gameObject.AddComponent<ScrollRectWrapper>();
            });
            EngineLoop.Step();
            toggle.GetComponent<ToggleWrapper>().Click();
            Assert.True(toggle.isOn);

            var wrapper = dropdown.GetComponent<DropdownWrapper>();
            var shown = new List<bool>();
            // The wrapper is told when the list closes, so its dropdownShowing follows closes made
            // outside it.
            dropdown.OnDropdownShowEvent += show =>
            {
                shown.Add(show);
                if (!show)
                    wrapper.SetShowDropdownList(false);
            };
            wrapper.Click();
            Assert.True(dropdown.IsExpanded && wrapper.dropdownShowing);
            // The dropdown puts its blocker under the canvas, and clicking the blocker closes the
            // list.
            canvas.transform.Find("Blocker").GetComponent<Button>().onClick.Invoke();
            Assert.False(dropdown.IsExpanded || wrapper.dropdownShowing);
            wrapper.Click();
            EngineLoop.Step();
            // Choosing B closes the list and sets value 1.
            dropdown.GetComponentsInChildren<Toggle>().Single(t => t.name.EndsWith(": B")).isOn = true;
            Assert.Equal((1, false, false), (dropdown.value, dropdown.IsExpanded, wrapper.dropdownShowing));
            wrapper.Click();
            wrapper.Click();
            // Each open and each close is reported once: three of each.
            Assert.Equal(new[] { true, false, true, false, true, false }, shown);

            var scroller = scroll.GetComponent<ScrollRectWrapper>();
            scroller.AutoScrollDown();
            EngineLoop.RunSeconds(1f);
            scroller.StopScroll();
            float y = scroll.content.anchoredPosition.y;
            EngineLoop.RunSeconds(0.5f);
            // About 50 units in one second, roughly 50 per second; after the stop the position
            // holds.
            Assert.InRange(y, 48f, 52f);
            Assert.Equal(y, scroll.content.anchoredPosition.y);
        }
    }
}
