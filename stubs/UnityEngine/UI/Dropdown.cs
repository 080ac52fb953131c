// Stand-in for UnityEngine.UI.Dropdown: options, value with change event, caption, and a list opened from the template plus a click blocker, made and removed through overridable methods.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private Text m_ItemText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] private GameObject m_Dropdown;
        [NonSerialized] private GameObject m_Blocker;
        [NonSerialized] private List<Toggle> m_Items;

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value; RefreshShownValue(); }
        }

        /// <summary>Setting a different value (with options present) clamps it, shows it and raises onValueChanged.</summary>
        public int value { get => m_Value; set => Set(value, true); }

        /// <summary>Stand-in: whether the list is open.</summary>
        public bool IsExpanded => m_Dropdown != null;

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data != null ? data.image : null;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        protected override void Awake()
        {
            base.Awake();
            if (m_Template != null) m_Template.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            ImmediateDestroyDropdownList();
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        /// <summary>Opens the list (a copy of the template beside it, one copy of its item Toggle per option, a blocker under the root canvas); does nothing when inactive, not interactable or already open.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            Canvas rootCanvas = parentCanvas != null ? parentCanvas.rootCanvas : null;

            if (m_Template != null) m_Template.gameObject.SetActive(true);
            // With no template this stub builds a bare, empty list under the dropdown; Unity's
            // Show instead logs a template error and opens nothing when the template is missing or
            // invalid.
            m_Dropdown = CreateDropdownList(m_Template != null ? m_Template.gameObject : null);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            if (m_Template != null)
            {
                m_Dropdown.transform.SetParent(m_Template.parent, false);
                m_Template.gameObject.SetActive(false);
                if (rootCanvas != null)
                {
                    Canvas listCanvas = m_Dropdown.GetComponent<Canvas>();
                    if (listCanvas == null) listCanvas = m_Dropdown.AddComponent<Canvas>();
                    listCanvas.overrideSorting = true;
                    listCanvas.sortingOrder = 30000;
                    if (m_Dropdown.GetComponent<GraphicRaycaster>() == null) m_Dropdown.AddComponent<GraphicRaycaster>();
                }
            }

            // Unlike Unity, the list is only parented beside the template: it is not resized to
            // fit its items, kept inside the root canvas or faded in.
            m_Items = new List<Toggle>();
            Toggle itemTemplate = m_Dropdown.GetComponentInChildren<Toggle>(true);
            if (itemTemplate != null)
            {
                for (int i = 0; i < m_Options.Count; i++)
                {
                    GameObject go = Instantiate(itemTemplate.gameObject, itemTemplate.transform.parent, false);
                    go.name = "Item " + i + ": " + m_Options[i].text;
                    go.SetActive(true);
                    Toggle toggle = go.GetComponent<Toggle>();
                    toggle.SetIsOnWithoutNotify(i == m_Value);
                    Text label = go.GetComponentInChildren<Text>(true);
                    if (label != null) label.text = m_Options[i].text;
                    toggle.onValueChanged.AddListener(on => OnSelectItem(toggle));
                    m_Items.Add(toggle);
                }
                itemTemplate.gameObject.SetActive(false);
            }

            if (rootCanvas != null) m_Blocker = CreateBlocker(rootCanvas);
        }

        /// <summary>Closes the list and the blocker at once, then selects the dropdown.</summary>
        public void Hide()
        {
            // Unity fades the list out and destroys it after a short delay, while this stub
            // destroys it within this call.
            ImmediateDestroyDropdownList();
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            Select();
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            if (template != null) return Instantiate(template);
            var list = new GameObject("Dropdown List");
            list.AddComponent<RectTransform>();
            list.transform.SetParent(transform, false);
            return list;
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);

        /// <summary>A transparent full-size button under the root canvas, just below the list: a click outside the list hides it.</summary>
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = new GameObject("Blocker");
            RectTransform rt = blocker.AddComponent<RectTransform>();
            rt.SetParent(rootCanvas.transform, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            Canvas blockerCanvas = blocker.AddComponent<Canvas>();
            blockerCanvas.overrideSorting = true;
            blockerCanvas.sortingOrder = 29999;
            blocker.AddComponent<GraphicRaycaster>();
            blocker.AddComponent<Image>().color = Color.clear;
            blocker.AddComponent<Button>().onClick.AddListener(Hide);
            return blocker;
        }

        protected virtual void DestroyBlocker(GameObject blocker) => Destroy(blocker);

        private void ImmediateDestroyDropdownList()
        {
            m_Items = null;
            if (m_Dropdown != null) DestroyDropdownList(m_Dropdown);
            m_Dropdown = null;
        }

        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.SetIsOnWithoutNotify(true);
            int index = m_Items != null ? m_Items.IndexOf(toggle) : -1;
            if (index >= 0) value = index;
            Hide();
        }
    }
}
