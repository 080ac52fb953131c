/*
 * Base for page indicator bars. It keeps one indicator object per page and highlights the one
 * matching the current page. Next/previous button clicks are raised as events, which
 * PagingManagerBase subscribes to. Subclasses wire the buttons and create, lay out and style the
 * indicators.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    public abstract class PagingSliderBase : MonoBehaviour
    {
        public event Action nextPageClicked;
        public event Action previousPageClicked;

        protected List<GameObject> pageIndicatorList = new List<GameObject>();

        /// <summary>
        /// The count comes from the indicators that exist, so it always matches the list.
        /// </summary>
        protected int pageCount { get { return pageIndicatorList.Count; } }

        protected virtual void Awake()
        {
            SetupLeftRightEvent();
        }

        protected void OnNextButtonClicked()
        {
            nextPageClicked?.Invoke();
        }

        protected void OnPreviousButtonClicked()
        {
            previousPageClicked?.Invoke();
        }

    /// <summary>
    /// Grows or shrinks the indicator list to count. Shrinking removes from the end: going from 5
    /// to 3 removes index 3 twice. With one page or none, the whole slider is hidden and the layout
    /// is skipped.
    /// </summary>
    public void SetPageCount(int count)
        {
            if (count > pageCount)
            {
                AddPageCount(count - pageCount);
            }
            else if (pageCount > count)
            {
                while (pageCount > count)
                {
                    Destroy(pageIndicatorList[count].gameObject);
                    pageIndicatorList.RemoveAt(count);
                }
            }

            gameObject.SetActive(count > 1);

            if (count > 1)
                RearrangePageIndicator();
        }

        protected void AddPageCount(int count)
        {
            // Activated first so the new indicators are made under an active object. SetPageCount
            // may hide it again afterwards.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            for (int i = 0; i < count; i++)
            {
                var go = CreateNewIndicator();
                // New indicators start in the inactive style; SetPageNumber picks the highlighted
                // one.
                SetIndicatorStatus(go, false);
                pageIndicatorList.Add(go);
            }

            RearrangePageIndicator();
        }

public void ClearPageCount()
        {
            for (int i = 0; i < pageCount; i++)
            {
                Destroy(pageIndicatorList[i].gameObject);
            }
            pageIndicatorList.Clear();
        }

        /// <summary>
        /// number is 1-based. A number outside 1 to pageCount leaves every indicator inactive.
        /// </summary>
        public void SetPageNumber(int number)
        {
            for (int i = 0; i < pageCount; i++)
            {
                if (number == i + 1)
                {
                    SetIndicatorStatus(pageIndicatorList[i], true);
                }
                else
                {
                    SetIndicatorStatus(pageIndicatorList[i], false);
                }
            }
        }

        protected abstract void SetupLeftRightEvent();
        protected abstract GameObject CreateNewIndicator();
        protected abstract void RearrangePageIndicator();
        protected abstract void SetIndicatorStatus(GameObject targetGameObject, bool setActive);
    }
}
