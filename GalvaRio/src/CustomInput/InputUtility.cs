/*
 * Static helpers for physics ray input and pooled scratch objects. The raycast methods borrow a
 * RaycastHit array from ObjectPoolSystem, cast into it, sort the filled part nearest first, gather
 * the RayInputReaction components on the hit colliders into the caller's set, and hand the array
 * back. Each Request/Recycle pair wraps that pool for one object type and creates a new object
 * when the pool yields null. GetAllInputAxesItems builds axis descriptors from InputConstant's id
 * range.
 */
using System.Collections.Generic;
using UnityEngine;
using GalvaRio.ObjectPool;
using UnityEngine.EventSystems;

namespace GalvaRio.CustomInput
{
    public static class InputUtility
    {
        #region Ray Raw Method

        /// <summary>
        /// Overload for callers that only need the set; the first-reaction outputs are discarded.
        /// </summary>
        public static void GetRaycastResult(Ray ray, float rayLength, LayerMask includedLayers, ref HashSet<RayInputReaction> result, bool debugRay = false)
        {
            RayInputReaction temp;
            Vector3 tempV;
            GetRaycastResult(ray, rayLength, includedLayers, ref result, out temp, out tempV, debugRay);
        }

        /// <summary>
        /// Fills result with reactions along the ray and reports through firstGIR the one picked by
        /// the priority rules below, with its world hit point; they stay null and zero when nothing
        /// is hit.
        /// </summary>
        public static void GetRaycastResult(Ray ray, float rayLength, LayerMask includedLayers, ref HashSet<RayInputReaction> result, out RayInputReaction firstGIR, out Vector3 firstGIRPoint, bool debugRay = false)
        {
            if (debugRay)
            {
                Debug.DrawRay(ray.origin, ray.direction * 5.0f, Color.blue, 1.0f);
            }

            // Cleared first so nothing from the caller's previous use carries over.
            result.Clear();
            RaycastHit[] hits = RequestRaycastHitArray();
            // RaycastNonAlloc writes no more hits than the array holds, so a newly created array
            // caps this at 16.
            int resultLength = Physics.RaycastNonAlloc(ray, hits, rayLength, includedLayers);
            firstGIR = null; firstGIRPoint = Vector3.zero;
            if (hits != null && resultLength > 0)
            {
                // Only the first resultLength slots are sorted and read; slots past that may hold
                // hits from earlier casts.
                if (resultLength > 1)
                    System.Array.Sort(hits, 0, resultLength, RaycastComparer.GetInstance());

                bool blockRay = false;
                for (int i = 0; i < resultLength; i++)
                {
                    RaycastHit hitResult = hits[i];
                    RayInputReaction rr = hitResult.collider.GetComponent<RayInputReaction>();
                    if (rr != null)
                    {
                        // Hits arrive nearest first, so the nearest reaction wins unless a later
                        // one is high priority and the current is not, or the current is low
                        // priority, in which case any later reaction replaces it. E.g. nearest A
                        // low priority, then B normal: B becomes firstGIR.
                        if (firstGIR == null || (rr.highPriority && !firstGIR.highPriority) || firstGIR.lowPriority)
                        {
                            firstGIR = rr;
                            firstGIRPoint = hitResult.point;
                        }

                        // After a blocking reaction, only high-priority reactions farther along
                        // are still collected; the blocker itself is added because its flag is set
                        // after the add.
                        if (!blockRay || rr.highPriority)
                            result.Add(rr);
                        if (rr.blockRay)
                            blockRay = true;
                    }
                }
            }
            RecycleRaycastHitArray(hits);
        }

        /// <summary>
        /// Sphere-cast variant: keeps only reactions with rayApprochDetection set, with no priority
        /// or blocking rules.
        /// </summary>
        public static void GetRayApprochResult(Ray ray, float rayLength, float sphereRadius, LayerMask includedLayers, ref HashSet<RayInputReaction> result, bool debugRay = false)
        {
            result.Clear();
            RaycastHit[] hits = RequestRaycastHitArray();
            int resultLength = Physics.SphereCastNonAlloc(ray, sphereRadius, hits, rayLength, includedLayers);
            if (hits != null && resultLength > 0)
            {
                if (resultLength > 1)
                    System.Array.Sort(hits, 0, resultLength, RaycastComparer.GetInstance());

                for (int i = 0; i < resultLength; i++)
                {
                    RaycastHit hitResult = hits[i];
                    RayInputReaction rr = hitResult.collider.GetComponent<RayInputReaction>();
                    if (rr != null && rr.rayApprochDetection)
                    {
                        result.Add(rr);
                    }
                }
            }
            RecycleRaycastHitArray(hits);
        }
        #endregion


        public static List<InputManagerAxesItem> GetAllInputAxesItems()
        {
            List<InputManagerAxesItem> resultList = new List<InputManagerAxesItem>();
            for(int i = InputConstant.Axis_Count_Min; i <= InputConstant.Axis_Count_Max; i++)
            {
                resultList.Add(new InputManagerAxesItem(InputConstant.Axis_Name_ID(i), i));
            }
            return resultList;
        }

        public static List<RaycastResult> RequestRaycastResultList()
        {
            List<RaycastResult> result = GalvaRio.ObjectPool.ObjectPoolSystem.RetrieveFromPooling<List<RaycastResult>>();
            if (result == null)
                result = new List<RaycastResult>();
            return result;
        }

        public static void RecycleRaycastResultList(List<RaycastResult> obj)
        {
            // Cleared before pooling so the next Request gets an empty list.
            obj.Clear();
            GalvaRio.ObjectPool.ObjectPoolSystem.AddToPooling(typeof(List<RaycastResult>), obj);
        }

        public static RaycastHit[] RequestRaycastHitArray()
        {
            RaycastHit[] result = GalvaRio.ObjectPool.ObjectPoolSystem.RetrieveFromPooling<RaycastHit[]>();
            if (result == null)
                result = new RaycastHit[16];
            return result;
        }

        public static void RecycleRaycastHitArray(RaycastHit[] obj)
        {
            GalvaRio.ObjectPool.ObjectPoolSystem.AddToPooling(typeof(RaycastHit[]), obj);
        }

        /// <summary>
        /// A pooled instance keeps the values from its last use, so callers set the fields they
        /// rely on.
        /// </summary>
        public static PointerEventData RequestPointerEventData()
        {
            PointerEventData result = GalvaRio.ObjectPool.ObjectPoolSystem.RetrieveFromPooling<PointerEventData>();
            if (result == null)
                result = new PointerEventData(EventSystem.current);
            return result;
        }

        public static void RecyclePointerEventData(PointerEventData obj)
        {
            GalvaRio.ObjectPool.ObjectPoolSystem.AddToPooling(typeof(PointerEventData), obj);
        }

        #region Nested Classes
        public class RaycastComparer : IComparer<RaycastHit>
        {
            private static RaycastComparer instance;

            public int Compare(RaycastHit x, RaycastHit y)
            {
                return x.distance.CompareTo(y.distance);
            }

            /// <summary>
            /// Creates one shared comparer on first use so sorts don't allocate.
            /// </summary>
            public static RaycastComparer GetInstance()
            {
                if (instance == null)
                {
                    instance = new RaycastComparer();
                }
                return instance;
            }
        }
        #endregion
    }
}
