/*
 * Makes this object follow a source transform's position and rotation each frame. It either copies
 * them outright or, with buffering on, eases each chosen axis toward the source once that axis
 * drifts past a dead zone. SetSourceTransform and SetTrackLock change what is followed and pause
 * following, and Update does nothing until a source exists and the lock is off.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
    public class TransformFollower : MonoBehaviour
    {
        [SerializeField]
        private Transform sourceTransform;

        [Header("Position")]
        [SerializeField]
        private bool trackPosition;

        [SerializeField]
        private bool trackPosX = true;

        [SerializeField]
        private bool trackPosY = true;

        [SerializeField]
        private bool trackPosZ = true;

        [SerializeField]
        private bool trackPosBuffer = true;

        [SerializeField]
        private float trackPosBufferDeadZone = .15f;

        [SerializeField]
        private float trackPosBufferSmoothTime = .08f;

        [Header("Rotation")]
        [SerializeField]
        private bool trackRotation;

        [SerializeField]
        private bool trackRotX = true;

        [SerializeField]
        private bool trackRotY = true;

        [SerializeField]
        private bool trackRotZ = true;

        [SerializeField]
        private bool trackRotBuffer = true;

        [SerializeField]
        private float trackRotBufferDeadZoneAngle = 40;

        [SerializeField]
        private float trackRotBufferSmoothTime = .3f;

        /// <summary>
        /// Update tests this cached flag instead of sourceTransform itself; the flag is refreshed
        /// only in Awake and SetSourceTransform.
        /// </summary>
        private bool sourceTransformExist;
        private Transform targetTransform;
        private bool followLocked;

        /// <summary>
        /// SmoothDamp velocities carried between frames, one per axis; they keep their last value
        /// while an axis sits inside the dead zone.
        /// </summary>
        private float currentPosVelocityX;
        private float currentPosVelocityY;
        private float currentPosVelocityZ;

        private float currentRotVelocityX;
        private float currentRotVelocityY;
        private float currentRotVelocityZ;

        void Awake()
        {
            targetTransform = transform;
            sourceTransformExist = sourceTransform != null;
        }

        public void SetSourceTransform(Transform newTransform)
        {
            sourceTransform = newTransform;
            sourceTransformExist = sourceTransform != null;
        }

        public void SetTrackLock(bool enableLock)
        {
            followLocked = enableLock;
        }

        void Update()
        {
            if (!sourceTransformExist)
                return;

            if (followLocked)
                return;

            if (trackPosition)
                Update_TrackPosition();

            if (trackRotation)
                Update_TrackRotation();
        }

        /// <summary>
        /// Without buffering, the whole position is copied and the per-axis flags are ignored. With
        /// buffering, an axis moves only while it is more than trackPosBufferDeadZone from the
        /// source, so it settles anywhere inside that zone: with the default 0.15, a gap of 0.1 is
        /// left as it is.
        /// </summary>
        void Update_TrackPosition()
        {
            if (!trackPosBuffer)
            {
                targetTransform.position = sourceTransform.position;
                return;
            }

            float posX = targetTransform.position.x;
            float posY = targetTransform.position.y;
            float posZ = targetTransform.position.z;

            if (trackPosX && Mathf.Abs(posX - sourceTransform.position.x) > trackPosBufferDeadZone)
                posX = Mathf.SmoothDamp(targetTransform.position.x, sourceTransform.position.x, ref currentPosVelocityX, trackPosBufferSmoothTime);

            if (trackPosY && Mathf.Abs(posY - sourceTransform.position.y) > trackPosBufferDeadZone)
                posY = Mathf.SmoothDamp(targetTransform.position.y, sourceTransform.position.y, ref currentPosVelocityY, trackPosBufferSmoothTime);

            if (trackPosZ && Mathf.Abs(posZ - sourceTransform.position.z) > trackPosBufferDeadZone)
                posZ = Mathf.SmoothDamp(targetTransform.position.z, sourceTransform.position.z, ref currentPosVelocityZ, trackPosBufferSmoothTime);

            targetTransform.position = new Vector3(posX, posY, posZ);
        }

        /// <summary>
        /// Applies the dead zone to Euler angles, but SmoothDamp aims at the edge of the zone, the
        /// source angle plus or minus trackRotBufferDeadZoneAngle, not at the source itself.
        /// Unbuffered tracking copies the full rotation and ignores the axis flags.
        /// </summary>
        void Update_TrackRotation()
        {
            if (!trackRotBuffer)
            {
                targetTransform.rotation = sourceTransform.rotation;
                return;
            }

            var sourceEulerAngle = sourceTransform.eulerAngles;
            var targetEulerAngle = targetTransform.eulerAngles;

            float rotX = targetEulerAngle.x;
            float rotY = targetEulerAngle.y;
            float rotZ = targetEulerAngle.z;

            if (trackRotX)
            {
                float DeltaAngle = 0;
                float angleModified = 0;
                CalculateAngleCorrection(targetEulerAngle.x, sourceEulerAngle.x, out DeltaAngle, out angleModified);

                // With the default of 40 degrees, a target of 350 and a source of 50 give a delta
                // of -60 after correction. angleModified becomes 410 - 40 = 370, so the angle
                // eases from 350 toward 370 and ends 40 degrees short of the source.
                if (Mathf.Abs(DeltaAngle) > trackRotBufferDeadZoneAngle)
                {
                    angleModified += (DeltaAngle > 0 ? trackRotBufferDeadZoneAngle : -trackRotBufferDeadZoneAngle);
                    rotX = Mathf.SmoothDamp(targetEulerAngle.x, angleModified, ref currentRotVelocityX, trackRotBufferSmoothTime);
                }
            }

            if (trackRotY)
            {
                float DeltaAngle = 0;
                float angleModified = 0;
                CalculateAngleCorrection(targetEulerAngle.y, sourceEulerAngle.y, out DeltaAngle, out angleModified);

                if (Mathf.Abs(DeltaAngle) > trackRotBufferDeadZoneAngle)
                {
                    angleModified += (DeltaAngle > 0 ? trackRotBufferDeadZoneAngle : -trackRotBufferDeadZoneAngle);
                    rotY = Mathf.SmoothDamp(targetEulerAngle.y, angleModified, ref currentRotVelocityY, trackRotBufferSmoothTime);
                }
            }

            if (trackRotZ)
            {
                float DeltaAngle = 0;
                float angleModified = 0;
                CalculateAngleCorrection(targetEulerAngle.z, sourceEulerAngle.z, out DeltaAngle, out angleModified);

                if (Mathf.Abs(DeltaAngle) > trackRotBufferDeadZoneAngle)
                {
                    angleModified += (DeltaAngle > 0 ? trackRotBufferDeadZoneAngle : -trackRotBufferDeadZoneAngle);
                    rotZ = Mathf.SmoothDamp(targetEulerAngle.z, angleModified, ref currentRotVelocityZ, trackRotBufferSmoothTime);
                }
            }

            // Angles past 360, such as 370, are accepted here, because Unity turns them into a
            // rotation where 370 acts as 10.
            targetTransform.eulerAngles = new Vector3(rotX, rotY, rotZ);
        }

        /// <summary>
        /// Shifts the source angle by a full turn so the two angles are compared the short way
        /// round, and leaves a delta of exactly ±180 as it is. For example, a current angle of 350
        /// and a source of 10 give a raw delta of 340, so the source becomes 370 and deltaAxisAngle
        /// becomes -20.
        /// </summary>
        private void CalculateAngleCorrection(float currentAxisAngle, float sourceAxisAngle, out float deltaAxisAngle, out float sourceAxisAngleMod)
        {
            deltaAxisAngle = currentAxisAngle - sourceAxisAngle;
            sourceAxisAngleMod = sourceAxisAngle;

            if (deltaAxisAngle > 180)
                sourceAxisAngleMod = sourceAxisAngleMod + 360;
            else if (deltaAxisAngle < -180)
                sourceAxisAngleMod = sourceAxisAngleMod - 360;

            deltaAxisAngle = currentAxisAngle - sourceAxisAngleMod;
        }
    }
}
