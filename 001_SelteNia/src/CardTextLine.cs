/*
 * A single key and value row on a card. Each Load overload sets the key and either sets the value
 * directly, formats a float into it, or hides the value for a label-only row.
 */
using TMPro;
using UnityEngine;

public class CardTextLine : MonoBehaviour {
    public TMP_Text KeyText;
        public TMP_Text ValueText;

        public void Load(string key, string value) {
            KeyText.SetText(key);
            ValueText.SetText(value);
        }

        public void Load(string key, string valueFormat, float value) {
            KeyText.SetText(key);
            ValueText.SetText(valueFormat, value);
        }

        public void Load(string label) {
            KeyText.SetText(label);
            ValueText.gameObject.SetActive(false);
        }
}
