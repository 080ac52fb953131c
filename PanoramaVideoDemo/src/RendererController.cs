/*
 * Drives a renderer's color, texture, centred texture scale and sorting order through a reused
 * MaterialPropertyBlock. Every setter stores its value and rebuilds the whole block, so shared
 * materials are not modified. OnDisable clears the block so the renderer falls back to its
 * material's values.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
    [RequireComponent(typeof(MeshRenderer))]
    public class RendererController : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private Texture2D targetTexture;
        [SerializeField] private Color textureColor = Color.white;
        [SerializeField] private Vector2 textureScale = Vector2.one;
        [SerializeField] private int sortingOrder;
        [SerializeField, Range(0, 1)] private float alphaOverride = 1.0f;
        [SerializeField] private Color colorTint = Color.white;
        #endregion Inspector
        /// <summary>
        /// Property IDs are cached once so each update avoids string lookups.
        /// </summary>
        private static readonly int shaderPropertyId_Color = Shader.PropertyToID("_Color");
        private static readonly int shaderPropertyId_MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int shaderPropertyId_MainTexScale = Shader.PropertyToID("_MainTex_ST");


        #region Local Data
        private Color targetColor;
        private MaterialPropertyBlock propertyBlock;
        private Renderer myRenderer;
        #endregion Local Data

        #region Unity Event
        private void Awake()
        {
            if (myRenderer == null)
            {
                myRenderer = GetComponent<Renderer>();
            }
        }

        private void OnEnable()
        {
            UpdateRenderer();
        }

        private void OnDisable()
        {
            propertyBlock.Clear();
            myRenderer.SetPropertyBlock(propertyBlock);
        }
        #endregion Unity Event

        #region Set Data
        public void SetTexture(Texture2D newTexture)
        {
            targetTexture = newTexture;
            UpdateRenderer();
        }

        public void SetColor(Color newColor)
        {
            textureColor = newColor;
            UpdateRenderer();
        }

        public void SetTextureScale(Vector2 _newScale)
        {
            textureScale = _newScale;
            UpdateRenderer();
        }

        public void SetAlphaOverride(float newAlpha)
        {
            // Values above 1 are capped at 1.
            alphaOverride = (newAlpha <= 1) ? newAlpha : 1f;
            UpdateRenderer();
        }

        public void SetNewColorTint(Color newColorTint)
        {

            colorTint = newColorTint;
            // The tint's alpha is forced to 1, so transparency is controlled only by textureColor
            // and alphaOverride.
            colorTint.a = 1;
            UpdateRenderer();
        }
        #endregion Set Data

        #region Local Method
        [ContextMenu("UpdateRenderer")]
        private void UpdateRenderer()
        {
            if (myRenderer == null)
            {
                myRenderer = GetComponent<Renderer>();
            }

            // The block is created once and cleared on later calls, so values from earlier
            // updates, such as a removed texture, do not persist.
            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }
            else
            {
                propertyBlock.Clear();
            }

            // Color
            targetColor = textureColor * colorTint;
            // Values of 0.995 or more count as fully opaque. For example, white × tint (1, 0.5,
            // 0.5, 1) with an alphaOverride of 0.5 gives (1, 0.5, 0.5, 0.5).
            if (alphaOverride < 0.995f)
            {
                targetColor.a *= alphaOverride;
            }
            propertyBlock.SetColor(shaderPropertyId_Color, targetColor);

            // Texture2D
            if (targetTexture != null)
            {
                propertyBlock.SetTexture(shaderPropertyId_MainTex, targetTexture);
            }

            // TextureScale
            propertyBlock.SetVector(shaderPropertyId_MainTexScale, new Vector4(1.0f / textureScale.x, 1.0f / textureScale.y,
                (textureScale.x - 1) * 0.5f / textureScale.x, (textureScale.y - 1) * 0.5f / textureScale.y));

            myRenderer.SetPropertyBlock(propertyBlock);
            myRenderer.sortingOrder = sortingOrder;
        }

        [ContextMenu("ClearTexture")]
        private void ClearTexture()
        {
            targetTexture = null;
            textureScale = Vector2.one;
            UpdateRenderer();
        }
        #endregion Local Method
    }
}
