/*
 * Turns mouse and touch input into events for two kinds of reactions. Each Update, unless paused,
 * the mouse path or else the touch path casts a camera ray, diffs the reactions under the pointer
 * against the previous set to call RayIn and RayOut, and on a release that moved less than the
 * drag threshold calls Confirm and binds that reaction in place of the previous binding. The same
 * frame's press state and position then drive raw screen events: bound RawScreenInputReaction
 * objects get RawClick on a short tap and RawDrag once movement passes the EventSystem threshold.
 * Awake creates every set and dictionary, so it must run before any binding.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace GalvaRio.CustomInput
{
    /// <summary>
    /// Screen input device, handles mouse and touch input and raises reaction events when triggered
    /// </summary>
    public class ScreenInputDevice : InputDevice, IInputSource<RayInputReaction>, IInputSource<RawScreenInputReaction>
    {
        private const float CLICK_TIME = 0.3f;

        [Space(10)]

        [SerializeField]
        [Range(0.06f, 0.3f)]
        private float thresholdInch = 0.15f;

        /// <summary>
        /// Fallback drag threshold in pixels, kept when Screen.dpi reports 0; accumulated pointer
        /// or touch movement below it counts as a click.
        /// </summary>
        private float pixelDragThreshold = 15;

        [SerializeField] private Camera attachedCamera;
        [SerializeField] private bool enableTouch;
        [SerializeField] private bool enableMouse;
        [Space(10)]
        [SerializeField] private float rayLength = 100f;
        [SerializeField] private LayerMask includedLayers;

        [Header("Debug")]
        [SerializeField] private bool showDebugRay = false;

        /// <summary>
        /// Set by each Awake, so the last device to wake wins; an error is logged when one already
        /// existed.
        /// </summary>
        public static ScreenInputDevice instance { get; private set; }

        protected HashSet<RayInputReaction> bindedRayReaction;

        protected HashSet<RawScreenInputReaction> bindedRawScreenInputReaction;

        #region Ray Events

        /// <summary>
        /// Scratch set refilled by each pointer or touch raycast and reused across frames.
        /// </summary>
        private HashSet<RayInputReaction> activeReaction;

        /// <summary>
        /// Filled by the raycast made on a raw press; only its count is read.
        /// </summary>
        private HashSet<RayInputReaction> rawInputReactionTest;

        // For Mouse/ StandaloneInputDevice
        private HashSet<RayInputReaction> pointerCurrentReaction;
        /// <summary>
        /// Pixels the mouse moved while button 0 was held, summed frame by frame; reset on press
        /// and release.
        /// </summary>
        private float pointerDownDistance = 0f;
        private Vector2 lastPointerPosition;

        // For Touch Input Detection
        private Dictionary<int, HashSet<RayInputReaction>> touchDict;
        /// <summary>
        /// Per finger, movement summed since Began, plus a penalty each frame the reactions under
        /// the finger change.
        /// </summary>
        private Dictionary<int, float> touchDistanceDict;

        #endregion

        #region Raw Screen Input Event.
        /// <summary>
        /// Lets Awake skip its zero-padding default when SetScreenEdge has already run.
        /// </summary>
        bool screenEdgeChanged = false;
        /// <summary>
        /// Exclusive bounds, in screen pixels, of the central area where raw clicks count.
        /// </summary>
        Vector2 minCenterAreaPoint;
        Vector2 maxCenterAreaPoint;

        float rawInputMovedDistance = 0.0f;
        float rawInputDownTime = 0.0f;
        Vector2 rawInputLastPosition;

        /// <summary>
        /// True when the current press began over UI or a ray reaction; such a press never yields
        /// RawClick.
        /// </summary>
        bool rawInputOnUISelectable = false;

        #endregion

        protected override void Awake()
        {
            base.Awake();

            if (ScreenInputDevice.instance != null)
            {
                Debug.LogError("ScreenInputDevice.Awake(): More than one ScreenInputDevice is initiated!");
            }
            ScreenInputDevice.instance = this;

            this.bindedRayReaction = new HashSet<RayInputReaction>();
            this.bindedRawScreenInputReaction = new HashSet<RawScreenInputReaction>();

            this.activeReaction = new HashSet<RayInputReaction>();
            this.rawInputReactionTest = new HashSet<RayInputReaction>();
            
            this.pointerCurrentReaction = new HashSet<RayInputReaction>();
            this.touchDict = new Dictionary<int, HashSet<RayInputReaction>>();
            this.touchDistanceDict = new Dictionary<int, float>();

            
            if(!screenEdgeChanged)
            {
                SetScreenEdge(0.0f, 0.0f);
            }

            // Drag threshold in pixels from the inspector inch value, e.g. 0.15 in at 160 dpi
            // gives 24 px. Screen.dpi can be 0 on some platforms, in which case the default is kept.
            if (Screen.dpi > 0)
                pixelDragThreshold = thresholdInch * Screen.dpi;
        }

        public void SwitchEventCamera(Camera newCam)
        {
            attachedCamera = newCam;
        }

        /// <summary>
        /// Sends RayOut to every reaction under the mouse and each tracked finger, unbinds all ray
        /// reactions and resets movement tracking; bound raw screen reactions are kept.
        /// </summary>
        protected override void ClearAllReaction()
        {  
            ReleaseAllGazeInputReaction(pointerCurrentReaction);
            pointerCurrentReaction.Clear();
            foreach(var dictItem in touchDict.Values)
            {
                ReleaseAllGazeInputReaction(dictItem);
            }

            foreach (var rayReaction in bindedRayReaction)
            {
                rayReaction.Unbind();
            }
            this.ClearBindedReaction<RayInputReaction>();


            pointerDownDistance = 0f;
            touchDict.Clear();
            touchDistanceDict.Clear();
        }

        private void ReleaseAllGazeInputReaction(IEnumerable<RayInputReaction> girSet)
        {
            foreach (RayInputReaction rayReaction in girSet)
            {
                rayReaction.RayOut(this.deviceID);
            }
        }

        /// <summary>
        /// Maps T to its backing set so the base-class helpers work on it; any other T gets null.
        /// </summary>
        protected override HashSet<T> GetBindedReactionSet<T>()
        {
            System.Type type = typeof(T);
            if (type == typeof(RayInputReaction))
            {
                return this.bindedRayReaction as HashSet<T>;
            }
            else if(type == typeof(RawScreenInputReaction))
            {
                return this.bindedRawScreenInputReaction as HashSet<T>;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// If already bound, Bind is repeated only when the reaction allows duplicate binds.
        /// Otherwise each bound ray reaction is unbound first, so the new one becomes the binding.
        /// </summary>
        public void BindReaction(RayInputReaction reaction)
        {
            if (bindedRayReaction.Contains(reaction))
            {
                if (reaction.duplicateBind)
                    reaction.Bind();
                return; // No Action!
            }

            // Removes one entry per pass through UnbindReaction so each gets its Unbind call;
            // stops when the set is empty or its first entry is null.
            while (bindedRayReaction.Count > 0 && bindedRayReaction.First() != null)
                UnbindReaction(bindedRayReaction.First());

            this.BindReactionBase<RayInputReaction>(reaction);
            reaction.Bind();
        }

        public void UnbindReaction(RayInputReaction reaction)
        {
            this.UnbindReactionBase<RayInputReaction>(reaction);
            reaction.Unbind();
        }

        /// <summary>
        /// Raw screen reactions accumulate; every bound one receives each click and drag.
        /// </summary>
        public void BindReaction(RawScreenInputReaction reaction)
        {
            this.BindReactionBase<RawScreenInputReaction>(reaction);
        }

        public void UnbindReaction(RawScreenInputReaction reaction)
        {
            this.UnbindReactionBase<RawScreenInputReaction>(reaction);
        }

        protected override void RefreshAllReaction()
        {
            this.RefreshBindedReaction<RayInputReaction>();
            this.RefreshBindedReaction<RawScreenInputReaction>();
        }

        /// <summary>
        /// Padding is a per-side fraction of the screen, truncated to whole pixels. E.g. 0.1 and
        /// 0.05 on 1920x1080 give 192 and 54 px, so the area runs from (192,54) to (1728,1026).
        /// Screen size is read at call time and kept until the next call.
        /// </summary>
        public void SetScreenEdge(float widthPaddingPercent, float heightPaddingPercent)
        {
            int widthPadding = (int)(UnityEngine.Screen.width * widthPaddingPercent);
            int heightPadding = (int)(UnityEngine.Screen.height * heightPaddingPercent);

            this.minCenterAreaPoint = new Vector2(widthPadding, heightPadding);
            this.maxCenterAreaPoint = new Vector2(UnityEngine.Screen.width - widthPadding, UnityEngine.Screen.height - heightPadding);

            screenEdgeChanged = true;
        }

        void Update()
        {
            // While paused no ray or raw events fire and no movement is accumulated.
            if (isPause)
            {
                return;
            }

            // Pointer
            if (enableMouse && Input.mousePresent)
            {
                // Touch rays are handled only when the mouse is disabled or absent.
                Update_PointerRay();
            }
            else if (enableTouch && Input.touchSupported && Input.touchCount > 0)
            {
                Update_TouchRay();
            }

            // Raw Screen Event
            InputStatus status = InputStatus.empty;
            // Down is tested before up and hold, so a frame reports at most one status; with none
            // it stays empty and the raw handler does nothing.
            if (IsInputDown())
            {
                status = InputStatus.down;
            }
            else if (IsInputUp())
            {
                status = InputStatus.up;
            }
            else if (IsInputHold())
            {
                status = InputStatus.hold;
            }
            Update_RawScreenEvent(status, this.GetInputPosition());
        }

        /// <summary>
        /// Raycasts only when the pointer is not over UI, so UI hides the reactions behind it and
        /// they receive RayOut.
        /// </summary>
        private void Update_PointerRay()
        {
            activeReaction.Clear();
            RayInputReaction firstGIR = null;
            Vector3 firstPoint = Vector3.zero;
            if (!this.IsPointOverInteractableUI(Input.mousePosition))
            {
                InputUtility.GetRaycastResult(attachedCamera.ScreenPointToRay(Input.mousePosition), rayLength, includedLayers, ref activeReaction, out firstGIR, out firstPoint, showDebugRay);
            }

            {
                // [Step.1 - Check Ray Enter/Exit and Call Function]
                // Ray Enter: Pass the items in activeReaction that is not in lastRayReaction
                HashSet<RayInputReaction> enter = RayInputReaction.RequestHashSet();
                // enter is this frame's hits minus the previous set; exit below is the previous
                // set minus this frame's hits.
                GalvaRioUtility.HashsetUnion(enter, activeReaction);
                GalvaRioUtility.HashsetExcept(enter, pointerCurrentReaction);
                foreach (RayInputReaction girEnter in enter)
                {
                    girEnter.RayIn(this.deviceID);
                }

                // Ray Exit: Pass the items in lastRayReaction that is not in activeReaction
                HashSet<RayInputReaction> exit = RayInputReaction.RequestHashSet();
                GalvaRioUtility.HashsetUnion(exit, pointerCurrentReaction);
                GalvaRioUtility.HashsetExcept(exit, activeReaction);
                foreach (RayInputReaction girExit in exit)
                {
                    girExit.RayOut(this.deviceID);
                }
                //　Refresh current set
                pointerCurrentReaction.Clear();
                // Now mirrors this frame's hits; press, release and ClearAllReaction all act on
                // this set.
                GalvaRioUtility.HashsetUnion(pointerCurrentReaction, activeReaction);

                RayInputReaction.RecycleHashSet(exit);
                RayInputReaction.RecycleHashSet(enter);
            }

          
            // Only the priority winner gets RayStay, with the hit point converted into its local
            // space.
            if (RayInputReaction.IsReactionAlive(firstGIR))
                firstGIR.RayStay(this.deviceID, firstGIR.transform.InverseTransformPoint(firstPoint));

            if (Input.GetMouseButtonDown(0))
            {
                pointerDownDistance = 0;
                foreach (RayInputReaction girPressDown in pointerCurrentReaction)
                {
                    girPressDown.RayDown();
                }
            }
            else if (Input.GetMouseButton(0))
            {
                // lastPointerPosition is updated at the end of every call, so each step adds only
                // the distance moved since the last frame.
                pointerDownDistance += Vector2.Distance(Input.mousePosition, lastPointerPosition);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // E.g. with a 24 px threshold, moves of 10 and 8 px total 18 and count as a click;
                // 30 px is a drag and only RayUp fires.
                bool isClick = pointerDownDistance < pixelDragThreshold;
                foreach (RayInputReaction girPressUp in pointerCurrentReaction)
                {
                    girPressUp.RayUp();
                    if (isClick)
                    {
                        girPressUp.Confirm();
                        // Each BindReaction unbinds the previous binding, so with several
                        // reactions under the pointer the last one iterated stays bound.
                        this.BindReaction(girPressUp);
                    }
                }
                pointerDownDistance = 0f;
            }
            lastPointerPosition = Input.mousePosition;
        }

        private void Update_TouchRay()
        {
            // Simple Version:
            // [1. First Touch Detected]
            // Call RayIn() + RayDown() and assign the ReactionSet to touchDict[fingerId]@thisFrame
            // [2. Each Finger Move] 
            // Call RayIn()/ RayDown() for the Reactions in Dictionary.[Fingid].activeReaction that is not in touchdict[Fingid].originReaction
            // then refresh the Dictionary.[Fingid].originReaction == Dictionary.[Fingid].activeReaction
            // [3. Each Finger Released]
            // Call RayOut() for all reaction and trigger Confirm() and bind for originReaction if touchDistance is short enough

            UnityEngine.Touch touch = Input.GetTouch(0);
            // Only the first touch is tracked each frame; other fingers are ignored.
            int fingerId = touch.fingerId;
            
            if (!this.IsPointOverInteractableUI(touch.position))
            {
                // This overload clears activeReaction itself; the else branch clears it when UI
                // covers the point.
                InputUtility.GetRaycastResult(attachedCamera.ScreenPointToRay(touch.position.ToVector3(0f)), rayLength, includedLayers, ref activeReaction, showDebugRay);
            }
            else
            {
                activeReaction.Clear();
            }

            // [1. First Touch Detected]
            if (touch.phase == TouchPhase.Began)
            {
                // Reuses the finger's set if one remains, otherwise takes a pooled one.
                if (!touchDict.ContainsKey(fingerId))
                    touchDict[fingerId] = RayInputReaction.RequestHashSet();
                else
                    touchDict[fingerId].Clear();

                // Update active reaction to touchDict.origin
                touchDict[fingerId].UnionWith(activeReaction);

                // Reset touch distance
                touchDistanceDict[fingerId] = 0;

                // Call In and Down
                foreach (RayInputReaction girEnter in touchDict[fingerId])
                {
                    girEnter.RayIn(this.deviceID);
                    girEnter.RayDown();
                }
            }

            // [2. Each Finger Move] 
            else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
            {
                // A finger with no entry, because its Began was not seen or ClearAllReaction ran,
                // is ignored until release.
                if (!touchDict.ContainsKey(fingerId))
                    return;

                touchDistanceDict[fingerId] += touch.deltaPosition.magnitude;

                // If origin ray reaction changes, set distance to say it's a drag
                if (!touchDict[fingerId].SetEquals(activeReaction))
                {
                    // A change in the reactions under the finger forces a drag: with a 24 px
                    // threshold this adds 48, so the release can no longer be a click.
                    touchDistanceDict[fingerId] += pixelDragThreshold * 2;
                }

                {
                    // [Step.1 - Check Ray Enter/Exit and Call Function]
                    // Ray Enter: Pass the items in activeReaction that is not in lastRayReaction
                    HashSet<RayInputReaction> enter = RayInputReaction.RequestHashSet();
                    GalvaRioUtility.HashsetUnion(enter, activeReaction);
                    GalvaRioUtility.HashsetExcept(enter, touchDict[fingerId]);
                    foreach (RayInputReaction girEnter in enter)
                    {
                        girEnter.RayIn(this.deviceID);
                        // Unlike the mouse path, newly entered reactions also get RayDown because
                        // the finger is already pressed.
                        girEnter.RayDown();
                    }

                    // Ray Exit: Pass the items in lastRayReaction that is not in activeReaction
                    HashSet<RayInputReaction> exit = RayInputReaction.RequestHashSet();
                    GalvaRioUtility.HashsetUnion(exit, touchDict[fingerId]);
                    GalvaRioUtility.HashsetExcept(exit, activeReaction);
                    foreach (RayInputReaction girExit in exit)
                    {
                        girExit.RayOut(this.deviceID);
                    }
                    //　Refresh current set
                    if (!touchDict.ContainsKey(fingerId))
                        touchDict[fingerId] = RayInputReaction.RequestHashSet();
                    else
                        touchDict[fingerId].Clear();
                    touchDict[fingerId].UnionWith(activeReaction);

                    RayInputReaction.RecycleHashSet(exit);
                    RayInputReaction.RecycleHashSet(enter);       
                }
            }
            
            // [3. Each Finger Released]
            else
            {
                // Every other phase, Ended or Canceled, is treated as a release.
                if(!touchDict.ContainsKey(fingerId))
                    return;

                // Confirm and bind happen before RayOut for each reaction; the finger's entries
                // are then dropped so the next Began starts fresh.
                bool isClick = touchDistanceDict[fingerId] < pixelDragThreshold;

                foreach (RayInputReaction girPressUp in touchDict[fingerId])
                {
                    if (isClick)
                    {
                        girPressUp.Confirm();
                        this.BindReaction(girPressUp);
                    }
                    girPressUp.RayOut(this.deviceID);
                }
                touchDict.Remove(fingerId);
                touchDistanceDict.Remove(fingerId);
            }
        }

        /// <summary>
        /// The click buffer is the EventSystem's drag threshold, or 20 px when no EventSystem
        /// exists.
        /// </summary>
        private void Update_RawScreenEvent(InputStatus status, Vector2 inputPosition)
        {
            float clickBuffer = 20.0f;
            if (EventSystem.current != null)
                clickBuffer = EventSystem.current.pixelDragThreshold;

            if (status == InputStatus.down)
            {
                // Check OnUISelected
                {
                    rawInputReactionTest.Clear();
                    // Any ray reaction at the press point counts like UI and keeps this press from
                    // producing a click.
                    InputUtility.GetRaycastResult(attachedCamera.ScreenPointToRay(inputPosition), rayLength, includedLayers, ref rawInputReactionTest);
                }

                rawInputMovedDistance = 0.0f;
                rawInputDownTime = 0.0f;
                rawInputLastPosition = inputPosition;
                rawInputOnUISelectable = IsPointOverInteractableUI(inputPosition) || rawInputReactionTest.Count > 0;
            }
            else if (status == InputStatus.up)
            {
                // A click needs bound raw reactions, total movement within the buffer, release
                // inside the central area, and a press that did not begin on UI or a ray reaction.
                if (this.bindedRawScreenInputReaction.Count > 0 &&
                    rawInputMovedDistance <= clickBuffer &&
                    this.IsPointAtScreenArea(inputPosition) &&
                    !rawInputOnUISelectable)
                {
                    foreach (RawScreenInputReaction click in this.bindedRawScreenInputReaction)
                    {
                        click.RawClick(inputPosition);
                    }
                }
                rawInputMovedDistance = 0.0f;
                rawInputDownTime = 0.0f;
            }
            else if(status == InputStatus.hold)
            {
                Vector2 move = inputPosition - rawInputLastPosition;

                rawInputMovedDistance += move.magnitude;
                rawInputDownTime += Time.deltaTime;
                    
                // Drags start once total movement passes the buffer and then carry each frame's
                // delta. E.g. buffer 20: moves of 12 then 15 px total 27, so the second frame
                // sends RawDrag with the 15 px move. Starting on UI does not block drags.
                if (this.bindedRawScreenInputReaction.Count > 0 && rawInputMovedDistance > clickBuffer)
                {
                    foreach (RawScreenInputReaction drag in this.bindedRawScreenInputReaction)
                    {
                        drag.RawDrag(move);
                    }
                }

                rawInputLastPosition = inputPosition;
            }
        }

        /// <summary>
        /// Any hit from EventSystem.RaycastAll counts, whatever object it is; the pooled data and
        /// list go back before the result is returned.
        /// </summary>
        private bool IsPointOverInteractableUI(Vector2 inputPosition)
        {
            // If there is no event system, for sure no interactable UI will exist.
            if (EventSystem.current == null) return false;
            
            // [ Standard UI Implementation ]
            PointerEventData ped = InputUtility.RequestPointerEventData();
            // Set explicitly because a pooled instance may hold values from its last use.
            ped.position = inputPosition;
            ped.delta = Vector2.zero;
            ped.pointerId = 0;

            List<RaycastResult> uiRaycastResultCache = InputUtility.RequestRaycastResultList();
            EventSystem.current.RaycastAll(ped, uiRaycastResultCache); // Use RaycastAll().  RayCast only return 1 object!

            bool result;
            if (uiRaycastResultCache.Count > 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            InputUtility.RecycleRaycastResultList(uiRaycastResultCache);
            InputUtility.RecyclePointerEventData(ped);

            return result;
        }

        public bool IsPointAtScreenArea(Vector2 p)
        {
            // Off-screen points are rejected first; inside, bounds are exclusive, so with zero
            // padding a point exactly on the screen edge is also rejected.
            if (p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height)
                return false;
            else
                return p.x > minCenterAreaPoint.x && p.x < maxCenterAreaPoint.x && p.y > minCenterAreaPoint.y && p.y < maxCenterAreaPoint.y;

        }

        private bool IsInputDown()
        {
            bool isInputDown = false;
            // Mouse button 0 takes precedence; touch is checked only when the mouse check fails,
            // and only the first touch's phase.
            if (enableMouse && Input.GetMouseButtonDown(0))
            {
                isInputDown = true;
            }
            else if(enableTouch && Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    isInputDown = true;
                }
            }
            return isInputDown;
        }

        private bool IsInputUp()
        {
            bool isInputUp = false;
            if (enableMouse && Input.GetMouseButtonUp(0))
            {
                isInputUp = true;
            }
            else if (enableTouch && Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    isInputUp = true;
                }
            }
            return isInputUp;
        }

        private bool IsInputHold()
        {
            bool isInputHold = false;
            if (enableMouse && Input.GetMouseButton(0))
            {
                isInputHold = true;
            }
            else if (enableTouch && Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Stationary)
                {
                    isInputHold = true;
                }
            }
            return isInputHold;
        }

        private Vector2 GetInputPosition()
        {

            // Same precedence as Update: the mouse position when a mouse is present, else the
            // first touch, else (0,0).
            if (enableMouse && Input.mousePresent)
            {
                return Input.mousePosition;
            }
            else if (enableTouch && Input.touchCount > 0)
            {
                return Input.GetTouch(0).position;
            }
            return new Vector2();
        }
    }
}
