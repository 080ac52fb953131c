using System;
using System.Text.RegularExpressions;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.SceneSplash
{
    /// <summary>
    /// Shows the loading texts in turn: each stays its milliSeconds, then the text with its nextId
    /// follows (the first when none has it). Tags such as "[percent]" are filled every frame.
    /// </summary>
    public class RollingTextScript : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private Text rollingText;
        #endregion Inspector

        private static readonly Regex MACRO_REGEX = new Regex(@"\[[^\[\]]*\]");

        private RollingTextGroupModel[] textGroup;
        private Func<string, string> macroReplacer;
        private RollingTextGroupModel currentText;
        private float currentTextTime;

        /// <summary>
        /// A null or empty group clears the text.
        /// </summary>
        public void SetTextList(RollingTextGroupModel[] group, Func<string, string> replacer)
        {
            textGroup = group;
            macroReplacer = replacer;
            currentTextTime = 0f;

            if (group == null || group.Length <= 0)
            {
                currentText = null;
                rollingText.text = string.Empty;
                return;
            }

            currentText = group[0];
            UpdateText();
        }

        private void Update()
        {
            if (currentText == null)
            {
                return;
            }

            currentTextTime += Time.deltaTime * 1000f;
            if (currentTextTime >= currentText.milliSeconds)
            {
                currentTextTime = 0f;
                currentText = Array.Find(textGroup, x => x.id == currentText.nextId) ?? textGroup[0];
            }

            UpdateText();
        }

        private void UpdateText()
        {
            string content = currentText.textContent ?? string.Empty;
            if (macroReplacer != null)
            {
                content = MACRO_REGEX.Replace(content, match => macroReplacer(match.Value));
            }
            rollingText.text = content;
        }
    }
}
