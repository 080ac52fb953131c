/*
 * Runs a Cardboard/Daydream system on Unity XR that turns stereo rendering on or off through
 * coroutines. Initialize hooks app pause into focus events and marks the first load, and
 * Initialize_RuntimeInfo sets a togglable Cardboard profile. SwitchStereoView starts
 * EnableCardboardVR or DisableCardboardVR when the XR state needs to change. Those coroutines load
 * the named device, set XRSettings.enabled a few frames later and then raise the node-changed
 * event.
 */
using UnityEngine;
using UnityEngine.XR;
using System.Collections.Generic;
using MEC;
using GalvaRio;
using Valve.VR;
using System;
using System.Linq;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.VRSystem
{ 
    /// <summary>
    /// Google VR / Daydream View + Cardboard
    /// </summary>
    public class VRSystemGoogleVR : VRSystemBase
    {
        /// <summary>
        /// Device models listed here would make VR non-togglable and on by default; with the list
        /// empty, the check in Initialize_RuntimeInfo is always false.
        /// </summary>
        static readonly string[] FORCE_VR_DEVICE_NAME_MODEL = new string[] { };

        public const string VR_CONTROLLER_DAYDREAM = "Daydream";

        /// <summary>
        /// Set in Initialize and cleared by the first SwitchStereoView, so that first call applies
        /// the requested state even if XRSettings.enabled already matches it.
        /// </summary>
        bool firstTimeLoad = false;

        /// <summary>
        /// Name passed to XRSettings.LoadDeviceByName; in the editor it asks for "None", so no
        /// headset device is loaded there.
        /// </summary>
        private string GetVRDeviceName() {
            if (Application.isEditor) {
                return "None";
            } else if (vrRuntimeInfo.xrHeadDevice == XRHeadDeviceType.Cardboard) {
                return "cardboard";
            } else
                return "daydream";
        }

        public override void Initialize()
        {
            AppManager.onAppPauseEvent += AppPaused;
            base.Initialize();
            firstTimeLoad = true;
        }

        protected override void Initialize_RuntimeInfo()
        {
            bool isForceDeviceModel = FORCE_VR_DEVICE_NAME_MODEL.Length > 0 && Array.FindIndex(FORCE_VR_DEVICE_NAME_MODEL, 
                x => SystemInfo.deviceModel.Contains(x)) > -1;
            if (isForceDeviceModel)
                Debug.Log("VRSystemGoogleVR.Initialize_RuntimeInfo() device is recognized as a valid VR Device!");
            // With the empty list, this gives togglable true and default-enabled false, at low
            // mobile quality and with no mirror screen.
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.GoogleVR, !isForceDeviceModel, isForceDeviceModel, 
                false, AppConstant.QUALITY_LEVEL_VR_MOBILE_LOW, false);
            vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.Cardboard;
            vrRuntimeInfo.xrController = XRControllerDeviceType.None;
            vrRuntimeInfo.nativeTextInput = true;
        }

        /// <summary>
        /// Pausing reports lost focus and resuming reports focus, through the base focus event.
        /// </summary>
        private void AppPaused(bool _paused) {
            TriggerFocusChanged(!_paused);
        }

        public override bool IsControllerConnected(XRNode nodeType)
        {
            // GVR Controller not yet support yet
            return false;
        }

        protected override string[] GetControllerNameKeyword(XRNode nodeType)
        {
            return new string[] { VR_CONTROLLER_DAYDREAM };
        }

        public override void SwitchStereoView(bool enableStereo)
        {
            if (AppManager.instance == null)
            {
                return;
            }

            if (enableStereo)
            {
                // Skips the coroutine when XR is already on, except on the first call.
                if (!XRSettings.enabled || firstTimeLoad)
                {
                    Timing.RunCoroutine(EnableCardboardVR());
                }
            }
            else
            {
                if (XRSettings.enabled || firstTimeLoad)
                {
                    Timing.RunCoroutine(DisableCardboardVR());
                }
            }
            firstTimeLoad = false;
        }

        IEnumerator<float> DisableCardboardVR()
        {
            yield return Timing.WaitForOneFrame;
            // Loading a device by name takes effect on a later frame, so the waits below let it
            // finish before XRSettings.enabled is changed.
            if (!XRSettings.loadedDeviceName.Equals(GetVRDeviceName()))
            {
                XRSettings.LoadDeviceByName(GetVRDeviceName());
            }
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;
            XRSettings.enabled = false;

            // trigger again after the XR enabled/disabled
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;
            // Listeners rebuild their node view only after the XR state has had frames to settle.
            TriggerNodeChangedEvent();
        }

        IEnumerator<float> EnableCardboardVR()
        {
            yield return Timing.WaitForOneFrame;
            if (!XRSettings.loadedDeviceName.Equals(GetVRDeviceName()))
            {
                XRSettings.LoadDeviceByName(GetVRDeviceName());
            }
            yield return Timing.WaitForOneFrame;
            XRSettings.enabled = true;

            // trigger again after the XR enabled/disabled
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;
            // Resets the tracking origin once stereo is on, before listeners are told about the
            // node change.
            InputTracking.Recenter();
            yield return Timing.WaitForOneFrame;
            TriggerNodeChangedEvent();
        }
    }
}
