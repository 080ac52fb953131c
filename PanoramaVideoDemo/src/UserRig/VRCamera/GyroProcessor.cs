/*
 * Turns the device gyroscope's attitude into a rotation for a Unity transform, and enables the
 * gyroscope when constructed.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class GyroProcessor
    {
        private Gyroscope gyroDevice;

        public GyroProcessor()
        {
            gyroDevice = Input.gyro;
            gyroDevice.enabled = true;
        }

        public virtual Quaternion GetGyro()
        {
            Quaternion rawQuaternion = GetRawGyro();
            // Negates z and w, then pitches 90° about x. If the gyro is off, identity becomes
            // (0,0,0,-1), which is the same rotation, so the result is a plain 90° pitch.
            return Quaternion.Euler(90f, 0f, 0f) * new Quaternion(rawQuaternion.x, rawQuaternion.y, -rawQuaternion.z, -rawQuaternion.w);
        }

        public Quaternion GetRawGyro()
        {
            if (gyroDevice == null || !gyroDevice.enabled) return Quaternion.identity;
            return gyroDevice.attitude;
        }
    }
}
