// Stand-in for UnityEngine.UI.ScrollRect: content moved inside the viewport by scroll events, kept in bounds (clamped or sprung back), inertia, normalized positions, value event.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this stub handles scroll-wheel events only: it takes no drag
    /// events and has no scrollbars, so the content is never dragged and no scrollbar is kept in
    /// step.
    /// </summary>
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] private Vector2 m_Velocity;
        // Content and view extents in the view's local space; content smaller than the view is padded to its size.
        [NonSerialized] private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
        [NonSerialized] private Vector4 m_Prev;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get { UpdateBounds(); return Normalized(m_ContentMin.x, m_ContentMax.x, m_ViewMin.x, m_ViewMax.x); }
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get { UpdateBounds(); return Normalized(m_ContentMin.y, m_ContentMax.y, m_ViewMin.y, m_ViewMax.y); }
            set => SetNormalizedPosition(value, 1);
        }

        public void StopMovement() => m_Velocity = Vector2.zero;

        /// <summary>Moves the content by the scroll delta × sensitivity (wheel up moves it down); a single-axis rect takes the larger component.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            // Bounds are read from the rects as they stand; Unity's ScrollRect first forces a
            // canvas update when its layout has not been rebuilt yet, which this stub never does.
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }
            Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 current = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = current.x;
            if (!m_Vertical) position.y = current.y;
            if (position == current) return;
            m_Content.anchoredPosition = position;
            UpdateBounds();
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float cMin = axis == 0 ? m_ContentMin.x : m_ContentMin.y, cMax = axis == 0 ? m_ContentMax.x : m_ContentMax.y;
            float vMin = axis == 0 ? m_ViewMin.x : m_ViewMin.y, vMax = axis == 0 ? m_ViewMax.x : m_ViewMax.y;
            float shift = vMin - value * ((cMax - cMin) - (vMax - vMin)) - cMin;
            if (Mathf.Abs(shift) <= 0.01f) return;
            Vector3 local = m_Content.localPosition;
            if (axis == 0) { local.x += shift; m_Velocity.x = 0f; }
            else { local.y += shift; m_Velocity.y = 0f; }
            m_Content.localPosition = local;
            UpdateBounds();
        }

        /// <summary>
        /// Unity's ScrollRect zeroes the velocity in OnDisable; this stub has no OnDisable, so a
        /// velocity left when it is disabled is still applied after it is enabled again.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateBounds();
            m_Prev = CurrentState();
        }

        /// <summary>Per frame: spring back (elastic) or clamp when out of bounds, apply decaying velocity, raise onValueChanged when the content moved.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            UpdateBounds();
            float dt = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (dt > 0f && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                Vector2 position = m_Content.anchoredPosition;
                position.x = Step(position.x, offset.x, ref m_Velocity.x, dt);
                position.y = Step(position.y, offset.y, ref m_Velocity.y, dt);
                if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
                SetContentAnchoredPosition(position);
            }
            Vector4 state = CurrentState();
            if (state != m_Prev)
            {
                m_Prev = state;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        private float Step(float position, float offset, ref float speed, float dt)
        {
            if (m_MovementType == MovementType.Elastic && offset != 0f)
            {
                position = Mathf.SmoothDamp(position, position + offset, ref speed, m_Elasticity, Mathf.Infinity, dt);
                if (Mathf.Abs(speed) < 1f) speed = 0f;
            }
            else if (m_Inertia)
            {
                speed *= Mathf.Pow(m_DecelerationRate, dt);
                if (Mathf.Abs(speed) < 1f) speed = 0f;
                position += speed * dt;
            }
            else
            {
                speed = 0f;
            }
            return position;
        }

        private Vector4 CurrentState() => new Vector4(m_ContentMin.x, m_ContentMin.y, m_ContentMax.x - m_ViewMax.x, m_ContentMax.y - m_ViewMax.y);

        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            if (m_Horizontal) offset.x = AxisOffset(m_ContentMin.x + delta.x, m_ContentMax.x + delta.x, m_ViewMin.x, m_ViewMax.x);
            if (m_Vertical) offset.y = AxisOffset(m_ContentMin.y + delta.y, m_ContentMax.y + delta.y, m_ViewMin.y, m_ViewMax.y);
            return offset;
        }

        /// <summary>How far the content must move so that it covers the view again.</summary>
        private static float AxisOffset(float cMin, float cMax, float vMin, float vMax)
        {
            if (cMin > vMin + 0.001f) return vMin - cMin;
            if (cMax < vMax - 0.001f) return vMax - cMax;
            return 0f;
        }

        private static float Normalized(float cMin, float cMax, float vMin, float vMax)
        {
            float hidden = (cMax - cMin) - (vMax - vMin);
            if (hidden <= 0.0001f) return vMin > cMin + 0.0001f ? 1f : 0f;
            return (vMin - cMin) / hidden;
        }

        private void UpdateBounds()
        {
            RectTransform view = viewRect;
            Rect v = view.rect;
            m_ViewMin = v.min;
            m_ViewMax = v.max;
            if (m_Content == null)
            {
                m_ContentMin = m_ViewMin;
                m_ContentMax = m_ViewMax;
                return;
            }
            Rect c = m_Content.rect;
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in new[] { c.min, new Vector2(c.xMin, c.yMax), c.max, new Vector2(c.xMax, c.yMin) })
            {
                Vector3 p = view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(corner.x, corner.y, 0f)));
                min = Vector2.Min(min, new Vector2(p.x, p.y));
                max = Vector2.Max(max, new Vector2(p.x, p.y));
            }
            Vector2 pivot = m_Content.pivot;
            Pad(ref min.x, ref max.x, m_ViewMax.x - m_ViewMin.x, pivot.x);
            Pad(ref min.y, ref max.y, m_ViewMax.y - m_ViewMin.y, pivot.y);
            m_ContentMin = min;
            m_ContentMax = max;
        }

        /// <summary>Grows a span shorter than the view to the view's length, keeping the content's pivot point fixed.</summary>
        private static void Pad(ref float min, ref float max, float viewSize, float pivot)
        {
            float excess = viewSize - (max - min);
            if (excess <= 0f) return;
            min -= excess * pivot;
            max += excess * (1f - pivot);
        }
    }
}
