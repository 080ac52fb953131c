/*
 * Grows the sizeDelta of RectTransforms assigned to the four screen corners by the device's
 * safe-area insets. Awake reads the insets from Screen.safeArea and records each assigned rect's
 * starting size, and Start applies the chosen mode once. Every mode writes the recorded size plus
 * a share of the insets rather than adding to the current size. Each corner takes the insets of
 * its two adjacent edges, so top-left uses left and top while bottom-right uses right and bottom.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PanoramaVideoDemo.UI
{
    public class ScreenSafeArea : MonoBehaviour
    {
        private enum SafeAreaMode
        {
            none,
            middle,
            full,
        }

        [SerializeField] private SafeAreaMode mode;

        [Header("Corner RTs")]
        [SerializeField] private RectTransform[] topLeftRT;
        [SerializeField] private RectTransform[] topRightRT;
        [SerializeField] private RectTransform[] bottomLeftRT;
        [SerializeField] private RectTransform[] bottomRightRT;

        /// <summary>
        /// Holds each rect's original sizeDelta, the base that all modes add to. Dictionary.Add
        /// throws if the same rect is listed twice, even under different corners.
        /// </summary>
        private Dictionary<RectTransform, Vector2> rtSizeDict;
        private RectTransform rectTransform;

        private float leftPadding;
        private float rightPadding;
        // top - bottom padding represent that height of the phone.
        private float topPadding;
        private float bottomPadding;

        private void Awake()
        {
            var safeArea = Screen.safeArea;

            // Insets are the pixel gaps between the safe area and each screen edge, e.g. a
            // 2340-pixel-tall screen whose safe area ends at y 2250 gets a top padding of 90.
            leftPadding = safeArea.xMin;
            bottomPadding = safeArea.yMin;
            topPadding = Screen.height - safeArea.yMax;
            rightPadding = Screen.width - safeArea.xMax;

            rectTransform = GetComponent<RectTransform>();

            RegisterRTSizeDict();
        }

        private void Start()
        {
            ApplySafeArea();
        }

        private void RegisterRTSizeDict()
        {
            if (rtSizeDict == null)
                rtSizeDict = new Dictionary<RectTransform, Vector2>();

            foreach (var rt in topLeftRT)
                rtSizeDict.Add(rt, rt.sizeDelta);
            foreach (var rt in topRightRT)
                rtSizeDict.Add(rt, rt.sizeDelta);
            foreach (var rt in bottomLeftRT)
                rtSizeDict.Add(rt, rt.sizeDelta);
            foreach (var rt in bottomRightRT)
                rtSizeDict.Add(rt, rt.sizeDelta);
        }

        private void ApplySafeArea()
        {
            // Returns without touching any sizes when this object has no RectTransform, and that
            // reference is used only for this check.
            if (rectTransform == null)
                return;

            switch (mode)
            {
                case SafeAreaMode.none:
                    ApplySafeArea_None();
                    break;
                case SafeAreaMode.middle:
                    ApplySafeArea_Middle();
                    break;
                case SafeAreaMode.full:
                    ApplySafeArea_Full();
                    break;
            }
        }

        /// <summary>
        /// Restores every rect to the size recorded in Awake.
        /// </summary>
        private void ApplySafeArea_None()
        {
            foreach (var rt in topLeftRT)
                rt.sizeDelta = rtSizeDict[rt];
            foreach (var rt in topRightRT)
                rt.sizeDelta = rtSizeDict[rt];
            foreach (var rt in bottomLeftRT)
                rt.sizeDelta = rtSizeDict[rt];
            foreach (var rt in bottomRightRT)
                rt.sizeDelta = rtSizeDict[rt];
        }

        /// <summary>
        /// Adds half of each adjacent inset, e.g. a top padding of 90 and a left padding of 0 grow
        /// a top-left rect by (0, 45).
        /// </summary>
        private void ApplySafeArea_Middle()
        {
            foreach (var rt in topLeftRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(leftPadding / 2, topPadding / 2);
            foreach (var rt in topRightRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(rightPadding / 2, topPadding / 2);
            foreach (var rt in bottomLeftRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(leftPadding / 2, bottomPadding / 2);
            foreach (var rt in bottomRightRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(rightPadding / 2, bottomPadding / 2);
        }

        /// <summary>
        /// Adds each adjacent inset in full, so the same top-left rect grows by (0, 90).
        /// </summary>
        private void ApplySafeArea_Full()
        {
            foreach (var rt in topLeftRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(leftPadding, topPadding);
            foreach (var rt in topRightRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(rightPadding, topPadding);
            foreach (var rt in bottomLeftRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(leftPadding, bottomPadding);
            foreach (var rt in bottomRightRT)
                rt.sizeDelta = rtSizeDict[rt] + new Vector2(rightPadding, bottomPadding);
        }
    }
}
