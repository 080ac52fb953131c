// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (current, drag threshold, raycasts over the registered raycasters), event data and handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnValidate() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() => used = true;
        public virtual void Reset() => used = false;
        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module != null ? pointerCurrentRaycast.module.eventCamera : null;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public bool isValid => module != null && gameObject != null;
        public void Clear() => this = default;
    }

    /// <summary>A source of UI hits; enabled ones are asked by EventSystem.RaycastAll.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable() { base.OnEnable(); if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this); }
        protected override void OnDisable() { s_Raycasters.Remove(this); base.OnDisable(); }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField] private int m_DragThreshold = 10;
        [System.NonSerialized] private GameObject m_CurrentSelected;
        [System.NonSerialized] private bool m_SelectionGuard;

        /// <summary>The first enabled EventSystem (destroyed ones are dropped).</summary>
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
            set
            {
                // An EventSystem that is not in the enabled list is ignored here without a
                // message; Unity logs an error for it.
                if (value == null || !s_EventSystems.Remove(value)) return;
                s_EventSystems.Insert(0, value);
            }
        }

        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A re-entrant call returns silently here; Unity logs an error when selection is
            // attempted while a selection is already under way.
            if (m_SelectionGuard || selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            if (m_CurrentSelected != null)
                foreach (var h in m_CurrentSelected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            m_CurrentSelected = selected;
            if (selected != null)
                foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            m_SelectionGuard = false;
        }

        /// <summary>Asks every enabled raycaster; results come front-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            BaseRaycaster.s_Raycasters.RemoveAll(r => r == null);
            foreach (var raycaster in BaseRaycaster.s_Raycasters.ToArray())
            {
                if (raycaster.IsActive()) raycaster.Raycast(eventData, raycastResults);
            }
            // Unity's comparer also ranks by event camera depth, render order priority and sorting
            // layer before sortingOrder; this one skips those.
            raycastResults.Sort((a, b) =>
            {
                if (a.module != b.module && a.module.sortOrderPriority != b.module.sortOrderPriority)
                    return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
                if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
                return a.index.CompareTo(b.index);
            });
        }

        /// <summary>True when a UI raycast at the mouse position hits something.</summary>
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        public bool IsPointerOverGameObject(int pointerId)
        {
            // Any pointerId reads the mouse position, and the result comes from a fresh raycast;
            // Unity instead asks the current input module about that pointer's last known hover
            // target.
            var data = new PointerEventData(this) { pointerId = pointerId, position = Input.mousePosition };
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            return results.Count > 0;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_EventSystems.Contains(this)) s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
