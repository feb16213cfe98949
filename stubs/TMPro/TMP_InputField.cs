// Stand-in for TextMeshPro's TMP_InputField (TMPro is not available here): a Selectable that keeps its text; a change
// of the text invokes onValueChanged; selecting it focuses it and invokes onSelect, deselecting a focused field
// invokes onEndEdit. No keyboard typing is read.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        string textValue = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public bool isFocused { get; private set; }

        public string text
        {
            get => textValue;
            set
            {
                string v = value ?? "";
                if (textValue == v) return;
                textValue = v;
                onValueChanged.Invoke(v);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(textValue);
            isFocused = true;
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (isFocused)
            {
                isFocused = false;
                onEndEdit.Invoke(textValue);
            }
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            isFocused = false;
            base.OnDisable();
        }
    }
}
