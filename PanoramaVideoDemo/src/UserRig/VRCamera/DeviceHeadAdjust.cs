/*
 * Turns a raw device rotation into a roll-free pose on this transform: a horizontal heading plus
 * the device's elevation. Near the horizon the heading follows the device's forward direction.
 * Near straight up or down it blends toward the heading of the device's vertical axis, whose
 * horizontal part stays defined there. AdjustUpdate reads the raw transform's local rotation and
 * sets this transform's local rotation, while AdjustUpdate_V1 works in world space.
 * OnTransformParentChanged keeps parent and parentExist current, and Awake calls it once to set
 * them.
 */
using GalvaRio;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class DeviceHeadAdjust : MonoBehaviour
    {
        private Transform parent;
        private bool parentExist;

        private void Awake()
        {
            this.OnTransformParentChanged();
        }

        private void OnTransformParentChanged()
        {
            this.parent = this.transform.parent;
            this.parentExist = this.parent != null;
        }

        /// <summary>
        /// Takes the raw transform, reads its local pose, and writes this transform's local
        /// rotation.
        /// </summary>
        public void AdjustUpdate(Transform rawDeviceTransform)
        {
            Pose rawPos = new Pose(rawDeviceTransform.localPosition, rawDeviceTransform.localRotation);
            Vector3 viewDir = rawPos.forward.normalized;
            Vector3 otherDir, standardDirection;
            bool shouldInvertSetting = false;


            // Looking upward, the device's -up is the axis whose horizontal part points the way
            // the view faces. Looking downward, +up serves that role. If that axis ends up on the
            // wrong side of the horizon (the device is upside down), its y is mirrored and the
            // blend is inverted.
            if (viewDir.y >= 0)
            {
                standardDirection = Vector3.up;
                otherDir = -rawPos.up.normalized;
                if (otherDir.y > 0)
                {
                    shouldInvertSetting = true;
                    otherDir = otherDir.SetOneValue(MethodExtend.CoordinateAxis.y, -otherDir.y);
                }
            }
            else
            {
                standardDirection = Vector3.down;
                otherDir = rawPos.up.normalized;
                if (otherDir.y < 0)
                {
                    shouldInvertSetting = true;
                    otherDir = otherDir.SetOneValue(MethodExtend.CoordinateAxis.y, -otherDir.y);
                }
            }

            // The blend weight is 0 at the horizon and 1 looking straight up or down. Example: a
            // view 60° above the horizon is 30° from up, so (90 − 30) / 90 ≈ 0.67.
            float mapping =
                (90 - Vector3.Angle(viewDir, standardDirection)).Mapping(0f, 90f, 0f, 1f);

            Vector3 horizDir, otherHorizDir;

            horizDir = this.GetHorizontalVector(viewDir, false);
            otherHorizDir = this.GetHorizontalVector(otherDir, false);

            Vector3 resultDir;
            // viewDir and up are perpendicular, so at most one of the two horizontals can be zero,
            // and the non-zero one is used directly.
            if (otherHorizDir.sqrMagnitude == 0)
            {
                resultDir = horizDir;
            }
            else if (horizDir.sqrMagnitude == 0)
            {
                resultDir = otherHorizDir;
            }
            else if (shouldInvertSetting == false)
            {
                // Turns the view heading toward the axis heading by the weight's share of the
                // angle between them. At a weight of 0.67, two thirds of the way.
                float anglePitch = Vector3.Angle(horizDir, otherHorizDir) * mapping;
                resultDir = Vector3.RotateTowards(horizDir, otherHorizDir, Mathf.Deg2Rad * anglePitch, 1f);
            }
            else
            {
                // In the inverted case it starts from the axis heading and turns toward the view
                // heading by the weight's complement of the supplementary angle.
                float anglePitch = (180 - Vector3.Angle(horizDir, otherHorizDir)) * (1 - mapping);
                resultDir = Vector3.RotateTowards(otherHorizDir, horizDir, Mathf.Deg2Rad * anglePitch, 1f);
            }

            this.transform.localRotation = Quaternion.LookRotation(resultDir);
            // Elevation of the view above the horizon. Rotating about the local right axis by
            // minus that angle tilts the look direction up by it. Example: a view 30° up is 60°
            // from up, giving 30° and a −30° rotation.
            float angle90 = 90 - Vector3.Angle(viewDir, Vector3.up);
            this.transform.Rotate(Vector3.right, -angle90);
        }

        /// <summary>
        /// Same computation as AdjustUpdate, but it reads the raw transform's world forward and up,
        /// sets this transform's world forward, and then pitches it about its own right axis
        /// through its position.
        /// </summary>
        public void AdjustUpdate_V1(Transform rawDevicePose)
        {
            Vector3 viewDir = rawDevicePose.forward.normalized;
            Vector3 otherDir, standardDirection;
            bool shouldInvertSetting = false;

            if (viewDir.y >= 0)
            {
                standardDirection = Vector3.up;
                otherDir = -rawDevicePose.up.normalized;
                if (otherDir.y > 0)
                {
                    shouldInvertSetting = true;
                    otherDir = otherDir.SetOneValue(MethodExtend.CoordinateAxis.y, -otherDir.y);
                }
            }
            else
            {
                standardDirection = Vector3.down;
                otherDir = rawDevicePose.up.normalized;
                if (otherDir.y < 0)
                {
                    shouldInvertSetting = true;
                    otherDir = otherDir.SetOneValue(MethodExtend.CoordinateAxis.y, -otherDir.y);
                }
            }

            float mapping =
                (90 - Vector3.Angle(viewDir, standardDirection)).Mapping(0f, 90f, 0f, 1f);

            Vector3 horizDir, otherHorizDir;

            horizDir = this.GetHorizontalVector(viewDir, false);
            otherHorizDir = this.GetHorizontalVector(otherDir, false);

            Vector3 resultDir;
            if (otherHorizDir.sqrMagnitude == 0)
            {
                resultDir = horizDir;
            }
            else if (horizDir.sqrMagnitude == 0)
            {
                resultDir = otherHorizDir;
            }
            else if (shouldInvertSetting == false)
            {
                float anglePitch = Vector3.Angle(horizDir, otherHorizDir) * mapping;
                resultDir = Vector3.RotateTowards(horizDir, otherHorizDir, Mathf.Deg2Rad * anglePitch, 1f);
            }
            else
            {
                float anglePitch = (180 - Vector3.Angle(horizDir, otherHorizDir)) * (1 - mapping);
                resultDir = Vector3.RotateTowards(otherHorizDir, horizDir, Mathf.Deg2Rad * anglePitch, 1f);
            }

            this.transform.forward = resultDir;
            float angle = 90 - Vector3.Angle(viewDir, Vector3.up);
            this.transform.RotateAround(this.transform.position, this.transform.right, -angle);
        }

        /// <summary>
        /// With isInverted false, this returns sourceVector with y dropped and the rest normalised.
        /// Example: (0,0,1) crosses to right (1,0,0), and a −90° yaw brings that back to (0,0,1).
        /// With isInverted true it returns the opposite direction. A vector with no horizontal part
        /// gives zero.
        /// </summary>
        private Vector3 GetHorizontalVector(Vector3 sourceVector, bool isInverted)
        {
            if (sourceVector.x == 0 && sourceVector.z == 0)
            {
                return Vector3.zero;
            }

            if (isInverted == false)
            {
                Vector3 rightDir = Vector3.Cross(Vector3.up, sourceVector).normalized;

                return Quaternion.Euler(0, -90, 0) * rightDir;
            }
            else
            {
                Vector3 rightDir = Vector3.Cross(sourceVector, Vector3.up).normalized;

                return Quaternion.Euler(0, -90, 0) * rightDir;
            }
        }
    }
}
