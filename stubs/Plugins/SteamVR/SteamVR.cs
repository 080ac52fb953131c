// Stand-in for the SteamVR Unity plug-in (Valve.VR): actions of the default set with no device connected or pressed; SetConnected/SetState let a test or the Player supply a device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand }

    public class SteamVR
    {
        /// <summary>
        /// This only creates the [SteamVR] behaviour object. Unlike the plug-in, no runtime is
        /// started, no headset is looked for, and forceUnityVRMode is ignored.
        /// </summary>
        public static void Initialize(bool forceUnityVRMode = false)
        {
            var behaviour = SteamVR_Behaviour.instance;
        }
    }

    public class SteamVR_Behaviour : MonoBehaviour
    {
        private static SteamVR_Behaviour _instance;

        public static SteamVR_Behaviour instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SteamVR]");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<SteamVR_Behaviour>();
                }
                return _instance;
            }
        }

        private void Update()
        {
            SteamVR_Input.UpdatePoses();
        }
    }

    public static class SteamVR_Input
    {
        public static event Action<bool> onPosesUpdated;

        internal static void UpdatePoses()
        {
            onPosesUpdated?.Invoke(false);
        }
    }

    // Actions are identified by path; their per-source state lives in one table, so copies of an action (as a serialized field) share it.
    [Serializable]
    public abstract class SteamVR_Action
    {
        [SerializeField] private string actionPath;

        protected SteamVR_Action() { }

        protected SteamVR_Action(string path)
        {
            actionPath = path;
        }

        public string fullPath => actionPath;
    }

    /// <summary>
    /// In the plug-in these values are read-only and filled from the tracked device. Here only code
    /// writing the public fields changes them; SetConnected sets the connection and the index, and
    /// position, rotation and velocities stay at their defaults otherwise.
    /// </summary>
    public class SteamVR_Action_Pose_Source
    {
        public bool deviceIsConnected;
        public uint trackedDeviceIndex = uint.MaxValue;
        public Vector3 localPosition, velocity, angularVelocity;
        public Quaternion localRotation = Quaternion.identity;
        internal SteamVR_Action_Pose.DeviceConnectedChangeHandler onDeviceConnectedChanged;
    }

    [Serializable]
    public class SteamVR_Action_Pose : SteamVR_Action
    {
        public delegate void DeviceConnectedChangeHandler(SteamVR_Action_Pose fromAction, SteamVR_Input_Sources fromSource, bool deviceConnected);

        private static readonly Dictionary<(string, SteamVR_Input_Sources), SteamVR_Action_Pose_Source> sources = new Dictionary<(string, SteamVR_Input_Sources), SteamVR_Action_Pose_Source>();

        public SteamVR_Action_Pose() { }
        public SteamVR_Action_Pose(string path) : base(path) { }

        // For Any: the first connected source.
        public SteamVR_Action_Pose_Source this[SteamVR_Input_Sources inputSource]
        {
            get
            {
                if (inputSource == SteamVR_Input_Sources.Any)
                    foreach (var pair in sources)
                        if (pair.Key.Item1 == fullPath && pair.Key.Item2 != SteamVR_Input_Sources.Any && pair.Value.deviceIsConnected)
                            return pair.Value;
                return Own(inputSource);
            }
        }

        private SteamVR_Action_Pose_Source Own(SteamVR_Input_Sources inputSource)
        {
            if (!sources.TryGetValue((fullPath, inputSource), out var source))
                sources[(fullPath, inputSource)] = source = new SteamVR_Action_Pose_Source();
            return source;
        }

        /// <summary>
        /// Here this reports only whether a device is connected for the source. In SteamVR it
        /// reports whether the action is bound and its action set is active.
        /// </summary>
        public bool GetActive(SteamVR_Input_Sources inputSource) => this[inputSource].deviceIsConnected;
        public bool GetDeviceIsConnected(SteamVR_Input_Sources inputSource) => this[inputSource].deviceIsConnected;
        public uint GetDeviceIndex(SteamVR_Input_Sources inputSource) => this[inputSource].trackedDeviceIndex;

        public void AddOnDeviceConnectedChanged(SteamVR_Input_Sources inputSource, DeviceConnectedChangeHandler functionToCall)
        {
            Own(inputSource).onDeviceConnectedChanged += functionToCall;
        }

        public void RemoveOnDeviceConnectedChanged(SteamVR_Input_Sources inputSource, DeviceConnectedChangeHandler functionToStopCalling)
        {
            Own(inputSource).onDeviceConnectedChanged -= functionToStopCalling;
        }

        // Stand-in input: connects or disconnects a device for a source and raises the handlers of that source and of Any.
        public void SetConnected(SteamVR_Input_Sources inputSource, bool connected, uint deviceIndex = 1)
        {
            bool anyBefore = GetDeviceIsConnected(SteamVR_Input_Sources.Any);
            var source = Own(inputSource);
            if (source.deviceIsConnected == connected)
                return;
            source.deviceIsConnected = connected;
            source.trackedDeviceIndex = connected ? deviceIndex : uint.MaxValue;
            source.onDeviceConnectedChanged?.Invoke(this, inputSource, connected);
            bool anyAfter = GetDeviceIsConnected(SteamVR_Input_Sources.Any);
            if (inputSource != SteamVR_Input_Sources.Any && anyBefore != anyAfter)
                Own(SteamVR_Input_Sources.Any).onDeviceConnectedChanged?.Invoke(this, SteamVR_Input_Sources.Any, anyAfter);
        }
    }

    public class SteamVR_Action_Boolean_Source
    {
        private bool lastState, newState;
        private int changeFrame;

        public bool state => Time.frameCount >= changeFrame ? newState : lastState;
        public bool stateDown => newState && !lastState && Time.frameCount == changeFrame;
        public bool stateUp => !newState && lastState && Time.frameCount == changeFrame;

        internal void Set(bool pressed)
        {
            lastState = state;
            newState = pressed;
            changeFrame = Time.frameCount + 1;
        }
    }

    [Serializable]
    public class SteamVR_Action_Boolean : SteamVR_Action
    {
        private static readonly Dictionary<(string, SteamVR_Input_Sources), SteamVR_Action_Boolean_Source> sources = new Dictionary<(string, SteamVR_Input_Sources), SteamVR_Action_Boolean_Source>();

        public SteamVR_Action_Boolean() { }
        public SteamVR_Action_Boolean(string path) : base(path) { }

        // For Any: a source that is down, held or up this frame.
        public SteamVR_Action_Boolean_Source this[SteamVR_Input_Sources inputSource]
        {
            get
            {
                if (inputSource == SteamVR_Input_Sources.Any)
                    foreach (var pair in sources)
                        if (pair.Key.Item1 == fullPath && (pair.Value.state || pair.Value.stateUp))
                            return pair.Value;
                if (!sources.TryGetValue((fullPath, inputSource), out var source))
                    sources[(fullPath, inputSource)] = source = new SteamVR_Action_Boolean_Source();
                return source;
            }
        }

        // Stand-in input: presses or releases the action for a source from the coming frame on.
        public void SetState(SteamVR_Input_Sources inputSource, bool pressed)
        {
            this[inputSource].Set(pressed);
        }
    }

    public class SteamVR_Input_ActionSet_default
    {
        public SteamVR_Action_Pose Pose => SteamVR_Actions.default_Pose;
        public SteamVR_Action_Boolean InteractUI => SteamVR_Actions.default_InteractUI;
        public SteamVR_Action_Boolean GrabGrip => SteamVR_Actions.default_GrabGrip;
        public SteamVR_Action_Boolean Teleport => SteamVR_Actions.default_Teleport;
    }

    public static class SteamVR_Actions
    {
        public static readonly SteamVR_Action_Pose default_Pose = new SteamVR_Action_Pose("/actions/default/in/Pose");
        public static readonly SteamVR_Action_Boolean default_InteractUI = new SteamVR_Action_Boolean("/actions/default/in/InteractUI");
        public static readonly SteamVR_Action_Boolean default_GrabGrip = new SteamVR_Action_Boolean("/actions/default/in/GrabGrip");
        public static readonly SteamVR_Action_Boolean default_Teleport = new SteamVR_Action_Boolean("/actions/default/in/Teleport");
        public static readonly SteamVR_Input_ActionSet_default _default = new SteamVR_Input_ActionSet_default();
    }

    public class SteamVR_RenderModel : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;
        public int index = -1;

        public void SetInputSource(SteamVR_Input_Sources newInputSource)
        {
            inputSource = newInputSource;
        }

        /// <summary>
        /// This only stores the index. Unlike SteamVR, no render model is loaded or built for the
        /// device, so the object gets no mesh from this call.
        /// </summary>
        public void SetDeviceIndex(int newIndex)
        {
            index = newIndex;
        }

        public void SetMeshRendererState(bool state)
        {
            foreach (var meshRenderer in GetComponentsInChildren<MeshRenderer>(true))
                meshRenderer.enabled = state;
        }
    }
}
