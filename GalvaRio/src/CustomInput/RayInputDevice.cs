/*
 * Casts a ray along this transform's forward direction each frame and turns the hits into calls on
 * RayInputReaction components: RayIn and RayOut as hits appear and vanish, RayStay for the
 * front-most hit, and enter, stay and exit on an optional cursor. The front-most live hit is
 * tracked as activeTopReaction. A confirm key release, an extra button, or the cursor's gaze delay
 * timer confirms that reaction and binds it. Binding a reaction that is not yet bound first
 * unbinds those already bound. Disabling the component sends RayOut to every remembered hit and
 * unbinds everything.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using GalvaRio.ObjectPool;

namespace GalvaRio.CustomInput
{
	public class RayInputDevice : InputDevice, IInputSource<RayInputReaction>
	{
		/// <summary>
		/// Radius of the area checked around the ray for nearby reactions when detectRayNear is on.
		/// </summary>
		private const float AREA_DETECTION_RADIUS = 0.6f;
		/// <summary>
		/// Total angle in degrees that the forward direction must turn, summed frame by frame,
		/// before gaze click is allowed again under click protection.
		/// </summary>
		private const float GAZE_THREADSHOLD_DEGREE = 1.0f;

		//--------------------------
		//Inputdevice settings
		//--------------------------
		protected HashSet<RayInputReaction> bindedReactionSet; //內部紀錄綁定中的物件, 當RayInput被Destroy或Diasble之後也會解除這些綁定

		//--------------------------
		//RayInputDevice settings
		//--------------------------
		[SerializeField]
		float rayLength = 100;
		[SerializeField]
		LayerMask includedLayers;
		[SerializeField]
		RayCursorBase cursor;

		[Header("Gaze Delay Click")]
		[SerializeField]
		bool enableGazeDelayClick = false;
		[SerializeField]
		bool enableGazeClickProtection;
		[SerializeField]
		bool enableExtraConfirmClick;
		[SerializeField]
		bool detectRayNear = false;

		[Header("Debug")]
		[SerializeField]
		bool showDebugRay = false;

		bool gazeDelayClickable; //Only false when forbidden to start gaze click
		bool isCursorExist; //有時候UnityObject會有一種「不存在但又用oObject.ReferenceEquals(null)檢查卻不是null」的狀況, 直接把這個檢查存成bool值避免掉這個問題。
		/// <summary>
		/// The front-most live reaction under the ray; it receives cursor feedback, RayStay,
		/// RayDown, RayUp and Confirm.
		/// </summary>
		RayInputReaction activeTopReaction = null;
		/// <summary>
		/// Filled by the raycast each frame; lastInputReaction keeps the previous frame's hits so
		/// the two can be compared for enter and exit.
		/// </summary>
		HashSet<RayInputReaction> activeInputReaction;
		HashSet<RayInputReaction> lastInputReaction;
		HashSet<RayInputReaction> activeNearInputReaction;
		[SerializeField]
		int lastNearCount = 0;

		//--------------------------
		//cached vars for update hot path 
		//--------------------------
		RayInputReaction firstGIR; //檢查第一個射到的GIR, 如果全部都是null才是null
		Vector3 firstGIRPoint = Vector3.zero; //檢查第一個射到的座標, 如果全部都是null才是Vector3.zero

		/// <summary>
		/// Set between confirm key down and up. The TopSwitched flag records that the top reaction
		/// changed while the key was held, so that the release does not confirm the new target.
		/// </summary>
		bool isGazeInputDown;
		bool isGazeInputDown_TopSwitched;
		//--------------------------
		//public methods
		//--------------------------
		protected override void Awake()
		{
			base.Awake();
			//RayInputReaction settings
			activeInputReaction = new HashSet<RayInputReaction>();
			lastInputReaction = new HashSet<RayInputReaction>();
			//Inputdevice settings
			bindedReactionSet = new HashSet<RayInputReaction>();
			activeNearInputReaction = new HashSet<RayInputReaction>(); //這個方法會有點耗效能, 預設不會啟用
			//cursor settings
			if (cursor != null)
			{
				// Removing before adding leaves exactly one subscription of GazeClickConfirm.
				cursor.gazeClickConfirmEvent -= GazeClickConfirm;
				cursor.gazeClickConfirmEvent += GazeClickConfirm;
				isCursorExist = true;
			}
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			//啟動時初始化
			SetEnableGazeClick(enableGazeDelayClick);
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			//解除元件機制啟用時,解除所有binding
			ClearAllReaction();
		}

		protected override void ClearAllReaction()
		{
			// The order matters: every previous hit gets RayOut, then the set is emptied so those
			// objects count as new hits on the next enable, then the cursor leaves the top
			// reaction, and only then are bindings dropped.
			ReleaseGazeInputReaction(lastInputReaction);
			lastInputReaction.Clear();
			ClearTopReaction();

			//clear all reaction
			foreach (var reaction in bindedReactionSet)
			{
				reaction.Unbind();
			}
			this.ClearBindedReaction<RayInputReaction>();
		}

		protected void ClearTopReaction()
		{
			// The cursor is told only when the top reaction is still alive, but activeTopReaction
			// is cleared in every case.
			if (RayInputReaction.IsReactionAlive(activeTopReaction) && isCursorExist)
			{
				if (enableGazeDelayClick)
				{
					cursor.StopGazeClickDelay();
				}
				cursor.CursorExit(activeTopReaction);
			}
			activeTopReaction = null;
		}

		private void ReleaseGazeInputReaction(HashSet<RayInputReaction> girSet)
		{
			foreach (var reaction in girSet)
			{
				reaction.RayOut(deviceID);
			}
		}

		/// <summary>
		/// 設定新的渲染器. 如果為null會自動變成disable.
		/// </summary>
		public void SetNewCursor(RayCursorBase newCursor)
		{
			if (cursor == newCursor)
			{
				// Setting the same cursor again skips re-enabling it.
				return;
			}

			if (cursor != null)
			{
				cursor.gazeClickConfirmEvent -= GazeClickConfirm; //remove delay click first.
			}

			cursor = newCursor;
			isCursorExist = cursor != null;
			if (isCursorExist)
			{
				cursor.gazeClickConfirmEvent += GazeClickConfirm; //add delay click after set.
			}

			// With a null cursor, isCursorExist turns false, so every update step skips cursor
			// calls, and SetEnableCursor returns at once.
			SetEnableCursor(true);
		}

		public void SetEnableCursor(bool shouldOn)
		{
			if (cursor == null) return;
			if (shouldOn)
			{
				cursor.EnableCursor();
			}
			else
			{
				cursor.DisableCursor();
			}
		}

		public void SetAutoHideCursor(bool shouldAutoHide)
		{
			if (cursor == null) return;
			cursor.SetCursorAutoHide(shouldAutoHide);
		}

		//--------------------------
		//Binding機制
		//--------------------------
		protected override HashSet<T> GetBindedReactionSet<T>()
		{
			// The as cast gives null for any T other than RayInputReaction.
			return bindedReactionSet as HashSet<T>;
		}

		public void BindReaction(RayInputReaction reaction)
		{
			// Binding is ignored while the device is disabled and for a null reaction.
			if (!this.isActiveAndEnabled || ReferenceEquals(reaction, null)) return;

			if (bindedReactionSet.Contains(reaction))
			{
				// An already bound reaction stays in the set; onBindEvent fires again only when
				// that reaction has duplicateBind set.
				if(reaction.duplicateBind) reaction.Bind(); //為了狀態正常，強制呼叫不遵守 binding 機制，讓要求一定要重複 set
				return;
			}

			// UnbindReactionBase must remove the element from bindedReactionSet, because the loop
			// reads First() again until the set is empty or its first element is null.
			while (bindedReactionSet.Count > 0 && !ReferenceEquals(bindedReactionSet.First(), null))
			{
				UnbindReaction(bindedReactionSet.First());
			}

			this.BindReactionBase<RayInputReaction>(reaction);
			reaction.Bind();
		}

		public void UnbindReaction(RayInputReaction reaction)
		{
			this.UnbindReactionBase<RayInputReaction>(reaction);
			// Unbind fires whether or not the reaction was in the set.
			reaction.Unbind();
		}

		protected override void RefreshAllReaction()
		{
			this.RefreshBindedReaction<RayInputReaction>();
		}		

		//--------------------------
		// Update機制
		//--------------------------
		private void Update()
		{
			if (isPause)
			{
				return;
			}

			// The raycast runs first because every later step reads firstGIR and
			// activeInputReaction. The enter and exit comparison runs after the top-reaction step
			// because it overwrites lastInputReaction with this frame's hits.
			Update_CastRay();
			if (detectRayNear)
			{
				Update_CastRayArea();
				Update_RayAreaReaction();
			}
			Update_TopReaction();
			Update_ReactionChange();
			Update_ConfirmClickDetection(); //在trigger以外的觸發確認機制
		}

		private void Update_CastRay()
		{
			Ray ray = new Ray(transform.position, transform.forward);

			// Both are reset before the cast so that a frame with no hit leaves null and
			// Vector3.zero.
			firstGIR = null;
			firstGIRPoint = Vector3.zero;
			InputUtility.GetRaycastResult(
				ray, 
				rayLength, 
				includedLayers, 
				ref activeInputReaction, 
				out firstGIR, 
				out firstGIRPoint, 
				showDebugRay);
		}


		private void Update_CastRayArea()
		{
			//檢查游標一定範圍內的內可以互動的元件
			InputUtility.GetRayApprochResult(
				new Ray(transform.position, transform.forward),
				rayLength,
				AREA_DETECTION_RADIUS,
				includedLayers,
				ref activeNearInputReaction,
				false);
		}

		private void Update_RayAreaReaction()
		{
			//遊標附近有元件時要做什麼
			int count = activeNearInputReaction.Count;
			// Example: a count going from 0 to 2 sends CursorApproaching once, 2 to 3 sends
			// nothing, and 3 to 0 sends CursorDistancing.
			if (count != lastNearCount && isCursorExist)
			{
				if (count > 0)
				{
					cursor.CursorApproaching();
				}
				else
				{
					cursor.CursorDistancing();
				}
			}

			lastNearCount = count;
		}

		private void Update_TopReaction()
		{
			//處理 top 的 reaction, 觸發Enter之類的。
			if (firstGIR != activeTopReaction)
			{
				if (isCursorExist)
				{
					if (enableGazeDelayClick)
					{
						cursor.StopGazeClickDelay();
					}
					cursor.CursorExit(activeTopReaction);
				}

				activeTopReaction = null;

				if (RayInputReaction.IsReactionAlive(firstGIR))
				{
					activeTopReaction = firstGIR;

					if (isCursorExist)
					{
						cursor.CursorEnter(firstGIR, firstGIRPoint, firstGIR.gazeDelayClickConfirm);
						if (enableGazeDelayClick && gazeDelayClickable && firstGIR.gazeDelayClickConfirm)
						{
							if (firstGIR.gazeDelayClickConfirmUseCustomTime) cursor.StartGazeClickDelay(firstGIR.gazeDelayClickConfirmCustomTimeMS); //if have custom Click Confirm time
							else cursor.StartGazeClickDelay(); //default
						}
					}
				}

				if (isGazeInputDown)
				{
					isGazeInputDown_TopSwitched = true;
				}
			}
			else if (isCursorExist && RayInputReaction.IsReactionAlive(activeTopReaction))
			{
				cursor.CursorStay(activeTopReaction, firstGIRPoint, activeTopReaction.gazeDelayClickConfirm);

				//raystay 的時候把處理滑鼠射到的local座標之後再丟給reaction()
				Vector3 localPoint = activeTopReaction.transform.InverseTransformPoint(firstGIRPoint);
				activeTopReaction.RayStay(deviceID, localPoint);
			}
		}

		private void Update_ReactionChange()
		{
			//其他 reaction 和 trigger 檢查到的一致.
			if (activeInputReaction.Count > 0)
			{
				var enterSet = RayInputReaction.RequestHashSet();

				GalvaRioUtility.HashsetUnion(enterSet, activeInputReaction);
				GalvaRioUtility.HashsetExcept(enterSet, lastInputReaction);

				foreach (var reaction in enterSet)
				{
					reaction.RayIn(deviceID);
				}


				var exitSet = RayInputReaction.RequestHashSet();
				GalvaRioUtility.HashsetUnion(exitSet, lastInputReaction);
				GalvaRioUtility.HashsetExcept(exitSet, activeInputReaction);

				foreach (var reaction in exitSet)
				{
					reaction.RayOut(deviceID);
				}

				RayInputReaction.RecycleHashSet(enterSet);
				RayInputReaction.RecycleHashSet(exitSet);
			}
			else
			{
				// With no hits, every previous hit gets RayOut and the top reaction is cleared.
				ReleaseGazeInputReaction(lastInputReaction);
				ClearTopReaction();
			}

			// This frame's hits become the baseline for the next frame's comparison.
			lastInputReaction.Clear();
			GalvaRioUtility.HashsetUnion(lastInputReaction, activeInputReaction);
		}

		private void Update_ConfirmClickDetection()
		{
			// Runs only when both the extra confirm and gaze delay are on. Because of the else if,
			// a Fire1 release and a left mouse release in the same frame confirm only once.
			if (!enableExtraConfirmClick || !enableGazeDelayClick)
			{
				return;
			}

			if (Input.GetButtonUp("Fire1"))
			{
				GazeClickConfirm();
			}
			else if (Input.GetMouseButtonUp(0))
			{
				GazeClickConfirm();
			}
		}

		//--------------------------
		// Gaze Delay Click
		//--------------------------
		public void SetEnableGazeClick(bool shouldEnable)
		{
			// Clickable is always set to false first, so enabling again restarts the protection
			// wait instead of keeping an earlier state.
			enableGazeDelayClick = shouldEnable;
			SetGazeClickable(false);
			if (shouldEnable)
			{
				SetGazeClickable(true);
			}
		}

		public void SetEnableGazeClickDefaultConfirmButton(bool shouldEnable)
		{
			enableExtraConfirmClick = shouldEnable;
		}

		public void SetConfirmButtonClick(KeyInputReaction keyInputReact)
		{
			keyInputReact.AddKeyDownUpEvent("Confirm", GazeInputDown, GazeInputUp);
		}

		public void RemoveConfirmButtonClick(KeyInputReaction keyInputReact)
		{
			keyInputReact.RemoveKeyDownUpEvent("Confirm", GazeInputDown, GazeInputUp);
		}

		private void SetGazeClickable(bool isOn)
		{
			// With protection on, turning clicking on waits for the coroutine to finish, while
			// turning it off takes effect at once.
			if (isOn && enableGazeClickProtection)
			{
				StartCoroutine(EnableGazeClick_Delay());
			}
			else
			{
				gazeDelayClickable = isOn;
			}
		}

		private IEnumerator EnableGazeClick_Delay()
		{
			// Example: turning 0.3 degrees per frame gives totals of 0.3, 0.6, 0.9 and 1.2, so
			// clicking is allowed after four frames. A view that never moves never allows it.
			float deltaAngle = 0;
			Vector3 lastDir = transform.forward;

			while (deltaAngle < GAZE_THREADSHOLD_DEGREE)
			{
				yield return null;

				deltaAngle += Vector3.Angle(lastDir, transform.forward);
				lastDir = transform.forward;
			}

			gazeDelayClickable = true;
		}

		private void GazeInputDown()
		{
			if (cursor != null) cursor.CursorDown();
			if (activeTopReaction != null) activeTopReaction.RayDown();
			// A later GazeInputUp confirms only if the top reaction did not change in between.
			isGazeInputDown = true;
		}

		private void GazeInputUp()
		{
			if (cursor != null) cursor.CursorUp();
			if (activeTopReaction != null) activeTopReaction.RayUp();

			isGazeInputDown = false;

			if (!isGazeInputDown_TopSwitched) //no early return, need to reset boolean value.
			{
				GazeClickConfirm();
			}
			else
			{
				isGazeInputDown_TopSwitched = false;
			}
		}

		private void GazeClickConfirm()
		{
			// Does nothing while paused; a confirm is honoured only when the top reaction is still
			// alive, whether or not it is still under the cursor.
			if (isPause)
			{
				return;
			}

			//當游標不在元件上時候, 如果按下確認, 按鈕會派送confirm事件停止遊標計時, 因此把事件檢查處理修改成這樣
			//主要是放開的時候要對active comp做confirm 檢查, 檢查重點是comp是否還存在 ExceEvents中, 並非確認還在不在遊標下
			if (RayInputReaction.IsReactionAlive(activeTopReaction))
			{
				activeTopReaction.Confirm();

				// The confirmed reaction becomes the bound one, which unbinds any other bound
				// reaction.
				BindReaction(activeTopReaction);

				//為了如果rect被異常disable時候還能把錯誤地deley click停止
				if (enableGazeDelayClick)
				{
					if (isActiveAndEnabled)
					{
						if (isCursorExist)
						{
							cursor.CursorExit(activeTopReaction);
						}

						// Restarting protection means the next gaze click waits until the view
						// turns by the threshold again.
						if (enableGazeClickProtection)
						{
							SetGazeClickable(false);
							SetGazeClickable(true);
						}
					}
				}
			}
		}

		//--------------------------
		// Utilities
		//--------------------------
		public string GetStatusInfo()
		{
			// Returns the top reaction's GameObject name, for the context-menu debug print.
			if (activeTopReaction != null)
			{
				return "activeTopReaction= " + activeTopReaction.gameObject.name;
			}
			else
			{
				return "activeTopReaction= null";
			}
		}

		[ContextMenu("Debug_PrintStatus")]
		private void Debug_Print()
		{
			Debug.LogWarning(GetStatusInfo());
		}
	}//public class RayInputDevice
}//namespace GalvaRio.CustomInput
