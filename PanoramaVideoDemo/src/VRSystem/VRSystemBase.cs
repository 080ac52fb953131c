/*
 * Defines the runtime description of a VR setup and the abstract base that each headset-specific
 * system builds on. A subclass fills vrRuntimeInfo in Initialize_RuntimeInfo, which Initialize
 * calls before logging it, so vrRuntimeInfo stays null until Initialize has run. Per-frame Update
 * polls focus and raises vrFocusChangedEvent only when it changes. The protected Trigger methods
 * let subclasses raise the reorientation, focus and node-change events that a manager subscribes
 * to.
 */
using UnityEngine;
using GalvaRio;
using System.Collections.Generic;
using MEC;
using UnityEngine.XR;
using System.Linq;
using System;

namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    /// Settings bag filled by a system's Initialize_RuntimeInfo; the fields are internal, so code
    /// outside this assembly can only read them through other members.
    /// </summary>
    public class AppVRRuntimeInfo
    {
        // follows value copy from VRSystemManger.cs
        // Algorithm
        internal bool unityVRSystem;

        internal XRSystemType xrSystem;
        internal XRHeadDeviceType xrHeadDevice;
        internal XRControllerDeviceType xrController;
        // Runtime Setup & Selection
        internal bool xrTogglable;
        internal bool xrDefaultEnable;
        // Quality Setup
        internal bool xrHighQuality;
        internal bool extraScreen;
        // Graphic Setting
        internal int graphicQualityLevel;

        internal bool nativeTextInput;

        /// <summary>
        /// Starts with no head or controller, Unity XR handling on and native text input off; the
        /// toggle and quality fields keep their defaults of false and zero.
        /// </summary>
        public AppVRRuntimeInfo(XRSystemType initXRSystem)
        {
            this.xrSystem = initXRSystem;
            this.xrHeadDevice = XRHeadDeviceType.None;
            this.xrController = XRControllerDeviceType.None;
            this.unityVRSystem = true;

            // Value Tweak for different System
            this.nativeTextInput = false;
        }

        /// <summary>
        /// Chains to the one-argument constructor first, so the device types and flags set there
        /// still apply before these settings are stored.
        /// </summary>
        public AppVRRuntimeInfo(XRSystemType initXRSystem, bool togglable, bool defaultEnable, bool highQuality, int qualityLevel, bool mirrorScreen)
            : this(initXRSystem)
        {
            // Algorithm
            this.xrTogglable = togglable;
            this.xrDefaultEnable = defaultEnable;
            this.xrHighQuality = highQuality;
            this.graphicQualityLevel = qualityLevel;
            this.extraScreen = mirrorScreen;
        }

        public override string ToString()
        {
            return $"System={xrSystem}, Head={xrHeadDevice}, Controller={xrController}";
        }
    }

    /// <summary>
    /// implement the basic interface required by the application
    ///  VR device selection will use this class as a base class
    ///  because VR device in some extent could work as  mono + tag
    /// </summary>
    public abstract class VRSystemBase
    {
        public AppVRRuntimeInfo vrRuntimeInfo { get; protected set; }
        public event System.Action reOrientationEvent;
        public event System.Action<bool> vrFocusChangedEvent;
        public event System.Action nodeChangedEvent;

        /// <summary>
        /// Node types whose add, remove or tracking callbacks the manager reacts to; subclasses
        /// remove entries to ignore those nodes.
        /// </summary>
        protected HashSet<XRNode> m_DetectNodeChange = new HashSet<XRNode>
        {
            XRNode.CenterEye,
            XRNode.Head,
            XRNode.LeftHand,
            XRNode.RightHand
        };

        public virtual HashSet<XRNode> detectNodeChange
        {
            get
            {
                return m_DetectNodeChange;
            }
        }

        /// <summary>
        /// Starts true, so no focus event fires until focus is first lost.
        /// </summary>
        protected bool appInputFocus = true;

        protected abstract void Initialize_RuntimeInfo();

        public virtual void Initialize()
        {
            Initialize_RuntimeInfo();
            Debug.LogFormat("VRSystemBase.Initialize(): RuntimeInfo: {0}", vrRuntimeInfo);
        }

        #region abstract function

        /// <summary>
        /// Reports connected when some joystick name contains every keyword from
        /// GetControllerNameKeyword, so all keywords must appear in the same name. With no
        /// controller type configured it returns false without checking any names.
        /// </summary>
        public virtual bool IsControllerConnected(XRNode nodeType)
        {
            if (vrRuntimeInfo.xrController == XRControllerDeviceType.None)
                return false;

            if (Input.GetJoystickNames().Any(x => {
                foreach (string s in GetControllerNameKeyword(nodeType))
                {
                    if (!x.Contains(s))
                        return false;
                }
                return true;
            }))
            {
                return true;
            }
            return false;
        }

        // this function supports when xrController is not None
        protected virtual string[] GetControllerNameKeyword(XRNode nodeType) {
            return new string[] { string.Empty };
        }
        #endregion

        public virtual void Update()
        {
            Update_AppFocusState();
        }

        public virtual void FixedUpdate()
        {
        }

        /// <summary>
        /// Raises the event only when the state differs from the stored one: for example, stored
        /// true and a frame reporting false fires once with false and stores false, so later false
        /// frames stay silent.
        /// </summary>
        protected void Update_AppFocusState()
        {
            if (HasVRFocus() != appInputFocus)
            {
                appInputFocus = HasVRFocus();
                TriggerFocusChanged(appInputFocus);
            }
        }

        protected virtual bool HasVRFocus()
        {
            return Application.isFocused;
        }
        
        #region system Interaction
        protected void TriggerReOrientation()
        {
            reOrientationEvent?.Invoke();
        }

        protected void TriggerFocusChanged(bool isFocus)
        {
            Debug.LogFormat("VRSystemBase.TriggerFocusChanged() isFocus={0}", isFocus);
            vrFocusChangedEvent?.Invoke(isFocus);
        }

        protected void TriggerNodeChangedEvent()
        {
            nodeChangedEvent?.Invoke();
        }

        #endregion

        #region VR Settings Update
        /// <summary>
        /// The default does nothing; systems that drive stereo rendering themselves override it.
        /// </summary>
        public virtual void SwitchStereoView(bool enableStereo)
        {
        }

        #endregion
    }
}
