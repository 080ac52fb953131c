/*
 * Camera behaviour for Unity's built-in XR. It restores the default gaze-click confirm button on
 * GearVR after base startup, recenters tracking on Reorientation, and shows or hides the gaze
 * cursor for visual-element visibility.
 */
using UnityEngine;
using UnityEngine.XR;
using PanoramaVideoDemo.VRSystem;



namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class UnityCameraBehaviour : CustomMainCameraBehaviour
    {
        /* events */

        protected override void Awake()
        {
            base.Awake();

            Debug.Log("UnityCameraBehaviour: created");
        }

        protected override void Start()
        {
            base.Start();

            // GearVR倔强的自己识别左右点击手势……再重新绑定一下cardboard确认事件
            if (VRSystemManager.xrHeadDevice == XRHeadDeviceType.GearVR)
            {
                // Runs after base.Start, so this setting replaces whatever the base start
                // configured.
                gazeInput.SetEnableGazeClickDefaultConfirmButton(true);
            }
        }

        /* actions */

        public override void Reorientation()
        {
            InputTracking.Recenter();
        }

        public override void SetVisualElementVisible(bool shouldVisible)
        {
            gazeInput.SetEnableCursor(shouldVisible);
        }
    }
}
