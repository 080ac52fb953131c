/*
 * Drives the loading screen's display, which is built from parallel arrays of objects: loading
 * animation, rolling text areas, progress bars with percentage labels, and an error area.
 * SetProgressPercent and SetTotalSize store the values that ReplaceText substitutes into
 * rolling-text macros, so the rolling text reflects the latest progress. Once a non-empty error
 * has been shown it stays shown, and every later SetShowError call is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.SceneSplash;
using System;

namespace PanoramaVideoDemo.ScenePrepare {
    public class PrepareStatusController : MonoBehaviour {

        [Header("loading Anim")]
        [SerializeField] private GameObject[] loadingAnimGOGroup = null;

        [Header("rolling")]
        [SerializeField] private GameObject[] rollingTextArea = null;
        [SerializeField] private RollingTextScript[] rollingTexts = null;

        [Header("progress")]
        [SerializeField] private GameObject[] progressObj = null;
        [SerializeField] private RectTransform[] progressIndicator = null;
        [SerializeField] private Text[] progressText = null;

        [Header("error")]
        [SerializeField] private GameObject[] errorAreaObject = null;
        [SerializeField] private Text[] errorText = null;

        /// <summary>
        /// Download fraction from 0 to 1, derived from the last percentage passed to
        /// SetProgressPercent.
        /// </summary>
        private float percentFloat = 0;
        private float totalSize = 0;
        /// <summary>
        /// Latch set by the first non-empty error, so later calls cannot hide or change the
        /// message.
        /// </summary>
        private bool errorShowed = false;

        // --- lifecycle ---

        private void Awake() {
            errorShowed = false;
        }

        // --- methods ---
        public void SetEnableLoadingAnim(bool shouldEnable) {
            if (loadingAnimGOGroup.Length > 0) {
                foreach (var animGO in loadingAnimGOGroup) {
                    animGO.SetActive(shouldEnable);
                }
            }
        }

        public void SetRollingText(RollingTextGroupModel[] textGroup) {
            // The areas are hidden when there is no text group or no rolling text script to fill;
            // otherwise they are shown and each script gets the groups.
            if (textGroup == null || textGroup.Length <= 0 || rollingTexts.Length <= 0) {
                foreach (var areaGO in rollingTextArea) {
                    if (areaGO != null) {
                        areaGO.SetActive(false);
                    }
                }
            }else {
                foreach (var areaGO in rollingTextArea) {
                    if (areaGO != null) {
                        areaGO.SetActive(true);
                    }
                }

                foreach (var rollingTextScript in rollingTexts) {
                    if (rollingTextScript != null) {
                        // ReplaceText is passed as the macro resolver, so the text is computed
                        // from whatever progress and size are stored when it is resolved.
                        rollingTextScript.SetTextList(textGroup, ReplaceText);
                    }
                }
            }
        }

        private string ReplaceText(string macro) {
            // Brackets are trimmed from both ends, so "[percent]" becomes "percent" before
            // matching.
            macro = macro.Trim(new char[] { '[', ']' });

            switch (macro) { //remove brackets in tag string literal
                case "percent":
                    // For example, a fraction of 0.42 gives "42"; the fractional part is truncated
                    // by the int cast.
                    return ((int)(percentFloat * 100.0f)).ToString();
                case "targetmb":
                    if (totalSize > 0) {
                        return (AppUtility.GetMBIntFromFloat(totalSize)).ToString() + " MB";
                    } else {
                        // A total size of 0 means it has not been set yet, so a placeholder is
                        // shown.
                        return "... MB";
                    }
                case "mb":
                    // The stored total size times the fraction, truncated to an int and suffixed
                    // with " MB".
                    return ((int)(totalSize * percentFloat)).ToString() + " MB";
            }
            // An unknown macro comes back as its name without the brackets.
            return macro;
        }

        public void SetEnableProgressObject(bool shouldEnable) {
            if (progressObj.Length > 0) {
                foreach (var progressGO in progressObj) {
                    if (progressGO != null) {
                        progressGO.SetActive(shouldEnable);
                    }
                }
            }

            if (progressText.Length > 0) {
                foreach (var text in progressText) {
                    if (text != null) {
                        text.enabled = shouldEnable;
                    }
                }
            }
        }

        public void SetTotalSize(float _totalSize) {
            totalSize = _totalSize;
        }

        public void SetProgressPercent(int progress) {
            // For example, progress 42 gives 0.42, which becomes the bar's right anchor, so the
            // bar spans 42% of its parent.
            percentFloat = (progress * 1.0f) / 100.0f;

            // in percent
            if (progressIndicator.Length > 0) {
                foreach (var indicator in progressIndicator) {
                    indicator.anchorMax = new Vector2(percentFloat, 1.0f);
                }
            }

            if (progressText.Length > 0) {
                foreach (var text in progressText) {
                    if (text != null) {
                        text.text = $"{progress}%";
                    }
                }
            }
        }

        public void SetShowError(string errorStr) {
            if (errorShowed) {
                return;
            }

            // A null or empty string hides the error area without setting the latch, which is how
            // Awake in PrepareSceneScript clears it.
            bool enable = !String.IsNullOrEmpty(errorStr);
            if (errorAreaObject.Length > 0) {
                foreach (var errorGO in errorAreaObject) {
                    errorGO.SetActive(enable);
                }
            }

            if (enable) {
                if (errorAreaObject.Length > 0) {
                    // The rolling text is hidden so that the error message stands alone.
                    foreach (var textGO in rollingTextArea) {
                        textGO.SetActive(false);
                    }
                }
                if (errorText.Length > 0) {
                    foreach (var text in errorText) {
                        text.text = errorStr;
                    }
                }

                errorShowed = true;
            }
        }
    }

}
