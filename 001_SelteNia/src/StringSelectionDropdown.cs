/*
 * Links a TextMeshPro dropdown to the message system. Options come from a message or from the
 * Inspector list. User picks are sent on ValueMessage as the option string. SetValueMessage
 * selects an entry without sending it back out. With IsFirstOptionNull, a "None" entry at index 0
 * stands for an empty string and shifts every real option down by one.
 */
using TMPro;
using UnityEngine;

public class StringSelectionDropdown : MonoBehaviour
{
    public TMP_Text TitleLabelText;
    public TMP_Text ValueLabelText;
    public TMP_Dropdown Dropdown;
    public string OptionsInitMessage;
    public string ValueMessage;
    public string SetValueMessage;
    public string Title;
    public string[] Options;
    public bool IsFirstOptionNull = false;

    /// <summary>
    /// True while OnSetValue changes the dropdown, so the onValueChanged call this causes is
    /// ignored.
    /// </summary>
    private bool isValueInit;

    void Start()
    {
        TitleLabelText.SetText(Title);

        // If there is no options message, populate from static list.
        if (string.IsNullOrWhiteSpace(OptionsInitMessage))
        {
            // Without an options message, the options set up in the Inspector are copied, and
            // "None" is put first in the dropdown when enabled.
            var optionsLength = Dropdown.options.Count;
            Options = new string[optionsLength];

            for (int i = 0; i < optionsLength; i++)
            {
                Options[i] = Dropdown.options[i].text;
            }

            if (IsFirstOptionNull)
            {
                // Inserted after the copy, so Options holds no "None" entry and matches the offset
                // used in OnValueChanged.
                Dropdown.options.Insert(0, new TMP_Dropdown.OptionData("None"));
                Dropdown.RefreshShownValue();
            }
        }
    }

    void OnInitOptions(string[] options)
    {
        Options = options;
        // Options is kept without "None", so its indices are one less than the dropdown's when
        // IsFirstOptionNull is set.
        Dropdown.ClearOptions();
        if (IsFirstOptionNull)
        {
            Dropdown.AddOptions(new System.Collections.Generic.List<string>() { "None" });
        }
        Dropdown.AddOptions(new System.Collections.Generic.List<string>(options));
    }

    void OnValueChanged(int val)
    {
        if (isValueInit) // This is not user input. Exit.
        {
            return;
        }

        // With "None" first and options [A, B], dropdown index 2 becomes 1 and sends "B"; index 0
        // becomes -1 and sends an empty string.
        if (IsFirstOptionNull)
        {
            --val;
        }

        if (val == -1)
        {
            Msg.Trigger(ValueMessage, "");
            return;
        }

        Msg.Trigger(ValueMessage, Options[val]);
    }

    void OnSetValue(string val)
    {
        isValueInit = true;

        if (IsFirstOptionNull && string.IsNullOrWhiteSpace(val))
        {
            Dropdown.value = 0;
        }
        else
        {
            // A value not found in Options falls back to index 0, the first real option.
            int index = 0;
            for (int i = 0; i < Options.Length; i++)
            {
                if (Options[i] == val)
                {
                    index = i;
                    break;
                }
            }

            // Add 1 since dropdown options are offset by null.
            Dropdown.value = IsFirstOptionNull ? index + 1 : index;
        }
        isValueInit = false;
    }

    void OnEnable()
    {
        Dropdown.onValueChanged.AddListener(OnValueChanged);
        if (!string.IsNullOrWhiteSpace(OptionsInitMessage))
        {
            Msg.Subscribe<string[]>(OptionsInitMessage, OnInitOptions);
        }
        if (!string.IsNullOrWhiteSpace(SetValueMessage))
        {
            Msg.Subscribe<string>(SetValueMessage, OnSetValue);
        }
    }

    void OnDisable()
    {
        if (!string.IsNullOrWhiteSpace(SetValueMessage))
        {
            Msg.Unsubscribe<string>(SetValueMessage, OnSetValue);
        }
        if (!string.IsNullOrWhiteSpace(OptionsInitMessage))
        {
            Msg.Unsubscribe<string[]>(OptionsInitMessage, OnInitOptions);
        }
    }
}
