/*
 * ScriptableObject table mapping an XR system and controller device type to controller prefabs per
 * XR node. GetControllerPrefab picks the first group whose system and device type both match, and
 * that group then resolves the node through its parallel lists.
 */
using PanoramaVideoDemo.VRSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserRig.VRInput
{
    [CreateAssetMenu(fileName = "DefaultNodeControllerAsset", menuName = "Player360/NodeController")]
    public class NodeControllerDefineAsset : ScriptableObject
    {
        [System.Serializable]
        public class NodeControllerGroup
        {
            [SerializeField] public XRSystemType xrSystemType;
            [SerializeField] public XRControllerDeviceType controllerType;
            [SerializeField] public List<XRNode> nodeList;
            [SerializeField] public List<GameObject> nodeObjectList;

            /// <summary>
            /// nodeList and nodeObjectList are index-aligned: the object at a node's index is its
            /// prefab. An unlisted node falls back to the first object, and null comes back only
            /// when the object list is empty.
            /// </summary>
            public GameObject GetNodeObject(XRNode targetNode)
            {
                if (nodeList.Contains(targetNode))
                {
                    return nodeObjectList[nodeList.IndexOf(targetNode)];
                }
                else if (nodeObjectList.Count > 0)
                {
                    return nodeObjectList[0];
                }
                else
                {
                    return null;
                }
            }
        }

        [SerializeField] List<NodeControllerGroup> controllerGroupList;

        public GameObject GetControllerPrefab(XRNode targetNode, XRControllerDeviceType controllerType, XRSystemType systemType)
        {
            // Returns null when no group matches, because Find would yield null and the
            // GetNodeObject call after it would throw.
            if (!controllerGroupList.Any(x => x.controllerType == controllerType && x.xrSystemType == systemType))
            {
                return null;
            }
            return controllerGroupList.Find(x => x.controllerType == controllerType && x.xrSystemType == systemType).GetNodeObject(targetNode);
        }
    }
}
