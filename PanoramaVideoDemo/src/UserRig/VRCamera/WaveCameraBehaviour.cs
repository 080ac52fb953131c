/*
 * Camera behaviour that adds only a creation log to its base Awake.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class WaveCameraBehaviour : CustomMainCameraBehaviour
    {
        /* events */

        protected override void Awake()
        {
            base.Awake();

            Debug.Log("WaveCameraBehaviour: created");
        }
    }
}
