/*
 * Implements the controller movement interface by reading a node's local position and rotation
 * from Unity's XR InputTracking on each call.
 */
using UnityEngine;
using UnityEngine.XR;

namespace GalvaRio.CustomInput
{
    public class UnityVRControllerMovementProcessor : IVRControllerMovementProcessor
    {
        public Vector3 GetControllerPosition(XRNode node)
        {
            return InputTracking.GetLocalPosition(node);
        }

        public Quaternion GetControllerRotation(XRNode node)
        {
            return InputTracking.GetLocalRotation(node);
        }
    }
}
