/*
 * Gyro camera behaviour that chooses a processor by device model during Awake, starts its
 * initialization in Start, and applies the processor's rotation to this transform every frame.
 */
using UnityEngine;
using MEC;
using PanoramaVideoDemo.UserRig.VRCamera.GyroCamera;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class SimpleGyroCameraBehaviour : CustomMainCameraBehaviour
    {
        [Header("SimpleGyroCameraBehaviour")]
        [SerializeField] protected Transform referenceTransform;

        string deviceModel;
        CameraProcessorBase processor = null;

        protected override void Awake()
        {
            base.Awake();

            Input.gyro.enabled = true;
            deviceModel = SystemInfo.deviceModel;


            // One specific device model gets the orbit processor; every other model gets the
            // identity processor.
            if (deviceModel.Contains("rockchip 6360A"))
            {
                processor = new CameraProcessor_VROrbit();
            }
            else
            {
                processor = new CameraProcessor_None();
            }

            Debug.Log("SimpleGyroCameraBehaviour: created");
        }

        protected override void Start()
        {
            // The coroutine runs up to its first yield here, so the processor has its reference
            // transform before the first Update.
            StartCoroutine(processor.Initialize(referenceTransform));

            base.Start();
        }

        private void Update()
        {
            transform.localRotation = processor.Update();
        }

        protected override void ToggleVRFocus(bool enable)
        {
            // Do nothing
        }
    }
}
