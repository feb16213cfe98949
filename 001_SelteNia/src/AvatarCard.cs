/*
 * Avatar picker card. Clicking a card not marked taken stores its sprite in the static Selected
 * and switches to "Add Racer Menu", which uses that sprite and clears it. SetAvatar names the card
 * after the sprite and marks workshop or custom avatars with an icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarCard : ZoomableCard {
    /// <summary>
    /// Shared by all cards: the pending picked sprite and the avatar name currently on the racer
    /// form.
    /// </summary>
    public static Sprite Selected;
    public static string CurrentAvatar;

    public GameObject TakenOverlay;
    public GameObject CustomIconBG;
    public Image CustomIcon;
    public Sprite CustomImageSprite;
    public Sprite SteamSprite;
    public Image AvatarImage;
    public string Avatar;

    private bool isTaken;

    void Start() {
        InitZoomableCard();
        AddOnClickListener(SelectAvatar);
    }

    public void ForceSelect(bool yes) {
        KeepSelected = yes;
        if (yes)
            Select();
        else
            Deselect();
    }

    public void SetTaken(bool taken) {
        isTaken = taken;
        TakenOverlay.SetActive(taken);
    }

    public void SetAvatar(Sprite s) {
        Avatar = s.name;
        name = string.Format("AvatarCard_{0}", Avatar);
        AvatarImage.sprite = s;

        bool isCustom = CachedResources.IsAvatarCustom(Avatar);
        bool isFromWorkshop = Avatar.StartsWith("_Workshop_");
        CustomIconBG.SetActive(isCustom);
        // A "_Workshop_" avatar gets the Steam icon even when it is also custom. The icon
        // background shows only when CachedResources reports the avatar as custom.
        if (isFromWorkshop) {
            CustomIcon.sprite = SteamSprite;
        } else if (isCustom) {
            CustomIcon.sprite = CustomImageSprite;
        }
    }

    private void SelectAvatar() {
        if (!isTaken) {
            Selected = AvatarImage.sprite;
            Msg.Trigger("msg.on_switch_menu", "Add Racer Menu");
        }
    }
}
