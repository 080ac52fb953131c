/*
 * Drives a hotspot's switch between its marker and its content from one animated value supplied by
 * the base switch animation. Transforms are registered from outside; the mesh hotspot adds its
 * marker and content areas on load and clears them on unload. During a switch every registered
 * object is active: marker scale runs opposite to the value while content scale follows it, the
 * two sides trade z depth between 0 and 0.1, and look-at transforms are turned to the user. When a
 * switch settles and optimizeGOActive is set, the side that is not shown is deactivated.
 */
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ExComponent;
using UnityEngine;
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    
    public class HotspotMeshOnOffAnimation : SimpleSwitchAnimationBase
    {
        [Header("HotspotMeshOnOffAnimation")]
        [SerializeField]
        private bool optimizeGOActive = true;
        
        protected List<Transform> markerAreaTransforms;
        
        protected List<Transform> contentAreaTransforms;
        
        protected List<Transform> lookAtUserTransforms;
        
        protected override float thresholdStatusOn => 1.0f;
        
        protected override float thresholdStatusOff => 0.0f;
        
        
        protected override void Awake()
        {
            // The lists are created before base.Awake runs; the capacities are small starting
            // sizes that grow as needed.
            markerAreaTransforms = new List<Transform>(2);
            contentAreaTransforms = new List<Transform>(2);
            lookAtUserTransforms = new List<Transform>(1);
            base.Awake();
        }
        
        public void AddMarkerTransform(Transform newTransform)
        {
            // No duplicate check is made here or in the other Add methods; ClearTransforms empties
            // all three lists.
            markerAreaTransforms.Add(newTransform);
        }
        
        public void RemoveMarkerTransform(Transform newTransform)
        {
            markerAreaTransforms.Remove(newTransform);
        }

        public void AddContentTransform(Transform newTransform)
        {
            contentAreaTransforms.Add(newTransform);
        }
        
        public void RemoveContentTransform(Transform newTransform)
        {
            contentAreaTransforms.Remove(newTransform);
        }
        
        public void AddLookAtUserTransform(Transform newTransform)
        {
            lookAtUserTransforms.Add(newTransform);
        }
        
        public void RemoveLookAtUserTransform(Transform newTransform)
        {
            lookAtUserTransforms.Remove(newTransform);
        }
        
        public void ClearTransforms()
        {
            markerAreaTransforms.Clear();
            contentAreaTransforms.Clear();
            lookAtUserTransforms.Clear();
        }
        
        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);
            if (optimizeGOActive)
            {
                foreach (Transform item in markerAreaTransforms)
                {
                    // Markers are active only in the off state and content only in the on state.
                    item.gameObject.SetActive(!status);
                }
        
                foreach (Transform item in contentAreaTransforms)
                {
                    item.gameObject.SetActive(status);
                }
            }
        }
        
        protected override void Switch_Begin(bool statusOnOff)
        {
            base.Switch_Begin(statusOnOff);
            // Both sides are made visible for the whole transition, undoing any deactivation from
            // the last settled state.
            foreach (Transform item in markerAreaTransforms)
            {
                item.gameObject.SetActive(true);
            }
            foreach (Transform item in contentAreaTransforms)
            {
                item.gameObject.SetActive(true);
            }
        }
        
        protected override void UpdateValue(float value)
        {
            if (markerAreaTransforms.Count > 0)
            {
                foreach (Transform item in markerAreaTransforms)
                {
                    if (item != null)
                    {
                        // Marker scale runs against the value: at offValue it equals onValue, and
                        // at onValue it equals offValue.
                        float scaleValue = value.Mapping(offValue, onValue, onValue, offValue);
                        item.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
                        // Marker z goes from 0 at offValue to 0.1 at onValue, the reverse of the
                        // content z below.
                        float mlzValue = value.Mapping(offValue, onValue, 0, 0.1f);
                        item.localPosition = new Vector3(item.localPosition.x,
                            item.localPosition.y, mlzValue);
                    }
                }
            }
            if (contentAreaTransforms.Count > 0)
            {
                foreach (Transform item in contentAreaTransforms)
                {
                    if (item != null)
                    {
                        // 当offValue时=0.1，onValue时=0
                        float clzValue = value.Mapping(offValue, onValue, 0.1f, 0);
                        // Content scale is the raw value itself, so it matches offValue when off
                        // and onValue when on.
                        item.localScale = new Vector3(value, value, value);
                        item.localPosition = new Vector3(item.localPosition.x,
                            item.localPosition.y, clzValue);
                    }
                }
            }
            if (lookAtUserTransforms.Count > 0)
            {
                foreach (Transform item in lookAtUserTransforms)
                {
                    // Look-at transforms are re-aimed at the user's center on every update, not
                    // only at the ends of the switch.
                    AppUtility.TransformLookAt(item, UserRigManager.GetUserCenterPosition());
                }
            }
        }
    }
}
