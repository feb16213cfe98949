/*
 * One row of the controls list, showing a button name and an action name; rows for even-numbered
 * players swap both backgrounds to the alternate sprites.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControlsContainerItem : MonoBehaviour
{
    [SerializeField]
    Image bg1;
    [SerializeField]
    Image bg2;
    [SerializeField]
    Sprite evenBg1;
    [SerializeField]
    Sprite evenBg2;
    public TMP_Text ActionText;
    public TMP_Text ButtonText;

    void SetEvenSprites()
    {
        bg1.sprite = evenBg1;
        bg2.sprite = evenBg2;
    }

    public void Load(string buttonText, string actionText, bool isForEven)
    {
        if (isForEven)
        {
            SetEvenSprites();
        }
        ActionText.SetText(actionText);
        ButtonText.SetText(buttonText);
    }
}
