/*
 * Shows or hides a controller model by turning the 0..1 switch value from
 * SimpleSwitchAnimationBase into either GameObject activation or changes to material color and
 * blend mode. Awake picks the path: without a shader wrapper it always toggles the mesh group.
 * Otherwise UpdateValue edits the wrapper's material at each step, swapping between Fade and
 * Opaque materials around a 0.95 cut-off.
 */
using UnityEngine;
using GalvaRio.ExComponent;

namespace GalvaRio.CustomInput
{
    public class VRControllerOnOffAnim : SimpleSwitchAnimationBase
    {
        [SerializeField] private StandardShaderEditingWrapper meshShaderWrapper = null;
        [SerializeField] private GameObject meshGroup = null;
        [SerializeField] private bool useBlackColor = false;
        [SerializeField] private bool useDisableRender = false;
        [SerializeField] private bool useDisableGameObject = false;

        /// <summary>
        /// Cached null checks of the serialized references, set in Awake before the base class
        /// calls UpdateValue from OnEnable or Start.
        /// </summary>
        private bool shaderWrapperAvailable;
        private bool meshGroupAvailable;
        
        /// <summary>
        /// 预设状态
        /// </summary>
        protected override bool defaultStatus => true;

        protected override void Awake()
        {
            base.Awake();

            shaderWrapperAvailable = meshShaderWrapper != null;
            meshGroupAvailable = meshGroup != null;
            // With no shader wrapper the fade path can't run, so the inspector choice is
            // overridden and the mesh group is toggled instead.
            if (!shaderWrapperAvailable)
                useDisableGameObject = true;
        }

        protected override void UpdateValue(float value)
        {
            if (useDisableGameObject)
                UpdateValue_MeshGroup(value);
            else
                UpdateValue_ShaderWrapper(value);
        }
        
        private void UpdateValue_MeshGroup(float value)
        {
            if (!meshGroupAvailable)
                return;

            // Hard cut-off: below 0.3 the group is inactive, and at 0.3 and above it is active;
            // the activeSelf checks avoid repeated SetActive calls.
            if (value < 0.3f)
            {
                if (meshGroup.activeSelf)
                    meshGroup.SetActive(false);
            }
            else
            {
                if (!meshGroup.activeSelf)
                    meshGroup.SetActive(true);
            }
        }
        
        private void UpdateValue_ShaderWrapper(float value)
        {
            // Black mode scales all four channels, so at 0.5 the color is (0.5, 0.5, 0.5, 0.5) and
            // the mesh both darkens and fades; otherwise only alpha changes.
            if (useBlackColor)
                meshShaderWrapper.SetColor((new Color(value, value, value, value)));
            else
                meshShaderWrapper.SetAlpha(value);

            // Below 0.95 the material must alpha-blend, so Fade is used; from 0.95 up it returns
            // to Opaque. SetRenderMode returns early when the mode already matches, so calling it
            // at every step swaps materials only on a crossing.
            if (value < 0.95f)
            {
                if (useDisableRender)
                {
                    // Is Off
                    if (value < 0.3f)
                        meshShaderWrapper.SetEnableRendering(false);
                    else
                        meshShaderWrapper.SetEnableRendering(true);
                }
                meshShaderWrapper.SetRenderMode(StandardShaderEditingWrapper.StandardShaderRenderMode.Fade);
            }
            else
            {
                if (useDisableRender)
                    meshShaderWrapper.SetEnableRendering(true);
                meshShaderWrapper.SetRenderMode(StandardShaderEditingWrapper.StandardShaderRenderMode.Opaque);
            }
        }
    }
}
