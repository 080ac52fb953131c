/*
 * In the editor without XR, copies a source transform's local rotation each LateUpdate, after the
 * source's Update has run. Elsewhere, it removes itself in Start.
 */
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class SimulateSubCameraFollower : MonoBehaviour
    {
        [SerializeField] private Transform sourceTransform = null;

        private void Start()
        {
            if (!Application.isEditor
                || (Application.isEditor && XRSettings.enabled)) // VR mode
            {
                Destroy(this);
            }
        }

        private void LateUpdate()
        {
            // Only the local rotation is copied; position and scale stay as they are.
            transform.localRotation = sourceTransform.localRotation;
        }
    }
}
