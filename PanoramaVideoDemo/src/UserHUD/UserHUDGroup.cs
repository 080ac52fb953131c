/*
 * Base for HUD layouts that turn a list of interaction data models into control elements.
 * InitializeElements clears the old elements, sorts the data by the command order from
 * UserHUDConstant, then builds, loads and shows one element per model under the container a
 * subclass picks in GetContainerTransform. Built elements are kept in createdElements so that
 * RemoveAllElements can unload them and return them to the pool. A single message view,
 * instantiated in Awake, is shown or hidden through SetUserMsg.
 */
using GalvaRio;
using GalvaRio.ObjectPool;
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UserHUD.UserMessage;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.UserHUD
{
    public abstract class UserHUDGroup : MonoBehaviour
    {
        [Header("UserHUDGroup")]
        [SerializeField]
        protected MIDefineObject prefabDefine;
        [SerializeField]
        protected UserMessageController userMessagePrefab;
        [SerializeField]
        private Transform userMessageContainer;

        protected UserMessageController userMessage;
        /// <summary>
        /// Holds the elements built by InitializeElements, in sorted order; RemoveAllElements
        /// empties it.
        /// </summary>
        protected List<MIControlElementBase> createdElements = new List<MIControlElementBase>();

        protected abstract Transform GetContainerTransform(MediaInteractionDataModel miData);

        protected virtual void Awake()
        {
            if(userMessagePrefab != null)
            {
                userMessage = GameObject.Instantiate(userMessagePrefab, userMessageContainer, false);
                userMessage.transform.localPosition = Vector3.zero;
                userMessage.gameObject.SetActive(false);
            }
        }

        public virtual void InitializeElements(List<MediaInteractionDataModel> dataList)
        {
            // A null or empty list returns here and leaves the existing elements in place.
            if(dataList == null || dataList.Count <= 0)
                return;

            RemoveAllElements();

            // Sorts the caller's list in place.
            SortDataModelList(dataList);

            foreach (var itemData in dataList)
            {
                MIControlElementBase newElement = CreateElement(itemData);
                if(newElement != null)
                {
                    //add to the list
                    createdElements.Add(newElement);
                    // ELement Load 
                    newElement.Load();
                    //Element Show
                    newElement.SetShow(true);
                }
            }
        }

        protected void SortDataModelList(List<MediaInteractionDataModel> dataList)
        {
            // Models without a Command entry sort as CommandType.none. List.Sort is not stable, so
            // models with the same order index may change their relative order.
            dataList.Sort((x, y) => 
            {
                var command1 = MediaInteractionDataModel.GetDataObjFromAdditionalData<SceneCommandModel>(x.miAdditionalData, "Command");
                var command2 = MediaInteractionDataModel.GetDataObjFromAdditionalData<SceneCommandModel>(y.miAdditionalData, "Command");

                CommandType type1 = CommandType.none;
                CommandType type2 = CommandType.none;
                if(command1 != null)
                    type1 = command1.type;
                if(command2 != null)
                    type2 = command2.type;

                return UserHUDConstant.GetOrderIndex(type1).CompareTo(UserHUDConstant.GetOrderIndex(type2));
            });
        }

        protected virtual MIControlElementBase CreateElement(MediaInteractionDataModel miData)
        {
            // Logs an error and returns null when the type has no prefab or its prefab is not a
            // control element; InitializeElements skips such models.
            var prefab = prefabDefine.GetElementPrefab(miData.miType);
            if(prefab == null || !(prefab is MIControlElementBase))
            {
                Debug.LogError($"{nameof(UserHUDGroup)}.{nameof(CreateElement)}(). Shouldn't happen, check code");
                return null;
            }

            return prefab.InstantiateMIElement(GetContainerTransform(miData), miData, null) as MIControlElementBase;
        }

        public virtual void RemoveAllElements()
        {
            if(createdElements == null || createdElements.Count <= 0)
                return;
            foreach (var item in createdElements)
            {
                item.Unload();
                item.ResetValue();

                // Returned to the pool keyed by the prefab found for its elementType.
                ObjectPoolSystem.AddToPooling(prefabDefine.GetElementPrefab(item.elementType).gameObject, item.gameObject);
            }
            createdElements.Clear();
        }

        public virtual void OnVRModeChanged(bool vrEnable)
        {

        }

        public void SetUserMsg(string newText, bool setShow)
        {
            if(setShow)
            {
                // The text is static and shared by all message views; when hiding, it is left
                // unchanged.
                UserMessageController.SetText(newText);
            }
            userMessage.SetShow(setShow);
        }
    }
}
