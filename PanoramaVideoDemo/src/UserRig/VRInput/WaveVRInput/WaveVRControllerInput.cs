/*
 * Controller input combiner for the WaveVR path that adds two inspector references, a controller
 * prefab asset and a render model object, to the inherited behaviour.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PanoramaVideoDemo.UserRig.VRInput.WaveVRInput
{
    public class WaveVRControllerInput : VRControllerInputCombinerBase
    {
        [Header("WaveVRSpecial")]
        [SerializeField] private WaveVREmbedControllerAsset controllerAssetHolder;

        [SerializeField] private GameObject renderModelGO;
    }
}
