using System.Collections.Generic;
using PanoramaVideoDemo.UI;
using UnityEngine;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Bends tracked transforms from their flat places around this object onto a vertical
    /// cylinder whose axis lies radius behind it (toward the viewer, -forward), keeping the arc
    /// length. Only positions change; callers turn the items afterwards.
    /// </summary>
    public class CurvedViewDriver : MonoBehaviour
    {
        private List<Transform> trackTransforms = new List<Transform>();
        private float radius = 1f;

        public void ClearTrackTransform()
        {
            trackTransforms.Clear();
        }

        public void AddTrackTransform(Transform newTransform)
        {
            trackTransforms.Add(newTransform);
        }

        public void SetRadius(float newRadius)
        {
            radius = newRadius;
        }

        /// <summary>
        /// Each item keeps its height; its flat distance d from the driver's vertical line becomes
        /// an angle d / radius around the axis, e.g. d 1 on radius 2 turns it 0.5 radians.
        /// </summary>
        public void ApplyCurve()
        {
            Vector3 axisPoint = transform.position - transform.forward * radius;
            foreach (Transform item in trackTransforms)
            {
                float height = Vector3.Dot(item.position - transform.position, transform.up);
                Vector3 planeCenter = transform.position + transform.up * height;
                Vector3 sphereCenter = axisPoint + transform.up * height;
                item.position = CurvedLayout.TransformPositionFromPlaneToSphere(item.position, planeCenter, sphereCenter);
            }
        }
    }
}
