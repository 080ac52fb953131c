/*
 * Shows a two-choice panel: a button that opens a web address and a close button, each with a
 * localized label under it. Positions come from cells of a layout Grid, with the link in column 1
 * and close in column -1; each label sits one row below its button. The URL is copied from the
 * model during load, and each use of the link logs an analytics event and then closes the hotspot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MEC;
using GalvaRio;
using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Analytics;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_WebLinkPanel : HotspotElementMeshBase
    {
        [Header("Hotspot_WebLinkPanel")]
        [SerializeField] private Texture2D webLinkTexture;
        [SerializeField] private BasicElement.InteractiveMeshButton buttonPrefab;
        /// <summary>
        /// Used only to turn cell coordinates into local positions for the buttons and labels.
        /// </summary>
        [SerializeField] private Grid layoutHelpGrid;

        private BasicElement.InteractiveMeshButton linkButton;
        private BasicElement.LabelTextMesh linkButtonLabel;
        private BasicElement.InteractiveMeshButton closeButton;
        private BasicElement.LabelTextMesh closeButtonLabel;

        /// <summary>
        /// Copied from model.webUrl in Load_Step_Immediate and read by OpenWebLink.
        /// </summary>
        private string targetUrl;

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            targetUrl = model.webUrl;
            Load_Step_Immediate_WebLinkButton();
            Load_Step_Immediate_WebLinkLabel();
            Load_Step_Immediate_CloseButton();
            Load_Step_Immediate_CloseButtonLabel();
        }

        protected void Load_Step_Immediate_WebLinkButton()
        {
            Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
            linkButton = ObjectPoolSystem.RetrieveFromPooling<BasicElement.InteractiveMeshButton>(buttonPrefab.gameObject, immediateAttachPoint, Vector3.zero, true);
            linkButton.ResetValue();
            linkButton.SetTexture(webLinkTexture);
            linkButton.transform.localPosition = layoutHelpGrid.CellToLocal(new Vector3Int(1, 0, 0));
            // The link and close buttons both use a 1 × 1 size, matching each other in the grid.
            linkButton.SetSize(new Vector2(1f, 1f));
            linkButton.interactiveConfirmedEvent += OpenWebLink;
        }

        protected void Load_Step_Immediate_WebLinkLabel()
        {
            Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
            // Labels reuse triggerLabelPrefab, so their pool is shared with that prefab.
            linkButtonLabel = ObjectPoolSystem.RetrieveFromPooling<BasicElement.LabelTextMesh>(triggerLabelPrefab.gameObject, immediateAttachPoint, Vector3.zero, true);
            linkButtonLabel.ResetValue();
            linkButtonLabel.SetText(LocalizeReader.GetString("Open_Link"));
            linkButtonLabel.transform.localPosition = layoutHelpGrid.CellToLocal(new Vector3Int(1, -1, 0));
        }

        protected void Load_Step_Immediate_CloseButton()
        {
            if (model.hideCloseButton == false)
            {
                Vector3 pos = layoutHelpGrid.CellToLocal(new Vector3Int(-1, 0, 0));
                Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
                // This comes from the same buttonPrefab as the link button, so both return to the
                // same pool.
                closeButton = HotspotHelper.Load_Step_Immediate_CloseButton(buttonPrefab, immediateAttachPoint, pos, new Vector2(1f, 1f));
                closeButton.interactiveConfirmedEvent += OnFeatureClose;
            }
        }

        protected void Load_Step_Immediate_CloseButtonLabel()
        {
            // This label is created whether or not the close button is hidden.
            Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
            closeButtonLabel = ObjectPoolSystem.RetrieveFromPooling<BasicElement.LabelTextMesh>(triggerLabelPrefab.gameObject, immediateAttachPoint, Vector3.zero, true);
            closeButtonLabel.ResetValue();
            closeButtonLabel.SetText(LocalizeReader.GetString("Cancel"));
            closeButtonLabel.transform.localPosition = layoutHelpGrid.CellToLocal(new Vector3Int(-1, -1, 0));
        }

        public override void Unload()
        {
            // Buttons go back to buttonPrefab's pool and labels to triggerLabelPrefab's pool; the
            // fields are then cleared for the next load.
            base.Unload();

            if (linkButton != null)
            {
                HotspotHelper.Unload_Universal(linkButton, buttonPrefab.gameObject, linkButton.gameObject);
            }
            if (closeButton != null)
            {
                HotspotHelper.Unload_Universal(closeButton, buttonPrefab.gameObject, closeButton.gameObject);
            }

            if (linkButtonLabel != null)
            {
                HotspotHelper.Unload_Universal(linkButtonLabel, triggerLabelPrefab.gameObject, linkButtonLabel.gameObject);
            }
            if (closeButtonLabel != null)
            {
                HotspotHelper.Unload_Universal(closeButtonLabel, triggerLabelPrefab.gameObject, closeButtonLabel.gameObject);
            }

            linkButton = null;
            closeButton = null;
            linkButtonLabel = null;
            closeButtonLabel = null;
        }

        private void OpenWebLink()
        {
            // An empty or null URL does nothing: no page opens, no event is logged and the panel
            // stays open.
            if (string.IsNullOrEmpty(targetUrl))
            {
                return;
            }
            UnityEngine.Application.OpenURL(targetUrl);
            // The event is logged after the URL is opened, and the hotspot is closed last.
            FireAnalyticEvent("Visit");
            OnFeatureClose();
        }

        protected override void FireAnalyticEvent(string action, int value = 0)
        {
            // The event's text is the hotspot label and the URL joined by a single space, under
            // the hotspot type's name.
            AppAnalytic.LogMediaInteractive(model.type.ToString(), action, model.label + " " + model.webUrl, value);
        }
    }
}
