/*
 * Turns raw touch-drag deltas into rotation of the finger pose transform. Horizontal drag yaws
 * about world up; vertical drag pitches about the pose's own right axis, with that pitch limited
 * near vertical. OnRawTouchMove forwards to OnRawTouchMoveV2, which works on a Pose copy and
 * writes the rotation once. OnRawTouchMoveV1 applies the same rules directly to the transform with
 * RotateAround.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class FingerHeadTracker : MonoBehaviour
    {
        [SerializeField] private Transform fingerPose;

        /// <summary>
        /// If no transform is assigned, this component's own transform is rotated.
        /// </summary>
        private void Start()
        {
            if(this.fingerPose == null)
            {
                this.fingerPose = this.transform;
            }
        }

        public void OnRawTouchMove(Vector2 deltaPos)
        {
            OnRawTouchMoveV2(deltaPos);
        }
        public void OnRawTouchMoveV2(Vector2 deltaPos)
        {
            // Drags are ignored when Screen.dpi is 0 or less, which also avoids dividing by zero.
            if (Screen.dpi <= 0f) return;
            // Gives 20° of rotation per inch of drag. Example: 160 pixels on a 320 dpi screen is
            // half an inch, so 10°.
            Vector2 finalDeltaDegree = 20 * deltaPos / Screen.dpi;
            Pose fingerPoseNow = new Pose(this.fingerPose.localPosition, this.fingerPose.localRotation);

            // A positive x drag gives a negative yaw, which turns the pose to the left.
            Quaternion rotY = Quaternion.AngleAxis(-finalDeltaDegree.x, Vector3.up);
            fingerPoseNow.rotation = rotY * fingerPoseNow.rotation;

            float finalDeltaX = finalDeltaDegree.y;

            // A pitch step that would carry the pose further the way it already faces (up while
            // facing up, or down while facing down) is capped at the angle between its up and
            // world down minus 5°. Once that angle is 5° or less, such steps are dropped. Steps
            // back toward the horizon are never limited.
            if (Vector3.Angle(fingerPoseNow.up, Vector3.down) > 5f)
            {
                float angleOffset = Vector3.Angle(fingerPoseNow.up, Vector3.down) - 5f;
                if (Mathf.Abs(finalDeltaX) > angleOffset)
                {
                    if (fingerPoseNow.forward.y > 0f && finalDeltaX < 0f)
                    {
                        finalDeltaX = finalDeltaX > 0 ? angleOffset : -angleOffset;
                    }
                    else if (fingerPoseNow.forward.y < 0f && finalDeltaX > 0f)
                    {
                        finalDeltaX = finalDeltaX > 0 ? angleOffset : -angleOffset;
                    }
                }

            }
            else
            {
                if ((fingerPoseNow.forward.y > 0f && finalDeltaX < 0f) ||
                    (fingerPoseNow.forward.y < 0f && finalDeltaX > 0f))
                {
                    finalDeltaX = 0;
                }
            }
            
            Quaternion rotX = Quaternion.AngleAxis(finalDeltaX, fingerPoseNow.right);
            fingerPoseNow.rotation = rotX * fingerPoseNow.rotation;

            this.fingerPose.localRotation = fingerPoseNow.rotation;
            float angleZ = this.fingerPose.localEulerAngles.z;

        }

        /// <summary>
        /// Same limits as OnRawTouchMoveV2, but each rotation is applied to the transform in world
        /// space as soon as it is computed.
        /// </summary>
        public void OnRawTouchMoveV1(Vector2 deltaPos)
        {
            if (Screen.dpi <= 0f) return;
            Vector2 finalDeltaDegree = 20 * deltaPos / Screen.dpi;
            this.fingerPose.RotateAround(this.fingerPose.position, Vector3.up, -finalDeltaDegree.x);

            float finalDeltaX = finalDeltaDegree.y;

            if (Vector3.Angle(this.fingerPose.up, Vector3.down) > 5f)
            {
                float angleOffset = Vector3.Angle(this.fingerPose.up, Vector3.down) - 5f;
                if (Mathf.Abs(finalDeltaX) > angleOffset)
                {
                    if (this.fingerPose.forward.y > 0f && finalDeltaX < 0f)
                    {
                        finalDeltaX = finalDeltaX > 0 ? angleOffset : -angleOffset;
                    }
                    else if (this.fingerPose.forward.y < 0f && finalDeltaX > 0f)
                    {
                        finalDeltaX = finalDeltaX > 0 ? angleOffset : -angleOffset;
                    }
                }

            }
            else
            {
                if ((this.fingerPose.forward.y > 0f && finalDeltaX < 0f) ||
                    (this.fingerPose.forward.y < 0f && finalDeltaX > 0f))
                {
                    finalDeltaX = 0;
                }
            }

            this.fingerPose.RotateAround(this.fingerPose.position, this.fingerPose.right, finalDeltaX);
            float angleZ = this.fingerPose.localEulerAngles.z;

        }
    }
}
