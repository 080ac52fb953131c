/*
 * Makes a target transform follow the position and rotation of a grabbing transform on every frame
 * while a grab is active. GrabOn stores the source and, when the source is not null, sets the grab
 * flag and fires onGrabOnEvent. GrabRelease clears the source and the flag and fires
 * onReleaseEvent. Update moves the target only while the flag is set, through two virtual steps
 * that a subclass can override.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GalvaRio.CustomInput
{
	[RequireComponent(typeof(Collider))]
	public class GrabInputReaction : InputReaction
	{
		#region public variable
		[SerializeField]
		private Transform targetGrabTransform = null;
		public Rigidbody targetRigidbody;
		public UnityEvent onGrabOnEvent;
		public UnityEvent onReleaseEvent;
		[Space(10)]
		public bool overrideKeyInput;
		public TextAsset newKeyInputDictText;
		public KeyInputReaction newKeyReaction;
		#endregion
		#region private variable
		private Transform grabSourceTransform;
		private bool isGrabing;
		#endregion

		protected override void Start()
		{
			base.Start();
			// When no target is set, the grab moves this object, and the Rigidbody falls back to
			// one on that target.
			if (targetGrabTransform == null)
			{
				targetGrabTransform = this.transform;
			}

			if (targetRigidbody == null && targetGrabTransform != null)
			{
				targetRigidbody = targetGrabTransform.GetComponent<Rigidbody>();
			}
		}

		#region public method
		/// <summary>
		/// 被抓取, 依照頻率會自動更新
		/// </summary>
		public void GrabOn(Transform _grabSourceTransform)
		{
			// A null source is still stored, but it neither starts a grab nor fires onGrabOnEvent.
			grabSourceTransform = _grabSourceTransform;

			if (_grabSourceTransform != null)
			{
				isGrabing = true;
				onGrabOnEvent.Invoke();
			}
		}

		/// <summary>
		/// 取消抓取
		/// </summary>
		public void GrabRelease()
		{
			isGrabing = false;
			grabSourceTransform = null;
			// Fires even if no grab was active.
			onReleaseEvent.Invoke();
		}
		#endregion

		private void Update()
		{
			if (isGrabing)
			{
				Update_GrabPosition();
				Update_GrabRotation();
			}
		}

		/// <summary>
		/// 處理抓取的位置
		/// </summary>
		protected virtual void Update_GrabPosition()
		{
			// Copies the world position directly, so the target snaps onto the source and keeps no
			// offset from where it was grabbed.
			targetGrabTransform.position = grabSourceTransform.position;
		}

		/// <summary>
		/// 處理抓取的旋轉
		/// </summary>
		protected virtual void Update_GrabRotation()
		{
			targetGrabTransform.rotation = grabSourceTransform.rotation;
		}
	}//public class GrabInputReaction
}//namespace GalvaRio.CustomInput
