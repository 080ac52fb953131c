/*
 * Shows a 3D mesh in a hotspot, with an optional close button beneath it. SetAdditionalData reads
 * the mesh data, which may be absent. Load_Step_Immediate takes a pooled mesh view and, unless the
 * close button is hidden, a close button; both go under contentArea when it exists, otherwise
 * under parentContainer. Load_Step_Async waits for the base load, then for the mesh. Unload
 * returns both objects to their pools and clears the references.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot.ThreeDim
{
    using GalvaRio.ObjectPool;
    using MediaInteractive.BasicElement;
    using Model;
    using MEC;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    ///     Hotspot_ThreeDObject: 3D box element that can show up 3D mesh.
    ///     Main Element: Mesh
    /// </summary>
    public class Hotspot_ThreeDObject : HotspotElementMeshBase
    {
        [Header("Hotspot_ThreeDObject")]
        [SerializeField]
        private MeshView meshViewPrefab;
        [SerializeField] private InteractiveMeshButton closeButtonPrefab;

        //--- Runtime ---
        private MeshContentModel targetModelData;
        private MeshView meshView;
        private InteractiveMeshButton closeButton;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            base.SetAdditionalData(additionalData);
            // Cleared first so that a reused element without the key does not keep the mesh data
            // from its last setup.
            targetModelData = null;
            // The model data is optional here; without the key targetModelData stays null and
            // Load_Step_Async loads no mesh.
            if (additionalData.ContainsKey(ThreeDimConstant.KEY_ThreeDModelData))
            {
                var target = additionalData[ThreeDimConstant.KEY_ThreeDModelData];
                targetModelData = AppUtility.JObjectToObject<MeshContentModel>(target);
            }
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            Load_Step_Immediate_MeshView();
            if (!model.hideCloseButton)
            {
                var targetParent = contentArea == null ? parentContainer : contentArea;
                // Fixed offset and size, set below the model rather than measured from it.
                closeButton = HotspotHelper.Load_Step_Immediate_CloseButton(closeButtonPrefab, targetParent, new Vector3(0, -1.48f, 0), new Vector2(0.64f, 0.64f));
                closeButton.interactiveConfirmedEvent += OnFeatureClose;
                contentSwitcher.AddLookAtUserTransform(closeButton.transform);
            }
        }

        protected void Load_Step_Immediate_MeshView()
        {
            var targetParent = contentArea == null ? parentContainer : contentArea;
            meshView = ObjectPoolSystem.RetrieveFromPooling<MeshView>(meshViewPrefab.gameObject, targetParent);
            // The view comes from a pool and may still hold a model from its last use, so it is
            // reset before anything loads into it.
            meshView.ResetValue();
            meshView.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// The mesh loads only after the base load finishes. Missing data or a source id of 0 skips
        /// it, but a negative id still passes this check.
        /// </summary>
        protected override IEnumerator<float> Load_Step_Async()
        {
            //--- Wait super load finish ---
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));

            //--- Load 3D Object ---
            if (targetModelData != null && targetModelData.meshSourceId != 0)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_ContentMesh()));
            }
        }

        private IEnumerator<float> Load_Step_Async_ContentMesh()
        {
            var resUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(targetModelData.meshSourceId, MediaQualityType.raw);
            // The raw-quality URL for the source id is passed on together with the offset,
            // rotation and scale from the model data.
            meshView.LoadModel(resUrl, targetModelData.positionOffset, targetModelData.rotation, targetModelData.scaleFactor);
            // Waits until the mesh view reports its model loaded; the shown code sets no time
            // limit.
            yield return Timing.WaitUntilDone(new WaitUntil(meshView.IsModelLoaded));
        }

        public override void Unload()
        {
            base.Unload();
            if (meshView != null)
            {
                meshView.ResetValue();
                // The view is reset again before going back to the pool, so the next user receives
                // it empty.
                ObjectPoolSystem.AddToPooling(meshViewPrefab.gameObject, meshView.gameObject);
                meshView = null;
            }

            if (closeButton != null)
            {
                HotspotHelper.Unload_Universal(closeButton, closeButtonPrefab.gameObject, closeButton.gameObject);
            }

            meshView = null;
            // Cleared so that a later Unload or Load cannot reach objects already returned to the
            // pool.
            closeButton = null;
        }
    }
}
