/*
 * Shows a scene command as a uGUI button: the top image shows the command's icon over a dark
 * bottom image, and a click executes the command. The setup runs on each load after the base step.
 */
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;
using UnityEngine.UI;
using GalvaRio.ObjectPool;
using MEC;

namespace PanoramaVideoDemo.MediaInteractive.UserControl
{
    /// <summary>
    /// 指定指令UI
    /// </summary>
    public class Control_CommandUI : MIControlElementBase
    {
        #region Fields

        [SerializeField]
        protected Button controlButton;
        [SerializeField]
        protected RawImage bottomImage;
        [SerializeField]
        protected RawImage topImage;
        #endregion

        #region Public && Protected

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            // View show 無關：初始化scene components
            Load_Step_Immediate_SetupCommandUI();
        }

        protected void Load_Step_Immediate_SetupCommandUI()
        {
            // 相關Components初始化&設定
            controlButton.onClick.RemoveListener(OnFeatureTrigger);
            // Removing first keeps a single listener when a reused object is loaded again; without
            // it each load would add one more and a click would run the command several times.
            controlButton.onClick.AddListener(OnFeatureTrigger);
            topImage.texture = DefaultMediaAssetContainer.GetTextureByCommand(sceneCommand.type);
            bottomImage.color = DefaultMediaAssetContainer.colorDarkShade;
        }
        #endregion

        protected void OnFeatureTrigger()
        {
            CommandExecuter.ExecuteCommand(sceneCommand.type, sceneCommand.parameters);
        }

        /// <summary>
        /// Transparency is not applied to this UI control.
        /// </summary>
        public override void SetTransparent(float newAlpha)
        {
        }

        public override void SetInteractable(bool interactable)
        {
            controlButton.interactable = interactable;
        }
    }
}
