/*
 * Base for the processors that turn interaction data into element objects. Element prefabs are
 * looked up by type in the define object, instantiated under the parent container and tracked in
 * generatedElements. They go back to the object pool when cleared. Data must be set before
 * CreateMIElements, and elements exist before any show call has something to act on. Subclasses
 * decide how elements are shown and may use the per-frame UpdateMediaInteraction hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive
{
    /// <summary>
    /// MIManager processor base class.
    /// 播放器主终端操作脚本，负责管理媒体交互MIElement的创建、加载和展示。
    /// 需要根据当前播放器的特点使用不同种办法进行处理
    /// </summary>
    public abstract class MIManagerProcesserBase
        : IDisposable
    {
        protected MIDefineObject preDefinedElementsObject;
        
        protected Transform parentContainer;

        protected TimeRef timeRef;
        
        /// <summary>
        /// Replaced as a whole by each SetMIData call. ClearMIElements leaves it in place, so
        /// elements can be created again from the same data.
        /// </summary>
        protected MediaInteractionDataModel[] interactiveDataCollection;

        /// <summary>
        /// Holds only elements that were actually instantiated, in creation order, so it can be
        /// shorter than the data array.
        /// </summary>
        protected List<MIElementBase> generatedElements;
        
        
        public MIManagerProcesserBase(MIDefineObject defineObject, Transform parent, TimeRef timer)
        {
            preDefinedElementsObject = defineObject;
            parentContainer = parent;
            timeRef = timer;
            generatedElements = new List<MIElementBase>();
        }
        
        public virtual void Dispose()
        {
        }
        
        /// <summary>
        /// Need all data prepared all together in one batch. (centralized data)
        /// </summary>
        /// <param name="dataCollection"></param>
        public void SetMIData(params MediaInteractionDataModel[] dataCollection)
        {
            // Calling with no arguments yields an empty array, and CreateMIElements then returns
            // without doing anything.
            interactiveDataCollection = dataCollection;
        }

        /// <summary>
        /// Start to create all MI elements.
        /// All MI elements instantiating are here.
        /// </summary>
        public virtual void CreateMIElements()
        {
            if (interactiveDataCollection == null || interactiveDataCollection.Length == 0)
            {
                return;
            }
            
            Debug.LogFormat("MIManagerProcesserBase.CreateMIElements(): Start creating media interactive elements. count={0}",
                interactiveDataCollection.Length);
            // The data index is passed on even when an element is skipped. With three models where
            // the second is rejected, the editor names become "0_type" and "2_type", which keeps
            // the link to the data position.
            for (int i = 0; i < interactiveDataCollection.Length; i++)
            {
                MediaInteractionDataModel imd = interactiveDataCollection[i];
                CreateMIElement(imd, parentContainer, i);
            }
        }
        
        /// <summary>
        /// Do a post process after all elements created.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerator CreateMIElements_PostProcess()
        {
            yield break;
        }
        
        /// <summary>
        /// Clear all generated elements objects.
        /// </summary>
        public virtual void ClearMIElements()
        {
            if (generatedElements.Count > 0)
            {
                foreach (var mieb in generatedElements)
                {
                    // return to pooling. find gameobject with prefab and pooling path.
                    MIElementBase prefab = preDefinedElementsObject.GetElementPrefab(mieb.elementType);
                    if (prefab == null)
                    {
                        Debug.LogError("ClearMIElements(): Shouldn't happen, check code.");
                    }

                    // Unload runs before the object is handed back to the pool.
                    mieb.Unload();
                    ObjectPoolSystem.AddToPooling(prefab.gameObject, mieb.gameObject);
                }
                
                // Emptying the list keeps pooled objects from being shown, hidden or cleared again
                // by later calls.
                generatedElements.Clear();
            }
        }
        
        protected virtual MIElementBase CreateMIElement(MediaInteractionDataModel mid,
            Transform container,
            int index)
        {
            // Models rejected by MISpecification are skipped silently, and null tells subclasses
            // that nothing was created.
            if (!MISpecification.CanCreateMIElement(mid))
            {
                return null;
            }
            
            // Find prefab and instantiate element.
            MIElementBase prefabElement = preDefinedElementsObject.GetElementPrefab(mid.miType);

            if (prefabElement == null)
            {
                Debug.LogErrorFormat("MIManager.LoadMIElements: type not defined! type={0}", mid.miType);
                return null;
            }

            MIElementBase miElement = prefabElement.InstantiateMIElement(container, mid);

            if (Application.isEditor)
            {
                miElement.gameObject.name = string.Format("{0}_{1}", index, mid.miType);
            }
            generatedElements.Add(miElement);
            return miElement;
        }
        
        /// <summary>
        /// Returns the live list in creation order, not a copy.
        /// </summary>
        public virtual List<MIElementBase> GetSortedElementList()
        {
            return generatedElements;
        }

        /// <summary>
        /// Pausing hides every element and resuming calls the subclass's show logic again.
        /// </summary>
        public virtual void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                StopShowMediaInteraction();
            }
            else
            {
                StartShowMediaInteraction();
            }
        }

        /// <summary>
        /// Turn off UI
        /// </summary>
        public virtual void StopShowMediaInteraction()
        {
            foreach (MIElementBase mie in generatedElements)
            {
                mie.SetShow(false);
            }
        }

        /// <summary>
        /// Turn on UI
        /// </summary>
        public abstract void StartShowMediaInteraction();


        public virtual void UpdateMediaInteraction()
        {
            
        }
    }
}
