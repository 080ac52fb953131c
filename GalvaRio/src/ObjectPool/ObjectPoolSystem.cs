/*
 * Keeps two process-wide static pools: plain objects queued by exact Type, and GameObject
 * instances queued by their source prefab, keyed by the prefab's GetHashCode. Returning a
 * GameObject deactivates it and moves it under poolingParent. Retrieving one dequeues it and moves
 * it to the requested parent, or instantiates the prefab when that prefab's queue is empty.
 * ClearObjectPooling destroys every pooled GameObject and forgets all plain objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.ObjectPool
{
    public static class ObjectPoolSystem
    {
        /// <summary>
        /// While this is null, returned GameObjects are moved to the scene root, because
        /// SetParent(null) detaches them.
        /// </summary>
        public static Transform poolingParent { get; private set; }

        /// <summary>
        /// Keyed by the prefab's GetHashCode, so callers must return and retrieve with the same
        /// prefab reference.
        /// </summary>
        private static Dictionary<int, Queue<GameObject>> poolingGameObjectDict = new Dictionary<int, Queue<GameObject>>();
        private static Dictionary<Type, Queue<object>> poolingObjectDict = new Dictionary<Type, Queue<object>>();

        public static void SetPoolingParent(Transform newParent)
        {
            poolingParent = newParent;
        }

        private static void InitiateGameObjectPoolingQueue(int key)
        {
            // Starts an empty queue with room for 8 items, replacing any queue already stored
            // under the key.
            poolingGameObjectDict[key] = new Queue<GameObject>(8);
        }

        /// <summary>
        /// For pure object.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="obj"></param>
        public static void AddToPooling(System.Type t, object obj)
        {
            if (obj == null)
                return;

            if (!poolingObjectDict.ContainsKey(t))
                poolingObjectDict[t] = new Queue<object>();

            // The warning only fires and never caps the queue: an add that finds 64 items stays
            // silent, so the first warning comes on the 66th add.
            if (poolingObjectDict[t].Count > 64)
            {
                Debug.LogWarningFormat("ObjectPoolSystem.AddToPooling() recycled objects are more than 64! check source. type={0}", t.Name);
            }

            poolingObjectDict[t].Enqueue(obj);
        }

        /// <summary>
        /// For gameobject.
        /// </summary>
        /// <param name="prefabGO"></param>
        /// <param name="newGO"></param>
        public static void AddToPooling(GameObject prefabGO, GameObject newGO)
        {
            if (newGO == null || prefabGO == null)
                return;

            // The prefab, not the instance, gives the key, so every instance of one prefab shares
            // one queue.
            int key = prefabGO.GetHashCode();
            if (!poolingGameObjectDict.ContainsKey(key))
                InitiateGameObjectPoolingQueue(key);
            // Deactivated before reparenting, so a pooled object never runs while it sits under
            // poolingParent.
            newGO.SetActive(false);
            // worldPositionStays is false, so the local transform values are kept under the new
            // parent.
            newGO.transform.SetParent(poolingParent, false);
            poolingGameObjectDict[key].Enqueue(newGO);
        }

        /// <summary>
        /// Will return null if no pooled item found. 
        /// </summary>
        /// <param name="typ"></param>
        /// <returns></returns>
        public static object RetrieveFromPooling(System.Type typ)
        {
            if (poolingObjectDict.ContainsKey(typ) && poolingObjectDict[typ].Count > 0)
                return poolingObjectDict[typ].Dequeue();
            else
                return null;
        }

        /// <summary>
        /// Will return null if no pooled item found. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T RetrieveFromPooling<T>()
        {
            // Finds only objects pooled under exactly typeof(T); an object added under a base or
            // derived Type is not returned.
            return (T)RetrieveFromPooling(typeof(T));
        }

        public static GameObject RetrieveFromPooling(GameObject prefabGO, Transform targetParent, Vector3 localPosition, bool autoEnableObject = true)
        {
            if (prefabGO == null)
                return null;

            int keyHash = prefabGO.GetHashCode();
            GameObject retrieveGO = null;
            // An instance created on a pool miss is not tracked and joins the pool only when it is
            // later passed to AddToPooling.
            if (!poolingGameObjectDict.ContainsKey(keyHash) || poolingGameObjectDict[keyHash].Count <= 0)
            {
                InitiateGameObjectPoolingQueue(keyHash);
                // The new instance takes the prefab's active state unless autoEnableObject is
                // false, in which case it is switched off.
                retrieveGO = GameObject.Instantiate(prefabGO, targetParent, false);
                if (!autoEnableObject)
                    retrieveGO.SetActive(false);
            }
            else
            {
                retrieveGO = poolingGameObjectDict[keyHash].Dequeue();
                retrieveGO.transform.SetParent(targetParent, false);
                if (autoEnableObject)
                    retrieveGO.SetActive(true);
            }
            // The local position is set on both paths, so a reused object does not keep its old
            // position.
            retrieveGO.transform.localPosition = localPosition;
            return retrieveGO;
        }

        public static T RetrieveFromPooling<T>(GameObject prefabGO, Transform targetParent, Vector3 localPosition = default, bool autoEnableObject = true) where T : UnityEngine.Object
        {
            // GetComponent returns null when the object has no T component, and the GameObject
            // stays taken from the pool.
            return RetrieveFromPooling(prefabGO, targetParent, localPosition, autoEnableObject).GetComponent<T>();
        }

        public static void ClearObjectPooling()
        {
            // Only GameObjects are destroyed; plain pooled objects are just dropped when their
            // dictionary is cleared.
            foreach (KeyValuePair<int, Queue<GameObject>> eachPoolingList in poolingGameObjectDict)
            {
                while (eachPoolingList.Value.Count > 0)
                    UnityEngine.Object.Destroy(eachPoolingList.Value.Dequeue());
            }
            poolingGameObjectDict.Clear();
            poolingObjectDict.Clear();
        }
    }
}
