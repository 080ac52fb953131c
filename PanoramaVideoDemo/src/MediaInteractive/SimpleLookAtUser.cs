/*
 * Turns the object to face the user's center position on Start and on every enable, then checks
 * again one frame later. If alwaysUpdateLooking is set, it also re-checks every five frames. Each
 * turn caches the object's and the user's positions, so NeedRefresh can skip re-aiming when
 * neither has moved.
 */
using GalvaRio;
using System.Collections;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive
{
    public class SimpleLookAtUser : MonoBehaviour
    {
        [SerializeField]
        private bool lockXRotation;
        [SerializeField]
        private bool alwaysUpdateLooking;
        Vector3 userCenter;
        Vector3 myPosition;
        
        void Awake()
        {
        }

        void Start()
        {
            LookAtUser();
        }

        void OnEnable()
        {
            LookAtUser();
            StartCoroutine(DelayLookAtUser());

            if(alwaysUpdateLooking)
                StartCoroutine(RefreshCoroutine());
        }

        void OnDisable()
        {
            // Clears the cached positions; LookAtUser fills them again on the next enable.
            userCenter = Vector3.zero;
            myPosition = Vector3.zero;
        }

        bool NeedRefresh()
        {
            // Exact Vector3 comparison, so any change in either position counts as movement.
            if(userCenter != UserRigManager.GetUserCenterPosition() || myPosition != transform.position)
                return true;

            return false;
        }

        [ContextMenu("Execute LookAtUser")]
        void LookAtUser()
        {
            myPosition = transform.position;
            userCenter = UserRigManager.GetUserCenterPosition();
            AppUtility.TransformLookAt(transform, UserRigManager.GetUserCenterPosition());

            // Zeroes the X euler angle, so the object turns only about the other axes.
            if(lockXRotation)
                transform.eulerAngles = transform.eulerAngles.SetOneValue(MethodExtend.CoordinateAxis.X, 0);
        }

        IEnumerator DelayLookAtUser()
        {
            yield return null;

            if(NeedRefresh())
                LookAtUser();
        }

        IEnumerator RefreshCoroutine()
        {
            for (int i = 0; i < 5; i++)
                yield return null;

            if(NeedRefresh())
                LookAtUser();

            // Restarts itself instead of looping, which repeats the five-frame check for as long
            // as the coroutine keeps running.
            StartCoroutine(RefreshCoroutine());
        }
    }
}
