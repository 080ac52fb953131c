// Stand-in for UnityEngine.XR (XRNode, XRNodeState, InputTracking, XRSettings, XRDevice): no headset is attached; poses
// are identity and no node exists unless the Player or a test supplies them through the extra InputTracking setters.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye = 0,
        RightEye = 1,
        CenterEye = 2,
        Head = 3,
        LeftHand = 4,
        RightHand = 5,
        GameController = 6,
        TrackingReference = 7,
        HardwareTracker = 8,
    }

    public enum TrackingSpaceType
    {
        Stationary = 0,
        RoomScale = 1,
    }

    public struct XRNodeState
    {
        internal Vector3 position;
        internal Quaternion rotation;

        public XRNode nodeType { get; set; }
        public ulong uniqueID { get; set; }
        public bool tracked { get; set; }

        public bool TryGetPosition(out Vector3 position)
        {
            position = this.position;
            return tracked;
        }

        public bool TryGetRotation(out Quaternion rotation)
        {
            rotation = this.rotation;
            return tracked;
        }
    }

    public static class InputTracking
    {
        private static readonly Dictionary<XRNode, Pose> poses = new Dictionary<XRNode, Pose>();
        private static readonly List<XRNodeState> nodes = new List<XRNodeState>();
        private static Quaternion recenterRotation = Quaternion.identity;
        private static Vector3 recenterPosition = Vector3.zero;
        private static ulong nextId = 1;

        static InputTracking()
        {
            EngineLoop.resetActions.Add(ResetDevices);
        }

        public static event Action<XRNodeState> nodeAdded;
        public static event Action<XRNodeState> nodeRemoved;
        public static event Action<XRNodeState> trackingAcquired;
        public static event Action<XRNodeState> trackingLost;

        public static bool disablePositionalTracking { get; set; }

        private static Pose Raw(XRNode node)
        {
            Pose p;
            return poses.TryGetValue(node, out p) ? p : new Pose(Vector3.zero, Quaternion.identity);
        }

        internal static bool HasPose(XRNode node) => poses.ContainsKey(node);

        public static Vector3 GetLocalPosition(XRNode node)
        {
            return disablePositionalTracking ? Vector3.zero : recenterRotation * (Raw(node).position - recenterPosition);
        }

        public static Quaternion GetLocalRotation(XRNode node)
        {
            return recenterRotation * Raw(node).rotation;
        }

        /// <summary>The head's current yaw and position become the origin.</summary>
        public static void Recenter()
        {
            Pose head = Raw(XRNode.Head);
            recenterRotation = Quaternion.Euler(0f, -head.rotation.eulerAngles.y, 0f);
            recenterPosition = head.position;
        }

        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            nodeStates.Clear();
            foreach (XRNodeState s in nodes)
            {
                XRNodeState state = s;
                state.position = GetLocalPosition(s.nodeType);
                state.rotation = GetLocalRotation(s.nodeType);
                nodeStates.Add(state);
            }
        }

        /// <summary>Stand-in extra: the device pose of a node (the Player turning the head, a test moving a hand).</summary>
        public static void SetLocalPose(XRNode node, Vector3 position, Quaternion rotation)
        {
            poses[node] = new Pose(position, rotation);
        }

        /// <summary>Stand-in extra: a device appears; raises nodeAdded, then trackingAcquired when tracked.</summary>
        public static void AddNode(XRNode node, bool tracked = true)
        {
            RemoveNode(node);
            XRNodeState state = new XRNodeState { nodeType = node, uniqueID = nextId++, tracked = tracked };
            nodes.Add(state);
            nodeAdded?.Invoke(state);
            if (tracked) trackingAcquired?.Invoke(state);
        }

        /// <summary>Stand-in extra: a device goes away; raises nodeRemoved.</summary>
        public static void RemoveNode(XRNode node)
        {
            int i = nodes.FindIndex(s => s.nodeType == node);
            if (i < 0) return;
            XRNodeState state = nodes[i];
            nodes.RemoveAt(i);
            state.tracked = false;
            nodeRemoved?.Invoke(state);
        }

        /// <summary>Stand-in extra: a present device gains or loses tracking; raises trackingAcquired / trackingLost.</summary>
        public static void SetNodeTracked(XRNode node, bool tracked)
        {
            int i = nodes.FindIndex(s => s.nodeType == node);
            if (i < 0 || nodes[i].tracked == tracked) return;
            XRNodeState state = nodes[i];
            state.tracked = tracked;
            nodes[i] = state;
            if (tracked) trackingAcquired?.Invoke(state);
            else trackingLost?.Invoke(state);
        }

        /// <summary>A fresh engine (EngineLoop.Reset): no nodes, identity poses, no recentre; event subscribers stay.</summary>
        private static void ResetDevices()
        {
            poses.Clear();
            nodes.Clear();
            recenterRotation = Quaternion.identity;
            recenterPosition = Vector3.zero;
            disablePositionalTracking = false;
        }
    }

    public static class XRSettings
    {
        private static bool m_Enabled;

        /// <summary>Stays false: no XR device can be loaded.</summary>
        public static bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value && loadedDeviceName != "" && loadedDeviceName != "None"; }
        }

        public static string loadedDeviceName { get; private set; } = "";

        /// <summary>No XR SDK is present, so nothing loads and loadedDeviceName stays "".</summary>
        public static void LoadDeviceByName(string deviceName)
        {
            Debug.LogWarningFormat("XR: device '{0}' is not available; no XR SDK is loaded.", deviceName);
        }
    }

    public static class XRDevice
    {
        public static string model { get { return ""; } }
        public static bool isPresent { get { return false; } }

        /// <summary>False: there is no device to set it on.</summary>
        public static bool SetTrackingSpaceType(TrackingSpaceType trackingSpaceType)
        {
            return false;
        }
    }
}
