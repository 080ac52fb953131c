/*
 * Drives one XR controller object: each frame it moves its own transform to the tracked pose of
 * controllerNode through a movement processor. At Start it wires the key, ray and grab input
 * components together. It loads the default button-to-action map from a JSON text asset, shares
 * one key reaction between the ray's confirm and the grab button, and creates an optional cursor.
 * A grab device can raise a replace event that swaps in another key map and reaction and hides the
 * default group, or restores the defaults. Pause, show and cursor auto-hide calls are forwarded to
 * the child components.
 */
using GalvaRio.ExComponent;
using UnityEngine;
using UnityEngine.XR;
using GalvaRio.ExComponent;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalvaRio.CustomInput
{
    public class VRControllerInputCombinerBase : MonoBehaviour
    {
        /// <summary>
        /// Read on every Update, so changing it through SetControllerNode moves tracking to the
        /// other node from the next frame.
        /// </summary>
        [SerializeField] protected XRNode controllerNode = XRNode.RightHand;
        [SerializeField] protected KeyInputDevice controllerKeyInput;
        [SerializeField] private KeyInputReaction controllerKeyReaction;
        [SerializeField] private RayInputDevice controllerGazeInput;
        [SerializeField] protected GrabInputDevice controllerGrabInput;
        [SerializeField] private TextAsset buttonActionLayoutText;
        [SerializeField] protected SimpleSwitchAnimationBase onOffAnim;
        [Header("Default Group")]
        [SerializeField] private GameObject defaultGOGroup;
        [Header("Cursor")]
        [SerializeField] private RayCursorBase cursorPrefab = null;
        private RayCursorBase cursorInstance = null;
        [SerializeField] private Transform cursorRelativeHolder = null;
        [Header("Debug")]
        [SerializeField] protected bool debugController;
        [SerializeField] protected TextMesh debugText;

        /// <summary>
        /// Subclasses may assign this before Start runs; Start creates the default only while it is
        /// still null, and Update_ControllerTransform uses it without a null check.
        /// </summary>
        protected IVRControllerMovementProcessor movementProcessor;

        protected virtual void Awake()
        {
            if (debugController)
            {
                debugText.gameObject.SetActive(true);
                debugText.text = "Controller awake called";
            }
        }

        public void SetControllerNode(XRNode newNode)
        {
            controllerNode = newNode;
        }

        protected virtual void Start()
        {
            // The layout JSON must be an object of string pairs such as {"Trigger":"Confirm"}, and
            // buttonActionLayoutText must be assigned or this line throws.
            controllerKeyInput.SetDefaultKeyAction(JsonConvert.DeserializeObject<Dictionary<string, string>>(buttonActionLayoutText.text));

            controllerGazeInput.SetConfirmButtonClick(controllerKeyReaction);
            if (controllerGrabInput != null)
            {
                controllerGrabInput.SetGrabButton(controllerKeyReaction);
                // Subscribed only when a grab device exists, so controller replacement can only
                // come through grabbing.
                controllerGrabInput.replaceControllerEvent += OnReplaceController;
            }
            // The reaction looks up this handler by the action name "Back", so that name ties it
            // to the layout.
            controllerKeyReaction.AddClickEvent("Back", BackClicked);

            if (cursorPrefab != null)
            {
                // Parented to this controller first, so the cursor follows it even when no
                // relative holder is set.
                cursorInstance = Instantiate(cursorPrefab, transform, false);
                controllerGazeInput.SetNewCursor(cursorInstance);

                if (cursorRelativeHolder != null)
                {
                    // Passing false plus zeroing the local pose snaps the cursor exactly onto the
                    // holder.
                    cursorInstance.transform.SetParent(cursorRelativeHolder, false);
                    cursorInstance.transform.localPosition = Vector3.zero;
                    cursorInstance.transform.localRotation = Quaternion.identity;
                }
            }

            if(movementProcessor == null)
            {
                movementProcessor = new UnityVRControllerMovementProcessor();
            }
        }

        public void SetInputPause(bool shouldPause)
        {
            controllerKeyInput.SetInputPause(shouldPause);
            controllerGazeInput.SetInputPause(shouldPause);
            controllerGrabInput?.SetInputPause(shouldPause);
        }

        /// <summary>
        /// When replace is true, the default group is hidden, every key is cleared and replaced by
        /// the given map, and the given reaction is bound; when false, that reaction is unbound and
        /// the default map comes back.
        /// </summary>
        private void OnReplaceController(bool replace, GameObject srcGO, string keyReactionDictText, KeyInputReaction keyReaction)
        {
            defaultGOGroup.SetActive(!replace);
            if (replace)
            {
                controllerKeyInput.ClearAllKeys();
                controllerKeyInput.AddKeyActionDict(JsonConvert.DeserializeObject<Dictionary<string, string>>(keyReactionDictText));
                controllerKeyInput.BindReaction(keyReaction);
            }
            else
            {
                controllerKeyInput.UnbindReaction(keyReaction);
                controllerKeyInput.RestoreDefaultKeyAction();
            }
        }

        private void Update()
        {
            Update_ControllerTransform();
            Update_Debug();
        }

        protected virtual void Update_ControllerTransform()
        {
            // Sets the local pose, so the tracked position is applied relative to this object's
            // parent transform.
            transform.localPosition = movementProcessor.GetControllerPosition(controllerNode);
            transform.localRotation = movementProcessor.GetControllerRotation(controllerNode);
        }

        protected virtual void Update_Debug()
        {
            if (!debugController)
                return;
        }

        public virtual void SetShowController(bool show)
        {
            if (onOffAnim != null)
            {
                onOffAnim.Switch(show, false);
            }
            // The cursor is toggled together with the controller visuals, but only when one was
            // created in Start.
            if(cursorInstance != null)
            {
                if (show)
                {
                    cursorInstance.EnableCursor();
                }
                else
                {
                    cursorInstance.DisableCursor();
                }
            }
        }

        public void SetAutoHideCursor(bool shouldAutoHide)
        {
            if(controllerGazeInput != null)
            {
                controllerGazeInput.SetAutoHideCursor(shouldAutoHide);
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react to the Back action.
        /// </summary>
        protected virtual void BackClicked()
        {

        }

        [ContextMenu("TestButtonLayout")]
        private void LogKeyDefination()
        {
            // Editor context-menu check that parses the layout with KeyCode keys and prints the
            // resulting entries.
            JsonConvert.DeserializeObject<Dictionary<KeyCode, string>>(buttonActionLayoutText.text).PrintEnumerable(true);
        }
    }
}
