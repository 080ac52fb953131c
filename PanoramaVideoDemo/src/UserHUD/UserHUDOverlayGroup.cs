/*
 * Screen-overlay HUD that places each command element in an anchor rect chosen by its command
 * type. Back and previous go top-left, forward top-right, home and play/pause top-center, and
 * restart and back-to-library bottom-left. A Stream_Stall element goes in the small center rect.
 */
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.ObjectPool;
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UserHUD.UserMessage;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserHUD
{
    public class UserHUDOverlayGroup : UserHUDGroup
    {
        [Header("UserHUDOverlayGroup")]
        [SerializeField]
        private CanvasGroup parentCanvasGroup;
        [SerializeField]
        private RectTransform topLeftRT;
        [SerializeField]
        private RectTransform topCenterRT;
        [SerializeField]
        private RectTransform topRightRT;
        [SerializeField]
        private RectTransform bottomLeftRT;
        [SerializeField]
        private RectTransform bottomCenterRT;
        [SerializeField]
        private RectTransform centerRT;
        [SerializeField]
        private RectTransform centerSmallRT;

        protected override Transform GetContainerTransform(MediaInteractionDataModel miData)
        {
            SceneCommandModel model = null;
            // A model without a Command entry gets a warning and a null container.
            if(!miData.miAdditionalData.ContainsKey("Command"))
            {
                Debug.LogWarning($"{nameof(UserHUDOverlayGroup)}.{nameof(GetContainerTransform)}() this miData is not implemented");
                return null;
            }

            model = MediaInteractionDataModel.GetDataObjFromAdditionalData<SceneCommandModel>(miData.miAdditionalData, "Command");

            switch (model.type)
            {
                // Labels with no return fall through to the next label, so back shares the
                // top-left rect with previous.
                case CommandType.back:   
                case CommandType.previous :
                    return topLeftRT;
                case CommandType.forward:
                    return topRightRT;
                case CommandType.home:
                case CommandType.playPause:
                    return topCenterRT;
                case CommandType.reStart:
                case CommandType.backToLibrary:
                    return bottomLeftRT;
                // Any other command type lands here; only the Stream_Stall element type gets a
                // container, and every other model gets null.
                default:
                if(miData.miType.Equals("Stream_Stall"))
                    return centerSmallRT;
                else
                    return null;
            }
        }
    }
}
