using UnityEngine;

namespace GalvaRio.ObjectPool
{
    /// <summary>
    /// 标记可被对象池回收的GameObject
    /// </summary>
    public interface IRecyclableGameObject
    {
        /// <summary>
        /// 用于重置被回收对象需要重置的值
        /// </summary>
        void ResetValue();
    }
}
