using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Model;
using TMPro;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Pooled world-space text label, e.g. under a hotspot marker or a button.
    /// </summary>
    public class LabelTextMesh : MonoBehaviour, IRecyclableGameObject
    {
        #region Inspector
        [SerializeField] private TextMeshPro labelText;
        #endregion

        /// <summary>
        /// Clears the text only; colour and size stay until the next SetText(TextContentModel).
        /// </summary>
        public void ResetValue()
        {
            labelText.text = string.Empty;
        }

        /// <summary>
        /// textSize is used as the font size, so a size of 3 gives text about 0.3 units high.
        /// </summary>
        public void SetText(TextContentModel textContent)
        {
            labelText.text = textContent.text;
            labelText.color = textContent.textColor;
            labelText.fontSize = textContent.textSize;
        }

        public void SetText(string newText)
        {
            labelText.text = newText;
        }
    }
}
