/*
 * Abstract base for pooled content boxes: subclasses define how size is set and read and how
 * ResetValue clears them, and may override the empty Unity lifecycle hooks declared here.
 */
using GalvaRio.ObjectPool;
using MEC;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// 文章/影像顯示物件亦或是加強素材抽獎等預計會有大幅度改變的顯示區塊
    /// </summary>
    public abstract class ContentBoxBase : MonoBehaviour, IRecyclableGameObject
    {
        public abstract void SetBoxSize(float sizeX, float sizeY);
        public abstract Vector2 GetBoxSize();

        public abstract void ResetValue();

        protected virtual void Awake() { }
        protected virtual void Start() { }

        protected virtual void OnEnable() {  }
        protected virtual void OnDisable() {  }
    }
}
