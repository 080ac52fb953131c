using System;
using GalvaRio.CustomInput;
using GalvaRio.Network;
using GalvaRio.ObjectPool;
using GalvaRio.ProceduralMesh;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Pooled icon button: a rounded background and an icon on a body that sinks while pressed,
    /// with the collider and RayInputReaction on the root. Confirms on gaze dwell or click, or on
    /// ray in when the trigger is instant.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class InteractiveMeshButton : InteractiveTriggerBase, IRecyclableGameObject
    {
        #region Inspector
        [Header("InteractiveMeshButton")]
        [SerializeField] private Transform buttonBody;
        [SerializeField] private RoundCornerQuad backgroundQuad;
        [SerializeField] private RendererController backgroundRenderer;
        [SerializeField] private RoundCornerQuad iconQuad;
        [SerializeField] private RendererController iconRenderer;
        [SerializeField] private StreamerMeshImage iconStreamer;
        #endregion

        private BoxCollider m_BoxCollider;
        private BoxCollider boxCollider
        {
            get
            {
                // Looked up on first use, like the RayInputReaction: a pooled button is set up
                // before its Awake when its parent is inactive.
                if (m_BoxCollider == null)
                    m_BoxCollider = GetComponent<BoxCollider>();
                return m_BoxCollider;
            }
        }

        private Vector2 currentSize = Vector2.one;
        private float colliderMultiplier = 1f;
        private float buttonHeight;
        private float buttonDownHeight;
        private bool instantTrigger;
        private bool clickable = true;
        private bool interactable = true;

        // callbacks of the icon load, dropped in ResetValue
        event Action successCallback;
        event Action<string> failCallback;

        protected override void Awake()
        {
            base.Awake();
            rayInputReaction.onRayInEvent.AddListener(OnRayIn);
            rayInputReaction.onRayDownEvent.AddListener(OnRayDown);
            rayInputReaction.onRayUpEvent.AddListener(OnRayUp);
            rayInputReaction.onRayOutEvent.AddListener(OnRayUp);
        }

        #region IRecyclableGameObject
        /// <summary>
        /// Back to a plain 1x1 button: no handlers, no icon, clear background, opaque, flat,
        /// clickable and interactable, confirmed by dwell or click.
        /// </summary>
        public void ResetValue()
        {
            ClearConfirmedEvent();
            successCallback = null;
            failCallback = null;

            iconStreamer.ClearContent();
            SetTexture(null);
            SetSize(Vector2.one);
            SetBackgroundColor(Color.clear);
            SetViewAlpha(1f);
            SetScale(1f);
            SetColliderMultiplier(1f);
            SetButtonHeight(0f, 0f);
            SetClickable(true);
            SetInteractable(true);
            SetInstantTrigger(false);
        }
        #endregion

        #region Public Functions
        public RayInputReaction GetRayInputReaction()
        {
            return rayInputReaction;
        }

        public void SetTexture(Texture2D newTexture)
        {
            iconRenderer.SetTexture(newTexture);
        }

        public void SetSize(Vector2 newSize)
        {
            currentSize = newSize;
            backgroundQuad.quadSize = newSize;
            backgroundQuad.UpdateMesh();
            iconQuad.quadSize = newSize;
            iconQuad.UpdateMesh();
            ApplyColliderSize();
        }

        public Vector2 GetSize()
        {
            return currentSize;
        }

        public void SetBackgroundColor(Color newColor)
        {
            backgroundRenderer.SetColor(newColor);
        }

        public void SetViewAlpha(float newAlpha)
        {
            backgroundRenderer.SetAlphaOverride(newAlpha);
            iconRenderer.SetAlphaOverride(newAlpha);
        }

        /// <summary>
        /// Scales the visible body only, so the hit area stays the same while it pulses.
        /// </summary>
        public void SetScale(float newScale)
        {
            buttonBody.localScale = new Vector3(newScale, newScale, newScale);
        }

        /// <summary>
        /// The collider is this many times the button size, e.g. 1.3 for a more forgiving target.
        /// </summary>
        public void SetColliderMultiplier(float multiplier)
        {
            colliderMultiplier = multiplier;
            ApplyColliderSize();
        }

        /// <summary>
        /// The body floats height in front of the root (toward the viewer, -z) and sinks to
        /// downHeight while the ray is pressed on it.
        /// </summary>
        public void SetButtonHeight(float height, float downHeight)
        {
            buttonHeight = height;
            buttonDownHeight = downHeight;
            SetBodyDepth(buttonHeight);
        }

        /// <summary>
        /// true: confirmed as soon as the ray enters. false: confirmed by gaze dwell or a click.
        /// </summary>
        public void SetInstantTrigger(bool isInstant)
        {
            instantTrigger = isInstant;
            ApplyGazeConfirm();
        }

        /// <summary>
        /// An unclickable button still takes the ray (hover works) but never confirms.
        /// </summary>
        public void SetClickable(bool isClickable)
        {
            clickable = isClickable;
            ApplyGazeConfirm();
        }

        /// <summary>
        /// A non-interactable button drops its collider, so the ray passes through it.
        /// </summary>
        public void SetInteractable(bool isInteractable)
        {
            interactable = isInteractable;
            boxCollider.enabled = isInteractable;
        }

        /// <summary>
        /// Loads the icon through the cache; once it arrives the button takes the icon's aspect
        /// inside its current size, so GetSize may change before the success callback.
        /// </summary>
        public void StreamImageFromUrl(object keyObj, string fileName, Action _successCallback, Action<string> _failCallback, MonoBehaviour context)
        {
            successCallback = _successCallback;
            failCallback = _failCallback;

            if (context != null)
            {
                iconStreamer.SetContext(context);
            }

            iconStreamer.StartRetrieveImage(keyObj, fileName, IconRetrieved, IconFailed, null);
        }
        #endregion

        #region Private Functions
        protected override void OnRayConfirm()
        {
            if (!instantTrigger && clickable && interactable)
                RaiseConfirmedEvent();
        }

        private void OnRayIn()
        {
            if (instantTrigger && clickable && interactable)
                RaiseConfirmedEvent();
        }

        private void OnRayDown()
        {
            SetBodyDepth(buttonDownHeight);
        }

        private void OnRayUp()
        {
            SetBodyDepth(buttonHeight);
        }

        private void SetBodyDepth(float height)
        {
            buttonBody.localPosition = new Vector3(buttonBody.localPosition.x, buttonBody.localPosition.y, -height);
        }

        private void ApplyColliderSize()
        {
            boxCollider.size = new Vector3(currentSize.x * colliderMultiplier, currentSize.y * colliderMultiplier, boxCollider.size.z);
        }

        /// <summary>
        /// Gaze dwell is only offered to a clickable, non-instant button.
        /// </summary>
        private void ApplyGazeConfirm()
        {
            rayInputReaction.gazeDelayClickConfirm = !instantTrigger && clickable;
        }

        private void IconRetrieved()
        {
            Texture2D iconTexture = iconStreamer.GetTexture();
            if (iconTexture != null)
            {
                SetTexture(iconTexture);
                // Fits the icon's aspect inside the current size, e.g. a 2:1 icon in 1x1 gives 1x0.5.
                float aspect = 1f * iconTexture.width / iconTexture.height;
                if (aspect >= 1f)
                    SetSize(new Vector2(currentSize.x, currentSize.x / aspect));
                else
                    SetSize(new Vector2(currentSize.y * aspect, currentSize.y));
            }

            if (successCallback != null)
                successCallback();
        }

        private void IconFailed(string errorMsg)
        {
            Debug.LogFormat("InteractiveMeshButton.IconFailed(): icon not loaded. error={0}", errorMsg);
            if (failCallback != null)
                failCallback(errorMsg);
        }
        #endregion
    }
}
