// Stand-in for the UnityEngine.UI auto layout: LayoutGroup and its horizontal/vertical/grid kinds, LayoutRebuilder, LayoutUtility, RectOffset, DrivenRectTransformTracker.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1,
        AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16,
        ScaleX = 32, ScaleY = 64, ScaleZ = 128,
        AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048,
        SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = 6, AnchoredPosition3D = 14, Scale = 224, AnchorMin = 768, AnchorMax = 3072,
        Anchors = 3840, SizeDelta = 12288, Pivot = 49152,
    }

    /// <summary>Marks properties a layout drives; that only locks them in the editor, so at run time there is nothing to record.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => Get(rect, e => axis == 0 ? e.minWidth : e.minHeight);

        public static float GetPreferredSize(RectTransform rect, int axis)
            => Mathf.Max(GetMinSize(rect, axis), Get(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));

        public static float GetFlexibleSize(RectTransform rect, int axis) => Get(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);

        /// <summary>The value of the highest-priority enabled element that sets it (negative = unset; ties take the larger); 0 if none does.</summary>
        private static float Get(RectTransform rect, Func<ILayoutElement, float> property)
        {
            float result = 0f;
            int priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; result = v; }
                else if (e.layoutPriority == priority && v > result) result = v;
            }
            return result;
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>Stand-in: true while a rebuild runs, so the size changes it makes do not mark layouts dirty again.</summary>
        internal static bool isRebuilding;

        /// <summary>Lays out the tree under layoutRoot now: inputs children first, then placement parents first; horizontal, then vertical.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var elements = new List<ILayoutElement>();
            Collect(layoutRoot, elements);
            bool was = isRebuilding;
            isRebuilding = true;
            try
            {
                for (int i = elements.Count - 1; i >= 0; i--) elements[i].CalculateLayoutInputHorizontal();
                // Only LayoutGroup components are placed in this stub. Unity calls
                // SetLayoutHorizontal and SetLayoutVertical on every ILayoutController, such as a
                // ContentSizeFitter, and handles self-controllers before groups.
                foreach (var e in elements) if (e is LayoutGroup g) g.SetLayoutHorizontal();
                for (int i = elements.Count - 1; i >= 0; i--) elements[i].CalculateLayoutInputVertical();
                foreach (var e in elements) if (e is LayoutGroup g) { g.SetLayoutVertical(); g.m_Dirty = false; }
            }
            finally
            {
                isRebuilding = was;
            }
        }

        /// <summary>Marks the top of the chain of enabled layout groups holding rect (rect's own or its parents') for a rebuild this frame.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            // Only a LayoutGroup can be marked here, so a rect whose only layout controller is of
            // another kind, such as a ContentSizeFitter, gets no rebuild. Unity also rebuilds such
            // a root.
            LayoutGroup root = Group(rect);
            for (Transform p = rect.parent; p != null; p = p.parent)
            {
                LayoutGroup g = Group(p);
                if (g == null) break;
                root = g;
            }
            if (root != null) root.m_Dirty = true;
        }

        private static LayoutGroup Group(Transform t)
        {
            var g = t.GetComponent<LayoutGroup>();
            return g != null && g.isActiveAndEnabled ? g : null;
        }

        private static void Collect(Transform t, List<ILayoutElement> elements)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var e in t.GetComponents<ILayoutElement>())
            {
                if (!(e is Behaviour b) || b.enabled) elements.Add(e);
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), elements);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        protected DrivenRectTransformTracker m_Tracker;
        [NonSerialized] private List<RectTransform> m_RectChildren;
        [NonSerialized] private Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;
        [NonSerialized] private int m_ChildrenSignature;
        [NonSerialized] internal bool m_Dirty;

        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => SetProperty(ref m_ChildAlignment, value); }

        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren ?? (m_RectChildren = new List<RectTransform>());

        /// <summary>Collects the active RectTransform children into rectChildren.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                // Unity also leaves out children whose ILayoutIgnorer reports ignoreLayout. This
                // stub includes every active RectTransform child.
                if (rectTransform.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy) m_RectChildren.Add(child);
            }
            m_Tracker.Clear();
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => axis == 0 ? m_TotalMinSize.x : m_TotalMinSize.y;
        protected float GetTotalPreferredSize(int axis) => axis == 0 ? m_TotalPreferredSize.x : m_TotalPreferredSize.y;
        protected float GetTotalFlexibleSize(int axis) => axis == 0 ? m_TotalFlexibleSize.x : m_TotalFlexibleSize.y;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0) { m_TotalMinSize.x = totalMin; m_TotalPreferredSize.x = totalPreferred; m_TotalFlexibleSize.x = totalFlexible; }
            else { m_TotalMinSize.y = totalMin; m_TotalPreferredSize.y = totalPreferred; m_TotalFlexibleSize.y = totalFlexible; }
        }

        /// <summary>0, 0.5 or 1: where childAlignment puts spare room (left/top = 0).</summary>
        protected float GetAlignmentOnAxis(int axis)
            => axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;

        /// <summary>Distance from the left (axis 0) or top edge to content needing requiredSpaceWithoutPadding, after padding and alignment.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            Rect r = rectTransform.rect;
            float available = axis == 0 ? r.width : r.height;
            float required = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            return (axis == 0 ? m_Padding.left : m_Padding.top) + (available - required) * GetAlignmentOnAxis(axis);
        }

        /// <summary>Anchors the child to the top-left corner and puts its left (axis 0) or top edge pos from there, keeping its size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null) return;
            float size = axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y;
            Place(rect, axis, pos, size);
        }

        /// <summary>As above, also setting its size on that axis.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            Vector2 sizeDelta = rect.sizeDelta;
            if (axis == 0) sizeDelta.x = size; else sizeDelta.y = size;
            if (rect.sizeDelta != sizeDelta) rect.sizeDelta = sizeDelta;
            Place(rect, axis, pos, size);
        }

        private void Place(RectTransform rect, int axis, float pos, float size)
        {
            m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta);
            if (rect.anchorMin != Vector2.up) rect.anchorMin = Vector2.up;
            if (rect.anchorMax != Vector2.up) rect.anchorMax = Vector2.up;
            Vector2 p = rect.anchoredPosition;
            if (axis == 0) p.x = pos + size * rect.pivot.x;
            else p.y = -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = p;
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue)) return;
            currentValue = newValue;
            SetDirty();
        }

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            if (!LayoutRebuilder.isRebuilding) SetDirty();
        }

        /// <summary>Once a frame: a change of children or their active state marks the layout dirty; a dirty layout is rebuilt.</summary>
        private void LateUpdate()
        {
            // Unity's LayoutGroup does no such polling. It learns of child changes through
            // OnTransformChildrenChanged and rebuilds in the canvas update before rendering, not
            // in LateUpdate.
            int signature = 17;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform c = transform.GetChild(i);
                signature = signature * 31 + c.GetInstanceID() * 2 + (c.gameObject.activeSelf ? 1 : 0);
            }
            if (signature != m_ChildrenSignature)
            {
                m_ChildrenSignature = signature;
                SetDirty();
            }
            if (m_Dirty) LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => SetProperty(ref m_ChildForceExpandWidth, value); }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => SetProperty(ref m_ChildForceExpandHeight, value); }
        public bool childControlWidth { get => m_ChildControlWidth; set => SetProperty(ref m_ChildControlWidth, value); }
        public bool childControlHeight { get => m_ChildControlHeight; set => SetProperty(ref m_ChildControlHeight, value); }

        /// <summary>Totals for the axis: summed with spacing along the stacking axis, the largest child across it.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float pad = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            bool across = isVertical ^ (axis == 1);
            float totalMin = 0f, totalPref = 0f, totalFlex = 0f;
            foreach (RectTransform child in rectChildren)
            {
                GetChildSizes(child, axis, out float min, out float pref, out float flex);
                if (across)
                {
                    totalMin = Mathf.Max(totalMin, min);
                    totalPref = Mathf.Max(totalPref, pref);
                    totalFlex = Mathf.Max(totalFlex, flex);
                }
                else
                {
                    totalMin += min + m_Spacing;
                    totalPref += pref + m_Spacing;
                    totalFlex += flex;
                }
            }
            if (!across && rectChildren.Count > 0)
            {
                totalMin -= m_Spacing;
                totalPref -= m_Spacing;
            }
            SetLayoutInputForAxis(totalMin + pad, Mathf.Max(totalMin, totalPref) + pad, totalFlex, axis);
        }

        /// <summary>Along the stacking axis children follow each other, sized between min and preferred with surplus shared by flexibility; across it each is aligned in the inner room.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            Rect r = rectTransform.rect;
            float size = axis == 0 ? r.width : r.height;
            float pad = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            float alignment = GetAlignmentOnAxis(axis);
            if (isVertical ^ (axis == 1))
            {
                foreach (RectTransform child in rectChildren)
                {
                    GetChildSizes(child, axis, out float min, out float pref, out float flex);
                    if (control)
                    {
                        float s = Mathf.Clamp(size - pad, min, flex > 0f ? size : pref);
                        SetChildAlongAxis(child, axis, GetStartOffset(axis, s), s);
                    }
                    else
                    {
                        SetChildAlongAxis(child, axis, GetStartOffset(axis, min));
                    }
                }
                return;
            }
            float pos = axis == 0 ? m_Padding.left : m_Padding.top;
            float totalMin = GetTotalMinSize(axis), totalPref = GetTotalPreferredSize(axis), totalFlex = GetTotalFlexibleSize(axis);
            float flexMultiplier = 0f;
            if (size > totalPref)
            {
                if (totalFlex == 0f) pos = GetStartOffset(axis, totalPref - pad);
                else flexMultiplier = (size - totalPref) / totalFlex;
            }
            float minToPref = totalMin != totalPref ? Mathf.Clamp01((size - totalMin) / (totalPref - totalMin)) : 0f;
            foreach (RectTransform child in rectChildren)
            {
                GetChildSizes(child, axis, out float min, out float pref, out float flex);
                float s = Mathf.Lerp(min, pref, minToPref) + flex * flexMultiplier;
                if (control) SetChildAlongAxis(child, axis, pos, s);
                else SetChildAlongAxis(child, axis, pos + (s - min) * alignment);
                pos += s + m_Spacing;
            }
        }

        private void GetChildSizes(RectTransform child, int axis, out float min, out float pref, out float flex)
        {
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            if (control)
            {
                min = LayoutUtility.GetMinSize(child, axis);
                pref = LayoutUtility.GetPreferredSize(child, axis);
                flex = LayoutUtility.GetFlexibleSize(child, axis);
            }
            else
            {
                min = pref = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
                flex = 0f;
            }
            if (axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight) flex = Mathf.Max(flex, 1f);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, false);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, false);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, false);
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);
        public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);
        public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
    }

    /// <summary>Children in cells of cellSize with spacing, filled from startCorner along startAxis; columns or rows fixed by constraint, else as many as fit.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Corner startCorner { get => m_StartCorner; set => SetProperty(ref m_StartCorner, value); }
        public Axis startAxis { get => m_StartAxis; set => SetProperty(ref m_StartAxis, value); }
        public Vector2 cellSize { get => m_CellSize; set => SetProperty(ref m_CellSize, value); }
        public Vector2 spacing { get => m_Spacing; set => SetProperty(ref m_Spacing, value); }
        public Constraint constraint { get => m_Constraint; set => SetProperty(ref m_Constraint, value); }
        public int constraintCount { get => m_ConstraintCount; set => SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int n = rectChildren.Count, minColumns = 1, prefColumns = Mathf.CeilToInt(Mathf.Sqrt(n));
            if (m_Constraint == Constraint.FixedColumnCount) minColumns = prefColumns = m_ConstraintCount;
            else if (m_Constraint == Constraint.FixedRowCount) minColumns = prefColumns = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            SetLayoutInputForAxis(m_Padding.horizontal + (m_CellSize.x + m_Spacing.x) * minColumns - m_Spacing.x,
                m_Padding.horizontal + (m_CellSize.x + m_Spacing.x) * prefColumns - m_Spacing.x, -1f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int n = rectChildren.Count, rows;
            if (m_Constraint == Constraint.FixedColumnCount) rows = Mathf.CeilToInt(n / (float)m_ConstraintCount - 0.001f);
            else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
            else rows = Mathf.CeilToInt(n / (float)FitCount(rectTransform.rect.width, m_Padding.horizontal, m_CellSize.x, m_Spacing.x));
            float space = m_Padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
            SetLayoutInputForAxis(space, space, -1f, 1);
        }

        /// <summary>Cells are sized on the horizontal pass and placed on the vertical one.</summary>
        public override void SetLayoutHorizontal()
        {
            foreach (RectTransform child in rectChildren)
            {
                m_Tracker.Add(this, child, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta);
                child.anchorMin = Vector2.up;
                child.anchorMax = Vector2.up;
                child.sizeDelta = m_CellSize;
            }
        }

        public override void SetLayoutVertical()
        {
            int n = rectChildren.Count;
            if (n == 0) return;
            Rect r = rectTransform.rect;
            int columns, rows;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                columns = m_ConstraintCount;
                rows = Math.Max(1, (n + columns - 1) / columns);
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                rows = m_ConstraintCount;
                columns = Math.Max(1, (n + rows - 1) / rows);
            }
            else
            {
                columns = FitCount(r.width, m_Padding.horizontal, m_CellSize.x, m_Spacing.x);
                rows = FitCount(r.height, m_Padding.vertical, m_CellSize.y, m_Spacing.y);
            }

            // Cells per line along the start axis; the used grid never exceeds what the children fill.
            int perLine = m_StartAxis == Axis.Horizontal ? columns : rows;
            int lines = (n - 1) / perLine + 1;
            int usedX = m_StartAxis == Axis.Horizontal ? Math.Min(columns, n) : Math.Min(columns, lines);
            int usedY = m_StartAxis == Axis.Horizontal ? Math.Min(rows, lines) : Math.Min(rows, n);
            usedX = Math.Max(1, usedX);
            usedY = Math.Max(1, usedY);

            float startX = GetStartOffset(0, usedX * m_CellSize.x + (usedX - 1) * m_Spacing.x);
            float startY = GetStartOffset(1, usedY * m_CellSize.y + (usedY - 1) * m_Spacing.y);
            bool fromRight = ((int)m_StartCorner % 2) == 1, fromBottom = ((int)m_StartCorner / 2) == 1;
            for (int i = 0; i < n; i++)
            {
                int x = m_StartAxis == Axis.Horizontal ? i % perLine : i / perLine;
                int y = m_StartAxis == Axis.Horizontal ? i / perLine : i % perLine;
                if (fromRight) x = usedX - 1 - x;
                if (fromBottom) y = usedY - 1 - y;
                SetChildAlongAxis(rectChildren[i], 0, startX + (m_CellSize.x + m_Spacing.x) * x, m_CellSize.x);
                SetChildAlongAxis(rectChildren[i], 1, startY + (m_CellSize.y + m_Spacing.y) * y, m_CellSize.y);
            }
        }

        /// <summary>How many cells fit in the length after padding (at least 1; unbounded for non-positive steps).</summary>
        private static int FitCount(float length, float padding, float cell, float spacing)
        {
            if (cell + spacing <= 0f) return int.MaxValue;
            return Math.Max(1, Mathf.FloorToInt((length - padding + spacing + 0.001f) / (cell + spacing)));
        }
    }
}
