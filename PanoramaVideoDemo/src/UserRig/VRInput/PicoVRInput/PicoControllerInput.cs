/*
 * PICO input types: a VRControllerInputCombinerBase subclass with serialized 6DoF and
 * root-position settings, a controller movement processor and a key processor. The movement
 * processor reports Vector3.zero and an identity rotation for every node. The key processor
 * returns false for every key query.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserRig.VRInput.PicoVRInput
{
    /// <summary>
    /// PICO VR controller input class.
    /// </summary>
    public class PicoControllerInput : VRControllerInputCombinerBase
    {
        [Header("PicoControllerInput")]
        [SerializeField] private bool is6Dof;
        [SerializeField] private Vector3 rootPosition = Vector3.zero;
    }

    /// <summary>
    /// PICO VR controller movement processor.
    /// </summary>
    public class PicoControllerMovementProcessor : IVRControllerMovementProcessor
    {
        private bool isStaticPos;
        private Vector3 staticPosition;

        /// <summary>
        /// Stores whether the controller uses a fixed position and what that position is.
        /// </summary>
        public PicoControllerMovementProcessor(bool _isStaticPos, Vector3 _staticPosition)
        {
            this.isStaticPos = _isStaticPos;
            this.staticPosition = _staticPosition;
        }

        /// <summary>
        /// Returns the origin for every node, whatever the stored static-position settings are.
        /// </summary>
        public Vector3 GetControllerPosition(XRNode node)
        {
            return Vector3.zero;
        }

        public Quaternion GetControllerRotation(XRNode node)
        {
            return Quaternion.identity;
        }
    }

    /// <summary>
    /// PICO VR controller key input processor.
    /// </summary>
    public class PicoKeyInputProcessor : IKeyInputProcessor
    {
        private const string Key_Trigger = "TRIGGER";
        private const string Key_TouchPad = "TOUCHPAD";
        private const string Key_App = "APP";

        /// <summary>
        /// Returns false for every key name, so no PICO button ever reports as pressed, held or
        /// released through this processor.
        /// </summary>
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
