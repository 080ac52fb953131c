/*
 * Base for user controls that carry a scene command: SetAdditionalData reads it from the element's
 * additional data under the "Command" key, and subclasses supply how transparency and
 * interactivity are applied.
 */
using System.Collections.Generic;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.UserControl
{
    /// <summary>
    /// UI控制基底物件
    /// </summary>
    public abstract class MIControlElementBase : MIElementBase
    {
        /// <summary>
        /// Set by SetAdditionalData; subclasses use its type for icons, and its type and parameters
        /// when executing.
        /// </summary>
        protected SceneCommandModel sceneCommand;

        /// <summary>
        /// 設定透明度
        /// </summary>
        /// <param name="newAlpha"></param>
        public abstract void SetTransparent(float newAlpha);

        /// <summary>
        /// 設定可否互動
        /// </summary>
        /// <param name="interactable"></param>
        public abstract void SetInteractable(bool interactable);

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            sceneCommand = MediaInteractionDataModel.GetDataObjFromAdditionalData<SceneCommandModel>(additionalData, "Command");
        }
    }
}
