/*
 * Drives the fade of a menu item by pushing one alpha value into every text, renderer controller
 * and mesh button set in the Inspector, so they all fade together.
 */
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.Menu
{
    public class MenuItemMeshFadeController : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshPro[] textArray;
        [SerializeField] private RendererController[] meshRendererCtrlArray;
        [SerializeField] private InteractiveMeshButton[] allMeshButton;
        [SerializeField] private GalvaRio.CustomInput.RayInputReaction[] allRayInput;
        
        /// <summary>
        /// Only the alpha channel of each text color changes, and RGB is kept. Renderers and
        /// buttons take the raw value through their own setters, so they all read the same number.
        /// </summary>
        public void SetFade(float fadeValue)
        {
            foreach (var aText in textArray)
            {
                var aColor = aText.color;
                aColor.a = fadeValue;
                aText.color = aColor;
            }

            foreach (var aMesh in meshRendererCtrlArray)
            {
                aMesh.SetAlphaOverride(fadeValue);
            }

            foreach (var aButton in allMeshButton)
            {
                aButton.SetViewAlpha(fadeValue);
            }
        }

    }
}
