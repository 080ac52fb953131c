/*
 * Shows and hides elements by comparing each element's start and end times, in milliseconds, with
 * the current time of a TimeRef. Elements carrying time data are recorded in elementTimeDict and
 * indexed by both boundary times in elementTimeline. Each frame, only elements with a boundary
 * between the previously processed time and the current time are checked again. A force refresh
 * checks every timed element for several frames. After creation, a post-process waits for the
 * video duration, moves times lying near either end of the video, and rebuilds the timeline. The
 * constructor subscribes to AppLogicCenter.ValueChangedEvent, so Dispose must run to unsubscribe.
 */
using MEC;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive
{
    /// <summary>
    /// Simple Time reference type media interactive processor.
    /// Show and hide MI elements according to local time line.
    /// </summary>
    public class MIProcessorSimpleTimeRef : MIManagerProcesserBase
    {
        /// <summary>
        /// x is the start time and y is the end time, in milliseconds. Elements without time data
        /// are absent here and never take part in the timeline.
        /// </summary>
        protected Dictionary<MIElementBase, Vector2> elementTimeDict;
        
        /// <summary>
        /// Maps each boundary time to the elements that start or end there. An element whose start
        /// equals its end is listed twice under one key; the HashSet used by the update collapses
        /// the duplicate.
        /// </summary>
        protected SortedDictionary<int, List<MIElementBase>> elementTimeline;

        protected bool miShowStarted;
        
        /// <summary>
        /// While true, every update checks all timed elements instead of only those whose boundary
        /// was crossed.
        /// </summary>
        protected bool forceRefreshAll;

        protected CoroutineHandle forceRefreshCoroutine;

        /// <summary>
        /// Starts at 0 and advances only when an update actually runs. After frames that were
        /// skipped, the next range therefore covers the whole stretch of time that passed.
        /// </summary>
        protected int lastProcessTime;
        
        private List<int> timelineList;
        /// <summary>
        /// Reused every frame to avoid allocations, and cleared after each pass.
        /// </summary>
        private HashSet<MIElementBase> affectedElements;

        public MIProcessorSimpleTimeRef(MIDefineObject defineObject, Transform parent, TimeRef timer) : base(defineObject, parent, timer)
        {
            elementTimeDict = new Dictionary<MIElementBase, Vector2>();
            elementTimeline = new SortedDictionary<int, List<MIElementBase>>();
            affectedElements = new HashSet<MIElementBase>();
            timelineList = new List<int>(16);
            miShowStarted = false;
            AppLogicCenter.ValueChangedEvent += LogicValueChanged;
        }

        public override void Dispose()
        {
            AppLogicCenter.ValueChangedEvent -= LogicValueChanged;
        }

        private void LogicValueChanged(string obj)
        {
            // Any logic value change can alter SetShowAllowed results, so every timed element is
            // checked again.
            RequestForceRefresh();
        }

        protected override MIElementBase CreateMIElement(MediaInteractionDataModel mid,
            Transform container,
            int index)
        {
            MIElementBase mieb = base.CreateMIElement(mid, container, index);
            if (mieb == null)
            {
                return mieb;
            }
            
            if (mid.miTimeData != null)
            {
                // Dictionary.Add would throw on a repeated key, but each call passes a freshly
                // instantiated element.
                elementTimeDict.Add(mieb, new Vector2(mid.miTimeData.startTimeMS, mid.miTimeData.endTimeMS));
                if (!elementTimeline.ContainsKey(mid.miTimeData.startTimeMS))
                {
                    elementTimeline.Add(mid.miTimeData.startTimeMS, new List<MIElementBase>());
                }
                if (!elementTimeline.ContainsKey(mid.miTimeData.endTimeMS))
                {
                    elementTimeline.Add(mid.miTimeData.endTimeMS, new List<MIElementBase>());
                }
                elementTimeline[mid.miTimeData.startTimeMS].Add(mieb);
                elementTimeline[mid.miTimeData.endTimeMS].Add(mieb);
            }
            
            return mieb;
        }

        public override System.Collections.IEnumerator CreateMIElements_PostProcess()
        {
            // Runs as a Unity coroutine: it waits frame by frame until a time reference exists and
            // reports its data as ready, then waits one more frame.
            while(timeRef == null)
            {
                yield return null;
            }

            while (!timeRef.isDataReady)
            {
                yield return null;
            }
            yield return null;
            
            bool needRedoTimeline = false;

            foreach (MIElementBase mieb in generatedElements)
            {
                if (elementTimeDict.ContainsKey(mieb))
                {
                    // The start time is captured here once, so the checks below test the original
                    // start even after an earlier check has moved it.
                    int start = (int)elementTimeDict[mieb].x;
                    
                    // If the end lies within the long buffer of the video's end, it is pushed
                    // 10000 ms past the end, so the element stays visible until playback finishes.
                    if ((int)elementTimeDict[mieb].y > timeRef.totalDuration - AppConstant.HOTSPOT_VIDEO_SHOWTIME_BUFFER_LONG)
                    {
                        mieb.AddInfo("end time is nearly or beyond the end of video, video length=" + timeRef.totalDuration);
                        //Elements endTime after video end.
                        elementTimeDict[mieb] = new Vector2(elementTimeDict[mieb].x, timeRef.totalDuration + 10000);
                        needRedoTimeline = true;
                    }

                    if (start < AppConstant.HOTSPOT_VIDEO_SHOWTIME_BUFFER_SHORT)
                    {
                        mieb.AddInfo("start time is nearly start of video, video length=" + timeRef.totalDuration);
                        // A start within the short buffer of zero becomes -1000, so the element is
                        // already inside its window at time 0.
                        elementTimeDict[mieb] = new Vector2(-1000, elementTimeDict[mieb].y);
                        needRedoTimeline = true;
                    }

                    if (start > timeRef.totalDuration - AppConstant.HOTSPOT_VIDEO_SHOWTIME_BUFFER_SHORT)
                    {
                        mieb.AddInfo("start time is nearly end of video, video length=" + timeRef.totalDuration);
                        //Elements end time is after video end time.
                        elementTimeDict[mieb] = new Vector2(timeRef.totalDuration - AppConstant.HOTSPOT_VIDEO_SHOWTIME_BUFFER_SHORT, timeRef.totalDuration + 10000);
                        needRedoTimeline = true;
                    }
                }
            }

            yield return null;
            
            // The timeline keys still hold the old times, so it is rebuilt only when some time was
            // moved.
            if (needRedoTimeline)
            {
                ReCalculateTimeLine();
            }
        }

        private void ReCalculateTimeLine()
        {
            // Clearing timelineList too forces SelectMIElementWithinTime to rebuild its key cache
            // from the new keys.
            elementTimeline.Clear();
            timelineList.Clear();
            foreach (var keyValuePair in elementTimeDict)
            {
                int start = (int)keyValuePair.Value.x;
                int end = (int)keyValuePair.Value.y;
                
                if (!elementTimeline.ContainsKey(start))
                {
                    elementTimeline.Add(start, new List<MIElementBase>());
                }
                
                if (!elementTimeline.ContainsKey(end))
                {
                    elementTimeline.Add(end, new List<MIElementBase>());
                }
                elementTimeline[start].Add(keyValuePair.Key);
                elementTimeline[end].Add(keyValuePair.Key);
            }
        }

        public override void ClearMIElements()
        {
            // The base returns the objects to the pool, and the indexes are then emptied so no
            // stale keys point at pooled objects.
            base.ClearMIElements();
            
            if (elementTimeline.Count > 0)
            {
                elementTimeline.Clear();
                timelineList.Clear();
            }

            if (elementTimeDict.Count > 0)
            {
                elementTimeDict.Clear();
            }
            
        }


        public override List<MIElementBase> GetSortedElementList()
        {
            // Builds a new list each call, ordered by start time and holding only timed elements.
            return new List<MIElementBase>(
                elementTimeDict.OrderBy(x => x.Value.x)
                    .Select(x => x.Key)
            );
        }
        
        public override void StartShowMediaInteraction()
        {
            foreach (MIElementBase mie in generatedElements)
            {
                // Untimed elements have no window, so they are shown at once. Timed ones are shown
                // by the forced refresh on a later update.
                if (!elementTimeDict.ContainsKey(mie))
                {
                    mie.SetShow(true);
                }
            }
            miShowStarted = true;
            
            RequestForceRefresh();
        }

        public override void OnApplicationPause(bool pause)
        {
            //Force update UI when application pause or unpause
            RequestForceRefresh();
        }

        protected void RequestForceRefresh()
        {
            // Only one refresh coroutine runs at a time, so requests made while one is running are
            // merged into it.
            if (!forceRefreshCoroutine.IsValid)
            {
                // Without a time reference yet, the refresh runs uncancelled and waits for one.
                forceRefreshCoroutine = timeRef == null
                    ? Timing.RunCoroutine(RequestForceRefresh_Coroutine())
                    : Timing.RunCoroutine(RequestForceRefresh_Coroutine().CancelWith(timeRef.gameObject));
            }
        }

        protected IEnumerator<float> RequestForceRefresh_Coroutine(int frameCount = 10)
        {
            forceRefreshAll = true;
            // In MEC, float.NegativeInfinity waits one frame. The flag stays set for two frames,
            // then until updates can run, then for frameCount more frames (10 by default). Every
            // update in that span checks all timed elements.
            yield return float.NegativeInfinity;
            yield return float.NegativeInfinity;
            
            //Wait until local time and video is ready.
            while (!CanProcessElementUpdate())
            {
                yield return float.NegativeInfinity;
            }
            
            for (int i = 0; i < frameCount; i++)
            {
                yield return float.NegativeInfinity;
            }
            forceRefreshAll = false;
            
            // The handle is reset to its default so that IsValid reads false and the next request
            // starts a new coroutine.
            forceRefreshCoroutine = new CoroutineHandle();
        }

        public override void StopShowMediaInteraction()
        {
            base.StopShowMediaInteraction();
            miShowStarted = false;
            // Hides all elements, clears both flags and stops any pending refresh, so
            // UpdateMediaInteraction does nothing until showing starts again.
            forceRefreshAll = false;
            if (forceRefreshCoroutine.IsValid)
            {
                Timing.KillCoroutines(forceRefreshCoroutine);
            }
        }
        
        public override void UpdateMediaInteraction()
        {
            if (!CanProcessElementUpdate())
            {
                return;
            }

            if (elementTimeline == null || elementTimeline.Count <= 0)
            {
                return;
            }

            int currentTime = timeRef.currentTime;
            if (forceRefreshAll)
            {
                foreach (MIElementBase mie in elementTimeDict.Keys)
                {
                    affectedElements.Add(mie);
                }
            }
            else
            {
                // The range is ordered so that seeking backwards works too. Going from 5000 to
                // 2000 checks keys in [2000, 5000], and playing from 1000 to 1033 checks keys in
                // [1000, 1033].
                int timeLeft = currentTime;
                int timeRight = lastProcessTime;
                if (timeRight < timeLeft)
                {
                    int tmp = timeLeft;
                    timeLeft = timeRight;
                    timeRight = tmp;
                }
                
                SelectMIElementWithinTime(affectedElements, timeLeft, timeRight);
            }

            if (affectedElements.Count > 0)
            {
                foreach (var mie in affectedElements)
                {
                    // Both ends of the window are inclusive. Even inside its window an element is
                    // shown only while SetShowAllowed permits it.
                    if (elementTimeDict[mie].x <= currentTime && elementTimeDict[mie].y >= currentTime)
                    {
                        // 显示元素
                        if (mie.SetShowAllowed())
                        {
                            // Showing or hiding happens, and is logged, only when the element's
                            // state actually changes.
                            if (!mie.showed)
                            {
                                Debug.LogFormat("MIManager.UpdateMediaInteraction() Show MI, currentTime={0} gameObject={1}", 
                                    currentTime, mie.gameObject.name);
                                mie.SetShow(true);
                            }
                        }
                        else
                        {
                            if (mie.showed)
                            {
                                Debug.LogFormat("MIManager.UpdateMediaInteraction() Hide MI due to not allow, currentTime={0} gameObject={1}", 
                                    currentTime, mie.gameObject.name);
                                mie.SetShow(false);
                            }
                        }
                    }
                    else
                    {
                        // 隐藏元素
                        if (mie.showed)
                        {
                            Debug.LogFormat("MIManager.UpdateMediaInteraction() Hide MI, currentTime={0} gameObject={1}", 
                                currentTime, mie.gameObject.name);
                            mie.SetShow(false);
                        }
                    }
                }
                affectedElements.Clear();
            }

            lastProcessTime = currentTime;
        }

        private bool CanProcessElementUpdate()
        {
            // Updates need an existing, play-ready time reference that reports no error, and
            // showing must have been started.
            return (timeRef != null && timeRef.isPlayReady && !timeRef.hasError && miShowStarted);
        }

        /// <summary>
        /// Takes float bounds and compares them with the integer keys, inclusive at both ends.
        /// Every cached key is scanned, not just those in range.
        /// </summary>
        private void SelectMIElementWithinTime(HashSet<MIElementBase> targetSet, float timeLeft, float timeRight)
        {
            if (targetSet == null)
            {
                return;
            }


            // The key cache is rebuilt when the count changes; timeline rebuilds and clears empty
            // it first so it is always refilled.
            if (timelineList.Count != elementTimeline.Count)
            {
                timelineList.Clear();
                foreach (var key in elementTimeline.Keys)
                {
                    timelineList.Add(key);
                }
            }

            foreach (var key in timelineList)
            {
                if (key >= timeLeft && key <= timeRight)
                {
                    foreach (MIElementBase element in elementTimeline[key])
                    {
                        targetSet.Add(element);
                    }
                }
            }
        }
    }
}
