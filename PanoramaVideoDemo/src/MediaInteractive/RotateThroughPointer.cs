/*
 * Tilts an object toward a pointer position. ApplyRotate turns the pointer's 2D offset into a
 * target pitch and yaw, Update eases toward that target, and Revert resets the target to no
 * rotation.
 */
using GalvaRio;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive
{
    public class RotateThroughPointer : MonoBehaviour
    {
        [SerializeField]
        private float MAX_ANGLE = 10;
        [SerializeField]
        private float MAX_DISTANCE = 0.4f;
        [SerializeField]
        private float speed = 0.4f;
        Quaternion targetQuaternion = Quaternion.identity;

        void Awake()
        {
        }

        public void Revert()
        {
            targetQuaternion = Quaternion.identity;
        }

        public void ApplyRotate(Vector3 interactPos)
        {
            Vector2 pos = interactPos.ToVector2();

            // Vertical offset drives pitch about X; horizontal offset drives yaw about Y with its
            // sign flipped.
            targetQuaternion = Quaternion.Euler(
                x: DistanceToAngle(pos.y),
                y: -DistanceToAngle(pos.x),
                z: 0);
        }

        void Update()
        {
            if (Quaternion.Angle(transform.localRotation, targetQuaternion) > 1)
            {
                // Each frame covers the fraction speed (0.4 by default) of the remaining angle, so
                // the easing depends on frame rate. Movement stops once within 1 degree.
                transform.localRotation = Quaternion.Slerp(transform.localRotation, targetQuaternion, speed);
            }
        }

        private float DistanceToAngle(float targetDistance)
        {
            return targetDistance.Mapping(-MAX_DISTANCE, MAX_DISTANCE, -MAX_ANGLE, MAX_ANGLE);
        }
    }
}
