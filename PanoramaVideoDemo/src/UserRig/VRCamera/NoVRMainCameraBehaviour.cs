/*
 * Main camera behaviour for the non-VR screen. Awake limits the screen input region, Start sets
 * the vertical field of view that matches a configured horizontal one, and Update reapplies the
 * input limits whenever the window resolution changes. Eye cameras copy the main camera's
 * position, field of view and projection.
 */
using UnityEngine;
using GalvaRio.CustomInput;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class NoVRMainCameraBehaviour : CustomMainCameraBehaviour
    {
        [Header("NoVRMainCameraBehaviour")]
        [SerializeField] private ScreenInputDevice screenInput;

        private int currentScreenWidth;
        private int currentScreenHeight;

        protected override void Awake()
        {
            base.Awake();

            // Mask ignore default interactive region
            screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);

            currentScreenWidth = Screen.width;
            // Saved so Update can detect a size change by comparison.
            currentScreenHeight = Screen.height;
            Debug.Log("NoVRMainCameraBehaviour: created");
        }

        protected override void Start()
        {
            base.Start();

            // Set camera FOV
            SetCameraFOV(AppUtility.CalculateVerticalFOV(AppFeatureOption.DefaultBehaviourOptions.DEFAULT_CAMERA_FOV_HORIZONTAL, mainCam.aspect));
        }

        public override void SetEyePropertyToTargetCam(Camera targetCam, UnityEngine.XR.XRNode node)
        {
            targetCam.transform.localPosition = mainCam.transform.localPosition;
            targetCam.fieldOfView = mainCam.fieldOfView;
            targetCam.projectionMatrix = mainCam.projectionMatrix;
            // NOTE: aspect will be override if projection matrix != identity!
        }

        protected override void ToggleVRFocus(bool enable)
        {
            // Do nothing
        }

        /* triggers */

        private void Update()
        {
            // A change in either dimension triggers a refresh, which covers a window resize and an
            // orientation flip.
            if (currentScreenWidth != Screen.width || currentScreenHeight != Screen.height)
            {
                Debug.Log("NoVRMainCameraBehaviour.Update(): screen window size changed, current size="
                    + Screen.width + "*" + Screen.height);
                screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);
                currentScreenWidth = Screen.width;
                currentScreenHeight = Screen.height;
            }
        }
    }
}
