/*
 * Builds one avatar card under `Container` for each cached avatar sprite. Cards held by other
 * campaign racers are marked taken, and the current avatar is selected. A button that opens the
 * custom avatar folder is kept after the cards. Each focus change while the menu is switched in
 * schedules a cache reload 3 s later; `Update` then waits until `CachedResources` has finished
 * loading before rebuilding the cards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChooseAvatarMenu : BaseMenu
{
    public AvatarCard AvatarCardPrefab;

    public Transform Container;
    public ZoomableCard OpenAvatarDirButton;

    private bool needsReload = false;

    private void Start()
    {
        OpenAvatarDirButton.InitZoomableCard();
        OpenAvatarDirButton.AddOnClickListener(OpenAvatarDir);
    }

    private void OpenAvatarDir()
    {
        Application.OpenURL(CachedResources.CustomAvatarsDir);
    }

    protected override void OnSwitchedIn()
    {
        LoadAvatarCards();
    }

    void LoadAvatarCards()
    {
        Debug.Log("Loading avatar cards");
        Cleanup ();

        string avatarId = AvatarCard.CurrentAvatar;
        // Outside a campaign `taken` is null and no card is marked taken.
        List<string> taken = Campaign.Current?.TakenAvatars;
        foreach (Sprite s in CachedResources.AllAvatars)
        {
            AvatarCard avatarCard = Instantiate (AvatarCardPrefab);
            avatarCard.transform.SetParent(Container);
            avatarCard.transform.localScale = Vector3.one;
            avatarCard.SetAvatar (s);
            // The player's own avatar is never shown as taken, even when it is in the taken list.
            avatarCard.SetTaken(taken != null && avatarCard.Avatar != avatarId && taken.Contains(avatarCard.Avatar));
            avatarCard.ForceSelect(avatarCard.Avatar == avatarId);
        }
        // New cards are appended as children, so the folder button is moved back to the end after
        // them.
        OpenAvatarDirButton.transform.SetAsLastSibling();
    }

    void Cleanup()
    {
        AvatarCard[] existing = Container.GetComponentsInChildren<AvatarCard> ();
        foreach (AvatarCard existingCard in existing)
            Destroy (existingCard.gameObject);
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (IsSwitchedIn)
        {
            // `Invoke` finds the method by its name string, so renaming `ReloadAvatars` silently
            // stops the reload.
            Invoke("ReloadAvatars", 3);
        }
    }

    private void ReloadAvatars()
    {
        CachedResources.ReloadAvatars();
        needsReload = true;
    }

    void Update()
    {
        if (needsReload)
        {
            Debug.Log("In update, needs reload");
            // This is polled every frame; `needsReload` stays set until the cache has finished
            // loading.
            if (CachedResources.IsLoading)
            {
                Debug.Log("In update, cache reloading, returning ");
                return;
            }
            Debug.Log("In update, cache reloaded, wn't need reload anymore ");
            LoadAvatarCards();
            needsReload = false;
        }
    }

    void OnEnable()
    {
        SubscribeMenuEvents();
    }

    void OnDisable()
    {
        UnsubscribeMenuEvents();
    }
}
