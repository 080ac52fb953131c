/*
 * Base for gyro camera processors: Initialize, run as a coroutine, binds a reference transform,
 * and Update then yields each frame's rotation.
 */
using UnityEngine;
using System.Collections;

namespace PanoramaVideoDemo.UserRig.VRCamera.GyroCamera
{
    public abstract class CameraProcessorBase
    {
        protected Transform rawGyroRefTransform; // NOTE: must call Initialize() first

        public abstract IEnumerator Initialize(Transform _refTransform);

        public abstract Quaternion Update();
    }
}
