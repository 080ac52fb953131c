/*
 * SteamVR system that identifies the headset from the XR device model and starts SteamVR manually.
 * Initialize_RuntimeInfo sets a fixed desktop profile with a mirror screen. Initialize then
 * initializes SteamVR, recenters, keeps the SteamVR behaviour across scene loads, narrows node
 * watching to the hands and turns pose device connection changes into node-changed events.
 */
using UnityEngine;
using GalvaRio;
using Valve.VR;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.XR;
using System;
using PanoramaVideoDemo.VRSystem;

namespace PanoramaVideoDemo.VRSystem
{
    /// <summary>
    /// SteamVR with Unity XR SDK
    /// Vive, Vive Pro, Windows Mixed Reality
    /// Oculus Quest (via Oculus Air Link) , Oculus Quest 2
    /// Oculus Rift CV1 , Oculus Rift S
    /// </summary>
    public class VRSystemOpenVR : VRSystemBase
    {
        public const string VR_CONTROLLER_OPENVR_CONTROLLER = "OpenVR Controller";

        protected override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.OpenVR, false, true, 
                true, AppConstant.QUALITY_LEVEL_VR_DESKTOP, true);
            // Model text decides the head device: containing "Oculus" gives OculusRift, "Vive"
            // gives HTCVive, and anything else or a null model gives Unknown.
            if (XRDevice.model != null)
            {
                if (XRDevice.model.Contains("Oculus"))
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.OculusRift;
                else if (XRDevice.model.Contains("Vive"))
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.HTCVive;
                else
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.Unknown;
            }
            else
            {
                Debug.LogError("VRSystemOpenVR.Initialize_RuntimeInfo(), XRDevice.model is null");
                vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.Unknown;
            }

            vrRuntimeInfo.xrController = XRControllerDeviceType.SteamVRGenericController;
        }

        protected override string[] GetControllerNameKeyword(XRNode nodeType)
        {
            return new string[] { VR_CONTROLLER_OPENVR_CONTROLLER, 
                        (nodeType == XRNode.LeftHand ? "Left" : "Right") };
        }

        public override void Initialize()
        {
            base.Initialize();
            // SDK 二號基地台數量加大後，偵測太慢會有 loading Model Error Issue
            // https://github.com/ValveSoftware/steamvr_unity_plugin/issues/695#issuecomment-1002910461
            // SteamVR 提供手動初始化 API
            SteamVR.Initialize(false);
            // Reposition 
            InputTracking.Recenter();
            GameObject.DontDestroyOnLoad(SteamVR_Behaviour.instance);

            // Head and eye node callbacks are ignored from here on, so only hand nodes update
            // xrNodeList.
            m_DetectNodeChange.Remove(XRNode.Head);
            m_DetectNodeChange.Remove(XRNode.CenterEye);

            SteamVR_Actions.default_Pose.AddOnDeviceConnectedChanged(SteamVR_Input_Sources.Any, OnDeviceConnectionChanged);
        }

        private void OnDeviceConnectionChanged(SteamVR_Action_Pose fromaction, SteamVR_Input_Sources fromsource, bool deviceconnected)
        {
            TriggerNodeChangedEvent();
        }

        /// <summary>
        /// Outside the editor focus always counts as held, so no focus-lost event is raised; in the
        /// editor it follows application focus.
        /// </summary>
        protected override bool HasVRFocus()
        {
            if (!Application.isEditor)
                return true;
            else
            return base.HasVRFocus();
        }

        /// <summary>
        /// Always true, so the manager's availability check depends on the hand node being present
        /// and tracked.
        /// </summary>
        public override bool IsControllerConnected(XRNode nodeType)
        {
            return true;
        }
    }
}
