/*
 * Sets the button's preferred layout width from its parent's width, its sibling index and its gap
 * settings, on Start or whenever Recalculate is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideMenuButton : MonoBehaviour
{
    public float WidthMultiplier = 1f;
    public int WidthModifier = 20;
    public int GapModifier = 14;
    public int NumberOfGapsAbove;
    public bool IsHalfSize;
    public void Start()
    {
        Recalculate();
    }

    public void Recalculate()
    {
        RectTransform parent = transform.parent.GetComponent<RectTransform>();
        float parentWidth = parent.sizeDelta.x;
        if (IsHalfSize)
        {
            parentWidth *= 0.8f;
        }
        parentWidth *= WidthMultiplier;
        int gap = GapModifier;
        if (NumberOfGapsAbove > 1)
        {
            gap -= 1;
        }

        // Example: parent width 400, not half size, multiplier 1, sibling index 3, WidthModifier
        // 20, two gaps with a gap of 13: 400 − (60 − 26) = 366.
        float width = parentWidth - (WidthModifier * transform.GetSiblingIndex() - NumberOfGapsAbove * gap);
        GetComponent<LayoutElement>().preferredWidth = width;
    }
}
