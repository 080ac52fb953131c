/*
 * Pooled, animated dialog base: a call on the prefab fetches an instance from ObjectPoolSystem,
 * remembers the prefab, and shows the instance through onOffAnim. Closing animates it off, then
 * returns it to the pool under that prefab. The closed flag is false from creation until
 * ResetValue runs.
 */
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ObjectPool;
using MEC;
using UnityEngine;

namespace PanoramaVideoDemo.UserHUD.HUDDialog
{
    public class DialogBase: MonoBehaviour, IRecyclableGameObject
    {
        [SerializeField]
        protected GalvaRio.ExComponent.SimpleSwitchAnimationBase onOffAnim;

        public bool closed {get; protected set;}
        protected GameObject sourcePrefab;

        /// <summary>
        /// Called on the prefab, not on an instance: this.gameObject is the pool key, and it is
        /// stored on the returned instance so CloseDialogImmediate can pool it back under the same
        /// key.
        /// </summary>
        protected DialogBase CreateDialogBase(Transform parent)
        {
            if(parent == null)
            {
                Debug.LogError("DialogBase.CreateDialog() parent is null!");
            }
            DialogBase dialog = ObjectPoolSystem.RetrieveFromPooling<DialogBase>(this.gameObject, parent, Vector3.zero, true);
            dialog.sourcePrefab = this.gameObject;
            dialog.closed = false;
            // Needed for reused instances, because Start, which also switches the animation on,
            // runs only once per object.
            dialog.SetHide(false);

            return dialog;
        }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            onOffAnim.Switch(true, false);
        }

        public void SetHide(bool hide)
        {
            onOffAnim.Switch(!hide, false);
        }

        protected void CloseDialog()
        {
            Timing.RunCoroutine(CloseDialog_Coroutine().CancelWith(this.gameObject));
        }

        protected IEnumerator<float> CloseDialog_Coroutine()
        {
            onOffAnim.Switch(false, false);
            while (onOffAnim.isDoingAnim)
            {
                yield return Timing.WaitForOneFrame;
            }

            // Skipped if the dialog was switched back on during the animation, so a reopened
            // dialog is not pooled.
            if(!onOffAnim.isOn)
            {
                CloseDialogImmediate();
            }
        }

        public void CloseDialogImmediate()
        {
            if(onOffAnim.isDoingAnim)
            {
                onOffAnim.Switch(false, true);
            }

            ResetValue();
            ObjectPoolSystem.AddToPooling(sourcePrefab, gameObject);
        }

        public virtual void ResetValue()
        {
            closed = true;
        }
    }
}
