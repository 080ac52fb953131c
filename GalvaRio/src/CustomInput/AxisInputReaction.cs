/*
 * Keeps two tables of Unity events indexed by action name, one passing a float value and one
 * passing nothing, so listeners and input code meet only through the name. The add methods create
 * an action's event the first time a listener is added for it. The trigger methods silently skip
 * names that were never registered. AutoBind hands this component to the axis input source found
 * on the given GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace GalvaRio.CustomInput
{
	/// <summary>
	/// Named axis events, kept per action name.
	/// </summary>
	public class AxisInputReaction : InputReaction
	{
		public class AxisValueChangeEvent : UnityEvent<float> { }

		/// <summary>
		/// An entry is created when the first listener is added for a name and is never removed, so
		/// a name whose listeners were all removed still has an empty event here.
		/// </summary>
		protected Dictionary<string, UnityEvent<float>> axisValueChangedEventDict = new Dictionary<string, UnityEvent<float>>();
		protected Dictionary<string, UnityEvent> axisActionEventDict = new Dictionary<string, UnityEvent>();

		public void AddAxisValueChangeEvent(string actionName, UnityAction<float> axisChangeAction)
		{
			if (!axisValueChangedEventDict.ContainsKey(actionName))
			{
				axisValueChangedEventDict.Add(actionName, new AxisValueChangeEvent());
			}
			axisValueChangedEventDict[actionName].AddListener(axisChangeAction);
		}

		public void AddAxisActionEvent(string actionName, UnityAction axisAction)
		{
			if (!axisActionEventDict.ContainsKey(actionName))
			{
				axisActionEventDict.Add(actionName, new UnityEvent());
			}
			axisActionEventDict[actionName].AddListener(axisAction);
		}

		/// <summary>
		/// The remove methods index the table directly, so a name that never had a listener added
		/// throws KeyNotFoundException instead of being ignored.
		/// </summary>
		public void RemoveAxisValueChangedEvent(string actionName, UnityAction<float> axisChangeAction)
		{
			axisValueChangedEventDict[actionName].RemoveListener(axisChangeAction);
		}

		public void RemoveAxisActionEvent(string actionName, UnityAction axisAction)
		{
			axisActionEventDict[actionName].RemoveListener(axisAction);
		}

		/// <summary>
		/// 當需要通知Axis變化時候呼叫
		/// </summary>
		public void AxisValueChanged(string actionName, float newValue)
		{
			// An unknown name does nothing, so code can report axis changes for actions that
			// nothing listens to.
			if(axisValueChangedEventDict.ContainsKey(actionName) && axisValueChangedEventDict[actionName] != null)
			{
				axisValueChangedEventDict[actionName].Invoke(newValue);
			}
		}

		/// <summary>
		/// 當需要通知Axis變化時候呼叫
		/// </summary>
		public void AxisActionTrigger(string actionName)
		{
			if(axisActionEventDict.ContainsKey(actionName) && axisActionEventDict[actionName] != null)
			{
				axisActionEventDict[actionName].Invoke();
			}
		}

		protected override void AutoBind(GameObject inputSource)
		{
			base.AutoBind(inputSource);
			// Runs the base binding first, then finds the axis-specific source interface on the
			// same GameObject and registers this reaction with it.
			inputSource.GetComponent<IInputSource<AxisInputReaction>>().BindReaction(this);
		}
	}
}
