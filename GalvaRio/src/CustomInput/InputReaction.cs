/*
 * Base for reaction components. In Start, if a source object was assigned in the Inspector, it is
 * passed to AutoBind, which subclasses override to bind themselves.
 */
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public abstract class InputReaction : MonoBehaviour
    {
        [SerializeField]
        protected GameObject autoBindSource;

        protected virtual void Awake() { }
        protected virtual void Start() { if (null != autoBindSource) { AutoBind(autoBindSource); } }

        protected virtual void AutoBind(GameObject inputSource) { }
    }
}
