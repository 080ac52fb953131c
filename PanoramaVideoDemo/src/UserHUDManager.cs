/*
 * Keeps one HUD manager alive across Unity scene loads. It owns a screen overlay group for non-VR
 * view and a world-space group for VR view, and shows only the group that matches
 * VRSystemManager.vrViewEnabled. Interaction element data is collected in a list and pushed into
 * both groups, and dialogs go to a persistent world HUD manager. A single coroutine drains
 * DataContainer's user message queue and shows each message in both groups for a fixed time.
 * Static helpers return cached interaction models for command buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MEC;
using PanoramaVideoDemo.UserHUD;
using UnityEngine;
using UnityEngine.XR;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.VRSystem;
using GalvaRio;

namespace PanoramaVideoDemo
{
    public class UserHUDManager : MonoBehaviour, IVRModeChangedListener
    {
        #region Constants
        /// <summary>
        /// Seconds each user message stays visible; one frame plus a 1.5 second gap follows before
        /// the next message.
        /// </summary>
        const float USER_TEXT_SHOW_TIME = 10f;
        #endregion // Constants

        #region Variables

        #region Members
        /// <summary>
        /// Set by the first instance to wake; any later copy destroys itself in Awake.
        /// </summary>
        public static UserHUDManager instance { get; private set; }

        /// <summary>
        /// Made to follow the head node's transform in Start.
        /// </summary>
        [SerializeField]
        private TransformFollower hudFollower;

        [SerializeField]
        private UserHUDGroup worldHUDGroup;

        [SerializeField]
        private UserHUDGroup overlayHUDGroup;

        [SerializeField]
        private PersistantWorldHUDManager persistWorldHUDManager;

        /// <summary>
        /// Requested visibility, kept so a VR mode change can apply it to the right group.
        /// </summary>
        private bool showHUD;

        /// <summary>
        /// Handle of the running message coroutine; it is reset to default when the queue drains,
        /// and StartRevealUserMessage checks its validity before starting another run.
        /// </summary>
        CoroutineHandle userMsgShowingCoroutine;
        #endregion // Members

        /// <summary>
        /// Pending element data; InitializeElements hands the same list to both groups.
        /// </summary>
        private List<MediaInteractionDataModel> dynamicEleDataList;
        #endregion // Variables


        #region Unity Life Cycle
        /// <summary>
        /// A duplicate returns before initialization, so a copy destroyed here never sets up its
        /// own list.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }

            dynamicEleDataList = new List<MediaInteractionDataModel>();
            showHUD = true;
        }

        /// <summary>
        /// Registers for VR mode changes, starts listening for user messages and attaches the
        /// follower to the head node.
        /// </summary>
        private void Start()
        {
            VRSystemManager.AddVRModeChangeListener(this);
            SwitchUserMessageListening(true);

            hudFollower.SetSourceTransform(UserRigManager.GetNodeTransform(XRNode.Head));
        }

        #endregion // Unity Life Cycle

        #region HUD Elements Management
        public void AddElementData(MediaInteractionDataModel parameter)
        {
            if (parameter != null)
            {
                dynamicEleDataList.Add(parameter);
            }
        }

        /// <summary>
        /// Replaces the pending list, skipping null entries; the groups are rebuilt only when
        /// InitializeElements runs.
        /// </summary>
        public void SetNewElementDataDict(List<MediaInteractionDataModel> newEleDicts)
        {
            dynamicEleDataList.Clear();
            foreach (MediaInteractionDataModel p in newEleDicts)
            {
                AddElementData(p);
            }
        }

        public void InitializeElements()
        {
            UnityEngine.Debug.LogFormat("UserHUDManager.InitializeElements(): ready to initiate HUD elements, count={0}\r\n{1}", dynamicEleDataList.Count, dynamicEleDataList.EnumerableToString());
            overlayHUDGroup.InitializeElements(dynamicEleDataList);
            worldHUDGroup.InitializeElements(dynamicEleDataList);
        }

        /// <summary>
        /// Called from NavigationManager.ClearData, so each library return or hub restart empties
        /// both groups.
        /// </summary>
        public void ClearElements()
        {
            dynamicEleDataList.Clear();
            overlayHUDGroup.RemoveAllElements();
            worldHUDGroup.RemoveAllElements();
        }
        #endregion // HUD Elements Management

        #region HUD Visibility Management
        /// <summary>
        /// When shown, exactly one group is active: the overlay when VR view is off and the world
        /// group when it is on. For example, vrViewEnabled true activates only worldHUDGroup.
        /// </summary>
        public void SwitchHUDShow(bool setShow)
        {
            showHUD = setShow;
            if (showHUD)
            {
                overlayHUDGroup.gameObject.SetActive(!VRSystemManager.vrViewEnabled);
                worldHUDGroup.gameObject.SetActive(VRSystemManager.vrViewEnabled);
            }
            else
            {
                overlayHUDGroup.gameObject.SetActive(false);
                worldHUDGroup.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reapplies the stored visibility for the new mode before telling each group about the
        /// change.
        /// </summary>
        public void OnVRModeChanged(bool enable)
        {
            SwitchHUDShow(showHUD);

            overlayHUDGroup.OnVRModeChanged(enable);
            worldHUDGroup.OnVRModeChanged(enable);
        }

        public void ShowSimpleDialog(string content, bool isTrueFalse, Action<bool> responseAction, string okButtonText = null, string cancelButtonText = null)
        {
            persistWorldHUDManager.ShowSimpleDialog(content, isTrueFalse, responseAction, okButtonText, cancelButtonText);
        }

        public void PushNewDialog(UserHUD.HUDDialog.DialogBase newDialog)
        {
            persistWorldHUDManager.PushNewDialog(newDialog);
        }

        public Transform GetDialogContainer()
        {
        return persistWorldHUDManager.GetDialogContainer();
        }
        #endregion // HUD Visibility Management

        #region User Messages
        /// <summary>
        /// Shows any queued messages now and removes the handler before adding it, so repeated
        /// calls never subscribe twice; false only stops listening.
        /// </summary>
        void SwitchUserMessageListening(bool revealUserMessage)
        {
            StartRevealUserMessage();
            DataContainer.instance.appToUserMessageChangedEvent -= StartRevealUserMessage;
            if (revealUserMessage == true)
            {
                DataContainer.instance.appToUserMessageChangedEvent += StartRevealUserMessage;
            }
        }

        /// <summary>
        /// Starts a run only when none is active; events that arrive during a run are picked up by
        /// the running loop, which reads the queue again.
        /// </summary>
        public void StartRevealUserMessage()
        {
            if(!userMsgShowingCoroutine.IsValid)
            {
                userMsgShowingCoroutine = Timing.RunCoroutine(RevealUserMessage());
            }
        }

        /// <summary>
        /// Waits a frame, then shows queued messages one at a time: each one is visible for 10
        /// seconds, hidden, then followed by one frame and a 1.5 second gap. The handle is cleared
        /// when the queue is empty so the next event can start a new run.
        /// </summary>
        IEnumerator<float> RevealUserMessage()
        {
            yield return Timing.WaitForOneFrame;
            while (DataContainer.instance.appToUserMessage.Count > 0)
            {
                string nextMsg = DataContainer.instance.appToUserMessage.Dequeue();
                UnityEngine.Debug.LogFormat("UserHUDManager.RevealUserMessage() nextMsg should appear. msg={0}", nextMsg);
                worldHUDGroup.SetUserMsg(nextMsg, true);
                overlayHUDGroup.SetUserMsg(nextMsg, true);
                yield return Timing.WaitForSeconds(USER_TEXT_SHOW_TIME);
                worldHUDGroup.SetUserMsg(nextMsg, false);
                overlayHUDGroup.SetUserMsg(nextMsg, false);
                yield return Timing.WaitForOneFrame;
                yield return Timing.WaitForSeconds(1.5f);
            }
            userMsgShowingCoroutine = default(CoroutineHandle);
        }
        #endregion // User Messages

        #region Debug
        public static void SetDebugText(string debugText)
        {
        }
        #endregion // Debug

        #region Static Helper
        /// <summary>
        /// Each model is built on first request and then reused, so every caller gets the same
        /// instance.
        /// </summary>
        static MediaInteractionDataModel debugModel = null;
        static MediaInteractionDataModel returnToLibraryModel = null;
        static MediaInteractionDataModel videoStallModel = null;
        public static MediaInteractionDataModel GetDebugButtonModel()
        {
            if (debugModel == null)
            {
                debugModel = new MediaInteractionDataModel("Command");
                // The debug button carries the reStart command, which NavigationManager maps to
                // RestartHub.
                debugModel.miAdditionalData.Add("Command", new SceneCommandModel(CommandType.reStart));
            }
            return debugModel;
        }

        public static MediaInteractionDataModel GetReturnToLibraryButtonModel()
        {
            if (returnToLibraryModel == null)
            {
                returnToLibraryModel = new MediaInteractionDataModel("Command");
                // backToLibrary maps to ReturnToProjectLibrary in NavigationManager.
                returnToLibraryModel.miAdditionalData.Add("Command", new SceneCommandModel(CommandType.backToLibrary));
            }
            return returnToLibraryModel;
        }

        public static MediaInteractionDataModel GetVideoStallIndicatorModel()
        {
            if (videoStallModel == null)
            {
                videoStallModel = new MediaInteractionDataModel("Stream_Stall");
                // The stall indicator carries the none command, so it shows state without
                // triggering any navigation.
                videoStallModel.miAdditionalData.Add("Command", new SceneCommandModel(CommandType.none));
            }
            return videoStallModel;
        }
        #endregion // Static Helper
    }
}
