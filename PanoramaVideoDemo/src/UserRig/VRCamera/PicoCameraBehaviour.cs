/*
 * Camera behaviour that adds nothing to its base beyond the inherited startup.
 */
using UnityEngine;
using GalvaRio.CustomInput;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class PicoCameraBehaviour : CustomMainCameraBehaviour
    {
        protected override void Start()
        {
            base.Start();
        }
    }
}
