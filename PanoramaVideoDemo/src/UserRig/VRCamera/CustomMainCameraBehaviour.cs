/*
 * Abstract base for the per-device main-camera behaviours. Awake caches the Camera, runs
 * InitCamera, subscribes ToggleVRFocus to app focus events and Reorientation to the VR
 * reorientation trigger, and turns on the gaze cursor. Start removes the external-screen camera
 * when no external screen is used. Most other members are empty virtual hooks for subclasses. The
 * gaze helpers null-check gazeInput, so a rig without gaze input still works with them.
 */
using GalvaRio.CustomInput;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    /// <summary>
    /// Camera behaviour for camera move rotate.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public abstract class CustomMainCameraBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Raised only through OnStereoPropertyChanged, which subclasses call.
        /// </summary>
        public event System.Action stereoPropertyChanged;

        private Camera m_MainCam;
        /// <summary>
        /// Fetched lazily, so it also works when read before this component's Awake.
        /// RequireComponent ensures a Camera is present to fetch.
        /// </summary>
        protected Camera mainCam
        {
            get
            {
                if (this.m_MainCam == null)
                {
                    this.m_MainCam = GetComponent<Camera>();
                }

                return this.m_MainCam;
            }
        }

        [SerializeField] protected Camera leftCam;
        [SerializeField] protected Camera rightCam;
        [SerializeField] protected Camera externalScreenCam;

        [Header("Gaze")] [SerializeField] protected RayInputDevice gazeInput;

        [Header("Debug CustomMainCameraBehaviour")]
        [SerializeField] protected bool showDebugLine;
        [SerializeField] protected LineRenderer mainCamDebugLine;


        #region Init

        protected virtual void Awake()
        {
            this.m_MainCam = GetComponent<Camera>();
            this.InitCamera();

            AppManager.onAppFocusEvent += this.ToggleVRFocus;

            VRSystemManager.onVRReorientationTriggerEvent += this.Reorientation;

            if (this.mainCamDebugLine != null)
            {
                this.mainCamDebugLine.enabled = this.showDebugLine;
            }

            if (this.gazeInput != null)
            {
                this.gazeInput.SetEnableCursor(true);
            }
            if (AppFeatureOption.DefaultBehaviourOptions.AUTOHIDE_EYEGAZE_POINTER && this.gazeInput != null)
            {
                this.gazeInput.SetAutoHideCursor(true);
            }
        }

        protected virtual void Start()
        {
            // The whole GameObject of the extra camera is destroyed and the field is cleared, so
            // later readers of externalScreenCam must expect null.
            if (!VRSystemManager.useExternalScreen && this.externalScreenCam != null)
            {
                Destroy(this.externalScreenCam.gameObject);
                this.externalScreenCam = null;
            }
        }

        /// <summary>
        /// The base version only passes mainCam to the optional setter. Awake calls it without a
        /// setter, so the base Awake changes no camera settings here.
        /// </summary>
        public virtual void InitCamera(System.Action<Camera> mainCamParamSetter = null)
        {
            mainCamParamSetter?.Invoke(this.mainCam);
            
        }

        /// <summary>
        /// Disables the gaze input component while the app is unfocused and re-enables it when
        /// focus returns.
        /// </summary>
        protected virtual void ToggleVRFocus(bool enable)
        {
            if (this.gazeInput != null)
            {
                this.gazeInput.enabled = enable;
            }
        }

        #endregion

        public virtual void SetEyePropertyToTargetCam(Camera targetCam, XRNode node)
        {
        }

        public virtual void SwitchStereoContentMode(bool isStereoContent)
        {
        }

        public virtual void LookAtCenterForward()
        {
        }

        public virtual void Reorientation()
        {
        }

        public virtual void SetVisualElementVisible(bool shouldVisible)
        {
        }

        public virtual void SetGazeActive(bool shouldActive)
        {
            Debug.LogFormat("CustomMainCameraBehaviour.SetGazeActive() set gaze object active={0}", shouldActive);
            if (this.gazeInput != null)
            {
                this.gazeInput.gameObject.SetActive(shouldActive);
            }
        }

        public virtual void SetInputPause(bool shouldPause)
        {
            Debug.LogFormat("CustomMainCameraBehaviour.SetInputPause() set SetInputPause={0}", shouldPause);
            if (this.gazeInput != null)
            {
                this.gazeInput.SetInputPause(shouldPause);
            }
        }


        /// <summary>
        /// Raised only when there are subscribers, so calling it with none is harmless.
        /// </summary>
        protected void OnStereoPropertyChanged()
        {
            if (this.stereoPropertyChanged != null)
            {
                this.stereoPropertyChanged();
            }
        }

        /// <summary>
        /// Takes whole degrees and writes them straight to the main camera. Subclasses may override
        /// it.
        /// </summary>
        public virtual void SetCameraFOV(int targetFOV)
        {
            this.mainCam.fieldOfView = targetFOV;
        }
    }
}
