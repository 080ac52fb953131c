/*
 * Writes a gyro-derived rotation into a transform's local rotation every frame. A processor given
 * through SetProcessor before Start is kept; otherwise Start creates a default GyroProcessor.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class GyroHeadTracker : MonoBehaviour
    {
        /* read from gyro-device */

        [SerializeField] private Transform targetTransform;

        private GyroProcessor gyroProcessor;

        private void Awake()
        {
            if (targetTransform == null)
            {
                // Defaults to this object's own transform when none is assigned in the inspector.
                targetTransform = GetComponent<Transform>();
            }
        }

        public void SetProcessor(GyroProcessor newProcessor)
        {
            gyroProcessor = newProcessor;
        }

        private void Start()
        {
            if (gyroProcessor == null)
            {
                gyroProcessor = new GyroProcessor();
            }
        }

        private void Update()
        {
            // Runs after Start, so a processor always exists here.
            targetTransform.localRotation = gyroProcessor.GetGyro();
        }
    }
}
