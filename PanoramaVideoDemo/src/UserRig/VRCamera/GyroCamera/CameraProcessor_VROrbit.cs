/*
 * Gyro processor that cancels the yaw present at startup. Initialize records the reference
 * transform's yaw, waits one second while Update keeps writing the gyro pose, and then stores the
 * difference as a calibration offset. Each later Update subtracts that offset and remaps the
 * pose's Euler angles into a new rotation.
 */
using System.Collections;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera.GyroCamera
{
    public class CameraProcessor_VROrbit : CameraProcessorBase
    {
        float _initialYAngle = 0f;
        float _appliedGyroYAngle = 0f;
        float _calibrationYAngle = 0f;

        public override IEnumerator Initialize(Transform _refTransform)
        {
            Debug.Log("Start Initializing CameraProcessor_VROrbit");

            _initialYAngle = _refTransform.eulerAngles.y;

            // Assigned before the first yield, so it is already set when StartCoroutine returns
            // and before any Update call.
            rawGyroRefTransform = _refTransform;

            yield return new WaitForSeconds(1);

            // With an initial yaw of 30° and a gyro yaw of 100° after one second, the offset is
            // 70°, so later headings are turned back by 70° about world up.
            _calibrationYAngle = _appliedGyroYAngle - _initialYAngle; // Offset
        }

        public override Quaternion Update()
        {
            ApplyGyroRotation();
            ApplyCalibration();

            return RemapQuaternion(rawGyroRefTransform);
        }

        void ApplyGyroRotation() // 跟随陀螺仪方向旋转
        {
            rawGyroRefTransform.rotation = Input.gyro.attitude;
            rawGyroRefTransform.Rotate(0f, 0f, 180f, Space.Self);
            // The two fixed rotations turn the raw device attitude into a pose; the resulting
            // world yaw is saved for calibration.
            rawGyroRefTransform.Rotate(90f, 180f, 0f, Space.World);

            _appliedGyroYAngle = rawGyroRefTransform.eulerAngles.y;
        }

        void ApplyCalibration() // 跟随偏移量校正
        {
            rawGyroRefTransform.Rotate(0f, -_calibrationYAngle, 0f, Space.World);
        }

        Quaternion RemapQuaternion(Transform t)
        {
            // The axes are exchanged: the yaw is applied negated about right, the pitch about up,
            // and the roll about forward.
            return Quaternion.identity * Quaternion.AngleAxis(-t.eulerAngles.y, Vector3.right) * Quaternion.AngleAxis(t.eulerAngles.x, Vector3.up) * Quaternion.AngleAxis(t.eulerAngles.z, Vector3.forward);
        }
    }
}
