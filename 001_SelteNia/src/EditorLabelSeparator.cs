/*
 * Shows the Inspector-set Label text in its text field once, at Start.
 */
using TMPro;
using UnityEngine;

public class EditorLabelSeparator : MonoBehaviour
{
    public TMP_Text LabelText;

    public string Label;

    void Start()
    {
        LabelText.SetText(Label);
    }
}
