using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The buy button of the car upgrade menu: tells the menu when it is hovered or selected (to
/// preview the upgrade) and shows whether the upgrade can be bought, is maxed out or is locked.
/// </summary>
public class CarUpgradeBuyButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public GameObject LockIcon;

    Action onHover;
    Action onHoverOut;

    Button Button => GetComponent<Button>();

    public void Initialize(Action onHover, Action onHoverOut)
    {
        this.onHover = onHover;
        this.onHoverOut = onHoverOut;
    }

    public void EnableButton()
    {
        Button.interactable = true;
        SetLocked(false);
    }

    /// <summary>
    /// Nothing to buy (maxed out).
    /// </summary>
    public void DisableButton()
    {
        Button.interactable = false;
        SetLocked(false);
    }

    /// <summary>
    /// The racer's level is too low for the upgrade.
    /// </summary>
    public void LockButton()
    {
        Button.interactable = false;
        SetLocked(true);
    }

    void SetLocked(bool locked)
    {
        if (LockIcon != null)
        {
            LockIcon.SetActive(locked);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) { Hover(); }
    public void OnPointerExit(PointerEventData eventData) { HoverOut(); }
    public void OnSelect(BaseEventData eventData) { Hover(); }
    public void OnDeselect(BaseEventData eventData) { HoverOut(); }

    void Hover()
    {
        if (Button.interactable && onHover != null)
        {
            onHover();
        }
    }

    void HoverOut()
    {
        if (onHoverOut != null)
        {
            onHoverOut();
        }
    }
}
