/*
 * Owns the screen-space VR toggle button and a raycast-blocking CanvasGroup that stays up across
 * the session. Start chooses one outcome: remove the button and turn the blocker on or off, or
 * wire the button to switch VR view. The first instance becomes the static target of
 * SwitchBlocker. VR mode changes arrive through the listener callback and hide the button while VR
 * is on.
 */
using UnityEngine;
using UnityEngine.UI;
using GalvaRio;
using GalvaRio.ExComponent;
using PanoramaVideoDemo.VRSystem;

namespace PanoramaVideoDemo.UserHUD
{
    public class PersistantOverlayUIManager : MonoBehaviour, IVRModeChangedListener
    {
        /// <summary>
        /// Only the first awakened manager is stored; later instances still register as VR mode
        /// listeners but never receive SwitchBlocker calls.
        /// </summary>
        private static PersistantOverlayUIManager instance; // for static access

        [SerializeField] private Button switchVRButton = null;
        [SerializeField] private CanvasGroup edgeRayBlocker = null; // WARN: not a good way to enable/disable block raycast from CanvasGroup

        /* events */

        private void Awake()
        {
            if (instance == null)
            {
                instance = this; // active once
            }

            VRSystemManager.AddVRModeChangeListener(this);
        }

        private void Start()
        {
            // Under Cardboard the button is removed and the edge blocker is turned on; every other
            // early exit below turns the blocker off.
            if (VRSystemManager.xrSystem == XRSystemType.obmevelCardboardVR)
            {
                Destroy(switchVRButton.gameObject);
                SwitchBlocker(true);
                return;
            }

            if (!VRSystemManager.isVRTogglable)
            {
                Destroy(switchVRButton.gameObject);
                SwitchBlocker(false);
                return;
            }

            if (PlatformSpec.IsMobilePlatform())
            {
                // Either side being small is enough: a 1920×720 screen qualifies because its
                // height is 720.
                if (Screen.height <= 720 || Screen.width <= 1280)
                {
                    if (AppFeatureOption.DefaultBehaviourOptions.DISABLE_VRVIEW_ON_LOWPHONE)
                    {
                        Destroy(switchVRButton.gameObject);
                        SwitchBlocker(false);

                        DataContainer.instance.AddUserMessage(GalvaRio.LocalizeReader.GetString("UserMessage_VRModeDisabled"));

                        return;
                    }
                }
            }

            switchVRButton.onClick.AddListener(SwitchVRView);
        }

        private void SwitchVRView()
        {
            VRSystemManager.SwitchVRView();
        }

        /* for external usage */

        public static void SwitchBlocker(bool enableBlocker)
        {
            // A call before any manager has run Awake does nothing.
            if (instance == null) return;
            instance.edgeRayBlocker.blocksRaycasts = enableBlocker;
        }

        /* listener callback */

        public void OnVRModeChanged(bool shouldEnable)
        {
            // Guards against the button destroyed in Start, which Unity's equality reports as
            // null.
            if (switchVRButton == null) return;
            switchVRButton.gameObject.SetActive(!shouldEnable);
        }
    }
}
