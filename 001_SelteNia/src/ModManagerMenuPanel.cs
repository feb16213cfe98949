/*
 * Mod manager menu with track and car sections, each listing subscribed workshop items as ModItem
 * rows. Choosing a section clears its container, waits until Steam downloads and resource loading
 * finish, then adds a row for each item whose tag starts with the section's name. The reload
 * button shows the loading screen, starts downloading subscriptions and fades the screen out once
 * downloading stops. While that check runs, section switches do not stop coroutines, so the
 * fade-out still happens.
 */
using Steamworks;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ModManagerMenuPanel : MenuWithSidePanel
{
    public ModItem ModItemPrefab;
    public Transform TracksParent;
    public Transform CarsParent;
    public Button ReloadModsButton;
    private bool checkingModReload;

    private void Start()
    {
        ReloadModsButton.onClick.AddListener(ReloadMods);
    }

    private void ReloadMods()
    {
        LoadingScreen.Instance.ShowNow();
        SteamMods.DownloadSubscribed();
        StartCoroutine(CheckIfDoneLoading());
    }

    private IEnumerator CheckIfDoneLoading()
    {
        checkingModReload = true;
        // The check waits until ShowNow has actually made the screen visible before it watches
        // downloads and fades out.
        while (!LoadingScreen.Instance.IsVisible)
        {
            Debug.Log("still invisible");
            yield return new WaitForSecondsRealtime(0.1f);
        }
        while (SteamMods.IsDownloading)
        {
            // wait for download to finish
            Debug.LogFormat("Steam still downloading");
            yield return new WaitForSecondsRealtime(0.1f);
        }

        Debug.LogFormat("Fading out");
        LoadingScreen.Instance.FadeOut();
        checkingModReload = false;
    }

    /// <summary>
    /// Entering this menu, like the reload message through DeactivatePanel, selects section 2. That
    /// section loads no list here and goes straight to ActivateSection.
    /// </summary>
    private void OnMenuSwitched(string menuName)
    {
        if (menuName == "Mod Manager Menu")
        {
            Msg.Trigger("msg.on_menu_mods_section", 2);
        }
    }

    private void DeactivatePanel()
    {
        // show select panel
        Msg.Trigger("msg.on_menu_mods_section", 2);
    }

    private IEnumerator LoadItems(string firstTag, Transform container)
    {

        // Old rows are cleared before the wait, so the container stays empty while downloads or
        // loading are still running.
        foreach (ModItem i in container.GetComponentsInChildren<ModItem>())
        {
            Destroy(i.gameObject);
        }
        while (SteamMods.IsDownloading || CachedResources.IsLoading)
        {
            // wait for download to finish
            yield return new WaitForSeconds(0.5f);
        }
        yield return null;
        foreach (SteamUGCDetails_t mod in SteamMods.GetSubscribedItems())
        {
            if (mod.m_rgchTags.StartsWith(firstTag))
            {
                var modItem = Instantiate(ModItemPrefab, container);
                modItem.transform.localScale = new Vector3(1,1,1);
                // Rows whose Load failed are removed. One frame is yielded per matching item, so a
                // long list builds across frames.
                if (!modItem.Load(mod))
                {
                    Debug.LogWarningFormat("Could not load mod item: {0}", mod.m_rgchTitle);
                    Destroy(modItem.gameObject);
                }
                yield return null;
            }
        }
    }
    private void ActivateSectionWrapped(int section)
    {
        // Outside a reload check, this stops the previous section's loading. During a check
        // nothing is stopped, so an earlier list load keeps running alongside the new one.
        if (!checkingModReload)
            StopAllCoroutines();
        if (section == 0)
        {
            StartCoroutine(LoadItems("Track", TracksParent));
        }
        else if (section == 1)
        {
            StartCoroutine(LoadItems("Car", CarsParent));
        }
        ActivateSection(section);
    }

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_switch_menu", OnMenuSwitched);
        Msg.Subscribe("msg.on_menu_mods_section", ActivateSectionWrapped);
        Msg.Subscribe("msg.on_menu_mods_reload", DeactivatePanel);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe("msg.on_switch_menu", OnMenuSwitched);
        Msg.Unsubscribe("msg.on_menu_mods_section", ActivateSectionWrapped);
        Msg.Unsubscribe("msg.on_menu_mods_reload", DeactivatePanel);
    }
}
