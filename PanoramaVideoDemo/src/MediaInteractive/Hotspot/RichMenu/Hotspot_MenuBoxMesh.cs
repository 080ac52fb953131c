/*
 * Loads a mesh menu hotspot in steps: SetAdditionalData parses the menu model, Load_Step_Immediate
 * places the optional close button, and Load_Step_Async waits for the base loading and then builds
 * the menu view from that model. The async step reads menuModel, so SetAdditionalData has to have
 * run first. Unload undoes both: it empties the menu and returns the close button.
 */
using System.Collections.Generic;
using MEC;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    /// <summary>
    /// Menu hotspot: opens paged scene tiles (its MenuBoxMeshView under contentArea); a tile
    /// starts the scene with the menu's end command override. Optional close button.
    /// </summary>
    public class Hotspot_MenuBoxMesh : HotspotElementMeshBase
    {
        [Header("Hotspot_MenuBoxMesh")]
        [SerializeField] private MenuBoxMeshView menuBoxView;
        [SerializeField] private InteractiveMeshButton closeButtonPrefab;
        [SerializeField] private Vector3 closeButtonPosition = new Vector3(0, -2.48f, 0);

        private SceneMenuDataModel menuModel;
        private InteractiveMeshButton closeButton;

        /// <summary>
        /// Requires the "MenuModel" entry; the indexer throws if it is missing.
        /// </summary>
        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            base.SetAdditionalData(additionalData);
            menuModel = AppUtility.JObjectToObject<SceneMenuDataModel>(additionalData["MenuModel"]);
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            if (model.hideCloseButton == false)
            {
                // The close button goes under contentArea when there is one, else under
                // parentContainer.
                Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
                closeButton = HotspotHelper.Load_Step_Immediate_CloseButton(closeButtonPrefab, immediateAttachPoint, closeButtonPosition, CLOSE_BUTTON_SIZE);
                // Confirming the close button closes the feature.
                closeButton.interactiveConfirmedEvent += OnFeatureClose;
                contentSwitcher.AddLookAtUserTransform(closeButton.transform);
            }
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            // The base steps finish before the menu tiles are built.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(menuBoxView.LoadMenu(menuModel)));
        }

        public override void Unload()
        {
            base.Unload();
            menuBoxView.UnloadMenu();
            // closeButton is null when hideCloseButton was set, so there is nothing to return.
            if (closeButton != null)
            {
                HotspotHelper.Unload_Universal(closeButton, closeButtonPrefab.gameObject, closeButton.gameObject);
            }
            // Cleared so a later load without a close button does not keep a stale reference.
            closeButton = null;
        }
    }
}
