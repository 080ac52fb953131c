// Stand-in for TextMesh Pro: text components keep text, colour and size on a RectTransform; TMP_InputField keeps text, caret and focus, takes typed text while focused and raises its events. No glyphs are drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MonoBehaviour
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected Color m_fontColor = Color.white;
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public virtual Color color
        {
            get { return m_fontColor; }
            set { m_fontColor = value; }
        }

        public float alpha
        {
            get { return m_fontColor.a; }
            set { m_fontColor.a = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [NonSerialized] private int m_CaretPosition;
        [NonSerialized] private bool m_HasFocus;
        [NonSerialized] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [NonSerialized] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [NonSerialized] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [NonSerialized] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (value == m_Text)
                    return;
                m_Text = value;
                m_CaretPosition = Mathf.Min(m_CaretPosition, m_Text.Length);
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public int caretPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public bool isFocused => m_HasFocus;

        /// <summary>
        /// Focus is taken at once here. TMP_InputField defers activation to its next update, so
        /// there isFocused turns true a frame later.
        /// </summary>
        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !interactable)
                return;
            m_HasFocus = true;
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_HasFocus)
                return;
            m_HasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
            if (clearSelection && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // The frame's typed text goes in at the caret while the field has focus.
        protected virtual void LateUpdate()
        {
            // Input.inputString can hold '\b' for Backspace and '\n' or '\r' for Return. Here they
            // go into the text as characters, whereas TMP_InputField deletes on Backspace and
            // raises onSubmit on Return.
            string typed = Input.inputString;
            if (!m_HasFocus || typed.Length == 0)
                return;
            int caret = m_CaretPosition;
            text = m_Text.Insert(caret, typed);
            m_CaretPosition = caret + typed.Length;
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }
    }
}
