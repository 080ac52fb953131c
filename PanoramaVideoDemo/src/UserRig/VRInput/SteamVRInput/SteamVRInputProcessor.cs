/*
 * Maps the key names used by the custom input system onto SteamVR boolean actions from the default
 * action set. Every query reads those actions for the one input source given at construction.
 * Down, hold and up return the action's stateDown, state and stateUp for that source.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using Valve.VR;

namespace PanoramaVideoDemo.UserRig.VRInput.SteamVRInput
{
    public class SteamVRInputProcessor : IKeyInputProcessor
    {
        private const string Key_InteractUI = "InteractUI";
        private const string Key_Teleport = "Teleport";
        private const string Key_GrabGrip = "GrabGrip";

        private SteamVR_Input_Sources inputSource;

        public SteamVRInputProcessor(SteamVR_Input_Sources newInputSource)
        {
            inputSource = newInputSource;
        }

        public bool GetKeyDown(string keyName)
        {
            return GetBoolAction(keyName)[inputSource].stateDown;
        }

        public bool GetKeyHold(string keyName)
        {
            return GetBoolAction(keyName)[inputSource].state;
        }

        public bool GetKeyUp(string keyName)
        {
            return GetBoolAction(keyName)[inputSource].stateUp;
        }
        
        /// <summary>
        /// Three names are recognised. Any other name is logged as an error and falls back to
        /// InteractUI, so an unknown name reads the InteractUI action instead of throwing.
        /// </summary>
        private SteamVR_Action_Boolean GetBoolAction(string keyName)
        {
            switch (keyName)
            {
                case Key_InteractUI: return SteamVR_Actions._default.InteractUI;
                case Key_GrabGrip: return SteamVR_Actions._default.GrabGrip;
                case Key_Teleport: return SteamVR_Actions._default.Teleport;
                default:
                    Debug.LogError($"SteamVRInputProcessor.GetBoolAction() keyName not recognised. keyName={keyName}");
                    return SteamVR_Actions._default.InteractUI;
            }
        }
    }
}
