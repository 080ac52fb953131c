/*
 * Maps a head device type to the camera rig prefab to use. Each recognised type has its own
 * serialized CameraContainer slot, filled in the editor, and the asset itself is created from the
 * asset menu.
 */
using PanoramaVideoDemo.VRSystem;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    [CreateAssetMenu(fileName = "DefaultCameraAsset", menuName = "Player360/CameraAsset")]
    public class CameraDefineAsset : ScriptableObject
    {
        [SerializeField] private CameraContainer noVRCameraPrefab;
        [SerializeField] private CameraContainer simpleGyroCameraPrefab;
        [SerializeField] private CameraContainer unityCameraPrefab;
        [SerializeField] private CameraContainer cardboardCameraPrefab;
        [SerializeField] private CameraContainer picoVRCameraPrefab;
        [SerializeField] private CameraContainer waveVRCameraPrefab;
        [SerializeField] private CameraContainer smartphoneGyroCameraPrefab;
        [SerializeField] private CameraContainer obmevelCardboardCameraPrefab;

        /// <summary>
        /// Returns the slot for headType without a null check, so a slot left empty in the editor
        /// gives the caller null. Any enum value not listed in a case, for example
        /// XRHeadDeviceType.Oculus if such a member exists, falls through to the default and gets
        /// unityCameraPrefab.
        /// </summary>
        public CameraContainer GetCameraContainerPrefab(XRHeadDeviceType headType)
        {
            switch (headType)
            {
                case XRHeadDeviceType.Cardboard:
                    return this.cardboardCameraPrefab;
                case XRHeadDeviceType.PicoHead:
                    return this.picoVRCameraPrefab;
                case XRHeadDeviceType.None:
                    return this.noVRCameraPrefab;
                case XRHeadDeviceType.SimpleGyroCam:
                    return this.simpleGyroCameraPrefab;
                case XRHeadDeviceType.WaveVR:
                    return this.waveVRCameraPrefab;
                case XRHeadDeviceType.smartphoneGyro:
                    return this.smartphoneGyroCameraPrefab;
                case XRHeadDeviceType.obmevelCardboardCam:
                    return this.obmevelCardboardCameraPrefab;
                default:
                    return this.unityCameraPrefab;
            }
        }
    }
}
