/*
 * Key input processor that returns false for every down, hold and up query whatever the key name,
 * so checks routed through it never report a press.
 */
using GalvaRio.CustomInput;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRInput.WaveVRInput
{
    public class WaveVRInputProcessor : IKeyInputProcessor
    {
        private const string Key_Menu = "Menu";
        private const string Key_Grip = "Grip";
        private const string Key_Trigger = "Trigger";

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
