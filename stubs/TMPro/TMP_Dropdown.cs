// Stand-in for TextMeshPro's TMP_Dropdown (TMPro is not available here): a Selectable with a list of options and the
// index of the chosen one; setting another index (kept within the options) invokes onValueChanged. No list is shown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        int valueField;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => valueField;
            set
            {
                if (value == valueField || options.Count == 0) return;
                valueField = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(valueField);
            }
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (string s in optionList) options.Add(new OptionData(s));
        }

        // The caption is not drawn here, so there is nothing to refresh.
        public void RefreshShownValue() { }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
        }
    }
}
