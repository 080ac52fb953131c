/*
 * Each frame, including in edit mode, places this object at the local position that
 * AppUtility.GeoCoordToLocalPosCoord computes from sphereCoord.x, sphereCoord.y and distance.
 */
using UnityEngine;

#pragma warning disable CS0618 // Type or member is obsolete

namespace PanoramaVideoDemo
{
    [ExecuteInEditMode]
    public class PositionDriver : MonoBehaviour
    {
        public Transform targetTransform;

        // GeoCoord Edit
        public Vector2 sphereCoord;
        public float distance;

        private void Awake()
        {
            // Replaces any value assigned in the inspector with this object's own transform.
            targetTransform = GetComponent<Transform>();
        }

        private void Start()
        {
        }

        private void Update()
        {
            targetTransform.localPosition = AppUtility.GeoCoordToLocalPosCoord(sphereCoord.x, sphereCoord.y, distance);
        }
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
