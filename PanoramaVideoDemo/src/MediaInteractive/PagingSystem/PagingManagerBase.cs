/*
 * Pages through a list of page items. The current page sits at the parent position. Pages before
 * it wait hidden at the left transform, and pages after it wait hidden at the right transform.
 * Next and previous moves run MEC coroutines that slide one page out and another in, fading each.
 * An optional slider sends next/previous clicks and shows the page number. Subclasses supply only
 * the three transforms. isDoingAnim tracks pages still moving, so that when the object is
 * re-enabled, interrupted moves can be snapped to their end positions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    public abstract class PagingManagerBase : MonoBehaviour
    {
        [Header("PagingManagerBase")]
        [SerializeField] protected PagingSliderBase slider = null;
        /// <summary>
        /// SmoothDamp time in seconds for both position and fade.
        /// </summary>
        [SerializeField, Range(0.05f, 0.3f)] protected float smoothTime = 0.15f;
        /// <summary>
        /// Distance at which a sliding page counts as arrived and is snapped to place.
        /// </summary>
        [SerializeField] protected float pagePosDeadZone = 5f;

        /// <summary>
        /// A page's pageNumber is its index plus 1.
        /// </summary>
        protected List<PagingItemBase> pageItemList = new List<PagingItemBase>();
        protected PagingItemBase currentPage = null;

        /// <summary>
        /// Page numbers (1-based) of pages whose move coroutine has started but not finished.
        /// </summary>
        protected HashSet<int> isDoingAnim = new HashSet<int>();

        protected abstract Transform GetPageParent();
        protected abstract Transform GetPageRightTransform();
        protected abstract Transform GetPageLeftTransform();

        protected virtual void Awake()
        {
            SetupSlider();
        }

        /// <summary>
        /// The first enable shows the first page. Later enables repair pages whose animation was
        /// stopped before it finished.
        /// </summary>
        protected void OnEnable()
        {
            if (currentPage == null)
            {
                SetInitialPage();
            }
            else
            {
                ResetPage();
            }
        }

        protected void SetupSlider()
        {
            if (slider != null)
            {
                // Removing before adding stops duplicate handlers when SetupSlider runs again, for
                // example from SetSlider.
                slider.nextPageClicked -= MoveToNextPage;
                slider.previousPageClicked -= MoveToPreviousPage;
                slider.nextPageClicked += MoveToNextPage;
                slider.previousPageClicked += MoveToPreviousPage;
                slider.SetPageCount(pageItemList.Count);
            }
        }

        public void SetSlider(PagingSliderBase newSlider)
        {
            slider = newSlider;
            SetupSlider();
        }

        protected void SetInitialPage()
        {
            if (currentPage == null)
            {
                // MoveToNextPage starts coroutines, so the first page is chosen only while the
                // object is active; otherwise OnEnable does it later.
                if (gameObject.activeInHierarchy)
                {
                    MoveToNextPage();
                }
            }
        }

        /// <summary>
        /// New pages are numbered by list position and start hidden at the right transform. The
        /// first page added while active becomes current at once.
        /// </summary>
        public void AddPage(PagingItemBase newItem)
        {
            pageItemList.Add(newItem);
            newItem.SetParent(GetPageParent());
            newItem.pageNumber = pageItemList.Count;
            MovePage_Immediate(newItem, GetPageRightTransform(), false);

            if (slider != null)
            {
                slider.SetPageCount(pageItemList.Count);
            }

            SetInitialPage();
        }

        public void ClearPages()
        {
            // Only destroys the pages and empties the list; the current page and slider count are
            // not touched here.
            for (int i = 0; i < pageItemList.Count; i++)
            {
                Destroy(pageItemList[i].gameObject);
            }
            pageItemList.Clear();
        }

        protected void ResetPage()
        {
            // Example: if the current page is 3 and isDoingAnim holds {2, 3}, page 3 snaps to the
            // parent and shows, and page 2 snaps to the left and hides.
            if (currentPage != null && 0 < isDoingAnim.Count)
            {
                MovePage_Immediate(currentPage, GetPageParent(), true);
                foreach (var num in isDoingAnim)
                {
                    if(num != currentPage.pageNumber)
                    {
                        // num - 1 turns the 1-based page number back into a list index.
                        MovePage_Immediate(pageItemList[num - 1], num < currentPage.pageNumber ? GetPageLeftTransform() : GetPageRightTransform(), false);
                    }
                }
                isDoingAnim.Clear();
            }
        }


        public void MoveToNextPage()
        {
            // Stays -1 when there is no current page, so the page chosen below is index 0.
            int curNum = -1;

            //List empty
            if (pageItemList.Count <= 0)
            {
                return;
            }

            //move to next page
            if (currentPage != null)
            {
                curNum = pageItemList.IndexOf(currentPage);
                // Already on the last page: nothing moves.
                if (curNum >= pageItemList.Count - 1)
                {
                    return;
                }
                // The outgoing page slides left. CancelWith ties the coroutine to the page's
                // GameObject.
                currentPage.SetMovingCoroutine(MEC.Timing.RunCoroutine(MovePage_Coroutine(currentPage, GetPageLeftTransform(), false).CancelWith(currentPage.gameObject)));
            }

            var nextPage = pageItemList[curNum + 1];
            nextPage.gameObject.SetActive(true);
            nextPage.SetMovingCoroutine(MEC.Timing.RunCoroutine(MovePage_Coroutine(nextPage, GetPageParent(), true).CancelWith(nextPage.gameObject)));
            // currentPage changes at once, before the animations finish, so quick repeated clicks
            // step from the new page.
            currentPage = nextPage;

            if (slider != null)
            {
                slider.SetPageNumber(currentPage.pageNumber);
            }
        }

        public void MoveToPreviousPage()
        {
            if (currentPage == null || pageItemList.Count <= 0)
            {
                return;
            }

            // Index 0 means the first page, so there is nowhere to go back to.
            int curNum = pageItemList.IndexOf(currentPage);

            if (curNum <= 0)
            {
                return;
            }

            if (currentPage != null)
            {
                // The outgoing page slides back to the right, since it comes after the new current
                // page.
                currentPage.SetMovingCoroutine(MEC.Timing.RunCoroutine(MovePage_Coroutine(currentPage, GetPageRightTransform(), false).CancelWith(currentPage.gameObject)));
            }

            var previousPage = pageItemList[curNum - 1];
            previousPage.gameObject.SetActive(true);
            previousPage.SetMovingCoroutine(MEC.Timing.RunCoroutine(MovePage_Coroutine(previousPage, GetPageParent(), true).CancelWith(previousPage.gameObject)));
            currentPage = previousPage;

            if (slider != null)
            {
                slider.SetPageNumber(currentPage.pageNumber);
            }
        }

        /// <summary>
        /// Moves the page each frame with SmoothDamp and fades it toward 1 when moving in or 0 when
        /// moving out. Once within pagePosDeadZone, the page is snapped to the exact end state. If
        /// the coroutine is cancelled first, the page number stays in isDoingAnim for ResetPage to
        /// handle.
        /// </summary>
        protected virtual IEnumerator<float> MovePage_Coroutine(PagingItemBase movingPage, Transform targetTransform, bool isMovingIn)
        {
            isDoingAnim.Add(movingPage.pageNumber);
            var refVelocity = Vector3.zero;
            var targetAlpha = isMovingIn ? 1 : 0;
            var refAlphaVelocity = 0f;
            while (Vector3.Distance(movingPage.GetPosition(), targetTransform.localPosition) > pagePosDeadZone)
            {
                movingPage.SetPosition(
                    Vector3.SmoothDamp(movingPage.GetPosition(), targetTransform.localPosition, ref refVelocity, smoothTime));

                var fadeValue = Mathf.SmoothDamp(movingPage.GetFadeValue(), targetAlpha, ref refAlphaVelocity, smoothTime);
                movingPage.SetFadeValue(fadeValue);
                yield return MEC.Timing.WaitForOneFrame;
            }

            MovePage_Immediate(movingPage, targetTransform, isMovingIn);

            isDoingAnim.Remove(movingPage.pageNumber);
        }

        /// <summary>
        /// Sets the final position and alpha at once. A page moving out is also deactivated, which
        /// is why page changes reactivate the incoming page first.
        /// </summary>
        protected virtual void MovePage_Immediate(PagingItemBase movingPage, Transform targetTransform, bool isMovingIn)
        {
            float targetAlpha = isMovingIn ? 1 : 0;
            movingPage.SetPosition(targetTransform.localPosition);
            movingPage.SetFadeValue(targetAlpha);
            if(!isMovingIn)
                movingPage.gameObject.SetActive(false);
        }
    }
}
