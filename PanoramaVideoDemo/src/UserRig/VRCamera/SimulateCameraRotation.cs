/*
 * Editor-only head simulation. Holding Alt and moving the mouse pitches and yaws the camera, and,
 * when tilt is enabled, holding Ctrl and moving the mouse rolls it. LateUpdate then copies the
 * camera's local rotation onto extra transforms.
 */
using UnityEngine;
using UnityEngine.XR;
using GalvaRio;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    /// <summary>
    /// Rotate Camera with mouse input ( Left ALT + mouse ). Act like head rotation.
    /// </summary>
    public class SimulateCameraRotation : MonoBehaviour
    {
        [SerializeField] private bool enableHeadTiltInEditor = false;
        [SerializeField] private Transform cameraTransform = null;
        [SerializeField] private Transform[] extraTransforms = null;

        private void Start()
        {
            // Equivalent to "not the editor, or XR enabled"; in both cases the component removes
            // itself.
            if (!Application.isEditor
                || (Application.isEditor && XRSettings.enabled)) // VR mode
            {
                Destroy(this);
            }
        }

        private void Update()
        {
            UpdateAltKey();
            if (enableHeadTiltInEditor)
            {
                UpdateCtrlKey();
            }
        }

        private void UpdateAltKey()
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                // vertical rotation
                float newX = cameraTransform.localEulerAngles.x - Input.GetAxis("Mouse Y");
                if (newX < 90 || newX > -90)
                {
                    cameraTransform.localEulerAngles = cameraTransform.localEulerAngles.SetOneValue(MethodExtend.CoordinateAxis.X, newX);
                }

                // horizontal rotation
                float newY = cameraTransform.localEulerAngles.y + Input.GetAxis("Mouse X");
                // Wraps yaw by one turn; localEulerAngles reads 0–360, so 359.5 + 1 = 360.5
                // becomes 0.5.
                if (newY > 360f)
                {
                    newY = newY - 360f;
                }
                else if (newY < -360f)
                {
                    newY = newY + 360f;
                }
                cameraTransform.localEulerAngles = cameraTransform.localEulerAngles.SetOneValue(MethodExtend.CoordinateAxis.Y, newY);
            }
        }

        private void UpdateCtrlKey()
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                // Mouse X drives roll here while Ctrl is held, but it drives yaw under Alt.
                float newZ = cameraTransform.localEulerAngles.z - Input.GetAxis("Mouse X");
                cameraTransform.localEulerAngles = cameraTransform.localEulerAngles.SetOneValue(MethodExtend.CoordinateAxis.Z, newZ);
            }
        }

        private void LateUpdate()
        {
            // Runs after all Update calls, so the extra transforms match the rotation set this
            // frame.
            if (extraTransforms != null)
            {
                foreach (Transform t in extraTransforms)
                {
                    t.localRotation = cameraTransform.localRotation;
                }
            }
        }
    }
}
