/*
 * Switch animation whose default status is on; its UpdateValue override ignores the animated
 * value.
 */
using GalvaRio.ExComponent;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRInput.WaveVRInput
{
    public class WaveVRControllerOnOffAnim : SimpleSwitchAnimationBase
    {
        [SerializeField] private GameObject renderModelGO;

        protected override bool defaultStatus => true;

        protected override void UpdateValue(float value)
        {
        }
    }
}
