// Stands in for TextMeshPro: texts, input fields and dropdowns holding their state and firing their events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value; }
        /// <summary>
        /// Does nothing in this stub; TextMeshPro's ForceMeshUpdate regenerates the text geometry
        /// and its text info at once.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] ContentType m_ContentType;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] int m_StringPosition;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string value) => SetText(value, false);
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public int stringPosition { get => Mathf.Clamp(m_StringPosition, 0, m_Text.Length); set => m_StringPosition = value; }
        public int caretPosition { get => stringPosition; set => stringPosition = value; }

        void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) return;
            m_Text = value;
            if (notify) onValueChanged.Invoke(m_Text);
        }

        public void ForceLabelUpdate() { }

        /// <summary>
        /// Does nothing in this stub; TextMeshPro's ActivateInputField gives the field keyboard
        /// focus and shows its caret.
        /// </summary>
        public void ActivateInputField() { }

        public override void OnSelect(BaseEventData eventData) => onSelect.Invoke(m_Text);
        public override void OnDeselect(BaseEventData eventData)
        {
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get => m_Text; set => m_Text = value; }
            public OptionData(string text) { m_Text = text; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options.options; set => m_Options.options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => SetValue(value, true); }

        void SetValue(int input, bool notify)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            if (notify) m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>
        /// Does nothing in this stub; TextMeshPro's RefreshShownValue rewrites the caption text and
        /// image for the selected option.
        /// </summary>
        public void RefreshShownValue() { }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);
        public void AddOptions(List<string> options)
        {
            foreach (var o in options) this.options.Add(new OptionData(o));
        }
        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }
    }
}
