/*
 * Base for every input device component. It registers with DeviceManager in Awake and unregisters
 * in OnDestroy. Bound reactions live in a set that each subclass owns and exposes through
 * GetBindedReactionSet. Subclasses call the protected Bind and Unbind helpers from their public
 * methods, and those helpers ignore duplicates and entries that are not present. On enable, on
 * disable and on every active scene change, the device removes reactions whose objects were
 * destroyed. Subclasses that override Awake or OnDestroy must call the base versions to keep the
 * id and the scene subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GalvaRio.CustomInput
{
    public abstract class InputDevice : MonoBehaviour
    {
        public int deviceID { get; protected set; }
        /// <summary>
        /// Only stored here; each subclass decides whether to honour it.
        /// </summary>
        public bool isPause { get; protected set; } = false;

        protected virtual void Awake()
        {
            // The id is this device's index in DeviceManager and stays valid until OnDestroy
            // releases it.
            deviceID = DeviceManager.RequestDeviceId(this);

            // Unsubscribed in OnDestroy so the static scene event does not keep calling a
            // destroyed device.
            SceneManager.activeSceneChanged += OnSceneChanged;
        }
        protected virtual void OnDestroy()
        {
            DeviceManager.RemoveDeviceById(deviceID);
            SceneManager.activeSceneChanged -= OnSceneChanged;
        }
        protected virtual void OnDisable() { RefreshAllReaction(); }
        protected virtual void OnEnable() { RefreshAllReaction(); }

        protected void OnSceneChanged(Scene a, Scene b)
        {
            RefreshAllReaction();
        }

        public virtual void SetInputPause(bool shouldPause)
        {
            isPause = shouldPause;
        }


        /// <summary>
        /// Each subclass returns its own set cast to T. The helpers below rely on T matching,
        /// because a mismatched T yields null.
        /// </summary>
        protected abstract HashSet<T> GetBindedReactionSet<T>() where T : InputReaction;
        protected abstract void RefreshAllReaction();
        protected abstract void ClearAllReaction();

        #region 内部的修改绑定的反应的封装
        /// <summary>
        /// 绑定反应
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reaction"></param>
        protected void BindReactionBase<T>(T reaction) where T : InputReaction
        {
            if (!GetBindedReactionSet<T>().Contains(reaction)) { GetBindedReactionSet<T>().Add(reaction); }
        }

        /// <summary>
        /// 绑定反应（左手右手扩展，需要检查Reaction是否是正确的）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reactionGO"></param>
        protected void BindReactionBase<T>(GameObject reactionGO) where T : InputReaction
        {
            // A GameObject without a T component is ignored, so null is never added to the set.
            T reaction = GetReactionComponent<T>(reactionGO);
            if (null == reaction) { return; }
            if (!GetBindedReactionSet<T>().Contains(reaction)) { GetBindedReactionSet<T>().Add(reaction); }
        }

        /// <summary>
        /// 解除绑定
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reaction"></param>
        protected void UnbindReactionBase<T>(T reaction) where T : InputReaction
        {
            if (GetBindedReactionSet<T>().Contains(reaction)) { GetBindedReactionSet<T>().Remove(reaction); }
        }

        /// <summary>
        /// 解除绑定（左手右手扩展，需要检查Reaction是否是正确的）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reactionGO"></param>
        protected void UnbindReactionBase<T>(GameObject reactionGO) where T : InputReaction
        {
            T reaction = GetReactionComponent<T>(reactionGO);
            if (null == reaction) { return; }
            if (GetBindedReactionSet<T>().Contains(reaction)) { GetBindedReactionSet<T>().Remove(reaction); }
        }

        /// <summary>
        /// 检查当前绑定的反应对象中是否有销毁的对象，并且移除（一般在OnDisable()中执行）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        protected void RefreshBindedReaction<T>() where T : InputReaction
        {
            // 副本
            foreach (T reaction in new List<T>(GetBindedReactionSet<T>()))
            {
                // The loop walks a copy because the set is modified inside it. Unity's == reports
                // destroyed objects as null, so the first test also catches destroyed reactions.
                if (null == reaction || null == reaction.gameObject)
                { GetBindedReactionSet<T>().Remove(reaction); }
            }
        }

        /// <summary>
        /// 清空所有反应
        /// </summary>
        /// <typeparam name="T"></typeparam>
        protected void ClearBindedReaction<T>() where T : InputReaction { GetBindedReactionSet<T>().Clear(); }

        /// <summary>
        /// 获取目标类型的Reaction组件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reactionGO"></param>
        /// <returns></returns>
        protected T GetReactionComponent<T>(GameObject reactionGO)
        {
            return reactionGO.GetComponent<T>();
        }
        #endregion
    }
}
