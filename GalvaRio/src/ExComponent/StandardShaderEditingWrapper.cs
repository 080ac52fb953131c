/*
 * Changes how a Renderer's material is drawn. SetRenderMode reads the Standard shader's _Mode
 * float from the current material and, when it differs from the requested mode, swaps in one of
 * three preassigned materials. Color and alpha are written to the _Color property of whichever
 * material is current. The static SetupMaterialWithBlendMode instead rewrites a given material's
 * blend state, keywords and render queue in place.
 */
using UnityEngine;

namespace GalvaRio.ExComponent
{
    /// <summary>
    /// 改变Standard shader材质渲染模式的控制类
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class StandardShaderEditingWrapper : MonoBehaviour
    {
        /// <summary>
        /// Ordered to match the Standard shader's _Mode values 0 to 3, since the float read from
        /// _Mode is cast straight to this enum.
        /// </summary>
        public enum StandardShaderRenderMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        /// <summary>
        /// Replacement materials for Opaque, Transparent and Fade. After a swap, the next
        /// SetRenderMode compares against each material's own _Mode value, so each should carry the
        /// matching mode.
        /// </summary>
        [SerializeField] private Material defaultMat = null;
        [SerializeField] private Material transparentMat = null;
        [SerializeField] private Material fadeMat = null;
        
        private const string PROPERTY_BLEND_MODE = "_Mode";
        private const string PROPERTY_COLOR = "_Color";
        /// <summary>
        /// Property IDs are looked up once for the type, so frequent color calls skip the string
        /// lookup.
        /// </summary>
        private static readonly int shaderPropertyId_BlendMode = Shader.PropertyToID(PROPERTY_BLEND_MODE);
        private static readonly int shaderPropertyId_Color = Shader.PropertyToID(PROPERTY_COLOR);

        private Renderer currentRenderer;
        private Material m_CurrentMat;
        private Material currentMat
        {
            get
            {
                if (m_CurrentMat == null)
                {
                    if(currentRenderer == null)
                        currentRenderer = GetComponent<Renderer>();
                    // Renderer.material gives a copy owned by this renderer, so color edits here
                    // don't change other objects that share the asset.
                    m_CurrentMat = currentRenderer.material;
                }
                return m_CurrentMat;
            }
            set
            {
                if(currentRenderer == null)
                    currentRenderer = GetComponent<Renderer>();
                // Reading the material back after assigning it caches whatever the renderer now
                // holds, keeping m_CurrentMat in step with it.
                currentRenderer.material = value;
                m_CurrentMat = currentRenderer.material;
            }
        }

        private void Awake()
        {
            if (currentRenderer == null)
                currentRenderer = GetComponent<Renderer>();
        }

        /// <summary>
        /// 开启or关闭材质渲染
        /// </summary>
        /// <param name="enableRender">true - 开启</param>
        public void SetEnableRendering(bool enableRender)
        {
            if(currentRenderer == null)
                currentRenderer = GetComponent<Renderer>();
            if (currentRenderer.enabled != enableRender)
                currentRenderer.enabled = enableRender;
        }

        /// <summary>
        /// 切换渲染模式
        /// </summary>
        /// <param name="mode">模式</param>
        public void SetRenderMode(StandardShaderRenderMode mode)
        {
            // Returns early when the current material already reports the requested mode, so
            // repeated calls swap only when the mode actually changes.
            if (mode == (StandardShaderRenderMode) currentMat.GetFloat(shaderPropertyId_BlendMode))
                return;

            SwapMaterial(mode);
        }

        /// <summary>
        /// 获取当前模式
        /// </summary>
        /// <returns></returns>
        public StandardShaderRenderMode GetRenderMode()
        {
            return (StandardShaderRenderMode)currentMat.GetFloat(shaderPropertyId_BlendMode);
        }
        
        /// <summary>
        /// 获取渲染color
        /// </summary>
        /// <returns></returns>
        public Color GetColor()
        {
            return currentMat.GetColor(shaderPropertyId_Color);
        }

        /// <summary>
        /// 改变渲染color
        /// </summary>
        /// <param name="newColor"></param>
        public void SetColor(Color newColor)
        {
            currentMat.SetColor(shaderPropertyId_Color, newColor);
        }

        /// <summary>
        /// 改变渲染alpha
        /// </summary>
        /// <param name="alpha"></param>
        public void SetAlpha(float alpha)
        {
            // Read-modify-write keeps RGB and changes only alpha; for example, (1, 0.5, 0.5, 1)
            // with alpha 0.3 becomes (1, 0.5, 0.5, 0.3).
            var baseColor = currentMat.GetColor(shaderPropertyId_Color);
            baseColor.a = alpha;
            currentMat.SetColor(shaderPropertyId_Color, baseColor);
        }

        private void SwapMaterial(StandardShaderRenderMode blendMode)
        {
            switch (blendMode)
            {
                case StandardShaderRenderMode.Opaque:
                    if (defaultMat != null)
                        currentMat = defaultMat;
                    break;
                case StandardShaderRenderMode.Transparent:
                    if (transparentMat != null)
                        currentMat = transparentMat;
                    break;
                // Cutout has no replacement material, so asking for it leaves the current
                // material; the same happens for any mode whose material is unassigned.
                case StandardShaderRenderMode.Cutout:
                    break;
                case StandardShaderRenderMode.Fade:
                    if (fadeMat != null)
                        currentMat = fadeMat;
                    break;
                default:
                    break;
            }
        }

        public static void SetupMaterialWithBlendMode(Material material, StandardShaderRenderMode blendMode)
        {
            switch (blendMode)
            {
                case StandardShaderRenderMode.Opaque:
                    // Opaque uses blend One/Zero so the source is written as is, keeps depth write
                    // on and all alpha keywords off, and sets render queue -1 so the shader picks
                    // its own queue.
                    material.SetOverrideTag("RenderType", "");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = -1;
                    break;
                // Cutout keeps opaque blending but turns on alpha testing and uses queue 2450, the
                // AlphaTest queue.
                case StandardShaderRenderMode.Cutout:
                    material.SetOverrideTag("RenderType", "TransparentCutout");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.EnableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 2450;
                    break;
                // Fade multiplies the source by its alpha and the background by 1 - alpha, with
                // depth write off and the Transparent queue 3000, so the whole surface color fades
                // with alpha.
                case StandardShaderRenderMode.Fade:
                    material.SetOverrideTag("RenderType", "Transparent");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.EnableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                    break;
                // Transparent blends One over 1 - source alpha and enables the premultiplied-alpha
                // keyword instead, with the same queue 3000 and no depth write as Fade.
                case StandardShaderRenderMode.Transparent:
                    material.SetOverrideTag("RenderType", "Transparent");
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                    break;
            }
        }
    }
}
