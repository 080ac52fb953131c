/*
 * Lets an object with a trigger collider grab and release objects that carry a GrabInputReaction.
 * Trigger enter and exit track the grabbable currently in range, and a grab key bound through
 * SetGrabButton calls GrabInputDown and GrabInputUp. On release, the held object's rigidbody
 * receives the last velocities given to SetVelocity. For grabbables marked overrideKeyInput,
 * replaceControllerEvent is raised with true on grab and false on release, passing the object, its
 * key text and its key reaction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.CustomInput
{
    [RequireComponent(typeof(Collider))]
    public class GrabInputDevice : InputDevice, IInputSource<GrabInputReaction>
    {
        protected HashSet<GrabInputReaction> bindedReactionSet = new HashSet<GrabInputReaction>();
        /// <summary>
        /// The grabbable currently inside the trigger, or null. Only one is tracked: the latest to
        /// enter.
        /// </summary>
        GrabInputReaction grabDetected;
        /// <summary>
        /// The object held between GrabInputDown and GrabInputUp; null when nothing is held.
        /// </summary>
        GrabInputReaction currentGrabing;
        /// <summary>
        /// Velocities supplied from outside through SetVelocity, then applied to the held rigidbody
        /// on release so it keeps that motion.
        /// </summary>
        Vector3 currentVelocity;
        Vector3 currentAngularVelocity;
        public event Action<bool, GameObject, string, KeyInputReaction> replaceControllerEvent;

        public void SetGrabButton(KeyInputReaction keyInputReact)
        {
            keyInputReact.AddKeyDownUpEvent(InputConstant.Key_Grab, GrabInputDown, GrabInputUp);
        }

        public void GrabInputDown()
        {
            // Pressing the grab key with nothing in range does nothing.
            if (null != grabDetected)
            {
                grabDetected.GrabOn(transform);
                currentGrabing = grabDetected;

                if (currentGrabing.overrideKeyInput)
                {
                    replaceControllerEvent?.Invoke(
                        true,
                        currentGrabing.gameObject,
                        grabDetected.newKeyInputDictText.text,
                        currentGrabing.newKeyReaction
                        );
                }
            }
        }

        public void GrabInputUp()
        {
            if (null != currentGrabing)
            {
                Rigidbody targetRigidbody = currentGrabing.targetRigidbody;
                if (null != targetRigidbody)
                {
                    targetRigidbody.velocity = currentVelocity;
                    targetRigidbody.angularVelocity = currentAngularVelocity;
                }

                currentGrabing.GrabRelease();

                // Raised after GrabRelease but before currentGrabing is cleared, so listeners
                // still receive the released object.
                if (currentGrabing.overrideKeyInput)
                {
                    replaceControllerEvent?.Invoke(
                        false,
                        currentGrabing.gameObject,
                        currentGrabing.newKeyInputDictText.text,
                        currentGrabing.newKeyReaction
                        );
                }

                currentGrabing = null;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // GetComponent returns null for colliders without a GrabInputReaction, so entering a
            // non-grabbable collider clears the tracked target.
            if (null != other)
            { grabDetected = other.GetComponent<GrabInputReaction>(); }
        }

        void OnTriggerExit(Collider other)
        {
            if (null != other)
            {
                // Clears the target only when the leaving collider is the tracked one; leaving any
                // other collider keeps the current target.
                if (grabDetected == other.GetComponent<GrabInputReaction>())
                { grabDetected = null; }
            }
        }

        public void SetVelocity(Vector3 newVelocity, Vector3 newAngularVelocity)
        {
            currentVelocity = newVelocity;
            currentAngularVelocity = newAngularVelocity;
        }

        protected override HashSet<T> GetBindedReactionSet<T>() { return bindedReactionSet as HashSet<T>; }
        protected override void RefreshAllReaction() { RefreshBindedReaction<GrabInputReaction>(); }
        /// <summary>
        /// Releases any held object before the bindings are dropped.
        /// </summary>
        protected override void ClearAllReaction()
        {
            if (null != currentGrabing)
            {
                currentGrabing.GrabRelease();
                currentGrabing = null;
            }
            ClearBindedReaction<GrabInputReaction>();
        }

        public void BindReaction(GrabInputReaction reaction) { BindReactionBase(reaction); }

        public void UnbindReaction(GrabInputReaction reaction) { UnbindReactionBase(reaction); }
    }
}
