/*
 * Switch animation that shows or hides the SteamVR controller render model meshes as the animated
 * value crosses 0.3. renderState keeps the last applied state, so SetMeshRendererState is called
 * only when the value crosses the threshold, not on every update.
 */
using GalvaRio.ExComponent;
using UnityEngine;
using Valve.VR;

namespace PanoramaVideoDemo.UserRig.VRInput.SteamVRInput
{
    public class SteamVRControllerOnOffAnim : SimpleSwitchAnimationBase
    {
        [SerializeField] private GameObject renderModelGO;

        private SteamVR_RenderModel renderModel;
    
        private bool renderState;

        protected override bool defaultStatus => true;

        protected override void Awake()
        {
            base.Awake();
            renderModel = renderModelGO.GetComponent<SteamVR_RenderModel>();
        }

        protected override void UpdateValue(float value)
        {
            // Values under 0.3 count as off: 0.25 hides the meshes, while 0.3 or more shows them.
            if (value < 0.3f)
            {
                if (renderState)
                {
                    if (renderModel != null)
                    {
                        renderModel.SetMeshRendererState(false);
                    }

                    renderState = false;
                }
            }
            else
            {
                if (!renderState)
                {
                    if (renderModel != null)
                    {
                        renderModel.SetMeshRendererState(true);
                    }

                    renderState = true;
                }
            }
        }
    }
}
