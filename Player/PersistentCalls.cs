// This program plays the Unity player's part: listeners set in the inspector (persistent calls) travel
// with a prefab into its copies in Unity; the stand-in's UnityEvent keeps runtime listeners only. A
// prefab part that needs them carries this component, which adds them when its copy wakes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Player
{
    public class PersistentCalls : MonoBehaviour
    {
        [Serializable]
        public class Call
        {
            public Component source;
            public string eventField;
            public Component target;
            public string method;
        }

        public List<Call> calls = new List<Call>();

        /// <summary>
        /// In the prefab: source's UnityEvent field calls target's parameterless method.
        /// </summary>
        public static void Add(Component source, string eventField, Component target, string method)
        {
            Build.Add<PersistentCalls>(source.gameObject).calls.Add(new Call { source = source, eventField = eventField, target = target, method = method });
        }

        private void Awake()
        {
            foreach (Call call in calls)
            {
                UnityEvent unityEvent = (UnityEvent)Build.Get(call.source, call.eventField);
                if (unityEvent == null)
                {
                    unityEvent = new UnityEvent();
                    Build.Set(call.source, call.eventField, unityEvent);
                }
                unityEvent.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.target, call.method));
            }
        }
    }
}
