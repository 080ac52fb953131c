/*
 * Maps key names to action names and, each frame, sends key down, up, click and hold events for
 * those actions to the bound key reactions. Key state comes from an IKeyInputProcessor, which
 * defaults to one backed by Unity's Input, so key names must be ones that processor understands.
 * Awake creates the maps. SetDefaultKeyAction stores a fallback layout that
 * RestoreDefaultKeyAction reapplies. A per-key timer starts at 0 on key down and grows by the
 * frame time while the key is held, and it decides whether a release counts as a click. While
 * paused, no key is read at all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public class KeyInputDevice : InputDevice, IInputSource<KeyInputReaction>
    {
        /// <summary>
        /// Call SetInputProcessor before Start to replace the default; Start fills this only while
        /// it is still null.
        /// </summary>
        protected IKeyInputProcessor inputProcessor;

        protected Dictionary<string, string> defaultKeyActionDict;
        protected Dictionary<string, string> keyActionDict;
        /// <summary>
        /// Seconds each key has been held since its last key down.
        /// </summary>
        protected Dictionary<string, float> keyDownTimeDict;

        #region 属性
        protected float clickTime { get { return InputConstant.Key_Input_ClickTime; } }

        protected bool unlimitedClickTime { get { return InputConstant.Key_Input_ClickTime_Unlimit; } }
        #endregion

        #region 生成的反应
        protected HashSet<KeyInputReaction> bindedKeyReactionSet = new HashSet<KeyInputReaction>();
        #endregion

        #region Unity回调函数
        protected override void Awake()
        {
            base.Awake();
            keyActionDict = new Dictionary<string, string>();
            keyDownTimeDict = new Dictionary<string, float>();
        }

        void Start()
        {
            // Use default processor if not specified.
            if (inputProcessor == null) { inputProcessor = new UnityKeyInputProcessor(); }
        }

        void Update()
        {
            if (isPause) { return; }

            // Copies: a reaction may swap the key layout and the bound reactions (a grab with
            // overrideKeyInput).
            foreach (KeyValuePair<string, string> pair in new List<KeyValuePair<string, string>>(keyActionDict))
            {
                // Key Down()
                if (inputProcessor.GetKeyDown(pair.Key))
                {
                    // The timer resets here so hold time is measured from this press. Down, up and
                    // hold are checked in that order and only one fires per key per frame, so the
                    // press frame adds no hold time.
                    keyDownTimeDict[pair.Key] = 0.0f;
                    foreach (KeyInputReaction reaction in new List<KeyInputReaction>(bindedKeyReactionSet))
                    { reaction.KeyDown(pair.Value); }
                }

                // Key Up() and Key Click()
                else if (inputProcessor.GetKeyUp(pair.Key))
                {
                    // With the unlimited flag set to true, every release is also a click.
                    // Otherwise a release clicks only when held under 0.35 s; for example, 0.2 s
                    // clicks and 0.5 s does not.
                    bool isClick = unlimitedClickTime || keyDownTimeDict[pair.Key] < clickTime;
                    foreach (KeyInputReaction reaction in new List<KeyInputReaction>(bindedKeyReactionSet))
                    {
                        reaction.KeyUp(pair.Value);
                        if (isClick) { reaction.KeyClick(pair.Value); }
                    }
                }

                // Key Hold()
                else if (inputProcessor.GetKeyHold(pair.Key))
                {
                    // Adds this frame's duration, so after ten frames of 0.02 s the key has been
                    // held for 0.2 s.
                    keyDownTimeDict[pair.Key] += Time.deltaTime;
                    foreach (KeyInputReaction reaction in new List<KeyInputReaction>(bindedKeyReactionSet))
                    { reaction.KeyHold(pair.Value); }
                }
            }
        }
        #endregion

        public void SetInputProcessor(IKeyInputProcessor newProcessor) { inputProcessor = newProcessor; }
        public void SetDefaultKeyAction(Dictionary<string, string> newDict)
        {
            defaultKeyActionDict = newDict;
            // Defaults are applied at once only when no keys are mapped yet; otherwise they wait
            // for RestoreDefaultKeyAction. Awake must have run first, because keyActionDict is
            // read here.
            if (keyActionDict.Count <= 0) { AddKeyActionDict(defaultKeyActionDict); }
        }

        public void AddKeyAction(string kc, string actionName)
        {
            // Re-adding a key replaces its action and resets its timer.
            keyActionDict[kc] = actionName;
            keyDownTimeDict[kc] = 0.0f;
        }

        public void AddKeyActionDict(Dictionary<string, string> newDict)
        {
            foreach (KeyValuePair<string, string> pair in newDict)
            { AddKeyAction(pair.Key, pair.Value); }
        }

        public void ClearAllKeys()
        {
            keyActionDict.Clear();
            keyDownTimeDict.Clear();
        }

        public void RestoreDefaultKeyAction()
        {
            // Without stored defaults, the current layout is left unchanged.
            if (null == defaultKeyActionDict) { return; }
            ClearAllKeys();
            AddKeyActionDict(defaultKeyActionDict);
        }


        public void BindReaction(KeyInputReaction reaction) { BindReactionBase(reaction); }

        public void UnbindReaction(KeyInputReaction reaction) { UnbindReactionBase(reaction); }

        protected override void RefreshAllReaction() { RefreshBindedReaction<KeyInputReaction>(); }
        protected override void ClearAllReaction() { ClearBindedReaction<KeyInputReaction>(); }
        protected override HashSet<T> GetBindedReactionSet<T>() { return bindedKeyReactionSet as HashSet<T>; }
    }
}
