// Stand-in for UnityEngine.Canvas/CanvasGroup and UnityEngine.UI.CanvasScaler/GraphicRaycaster: root canvas sized to the screen, group flags, scale factor, hit tests of graphic rects.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) root = c;
                }
                return root;
            }
        }

        public bool isRootCanvas => rootCanvas == this;

        private void OnEnable() => UpdateRootRect();

        private void LateUpdate() => UpdateRootRect();

        /// <summary>A root screen-space canvas covers the screen: in pixels (overlay) or on the camera plane.</summary>
        private void UpdateRootRect()
        {
            var rt = transform as RectTransform;
            if (rt == null || renderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            float scale = scaleFactor > 0f ? scaleFactor : 1f;
            var size = new Vector2(Screen.width / scale, Screen.height / scale);
            if (rt.anchorMin != Vector2.zero) rt.anchorMin = Vector2.zero;
            if (rt.anchorMax != Vector2.zero) rt.anchorMax = Vector2.zero;
            if (rt.pivot != new Vector2(0.5f, 0.5f)) rt.pivot = new Vector2(0.5f, 0.5f);
            if (rt.sizeDelta != size) rt.sizeDelta = size;
            Camera cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            Vector3 position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            Quaternion rotation = Quaternion.identity;
            if (cam != null)
            {
                scale = 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / size.y;
                position = cam.transform.position + cam.transform.forward * planeDistance;
                rotation = cam.transform.rotation;
            }
            if (rt.position != position) rt.position = position;
            if (rt.rotation != rotation) rt.rotation = rotation;
            if (rt.localScale != new Vector3(scale, scale, scale)) rt.localScale = new Vector3(scale, scale, scale);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        /// <summary>Walks the enabled groups from t upwards until one ignores its parents; false if any refuses.</summary>
        internal static bool GroupsAllow(Transform t, Func<CanvasGroup, bool> flag)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!flag(g)) return false;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) return true;
            }
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            // A world-space canvas is skipped, so its scaleFactor stays whatever was last set;
            // Unity's scaler instead sets it from dynamicPixelsPerUnit.
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace || !canvas.isRootCanvas) return;
            float scale = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float sx = Screen.width / m_ReferenceResolution.x, sy = Screen.height / m_ReferenceResolution.y;
                if (m_ScreenMatchMode == ScreenMatchMode.Expand) scale = Mathf.Min(sx, sy);
                else if (m_ScreenMatchMode == ScreenMatchMode.Shrink) scale = Mathf.Max(sx, sy);
                else scale = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(sx, 2f), Mathf.Log(sy, 2f), m_MatchWidthOrHeight));
            }
            else if (m_UiScaleMode == ScaleMode.ConstantPhysicalSize)
            {
                scale = (Screen.dpi > 0 ? Screen.dpi : 96f) / 72f;
            }
            canvas.scaleFactor = scale;
        }
    }

    /// <summary>Hits the raycast-target graphics of its canvas whose rect holds the pointer (overlay: screen pixels; else a camera ray on the graphic's plane).</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }

        private Canvas canvas => GetComponent<Canvas>();

        public override int sortOrderPriority => canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : int.MinValue;

        /// <summary>Null for an overlay root canvas; nested canvases follow their root.</summary>
        public override Camera eventCamera
        {
            get
            {
                var c = canvas.rootCanvas;
                if (c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            Camera cam = eventCamera;
            Ray ray = cam != null ? cam.ScreenPointToRay(eventData.position)
                : new Ray(new Vector3(eventData.position.x, eventData.position.y, -100000f), Vector3.forward);
            Vector3 camForward = cam != null ? cam.transform.forward : Vector3.forward;
            Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || g.canvas != c || !g.Raycast(eventData.position, cam)) continue;
                Transform t = g.transform;
                if (m_IgnoreReversedGraphics && Vector3.Dot(camForward, t.forward) <= 0f) continue;
                float denom = Vector3.Dot(ray.direction, t.forward);
                if (Mathf.Abs(denom) < 1e-6f) continue;
                float dist = Vector3.Dot(t.position - ray.origin, t.forward) / denom;
                if (dist < 0f) continue;
                Vector3 world = ray.origin + ray.direction * dist;
                Vector3 local = t.InverseTransformPoint(world);
                if (!g.rectTransform.rect.Contains(new Vector2(local.x, local.y))) continue;
                // depth is the graphic's index in GetComponentsInChildren order, whereas Unity
                // uses the graphic's rendering depth from its canvas.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, distance = cam != null ? dist : 0f, worldPosition = world,
                    depth = i, sortingOrder = c.sortingOrder, index = resultAppendList.Count,
                });
            }
        }
    }
}
