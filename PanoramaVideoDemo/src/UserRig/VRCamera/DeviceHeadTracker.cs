/*
 * Copies the XR head node's local rotation onto this transform. In the editor the component
 * destroys itself in Awake. Otherwise it refreshes the rotation in Update, LateUpdate and
 * FixedUpdate. UpdateApplyTrack is public so CombinedHeadTracker can refresh the pose right before
 * reading it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class DeviceHeadTracker : MonoBehaviour
    {
        private void Awake()
        {
            if (Application.isEditor)
            {
                Destroy(this);
                return;
            }
        }

        /// <summary>
        /// Waits three frames and then recenters XR tracking once.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            yield return null;
            yield return null;
            this.Recenter();
        }

        private void Update()
        {
            this.UpdateApplyTrack();
        }

        private void LateUpdate()
        {
            this.UpdateApplyTrack();
        }

        private void FixedUpdate()
        {
            this.UpdateApplyTrack();
        }

        public void UpdateApplyTrack()
        {
            this.UpdateVRCamTrack();
        }

        private void UpdateVRCamTrack()
        {
            this.transform.localRotation = InputTracking.GetLocalRotation(XRNode.Head);
        }

        public void Recenter()
        {
            InputTracking.Recenter();
        }
    }
}
