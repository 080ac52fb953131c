using GalvaRio.CustomInput;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class SmartphoneMainCameraBehaviour : CustomMainCameraBehaviour
    {
        [Header("SmartphoneMainCameraBehaviour")]

        [SerializeField] private GyroHeadTracker gyroTracker;
        [SerializeField] private ScreenInputDevice screenInput; // NOTE: Readonly for eyegaze system



        [Header("Debug SmartphoneMainCameraBehaviour")]
        // Visualize for debugging
        [SerializeField] protected LineRenderer finalPoseDebugLine; // only for visualize the camera rotation in Editor


        private CombinedHeadTracker combinedTracker;

        /* events */

        protected override void Awake()
        {
            base.Awake();

            // A CombinedHeadTracker is expected on the same object; LookAtCenterForward depends on
            // it.
            combinedTracker = GetComponent<CombinedHeadTracker>();

            // Mask ignore default interactive region
            screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);

            // The debug line is optional; when present, its visibility follows showDebugLine.
            if (finalPoseDebugLine != null)
            {
                finalPoseDebugLine.enabled = showDebugLine;
            }

            // Set processor: read gyro value from mobile device
            gyroTracker.SetProcessor(new GyroProcessor());

            // Gyro values are read through the tracker, which reads them from GyroProcessor.
            Debug.Log("SmartphoneMainCameraBehaviour: created");
        }

        /// <summary>
        /// Recentres through the combined tracker instead of the base behaviour.
        /// </summary>
        public override void LookAtCenterForward()
        {
            combinedTracker.CenterActualView();
        }
    }
}
