/*
 * Forwards raw screen click positions and drag deltas to two Vector2 events set in the Inspector,
 * and registers with a raw-screen input source in AutoBind.
 */
using UnityEngine;
using UnityEngine.Events;
namespace GalvaRio.CustomInput
{
	public class RawScreenInputReaction : InputReaction
	{
		/// <summary>
		/// A concrete serializable subclass is needed because Unity does not serialize a generic
		/// UnityEvent&lt;Vector2&gt; field directly.
		/// </summary>
		[System.Serializable]
		public class Vector2Event : UnityEvent<Vector2> { }

		public Vector2Event onRawClickEvent;
		public Vector2Event onRawDragEvent;

		/// <summary>
		/// 處理Raw的Click事件
		/// </summary>
		public void RawClick(Vector2 clickPosition)
		{
			onRawClickEvent.Invoke(clickPosition);
		}

		/// <summary>
		/// 處理Raw的Drag事件
		/// </summary>
		public void RawDrag(Vector2 dragDeltaPosition)
		{
			onRawDragEvent.Invoke(dragDeltaPosition);
		}

		protected override void AutoBind(GameObject inputSource)
		{
			base.AutoBind(inputSource);
			inputSource.GetComponent<IInputSource<RawScreenInputReaction>>().BindReaction(this);
		}
	} //public class RawScreenInputReaction
}
