/*
 * Holds editor-assigned references to a rig's camera, its custom camera behaviour and its head
 * tracker transform, and returns them unchanged through three getters, so other code can reach all
 * three from one component on the prefab.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    /// <summary>
    /// Arbitrary and convenient camera component container for storage, access method.
    /// </summary>
    public class CameraContainer : MonoBehaviour
    {
        [SerializeField] private Camera mainCamera;
        [SerializeField] private CustomMainCameraBehaviour customBehaviour;
        [SerializeField] private Transform headTrackerTransform;

        public Camera GetCamera()
        {
            return this.mainCamera;
        }

        public CustomMainCameraBehaviour GetCustomBehaviour()
        {
            return this.customBehaviour;
        }

        public Transform GetHeadTrackerTransform()
        {
            return this.headTrackerTransform;
        }
    }
}
