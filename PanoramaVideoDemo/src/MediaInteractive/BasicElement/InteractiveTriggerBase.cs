using System;
using GalvaRio.CustomInput;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Raises interactiveConfirmedEvent when the RayInputReaction on the same object confirms.
    /// </summary>
    [RequireComponent(typeof(RayInputReaction))]
    public abstract class InteractiveTriggerBase : MonoBehaviour
    {
        private RayInputReaction m_RayInputReaction;

        /// <summary>
        /// Looked up on first use: a trigger taken from the pool under an inactive parent is set
        /// up before its Awake runs.
        /// </summary>
        protected RayInputReaction rayInputReaction
        {
            get
            {
                if (m_RayInputReaction == null)
                    m_RayInputReaction = GetComponent<RayInputReaction>();
                return m_RayInputReaction;
            }
        }

        public event Action interactiveConfirmedEvent;

        protected virtual void Awake()
        {
            rayInputReaction.onConfirmEvent.AddListener(OnRayConfirm);
        }

        protected virtual void OnRayConfirm()
        {
            RaiseConfirmedEvent();
        }

        protected void RaiseConfirmedEvent()
        {
            if (interactiveConfirmedEvent != null)
                interactiveConfirmedEvent();
        }

        /// <summary>
        /// Drops every subscriber, so a pooled trigger does not call back its previous owner.
        /// </summary>
        protected void ClearConfirmedEvent()
        {
            interactiveConfirmedEvent = null;
        }
    }
}
