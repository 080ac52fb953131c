/*
 * Oculus input types: an empty subclass of VRControllerInputCombinerBase and a key processor.
 * GetKeyDown, GetKeyHold and GetKeyUp each return false for every key name, so no button ever
 * reports as pressed through this processor.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserRig.VRInput.OculusVRInput
{
    /// <summary>
    /// Oculus VR controller input class.
    /// </summary>
    public class OculusControllerInput : VRControllerInputCombinerBase
    {
    }

    /// <summary>
    /// Oculus VR key input processor.
    /// </summary>
    public class OculusVRInputProcessor : IKeyInputProcessor
    {
        private const string Key_IndexTrigger = "PrimaryIndexTrigger";
        private const string Key_One = "One";
        private const string Key_Two = "Two";
        private const string Key_Back = "Back";

        public bool GetKeyDown(string keyName)
        {
            return false;
        }

        public bool GetKeyHold(string keyName)
        {
            return false;
        }

        public bool GetKeyUp(string keyName)
        {
            return false;
        }
    }
}
