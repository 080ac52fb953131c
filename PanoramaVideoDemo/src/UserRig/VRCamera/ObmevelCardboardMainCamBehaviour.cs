/*
 * Camera behaviour for the Obmevel Cardboard rig, derived directly from CustomMainCameraBehaviour.
 * Awake sets up the CombinedHeadTracker, gaze input and screen input the same way the Cardboard
 * behaviour does. OnVRModeChanged switches between hardware-only tracking with gaze input and
 * touch viewing with screen input. Reorientation does nothing, cursor visibility follows
 * SetVisualElementVisible, and gaze activation is left to other code.
 */
using GalvaRio.CustomInput;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    /// <summary>
    /// Obmevel转接Cardboard资源封包的相机脚本
    /// 由自研CustomSDK切换至Cardboard 资源：CardboardSDK + PanoDemo适配代码
    /// </summary>
    public class ObmevelCardboardMainCamBehaviour : CustomMainCameraBehaviour, IVRModeChangedListener
    {
        [Header("ObmevelCardboardMainCamBehaviour")]
        [SerializeField] private ScreenInputDevice screenInput;

        [Header("Debug ObmevelCardboardMainCamBehaviour")]
        [SerializeField] protected LineRenderer finalPoseDebugLine;

        private CombinedHeadTracker combinedTracker;

        protected override void Awake()
        {
            base.Awake();
            Debug.Log("ObmevelCardboardMainCamBehaviour: created");

            // A CombinedHeadTracker must be on this same GameObject, since LookAtCenterForward
            // uses it without a null check.
            this.combinedTracker = GetComponent<CombinedHeadTracker>();

            this.gazeInput.gameObject.SetActive(false);
            this.screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);

            VRSystemManager.AddVRModeChangeListener(this);

            if (this.finalPoseDebugLine != null)
            {
                this.finalPoseDebugLine.enabled = this.showDebugLine;
            }
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void SetGazeActive(bool shouldActive)
        {
            // the gaze active handling have been changed to the external input or event-triggering code
        }

        #region handle VR mode change: disable/enable innter head tracking if use Cardboard
        /// <summary>
        /// With enable true, the tracker goes hardware-only, the gaze ray is shown with click
        /// enabled, screen input is disabled and this transform's rotation is reset to identity.
        /// With enable false, the tracker returns to combined mode, gaze is hidden, screen input is
        /// enabled, the finger view is recentered and the FOV is recomputed from the default
        /// horizontal FOV and the camera's aspect.
        /// </summary>
        public void OnVRModeChanged(bool enable)
        {
            if (this.combinedTracker != null)
            {
                this.combinedTracker.SetHardwareOnly(enable);
            }

            this.gazeInput.gameObject.SetActive(enable);
            this.gazeInput.SetEnableGazeClick(enable);

            this.screenInput.enabled = !enable;
            if (!enable)
            {
                this.LookAtCenterForward();
                this.SetCameraFOV(AppUtility.CalculateVerticalFOV(AppFeatureOption.DefaultBehaviourOptions.DEFAULT_CAMERA_FOV_HORIZONTAL, this.mainCam.aspect));
            }
            else
            {
                this.transform.localRotation = Quaternion.identity;
            }
        }

        #endregion
        
        public override void Reorientation()
        {
            return;
        }

        /// <summary>
        /// Only the gaze cursor is shown or hidden. Like the rest of this class, it needs gazeInput
        /// assigned.
        /// </summary>
        public override void SetVisualElementVisible(bool shouldVisible)
        {
            this.gazeInput.SetEnableCursor(shouldVisible);
        }

        public override void LookAtCenterForward()
        {
            this.combinedTracker.CenterActualView();
        }
    }
}
