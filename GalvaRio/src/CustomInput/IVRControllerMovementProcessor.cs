using UnityEngine;

namespace GalvaRio.CustomInput
{
    /// <summary>
    /// Takes an XRNode so each tracked device, such as either hand, is queried separately.
    /// </summary>
    public interface IVRControllerMovementProcessor
    {
        /// <summary>
        /// 获取指定控制器的Pos
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        Vector3 GetControllerPosition(UnityEngine.XR.XRNode node);

        /// <summary>
        /// 获取指定控制器的rotation
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        Quaternion GetControllerRotation(UnityEngine.XR.XRNode node);
    }
}
