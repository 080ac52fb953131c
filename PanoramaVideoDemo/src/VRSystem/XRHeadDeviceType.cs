namespace PanoramaVideoDemo.VRSystem
{
    //Console representation of Type InputSystematicManager.Device "VR"
    public enum XRHeadDeviceType
    {
        /// <summary>
        /// None and Unknown are separate values: None is 0, Unknown is 1.
        /// </summary>
        None,
        Unknown,
        Cardboard,
        Daydream,
        GearVR,
        OculusRift,
        HTCVive,
        WindowsMixedReality,
        OculusGo,
        PicoHead,
        OculusQuest,
        SimpleGyroCam,
        OculusRiftS,
        WaveVR,
        smartphoneGyro,
        obmevelCardboardCam,
    }//End of class
}
