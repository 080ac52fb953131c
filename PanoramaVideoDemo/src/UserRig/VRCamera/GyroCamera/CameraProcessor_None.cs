/*
 * Processor that does no tracking; it finishes initializing after one frame and always reports the
 * identity rotation.
 */
using System.Collections;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera.GyroCamera
{
    public class CameraProcessor_None : CameraProcessorBase
    {
        public override IEnumerator Initialize(Transform _refTransform)
        {
            yield return null;
        }

        public override Quaternion Update()
        {
            return Quaternion.identity;
        }
    }
}
