/*
 * Paging slider made of UI Buttons and Graphic indicators. The active page is shown in white and
 * the others in gray.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    public class UIPagingSlider : PagingSliderBase
    {
        [SerializeField] private Button nextButton = null;
        [SerializeField] private Button previousButton = null;
        [SerializeField] private Graphic pageIndicatorPrefab = null;
        [SerializeField] private RectTransform pageIndicatorGroup = null;

        protected override void SetupLeftRightEvent()
        {
            nextButton.onClick.AddListener(OnNextButtonClicked);
            previousButton.onClick.AddListener(OnPreviousButtonClicked);
        }

        /// <summary>
        /// Does nothing, so code never positions the indicators; they keep the place they get under
        /// pageIndicatorGroup.
        /// </summary>
        protected override void RearrangePageIndicator()
        { }

        protected override GameObject CreateNewIndicator()
        {
            // Instantiated with worldPositionStays false, so the prefab keeps its local layout
            // under the group.
            return Instantiate(pageIndicatorPrefab, pageIndicatorGroup, false).gameObject;
        }

        protected override void SetIndicatorStatus(GameObject targetGameObject, bool setActive)
        {
            // Each indicator comes from a Graphic prefab, so it has the Graphic component this
            // reads.
            targetGameObject.GetComponent<Graphic>().color = setActive ? Color.white : Color.gray;
        }
    }
}
