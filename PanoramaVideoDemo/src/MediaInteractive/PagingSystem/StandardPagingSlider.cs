/*
 * Paging slider built from scene objects. Mesh trigger buttons send next/previous. Indicator
 * points are laid out evenly around the centre, a rounded background quad is sized to fit them,
 * and the buttons sit at its two ends. The active point is shown by alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using GalvaRio.ProceduralMesh;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    public class StandardPagingSlider : PagingSliderBase
    {
        [SerializeField] private InteractiveTriggerBase nextButton = null;
        [SerializeField] private InteractiveTriggerBase previousButton = null;
        [SerializeField] private Transform indicatorPointParent = null;
        [SerializeField] private GameObject indicatorPointPrefab = null;
        [SerializeField] private RoundCornerQuad indicatorBackground = null;

        [SerializeField] private float pointDistance = 0.25f;
        [SerializeField] private float buttonWidth = 0.64f;

        /// <summary>
        /// Caches each indicator's RendererController by instance ID. It is cleared on every
        /// rearrange and rebuilt on demand in SetIndicatorStatus.
        /// </summary>
        private Dictionary<int, RendererController> rcDict = new Dictionary<int, RendererController>();

        protected override void SetupLeftRightEvent()
        {
            nextButton.interactiveConfirmedEvent += OnNextButtonClicked;
            previousButton.interactiveConfirmedEvent += OnPreviousButtonClicked;
        }

        protected override GameObject CreateNewIndicator()
        {
            return Instantiate(indicatorPointPrefab, indicatorPointParent);
        }

        protected override void RearrangePageIndicator()
        {
            rcDict.Clear();

            // Width covers the points plus half a spacing and both buttons. For 3 pages, 0.25
            // spacing and 0.64 button width, the size is 0.25 × 3.5 + 1.28 = 2.155.
            var size = pointDistance * (pageCount + 0.5f) + buttonWidth * 2;

            for (int i = 0; i < pageIndicatorList.Count; i++)
            {
                var page = pageIndicatorList[i];
                // Centres the row: with 3 pages, i = 0, 1, 2 gives -0.25, 0 and 0.25.
                var pos = ((pageCount - 1) * -0.5f + i) * pointDistance;
                page.transform.localPosition = new Vector3(pos, 0, 0);
            }

            indicatorBackground.quadSize = new Vector2(size, indicatorBackground.quadSize.y);
            indicatorBackground.UpdateMesh();

            // Each button's centre sits half a button width inside the edge: 2.155 / 2 − 0.32 =
            // 0.7575 for the example above. Y and Z are kept.
            nextButton.transform.localPosition = new Vector3(size / 2 - buttonWidth / 2, nextButton.transform.localPosition.y, nextButton.transform.localPosition.z);
            previousButton.transform.localPosition = new Vector3(-size / 2 + buttonWidth / 2, previousButton.transform.localPosition.y, previousButton.transform.localPosition.z);
        }

        protected override void SetIndicatorStatus(GameObject targetGameObject, bool setActive)
        {
            var instanceID = targetGameObject.GetInstanceID();
            RendererController rc = null;
            if (rcDict.ContainsKey(targetGameObject.GetInstanceID()))
                rc = rcDict[instanceID];
            // A cached entry that reads as null, or a missing one, triggers a fresh GetComponent.
            // Indicators without the component are left unchanged.
            if (rc == null)
            {
                rc = targetGameObject.GetComponent<RendererController>();
                if (rc != null)
                    rcDict[instanceID] = rc;
            }
            if (rc != null)
                rc.SetAlphaOverride(setActive ? 1 : 0.5f);
        }
    }
}
