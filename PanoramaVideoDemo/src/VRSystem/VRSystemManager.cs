/*
 * Static entry point that owns the single active VR system and exposes its runtime settings to the
 * rest of the app. The static constructor, run on first use, creates the system, wires Unity XR
 * node callbacks and the system's events, decides the initial view state and logs status. Node
 * callbacks keep xrNodeList at one state per watched node type and raise change events.
 * SwitchVRView stores the new view state, then a coroutine one frame later switches stereo
 * rendering and notifies registered listeners. Update and FixedUpdate must be called from outside
 * to forward frames to the system.
 */
using UnityEngine;
using System.Collections;
using GalvaRio;
using System.Collections.Generic;
using UnityEngine.XR;
using MEC;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.VRSystem
{ 
    public static class VRSystemManager {

        const bool debugIsStereoOn = false;

        /// <summary>
        /// Chosen in InitRuntimeInfo; every property below reads its runtime info through this
        /// field.
        /// </summary>
        static VRSystemBase vrSystem = null;

        #region runtime info

        /// <summary>
        /// Listeners told about VR view changes; entries that are null, destroyed or throw are
        /// pruned in ChangeVRMode.
        /// </summary>
        static List<IVRModeChangedListener> vrModeChangedListenerList;

        public static bool isVRTogglable
        {
            get {
                return vrSystem.vrRuntimeInfo.xrTogglable;
            }
        }

        public static bool isHighQuality
        {
            get { return vrSystem.vrRuntimeInfo.xrHighQuality; }
        }

        public static int suggestQualityLevel
        {
            get
            {
                return vrSystem.vrRuntimeInfo.graphicQualityLevel;
            }
        }

        public static bool useExternalScreen
        {
            get
            {
                return vrSystem.vrRuntimeInfo.extraScreen;
            }
        }

        public static XRSystemType xrSystem
        {
            get
            {
                return vrSystem.vrRuntimeInfo.xrSystem;
            }
        }

        public static XRHeadDeviceType xrHeadDevice
        {
            get
            {
                return vrSystem.vrRuntimeInfo.xrHeadDevice;
            }
        }

        public static XRControllerDeviceType xrControllerDevice
        {
            get
            {
                return vrSystem.vrRuntimeInfo.xrController;
            }
        }

        public static bool nativeTextInputSupport
        {
            get
            {
                return vrSystem.vrRuntimeInfo.nativeTextInput;
            }
        }
        #endregion

        // Node
        public static List<XRNodeState> xrNodeList { get; private set; }

        // Event
        public static event System.Action onVRReorientationTriggerEvent;

        public static event System.Action<XRNode, bool> onVRNodeExistChangedEvent;

        public static event System.Action onNodeChangedEvent;

        /// <summary>
        /// Current VR view state; it changes only while the system is togglable, otherwise it holds
        /// the value set in InitSetStereoView.
        /// </summary>
        public static bool vrViewEnabled { get; private set; }

        
        /// <summary>
        /// Runs once before the first member access. The lists are created before InitRuntimeInfo
        /// because the node callbacks and PrintCurrentNodeStatus use xrNodeList.
        /// </summary>
        static VRSystemManager()
        {
            Debug.Log("VRSystemManager static ctor called. VRSystemManager will be initialized");

            xrNodeList = new List<XRNodeState>();
            vrModeChangedListenerList = new List<IVRModeChangedListener>();

            InitRuntimeInfo();
            InitSetStereoView();

            PrintBasicStatus();
            PrintCurrentNodeStatus();
        }

        /// <summary>
        /// Sets stationary tracking with positional tracking on. trackingLost is routed to the same
        /// handler as nodeRemoved, so losing tracking drops the node from xrNodeList.
        /// </summary>
        private static void InitRuntimeInfo()
        {
            // choose the vr device here
            vrSystem = new VRSystemOpenVR();

            XRDevice.SetTrackingSpaceType(TrackingSpaceType.Stationary);
            InputTracking.disablePositionalTracking = false;
            InputTracking.nodeAdded += OnXRNodeAdded;
            InputTracking.nodeRemoved += OnXRNodeRemoved;
            InputTracking.trackingAcquired += OnXRNodeTracked;
            InputTracking.trackingLost += OnXRNodeRemoved;

            // initialize the vrSystem
            vrSystem.Initialize();
            // Subscribed after Initialize, so events raised during initialization are not
            // forwarded.
            vrSystem.reOrientationEvent += () =>
            {
                Debug.Log("VRSystemManager onVRReorientationTriggerEvent triggered.");
                onVRReorientationTriggerEvent?.Invoke();
            };
            // Focus changes reach the app manager only when it exists; otherwise they are dropped.
            vrSystem.vrFocusChangedEvent += (bool isFocused) =>
            {
                if (AppManager.instance != null)
                    AppManager.instance.FireAppFocusChangeEvent(isFocused);
            };
            vrSystem.nodeChangedEvent += OnNodeChanged;
        }

        /// <summary>
        /// Non-togglable systems take their fixed default. Togglable ones start off in the editor
        /// and otherwise keep the current value, false at this point, until RefreshVRView reads
        /// user settings.
        /// </summary>
        private static void InitSetStereoView()
        {
            if (!isVRTogglable)
            {
                vrViewEnabled = vrSystem.vrRuntimeInfo.xrDefaultEnable;
            }
            else
            {
                if (Application.isEditor)
                    vrViewEnabled = false;
            }
        }

        #region XR node related
        static void PrintBasicStatus()
        {
            var infos = new Dictionary<string, string>
            {
                { "XRSettings.enabled", XRSettings.enabled.ToString() }, 
                { "XRDevice.model", XRDevice.model } 
            };

            LogService.PrintDictLog("VRSystemManager.PrintBasicStatus(): Here are the infos", infos);
        }

        /// <summary>
        /// Logs joystick names plus one line per entry in xrNodeList, numbered from Node0, with
        /// type, tracked state and unique ID.
        /// </summary>
        static void PrintCurrentNodeStatus()
        {
            var infos = new Dictionary<string, string>
            {
                { "Input.GetJoystickNames()", Input.GetJoystickNames().EnumerableToString() },
                { "InputTracking.GetNodeStates() Count", xrNodeList.Count.ToString() }
            };

            int index = 0;
            foreach (var state in xrNodeList)
            {
                infos.Add($"Node{index}", $"{state.nodeType} " +
                    $"{(state.tracked ? "tracked" : "untracked")} {state.uniqueID}");
                index += 1;
            }

            LogService.PrintDictLog("VRSystemManager.PrintCurrentNodeStatus(): Node Updated, here are the nodes:", infos);
        }

        /// <summary>
        /// For Unity XR systems a controller counts as available only when connected, present in
        /// xrNodeList and tracked; systems with unityVRSystem false rely on IsControllerConnected
        /// alone. Example: the OpenVR system always reports connected, so its result depends on the
        /// hand node's tracked flag.
        /// </summary>
        public static bool IsControllerAvailable(XRNode nodeType)
        {
            if (vrSystem.vrRuntimeInfo.unityVRSystem)
            {
                if (vrSystem.IsControllerConnected(nodeType) 
                    && xrNodeList.Exists(x => x.nodeType == nodeType))
                {
                    return xrNodeList.Find(x => x.nodeType == nodeType).tracked;
                }
                else
                {
                    return false;
                }
            }

            return vrSystem.IsControllerConnected(nodeType);
        }

        /// <summary>
        /// Returns the audio device name matching the head device, on Windows only; other headsets
        /// or platforms get an empty string.
        /// </summary>
        public static string GetAudioOutputDevice()
        {
            if (PlatformSpec.IsWindows())
            {
                if (xrHeadDevice == XRHeadDeviceType.OculusRift)
                    return "Rift Audio";
                else if (xrHeadDevice == XRHeadDeviceType.HTCVive)
                    return "HTC VIVE USB Audio";
            }
            return string.Empty;
        }

        public static void RefreshNodes()
        {
            PrintCurrentNodeStatus();
        }

        /// <summary>
        /// Ignores node types the active system does not watch. Otherwise it stores the state, logs
        /// the nodes and raises the node-changed event, then reports the node's existence with its
        /// current tracked flag.
        /// </summary>
        static void OnXRNodeAdded(XRNodeState newNodeState)
        {
            if (!vrSystem.detectNodeChange.Contains(newNodeState.nodeType))
                return;
            Debug.LogFormat("VRSystemManager.OnXRNodeAdded() New node added, type={0}", newNodeState.nodeType);
            SetXRNodeList(newNodeState, true);
            OnNodeChanged();
            onVRNodeExistChangedEvent?.Invoke(newNodeState.nodeType, newNodeState.tracked);
        }

        /// <summary>
        /// Removes every stored entry of that type and reports the node as gone.
        /// </summary>
        static void OnXRNodeRemoved(XRNodeState oldNodeState)
        {
            if (!vrSystem.detectNodeChange.Contains(oldNodeState.nodeType))
                return;
            Debug.LogFormat("VRSystemManager.OnXRNodeRemoved() node removed, type={0}", oldNodeState.nodeType);
            SetXRNodeList(oldNodeState, false);
            OnNodeChanged();
            onVRNodeExistChangedEvent?.Invoke(oldNodeState.nodeType, false);
        }

        static void OnXRNodeTracked(XRNodeState newNodeState)
        {
            if (!vrSystem.detectNodeChange.Contains(newNodeState.nodeType))
                return;
            Debug.LogFormat("VRSystemManager.OnXRNodeTracked() node tracked, type={0}", newNodeState.nodeType);
            SetXRNodeList(newNodeState, true);
            OnNodeChanged();
            onVRNodeExistChangedEvent?.Invoke(newNodeState.nodeType, true);
        }

        static void OnXRNodeLost(XRNodeState nodeState)
        {
            if (!vrSystem.detectNodeChange.Contains(nodeState.nodeType))
                return;
            Debug.LogFormat("VRSystemManager.OnXRNodeLost() node track lost, type={0}", nodeState.nodeType);
            SetXRNodeList(nodeState, true);
            OnNodeChanged();
            onVRNodeExistChangedEvent?.Invoke(nodeState.nodeType, false);
        }

        static void OnNodeChanged()
        {
            Debug.Log("VRSystemManager.OnNodeChanged() node change called");
            RefreshNodes();
            onNodeChangedEvent?.Invoke();
        }

        /// <summary>
        /// Keeps at most one state per node type: an existing entry is replaced by the newer one,
        /// and removal drops all entries of that type.
        /// </summary>
        static void SetXRNodeList(XRNodeState newState, bool exist)
        {
            if (exist)
            {
                if (xrNodeList.Exists(state => state.nodeType == newState.nodeType))
                {
                    xrNodeList.RemoveAll(state => state.nodeType == newState.nodeType);
                }
                xrNodeList.Add(newState);
            }
            else
            {
                xrNodeList.RemoveAll(state => state.nodeType == newState.nodeType);
            }
        }
        #endregion

        #region VRCamera update

        /// <summary>
        /// New listeners are told the current state at once; duplicates are not filtered, so a
        /// listener added twice is notified twice.
        /// </summary>
        public static void AddVRModeChangeListener(IVRModeChangedListener listener)
        {
            if (listener != null)
            {
                vrModeChangedListenerList.Add(listener);
                listener.OnVRModeChanged(vrViewEnabled);
            }
        }

        /// <summary>
        /// For togglable systems this uses the saved start preference once settings are
        /// initialized. Before that it subscribes WaitForSettingChange and meanwhile switches with
        /// the current value.
        /// </summary>
        public static void RefreshVRView()
        {
            if (isVRTogglable)
            {
                if (DataContainer.instance.userSettingData.hubValueInited)
                {
                    vrViewEnabled = DataContainer.instance.userSettingData.vrModeEnableAtStart;
                }
                else
                {
                    DataContainer.instance.OnSettingChangedEvent += WaitForSettingChange;
                }
            }
            SwitchVRView(vrViewEnabled);
        }

        /// <summary>
        /// Ignores setting changes until initialization completes, then unsubscribes so it acts
        /// once per subscription.
        /// </summary>
        static void WaitForSettingChange()
        {
            if (!DataContainer.instance.userSettingData.hubValueInited)
                return;

            DataContainer.instance.OnSettingChangedEvent -= WaitForSettingChange;
            SwitchVRView(DataContainer.instance.userSettingData.vrModeEnableAtStart);
        }

        /// <summary>
        /// Toggles the view; on a non-togglable system the request is ignored and the fixed state
        /// is reapplied.
        /// </summary>
        public static void SwitchVRView()
        {
            SwitchVRView(!vrViewEnabled);
        }

        private static void DisableVRView() {
            SwitchVRView(false);
        }

        /// <summary>
        /// Stores the request only when togglable, then schedules the stereo switch with the stored
        /// value, so a non-togglable system reapplies its fixed state. While VR is on, the back
        /// action is overridden to turn VR off; turning VR off removes that override.
        /// </summary>
        private static void SwitchVRView(bool enableVR)
        {
            Debug.LogFormat("VRSystemManager try SwitchVRView to {0}", enableVR);
            if (isVRTogglable)
            {
                vrViewEnabled = enableVR;
            }
            else
            {
                Debug.LogFormat("VRSystemManager isVRTogglable is false, so SwitchVRView is {0}",
                    vrViewEnabled);
            }

            Timing.RunCoroutine(VRModeChangeDelay(vrViewEnabled));

            if (isVRTogglable) {
                if (enableVR) {
                    NavigationManager.SetOverrideBackAction(DisableVRView);
                } else {
                    NavigationManager.UnsetOverrideBackAction(DisableVRView);
                }
            }

            OnNodeChanged();
        }

        #endregion

        public static void Update()
        {
            vrSystem.Update();
        }

        public static void FixedUpdate()
        {
            vrSystem.FixedUpdate();
        }

        /// <summary>
        /// Waits one frame, then starts the system's stereo switch before notifying listeners of
        /// the new state.
        /// </summary>
        static IEnumerator<float> VRModeChangeDelay(bool enable)
        {
            yield return Timing.WaitForOneFrame;
            vrSystem.SwitchStereoView(enable);
            ChangeVRMode(enable);
        }

        /// <summary>
        /// Collects broken listeners and removes them after the loop, because removing inside
        /// foreach would invalidate the enumerator. Equals(null) also catches destroyed Unity
        /// objects, which compare equal to null while the reference is not null. A listener that
        /// throws is dropped as well.
        /// </summary>
        static void ChangeVRMode(bool enable)
        {
            List<IVRModeChangedListener> removeList = new List<IVRModeChangedListener>();
            foreach (IVRModeChangedListener listener in vrModeChangedListenerList)
            {
                if (listener != null && !listener.Equals(null))
                {
                    try
                    {
                        listener.OnVRModeChanged(enable);
                    }
                    catch
                    {
                        removeList.Add(listener);
                    }
                }
                else
                {
                    removeList.Add(listener);
                }
            }

            foreach (IVRModeChangedListener listener in removeList)
            {
                vrModeChangedListenerList.Remove(listener);
            }
            removeList.Clear();
        }
    }
}
