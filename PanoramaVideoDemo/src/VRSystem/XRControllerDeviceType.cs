namespace PanoramaVideoDemo.VRSystem
{
    //Console representation of Type InputSystematicManager.Device "VR"
    public enum XRControllerDeviceType
    {
        /// <summary>
        /// No explicit numbers, so new items must go at the end to keep saved or compared values.
        /// </summary>
        None,
        OculusTouch,
        OculusRiftRemote,
        OculusGoController,
        GearVRController,
        DaydreamController,
        HTCViveController,
        SteamVRGenericController,
        PicoController,
        OculusTouch2019,
        WaveVRGenericController
    }//End of class
}
