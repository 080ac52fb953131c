/*
 * Base for pages of a paging hall. Each page has a number, and a subclass supplies the transform
 * to move and the fade value. Position is read and written as a local position on that transform.
 * Only one movement coroutine is kept per page.
 */
using UnityEngine;

using MEC;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    /// <summary>
    /// 翻页大厅页面基类
    /// </summary>
    public abstract class PagingItemBase : MonoBehaviour
    {

        public int pageNumber;

        protected CoroutineHandle movingCoroutine;

        protected abstract Transform GetPageTransform();
        public abstract void SetFadeValue(float targetValue);
        public abstract float GetFadeValue();

        public void SetPosition(Vector3 newPos)
        {
            GetPageTransform().localPosition = newPos;
        }

        public Vector3 GetPosition()
        {
            return GetPageTransform().localPosition;
        }

        public void SetParent(Transform parentT)
        {
            // With worldPositionStays false, the page keeps its local position, rotation and scale
            // under the new parent.
            GetPageTransform().SetParent(parentT, false);
        }

        public void SetMovingCoroutine(CoroutineHandle cu)
        {
            // Any running move is stopped before the new handle is stored, so two moves never
            // drive the same page.
            if (movingCoroutine.IsValid)
            {
                Timing.KillCoroutines(movingCoroutine);
            }

            movingCoroutine = cu;
        }
    }
}
