/*
 * Shows a scene command as a pressable mesh button and runs that command when a press is
 * confirmed. Load_Step_Immediate, after the base step, takes an InteractiveMeshButton from the
 * object pool, resets and configures it and picks its texture from the command type in
 * sceneCommand. Unload resets the button and returns it to the pool, so triggerIcon is non-null
 * only between a load and the next unload, which is why the setters check it.
 */
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;
using GalvaRio.ObjectPool;
using GalvaRio;
using MEC;
using PanoramaVideoDemo.Playback;

namespace PanoramaVideoDemo.MediaInteractive.UserControl
{
    /// <summary>
    /// Mesh button：執行指定指令
    /// </summary>
    public class Control_CommandMesh : MIControlElementBase
    {
        #region Fields

        // Prefab
        [SerializeField]
        protected InteractiveMeshButton triggerIconPrefab;

        /// <summary>
        /// Pooled instance owned by this control from load until Unload hands it back.
        /// </summary>
        protected InteractiveMeshButton triggerIcon;

        #endregion

        #region Public && Protected

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            // Unity物件裝載
            Load_Step_Immediate_LoadTrigger();
        }

        protected void Load_Step_Immediate_LoadTrigger()
        {
            // 從暫存池提取
            triggerIcon = ObjectPoolSystem.RetrieveFromPooling<InteractiveMeshButton>(triggerIconPrefab.gameObject, transform, Vector3.zero, true);
            // 相關Components初始化&設定
            triggerIcon.ResetValue();
            triggerIcon.transform.localPosition = Vector3.zero;
            triggerIcon.SetSize(initialSize);
            // Collider at 1.3 times the button's size, then heights of 0.06 and 0.02 passed to
            // SetButtonHeight.
            triggerIcon.SetColliderMultiplier(1.3f);
            triggerIcon.SetButtonHeight(0.06f, 0.02f);
            triggerIcon.SetInstantTrigger(false);
            triggerIcon.SetTexture(DefaultMediaAssetContainer.GetTextureByCommand(sceneCommand.type));
            triggerIcon.SetBackgroundColor(DefaultMediaAssetContainer.colorDarkShade);
            // Confirmed presses run OnFeatureTrigger, which executes the command with its
            // parameters.
            triggerIcon.interactiveConfirmedEvent += OnFeatureTrigger;
        }

        public override void SetTransparent(float newAlpha)
        {
            if (triggerIcon != null)
                triggerIcon.SetViewAlpha(newAlpha);
        }

        public override void SetInteractable(bool interactable)
        {
            if (triggerIcon != null)
                triggerIcon.SetInteractable(interactable);
        }

        public void SetHeight(float _height, float _downHeight)
        {
            if (triggerIcon != null)
            {
                triggerIcon.SetButtonHeight(_height, _downHeight);
            }
        }
        #endregion

        protected void OnFeatureTrigger()
        {
            // Type and parameters come from the "Command" entry read in SetAdditionalData.
            CommandExecuter.ExecuteCommand(sceneCommand.type, sceneCommand.parameters);
        }

        #region IRecyclableGameObject
        public override void Unload()
        {
            base.Unload();

            // play相關
            if (triggerIcon != null)
            {
                // 重置參數
                triggerIcon.ResetValue();

                // 加到暫存池
                ObjectPoolSystem.AddToPooling(triggerIconPrefab.gameObject, triggerIcon.gameObject);
                // Cleared so later setters and a repeated Unload skip the returned button.
                triggerIcon = null;
            }
        }
        #endregion
    }
}
