/*
 * One tile in the paint job list. The view calls SetMetadata, AddListener and SetLocked on each
 * new tile. A click marks the tile selected and passes its name to the stored callback, and
 * MaybeSelect lets the view mark the tile whose name matches.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PaintJobPatternSelectButton : MonoBehaviour
{
    public Image PaintJobImage;
    public Image TopIconImage;
    public GameObject SelectedIcon;
    public GameObject LockedOverlay;
    public GameObject TopIconImageBG;
    public Sprite SteamSprite;
    public Sprite CustomSprite;
    public Sprite LockedSprite;
    Button Button;
    string patternName;
    System.Action<string> onClickAction;

    public void MaybeSelect(string pjname)
    {
        SetSelected(pjname == patternName);
    }

    private void OnDisable()
    {
        // Clears every click listener, so a re-enabled tile responds again only after AddListener.
        Button.onClick.RemoveAllListeners();
    }

    private void Awake()
    {
        Button = GetComponent<Button>();
    }

    public void SetMetadata(bool isCustom, bool isSteam)
    {
        // Steam takes precedence over custom for the corner icon.
        TopIconImageBG.SetActive(isCustom || isSteam);
        if (isSteam)
        {
            TopIconImage.sprite = SteamSprite;
        }
        else if (isCustom)
        {
            TopIconImage.sprite = CustomSprite;
        }
    }

    public void SetLocked(bool locked)
    {
        LockedOverlay.gameObject.SetActive(locked);
        Button.interactable = !locked;
        // The lock icon replaces whatever SetMetadata chose, because the view calls SetLocked
        // after it.
        if (locked)
        {
            TopIconImageBG.SetActive(true);
            TopIconImage.sprite = LockedSprite;
        }
    }

    public void AddListener(string pjname, Action<string> onClick)
    {
        name = "PaintJobPatternSelectButton_" + pjname;
        patternName = pjname;
        onClickAction = onClick;

        Button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (onClickAction != null)
        {
            Debug.Log("Paint job select invocation length: " + onClickAction.GetInvocationList().Length);
            SetSelected(true);
            onClickAction(patternName);
        }
    }

    public void SetSelected(bool s)
    {
        SelectedIcon.SetActive(s);
        // Selecting also moves UI navigation focus onto this tile.
        if (s)
            GameInput.UINavigationCrutch.SelectObject(this.gameObject, false);
    }

}
