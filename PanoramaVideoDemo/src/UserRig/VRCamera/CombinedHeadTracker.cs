/*
 * Builds one camera rotation each frame from a hardware head pose and a touch-driven finger pose.
 * Update first refreshes the hardware pose through DeviceHeadTracker and DeviceHeadAdjust when
 * hardware tracking is on. Then it either runs CamCalcUpdate, which combines the adjusted device
 * heading and pitch with the finger's heading and pitch into finalPose, followed by
 * ApplyCameraRotation, which copies or eases finalPose onto this transform; or, in hardware-only
 * mode, RawHardwareUpdate writes the raw device rotation into finalPose. devicePose, fingerPose
 * and finalPose are transforms that this class both reads and writes.
 */
using System;
using GalvaRio;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class CombinedHeadTracker : MonoBehaviour
    {
        [SerializeField] private Transform devicePose;
        [SerializeField] private Transform fingerPose;
        /// <summary>
        /// Optional. When assigned, its transform stands in for devicePose as the device pose read
        /// by CamCalcUpdate and CenterActualView, and reset by SetHardwareHeadTrackEnable.
        /// </summary>
        [SerializeField] private DeviceHeadAdjust devicePoseAdjust;
        [SerializeField] private Transform finalPose;
        [SerializeField] private DeviceHeadTracker headTracker;

        [Header("Options")]
        [SerializeField] private bool enableFingerControl = false;
        [SerializeField] private bool enableHardwareHeadTrack = false;
        [SerializeField] private bool hardwareHeadTrackOnly = false;
        [SerializeField] private bool stabilise;

        /// <summary>
        /// Cached in Start. Until Start runs, GetDeviceAdjustedTransform returns devicePose even if
        /// an adjuster is assigned, whereas Update tests devicePoseAdjust directly.
        /// </summary>
        private bool deviceAdjustExist;
        /// <summary>
        /// Smoothed slerp factor that ApplyCameraRotation_Stabilise carries from frame to frame.
        /// </summary>
        private float camSpeed;

        private void Awake()
        {
            this.finalPose.localRotation = Quaternion.identity;
        }

        private void Start()
        {
            this.deviceAdjustExist = this.devicePoseAdjust != null;
        }

        private Transform GetDeviceAdjustedTransform()
        {
            if (this.deviceAdjustExist)
            {
                return this.devicePoseAdjust.transform;
            }
            else
            {
                return this.devicePose;
            }
        }

        /// <summary>
        /// Does nothing unless finger control is on. Otherwise it turns fingerPose so that its
        /// heading cancels the device heading, which brings the combined view back to world
        /// forward. Reflecting the negated device forward across the plane with normal
        /// Vector3.forward turns (fx, fy, fz) into (-fx, -fy, fz). For example, a device facing
        /// right (1,0,0) gives the finger (-1,0,0); in CamCalcUpdate the device's 90° yaw applied
        /// to the finger's -90° heading then yields forward.
        /// </summary>
        public void CenterActualView()
        {
            if (!this.enableFingerControl)
            {
                return;
            }

            Pose devicePoseNow = new Pose(this.GetDeviceAdjustedTransform().localPosition, this.GetDeviceAdjustedTransform().localRotation);
            Vector3 deviceFrontNormalized = devicePoseNow.forward;

            Vector3 standardDir = Vector3.forward;

            Vector3 fingerZeroDir = Vector3.Reflect(-deviceFrontNormalized, standardDir).normalized;

            this.fingerPose.localRotation = Quaternion.LookRotation(fingerZeroDir);
        }

        /// <summary>
        /// Reads the raw devicePose, not the adjusted transform. If devicePose is missing it logs
        /// an error and falls back to identity.
        /// </summary>
        protected Quaternion GetDeviceRotation()
        {
            if (this.devicePose == null)
            {
                Debug.LogError("Device tracker transform is null!");
                return Quaternion.identity;
            }
            return this.devicePose.localRotation;
        }

        /// <summary>
        /// Clears the rotation left by the last tracked frame. While hardware tracking is off,
        /// Update no longer rewrites that transform, so it stays at identity.
        /// </summary>
        public void SetHardwareHeadTrackEnable(bool enable)
        {
            this.enableHardwareHeadTrack  = enable;
            this.GetDeviceAdjustedTransform().localRotation = Quaternion.identity;
        }

        public void SetFingerTrackerEnable(bool enable)
        {
            this.fingerPose.localRotation = Quaternion.identity;
            this.enableFingerControl = enable;
        }

        public void SetHardwareOnly(bool enable)
        {
            this.hardwareHeadTrackOnly = enable;
        }

        /// <summary>
        /// The hardware pose is updated before CamCalcUpdate or RawHardwareUpdate reads it, so both
        /// use the current frame's tracking.
        /// </summary>
        protected void Update()
        {
            if (this.enableHardwareHeadTrack)
            {
                if (this.headTracker != null)
                {
                    this.headTracker.UpdateApplyTrack();
                }

                if (this.devicePoseAdjust != null)
                {
                    this.devicePoseAdjust.AdjustUpdate(this.devicePose);
                }
            }

            if (!this.hardwareHeadTrackOnly)
            {
                this.CamCalcUpdate();
                this.ApplyCameraRotation();
            }
            else
            {
                this.RawHardwareUpdate();
            }
        }

        /// <summary>
        /// Returns a unit horizontal heading for the pose. When forward is within 45° of straight
        /// up or down, the heading comes from the flattened up vector instead: up when looking
        /// down, -up when looking up. Otherwise it comes from the flattened forward, negated when
        /// the pose is upside down. Because up is perpendicular to forward, up is at least 45° from
        /// vertical in the first case, and forward is more than 45° from vertical in the second, so
        /// the flattened vector is never zero. Example: a head tilted back with up (0,0.44,-0.9)
        /// gives -up flattened, which is (0,0,1).
        /// </summary>
        protected Vector3 CalculatePoseFrontHorizontal(Pose targetPose)
        {
            // True when the pose's up vector points below the horizon, i.e. the pose is upside
            // down.
            bool isViewDowning = targetPose.up.y < 0;

            Vector3 deviceFrontNormalized = targetPose.forward.normalized;
            Vector3 horizVector;

            if (Vector3.Angle(deviceFrontNormalized, Vector3.up) < 45
                || Vector3.Angle(deviceFrontNormalized, Vector3.down) < 45)
            {
                if (deviceFrontNormalized.y < 0f)
                {
                    horizVector = targetPose.up.SetOneValue(MethodExtend.CoordinateAxis.y, 0f)
                        .normalized;
                }
                else
                {
                    horizVector = -targetPose.up.SetOneValue(MethodExtend.CoordinateAxis.y, 0f)
                        .normalized;
                }
            }
            else if (isViewDowning == false)
            {
                horizVector = deviceFrontNormalized.SetOneValue(MethodExtend.CoordinateAxis.y, 0f)
                    .normalized;
            }
            else
            {
                horizVector = -deviceFrontNormalized.SetOneValue(MethodExtend.CoordinateAxis.y, 0f)
                    .normalized;
            }
            
            return horizVector;
        }

        /// <summary>
        /// Yaw is the device heading applied to the finger heading, and roll is stripped. Pitch is
        /// the device pitch plus the finger pitch, with the finger part clamped so the total stays
        /// within 5° of straight up or down. With finger control off, the finger pitch is 0 and the
        /// finger heading is forward.
        /// </summary>
        protected void CamCalcUpdate()
        {
            Pose devicePoseNow = new Pose(this.GetDeviceAdjustedTransform().localPosition, this.GetDeviceAdjustedTransform().localRotation);
            Pose fingerPoseNow = new Pose(this.fingerPose.localPosition, this.fingerPose.localRotation);

            Pose finalPoseNow = new Pose(this.finalPose.localPosition, this.finalPose.localRotation);

            Vector3 fingerFrontNormalized;
            if(this.enableFingerControl)
            {
                fingerFrontNormalized = fingerPoseNow.forward.normalized;
            }
            else
            {
                fingerFrontNormalized = Vector3.forward;
            }

            Vector3 deviceFrontNormalized = devicePoseNow.forward.normalized;
            Vector3 deviceFrontHorizn = Vector3.forward;

            if (this.enableFingerControl)
            {
                deviceFrontHorizn = this.CalculatePoseFrontHorizontal(fingerPoseNow);
            }

            Vector3 adjustDir = this.CalculatePoseFrontHorizontal(devicePoseNow);
            Quaternion adjustRot = Quaternion.LookRotation(adjustDir);

            // Rotating the finger's heading by the device heading's rotation adds the two yaws.
            finalPoseNow.rotation = Quaternion.LookRotation(adjustRot * deviceFrontHorizn);
            // Zeroes the z Euler angle so the final pose has no roll.
            finalPoseNow.rotation = Quaternion.Euler(finalPoseNow.rotation.eulerAngles.SetOneValue(MethodExtend.CoordinateAxis.z, 0f));


            // These are the room left before the view comes within 5° of straight up or down.
            // Example: a device pitched 30° up is 60° from up, so the finger may add at most 55°
            // of upward pitch.
            float basicValue_devicePitchUp = Vector3.Angle(deviceFrontNormalized, Vector3.up) - 5f;
            float basicValue_devicePitchDown = -Vector3.Angle(deviceFrontNormalized, Vector3.down) + 5f;

            float fingerCurPitch = Vector3.Angle(fingerFrontNormalized, deviceFrontHorizn);

            if(fingerFrontNormalized.y < 0f)
            {
                fingerCurPitch = -fingerCurPitch;
            }

            float pitchOffset = 0;
            // Continuing the example, a finger pitch of 70° is clamped to 55°, and the excess 15°
            // is kept in pitchOffset.
            if (fingerCurPitch > basicValue_devicePitchUp)
            {
                 pitchOffset = fingerCurPitch - basicValue_devicePitchUp;
                 fingerCurPitch = basicValue_devicePitchUp;
            }
            else if (fingerCurPitch < basicValue_devicePitchDown)
            {
                pitchOffset = fingerCurPitch - basicValue_devicePitchDown;
                 fingerCurPitch = basicValue_devicePitchDown;
            }
            
            float finalPitch = Vector3.Angle(deviceFrontNormalized, adjustDir);
            if (deviceFrontNormalized.y < 0f)
            {
                finalPitch = -finalPitch;
            }

            // A negative angle about the right axis pitches up in Unity, hence the negated sum.
            Quaternion finalRotY = Quaternion.AngleAxis(-finalPitch - fingerCurPitch, finalPoseNow.right);
            finalPoseNow.rotation = finalRotY * finalPoseNow.rotation;
            this.finalPose.localRotation = finalPoseNow.rotation;

            // Rotates the clamped excess back out of fingerPose so the stored finger pitch does
            // not keep growing past the limit. Overshoots of 0.05° or less are not written back.
            if (Math.Abs(pitchOffset) > 0.05f)
            {
                Quaternion rotPitchOffset = Quaternion.AngleAxis(pitchOffset, fingerPoseNow.right);
                this.fingerPose.localRotation = rotPitchOffset * this.fingerPose.localRotation;
            }
        }

        /// <summary>
        /// Does nothing while hardware tracking is off. This transform is set here only in the
        /// editor or on Apple platforms; on other platforms only finalPose changes.
        /// </summary>
        private void RawHardwareUpdate()
        {
            if (!this.enableHardwareHeadTrack)
            {
                return;
            }

            this.finalPose.localRotation = this.GetDeviceRotation();

            if (PlatformSpec.IsEditor() || PlatformSpec.IsApple())
            {
                this.transform.localRotation = this.GetDeviceRotation();
            }
        }

        private void ApplyCameraRotation()
        {
            if (!this.stabilise)
            {
                this.ApplyCameraRotation_Direct();
            }
            else
            {
                this.ApplyCameraRotation_Stabilise();
            }
        }

        private void ApplyCameraRotation_Direct()
        {
            this.transform.localRotation = this.finalPose.localRotation;
        }


        /// <summary>
        /// Eases toward finalPose at a speed that grows with the remaining angle. The angle maps
        /// 0–30° onto 0–1, and camSpeed moves 30% of the way to that target each frame. Example:
        /// with 15° left and camSpeed at 0, the target is 0.5 and camSpeed becomes 0.15. Speeds
        /// under 0.03 snap to 0, so very small differences stop the motion. Quaternion.Slerp clamps
        /// the factor to 0–1.
        /// </summary>
        private void ApplyCameraRotation_Stabilise()
        {
            float angle = Quaternion.Angle(this.transform.localRotation, this.finalPose.localRotation);
            float finalCamSpeed = angle.Mapping(0f, 30f, 0f, 1f);
            this.camSpeed = Mathf.Lerp(this.camSpeed, finalCamSpeed, 0.3f);
            if (this.camSpeed < 0.03f)
            {
                this.camSpeed = 0f;
            }

            this.transform.localRotation = Quaternion.Slerp(this.transform.localRotation, this.finalPose.localRotation, this.camSpeed);
        }
    }
}
