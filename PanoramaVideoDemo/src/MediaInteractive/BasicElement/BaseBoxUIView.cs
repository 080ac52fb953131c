/*
 * Base for flat uGUI content boxes that adds a close button and a RectTransform-driven size. Awake
 * wires the button to OnCloseRequestTriggered, which raises CloseRequestEvent for whoever opened
 * the box, and ResetValue drops all subscribers so a pooled box starts clean. The size is kept in
 * currentBoxSize and applied to boxRectTransform when one is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// 包含應用在所有遊戲的簡易UI
    /// </summary>
    public abstract class BaseBoxUIView : ContentBoxBase
    {
        [Header("BaseBoxUIView")]
        [SerializeField]
        protected GameObject closeGameObject;
        [SerializeField]
        protected Button closeButton;
        [SerializeField]
        protected RectTransform boxRectTransform;

        protected Vector2 currentBoxSize;

        public event System.Action CloseRequestEvent;

        protected override void Awake()
        {
            // With no separate close object, showing or hiding acts on the button's own
            // GameObject.
            if (closeGameObject == null)
                closeGameObject = closeButton.gameObject;
            closeButton.onClick.AddListener(OnCloseRequestTriggered);
        }

        public override void ResetValue()
        {
            // Clearing here keeps handlers from a previous use of a pooled box from firing on its
            // next close.
            CloseRequestEvent = null;
        }

        /// <summary>
        /// 設定關閉鈕是否出現
        /// </summary>
        public void SetShowCloseButton(bool shouldShowClose)
        {
            closeGameObject.SetActive(shouldShowClose);
        }

        protected void OnCloseRequestTriggered()
        {
            if (CloseRequestEvent != null)
                CloseRequestEvent();
        }
        
        /// <summary>
        /// 基本大小設定
        /// </summary>
        public virtual void SetBoxSize(int sizeX)
        {
            // Integer 16:9 height, truncated: 1600 gives 900, 100 gives 56.
            SetBoxSize(sizeX, sizeX * 9 / 16);
        }

        public override void SetBoxSize(float sizeX, float sizeY)
        {
            // Recorded even without a RectTransform, so GetBoxSize still returns it.
            currentBoxSize = new Vector2(sizeX, sizeY);
            if (boxRectTransform != null)
            {
                boxRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeX);
                boxRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeY);
            }
        }

        public override Vector2 GetBoxSize()
        {
            return currentBoxSize;
        }

        public void SetCloseButtonColor(Color newColor)
        {
            closeButton.targetGraphic.color = newColor;
        }
    }
}
