namespace PanoramaVideoDemo.VRSystem
{
    //Console representation of Type InputSystematicManager.Device "VR"
    public enum XRSystemType
    {
        /// <summary>
        /// No explicit numbers, so reordering changes each value's integer.
        /// </summary>
        NoneVR,
        GoogleVR,
        Oculus,
        OpenVR,
        WindowsMR,
        PicoVR,
        SimpleGyroMono,
        WaveVR,
        obmevelCardboardVR
    }//End of class
}
