/*
 * A collider-bearing target that RayInputDevice drives: it carries the flags the device reads for
 * gaze delay, its sorting layer and order, and the UnityEvents that the device's calls fire. It
 * records which device IDs currently hit it, so onRayOutEvent fires only when the last ray leaves
 * and RayStay is honoured only for one chosen device. isAlive is set on enable and cleared on
 * disable and destroy, and IsReactionAlive reads it so the device can skip dead targets. Static
 * helpers pool the hash sets that the device uses for its per-frame enter and exit sets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using GalvaRio.ExProperty;
using GalvaRio.ObjectPool;

namespace GalvaRio.CustomInput
{
	/// <summary>
	/// 只能用 Ray 進行通知的觸發與反應, 不能用物件互動進行通知
	/// </summary>
	[RequireComponent(typeof(Collider))]
	public class RayInputReaction : InputReaction
	{
		[System.Serializable]
		public class UnityRayStayEvent : UnityEvent<Vector3> { }

		//--------------------------
		//Inputcolision settings
		//--------------------------
		public bool blockRay = true;
		public bool highPriority = false;
		public bool lowPriority = false;
		public bool gazeDelayClickConfirm = false;
		public bool gazeDelayClickConfirmUseCustomTime = false;
		/// <summary>
		/// Used as the gaze delay in milliseconds only when gazeDelayClickConfirmUseCustomTime is
		/// set.
		/// </summary>
		[Range(500, 10000)]
		public int gazeDelayClickConfirmCustomTimeMS = 2000;
		public bool rayApprochDetection = true;
		/// <summary>
		/// Makes an already bound reaction fire onBindEvent again when it is bound a second time.
		/// </summary>
		public bool duplicateBind = false;

		[Space(10)]

		//--------------------------
		//給遊標渲染優先度用的
		//--------------------------
		public bool autoSetSurfaceSorting = false;
		public bool autoSetDeepSearch = false;
		[SortingLayer]
		public int SurfaceSortingLayer = 0;
		public int surfaceSortingOrder = 0;
		//--------------------------
		//Events
		//--------------------------
		[Space(10)]
		public UnityEvent onRayInEvent;
		public UnityEvent onRayOutEvent;

		public UnityRayStayEvent onRayStayEvent;

		public UnityEvent onRayDownEvent;
		public UnityEvent onRayUpEvent;
		public UnityEvent onConfirmEvent;

		public UnityEvent onBindEvent;
		public UnityEvent onUnbindEvent;

		/// <summary>
		/// Keyed by device ID, so a repeated RayIn from the same device counts once.
		/// </summary>
		HashSet<int> activeRaySet = new HashSet<int>();
		int activeRayCount
		{
			get
			{
				return activeRaySet.Count;
			}
		}

		bool isAlive;
		bool isPressed;
		/// <summary>
		/// The device whose RayStay calls are passed on; 0 means none.
		/// </summary>
		int lasyRayDeviceId;

		protected override void Awake()
		{
			base.Awake();

			// Only logs; Awake continues with both flags set.
			if (highPriority && lowPriority)
			{
				Debug.LogErrorFormat("RayInputReaction.Awake() this object have both high and low priority. name={0}", this.gameObject.name);
			}
		}

		protected override void Start()
		{
			base.Start();
			Start_SetSorting();
		}

		/// <summary>
		/// Looks at this object's Renderer first. If there is none and deep search is on, it tries
		/// a Renderer in the parents and then a Canvas in the parents, where GetComponentInParent
		/// also checks this object. With nothing found, the Inspector values are kept.
		/// </summary>
		private void Start_SetSorting()
		{
			if (autoSetSurfaceSorting)
			{
				Renderer renderer = this.GetComponent<Renderer>();
				if (renderer != null)
				{
					SurfaceSortingLayer = renderer.sortingLayerID;
					surfaceSortingOrder = renderer.sortingOrder;
				}
				else if (autoSetDeepSearch)
				{
					renderer = this.GetComponentInParent<Renderer>();
					if (renderer != null)
					{
						SurfaceSortingLayer = renderer.sortingLayerID;
						surfaceSortingOrder = renderer.sortingOrder;
						return;
					}

					Canvas canvas = this.GetComponentInParent<Canvas>();
					if (canvas != null)
					{
						SurfaceSortingLayer = canvas.sortingLayerID;
						surfaceSortingOrder = canvas.sortingOrder;
						return;
					}
				}
			}
		}

		//--------------------------
		//public functions
		//--------------------------
		void OnEnable()
		{
			isAlive = true;
			// Ray state is dropped on enable and disable without firing onRayOutEvent, so a
			// reaction disabled under a ray gets no out event.
			activeRaySet.Clear();
		}

		void OnDisable()
		{
			isAlive = false;
			activeRaySet.Clear();
		}

		void OnDestroy()
		{
			isAlive = false;
		}

		public void RayIn(int deviceId)
		{
			activeRaySet.Add(deviceId);

			// onRayInEvent fires for every device that enters, unlike RayOut, which fires only for
			// the last one to leave.
			onRayInEvent.Invoke();
			lasyRayDeviceId = deviceId;
		}

		public void RayOut(int deviceId)
		{
			activeRaySet.Remove(deviceId);

			// Example: with devices 1 and 2 in, RayOut(1) leaves a count of 1 and fires nothing.
			// RayOut(2) brings the count to 0 and fires onRayUpEvent if the reaction was pressed,
			// then onRayOutEvent.
			if (activeRayCount == 0)
			{
				//only invoke out event when the ray count is 0
				if (isPressed)
				{
					isPressed = false;
					onRayUpEvent.Invoke();
				}
				onRayOutEvent.Invoke();
			}

			if (activeRaySet.Count > 0)
			{
				// Picks whichever remaining ID the set enumerates last.
				lasyRayDeviceId = activeRaySet.Last();
			}
			else
			{
				lasyRayDeviceId = 0;
			}
		}

		public void RayStay(int deviceId, Vector3 stayPosition)
		{
			// RayStay from any device other than lasyRayDeviceId is dropped, so only one device
			// drives the stay position.
			if (activeRaySet.Count > 0 && lasyRayDeviceId == deviceId)//only use last stay.
			{
				onRayStayEvent.Invoke(stayPosition);
			}
		}

		public void RayDown()
		{
			isPressed = true;
			onRayDownEvent.Invoke();
		}

		public void RayUp()
		{
			isPressed = false;
			onRayUpEvent.Invoke();
		}

		public void Confirm()
		{
			onConfirmEvent.Invoke();
		}

		public void Bind()
		{
			onBindEvent.Invoke();
		}

		public void Unbind()
		{
			onUnbindEvent.Invoke();
		}

		#region HashSet recycle
		public static HashSet<RayInputReaction> RequestHashSet()
		{
			var set = ObjectPoolSystem.RetrieveFromPooling<HashSet<RayInputReaction>>();
			// The pool may return null, so a new set is created in that case.
			if (set == null)
			{
				set = new HashSet<RayInputReaction>();
			}
			return set;
		}

		public static void RecycleHashSet(HashSet<RayInputReaction> set)
		{
			// Cleared before pooling so the next request gets an empty set.
			set.Clear();
			ObjectPoolSystem.AddToPooling(typeof(HashSet<RayInputReaction>), set);
		}

		#endregion

		public static bool IsReactionAlive(RayInputReaction target)
		{
			// ReferenceEquals skips Unity's overloaded equality, so a destroyed component still
			// reaches isAlive, which OnDestroy has set to false.
			if (ReferenceEquals(target, null))
			{
				return false;
			}

			return target.isAlive;
		}
	} //public class RayInputReaction
}
