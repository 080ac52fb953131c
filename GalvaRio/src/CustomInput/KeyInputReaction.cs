/*
 * Links action names to four kinds of key events: down, up, click and hold. Awake turns serialized
 * parallel lists into four dictionaries, pairing each event with the action name at the same
 * index. After that, the add and remove methods change listeners by name, and KeyDown, KeyUp,
 * KeyClick and KeyHold invoke them. The dictionaries exist only after Awake, so every other method
 * depends on Awake having run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace GalvaRio.CustomInput
{
	/// <summary>
	/// 單一Reaction進行多個執行階段的操作
	/// </summary>
	public class KeyInputReaction : InputReaction
	{
		/// <summary>
		/// Lists are used for serializable data structures. 
		/// </summary>
		[SerializeField]
		protected List<string> keyActionList;
		/// <summary>
		/// Index i of each event list belongs to keyActionList[i]. In Awake, a list shorter than
		/// keyActionList is padded with new events, and entries past keyActionList's length are
		/// ignored.
		/// </summary>
		[SerializeField]
		protected List<UnityEvent> keyDownEventList;
		[SerializeField]
		protected List<UnityEvent> keyUpEventList;
		[SerializeField]
		protected List<UnityEvent> keyClickEventList;
		[SerializeField]
		protected List<UnityEvent> keyHoldEventList;

		/// <summary>
		/// These are null until Awake runs, so calling any add, remove or key method before then
		/// throws.
		/// </summary>
		protected Dictionary<string, UnityEvent> inputDownReactionDict;
		protected Dictionary<string, UnityEvent> inputUpReactionDict;
		protected Dictionary<string, UnityEvent> inputClickReactionDict;
		protected Dictionary<string, UnityEvent> inputHoldReactionDict;

		protected override void Awake()
		{
			base.Awake();

			// Each null list is replaced with an empty one so that the count check and the loops
			// below can read Count.
			if (keyActionList == null)
			{
				keyActionList = new List<string>();
			}
			if (keyDownEventList == null)
			{
				keyDownEventList = new List<UnityEvent>();
			}
			if (keyUpEventList == null)
			{
				keyUpEventList = new List<UnityEvent>();
			}
			if (keyClickEventList == null)
			{
				keyClickEventList = new List<UnityEvent>();
			}
			if (keyHoldEventList == null)
			{
				keyHoldEventList = new List<UnityEvent>();
			}

			// Only the click and hold counts are compared, so down and up lists of a different
			// length pass without a log. A mismatch only logs an error, and Awake continues by
			// padding.
			if (keyActionList.Count != keyClickEventList.Count ||
				keyActionList.Count != keyHoldEventList.Count)
			{
				Debug.LogError("KeyInputReaction.Awake(): list count are not the same. Check the settings.");
			}

			#region Init Action_Down_UnityEvent_Dict
			inputDownReactionDict = new Dictionary<string, UnityEvent>();
			// Example: for actions ["Jump","Fire"] with one down event, "Jump" gets that event and
			// "Fire" gets a new empty UnityEvent. A name listed twice in keyActionList makes
			// Dictionary.Add throw ArgumentException.
			for (int i = 0; i < keyActionList.Count; i++)
			{
				if(keyDownEventList.Count > i)
				{
					inputDownReactionDict.Add(keyActionList[i], keyDownEventList[i]);
				}
				else
				{
					inputDownReactionDict.Add(keyActionList[i], new UnityEvent());
				}
			}
			#endregion Init Action_Down_UnityEvent_Dict

			#region Init Action_Up_UnityEvent_Dict
			inputUpReactionDict = new Dictionary<string, UnityEvent>();
			for (int i = 0; i < keyActionList.Count; i++)
			{
				if (keyUpEventList.Count > i)
				{
					inputUpReactionDict.Add(keyActionList[i], keyUpEventList[i]);
				}
				else
				{
					inputUpReactionDict.Add(keyActionList[i], new UnityEvent());
				}
			}
			#endregion Init Action_Up_UnityEvent_Dict

			#region Init Action_Click_UnityEvent_Dict
			inputClickReactionDict = new Dictionary<string, UnityEvent>();
			for (int i = 0; i < keyActionList.Count; i++)
			{
				if (keyClickEventList.Count > i)
				{
					inputClickReactionDict.Add(keyActionList[i], keyClickEventList[i]);
				}
				else
				{
					inputClickReactionDict.Add(keyActionList[i], new UnityEvent());
				}
			}
			#endregion Init Action_Click_UnityEvent_Dict

			#region Init Action_Hold_UnityEvent_Dict
			inputHoldReactionDict = new Dictionary<string, UnityEvent>();
			for (int i = 0; i < keyActionList.Count; i++)
			{
				if (keyHoldEventList.Count > i)
				{
					inputHoldReactionDict.Add(keyActionList[i], keyHoldEventList[i]);
				}
				else
				{
					inputHoldReactionDict.Add(keyActionList[i], new UnityEvent());
				}
			}
			#endregion Init Action_Hold_UnityEvent_Dict
		}

		public void AddClickEvent(string actionName, UnityAction clickEvent)
		{
			if (!inputClickReactionDict.ContainsKey(actionName))
			{
				// Names that Awake did not know are added here, so code can register actions that
				// are missing from the serialized lists.
				inputClickReactionDict[actionName] = new UnityEvent();
			}
			inputClickReactionDict[actionName].AddListener(clickEvent);
		}

		/// <summary>
		/// Both dictionaries always get an entry for the name, but only the non-null actions are
		/// added as listeners.
		/// </summary>
		public void AddKeyDownUpEvent(string actionName, UnityAction downEvent, UnityAction upEvent)
		{
			if (!inputDownReactionDict.ContainsKey(actionName))
			{
				inputDownReactionDict[actionName] = new UnityEvent();
			}
			if (!inputUpReactionDict.ContainsKey(actionName))
			{
				inputUpReactionDict[actionName] = new UnityEvent();
			}

			if (downEvent != null)
			{
				inputDownReactionDict[actionName].AddListener(downEvent);
			}
			if (upEvent != null)
			{
				inputUpReactionDict[actionName].AddListener(upEvent);
			}
		}

		public void AddKeyHoldEvent(string actionName, UnityAction holdEvent)
		{
			if (!inputHoldReactionDict.ContainsKey(actionName))
			{
				inputHoldReactionDict[actionName] = new UnityEvent();
			}
			inputHoldReactionDict[actionName].AddListener(holdEvent);
		}

		public void RemoveClickEvent(string actionName, UnityAction clickEvent)
		{
			// Indexes directly, so removing under a name that is in neither the serialized list
			// nor any add call throws KeyNotFoundException.
			inputClickReactionDict[actionName].RemoveListener(clickEvent);
		}

		public void RemoveKeyDownUpEvent(string actionName, UnityAction downEvent, UnityAction upEvent)
		{
			// Both lookups must succeed; a name present in only one of the two dictionaries throws
			// on the missing one.
			inputDownReactionDict[actionName].RemoveListener(downEvent);
			inputUpReactionDict[actionName].RemoveListener(upEvent);
		}

		public void RemoveKeyHoldEvent(string actionName, UnityAction holdEvent)
		{
			inputHoldReactionDict[actionName].RemoveListener(holdEvent);
		}

		protected override void AutoBind(GameObject inputSource)
		{
			base.AutoBind(inputSource);
			// The base binding runs first, then the key-specific source on the same GameObject
			// registers this reaction.
			inputSource.GetComponent<IInputSource<KeyInputReaction>>().BindReaction(this);
		}

		/// <summary>
		/// 按鍵按下
		/// </summary>
		public void KeyDown(string actionName)
		{
			// Unknown names, and entries whose event is null, do nothing, so callers may send any
			// action name.
			if (inputDownReactionDict.ContainsKey(actionName) && inputDownReactionDict[actionName] != null)
			{
				inputDownReactionDict[actionName].Invoke();
			}
		}

		/// <summary>
		/// 按鍵放開
		/// </summary>
		public void KeyUp(string actionName)
		{
			if (inputUpReactionDict.ContainsKey(actionName) && inputUpReactionDict[actionName] != null)
			{
				inputUpReactionDict[actionName].Invoke();
			}
		}

		/// <summary>
		/// 按鍵按下並放開
		/// </summary>
		public void KeyClick(string actionName)
		{
			if (inputClickReactionDict.ContainsKey(actionName) && inputClickReactionDict[actionName] != null)
			{
				inputClickReactionDict[actionName].Invoke();
			}
		}

		/// <summary>
		/// 按鍵按下並且持續
		/// </summary>
		public void KeyHold(string actionName)
		{
			if (inputHoldReactionDict.ContainsKey(actionName) && inputHoldReactionDict[actionName] != null)
			{
				inputHoldReactionDict[actionName].Invoke();
			}
		}
	} //public class KeyInputReaction
}
