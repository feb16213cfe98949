/*
 * Shows one subscribed Steam Workshop item and lets the player open its page or unsubscribe. Load
 * fills in the title, description and owner name, then picks a preview by tag prefix: a track
 * image looked up by title, a car part sprite for a known car model, or nothing. Any exception
 * makes Load return false so the caller can drop the row. RemoveMod unsubscribes, removes the
 * matching cached track or car by title and destroys the row.
 */
using SelteNia;
using Steamworks;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModItem : MonoBehaviour
{
    public Image ModPreviewImage;
    public TMP_Text TitleText;
    public TMP_Text AuthorText;
    public TMP_Text DescriptionText;
    public Button RemoveButton;
    public Button ViewButton;
    private SteamUGCDetails_t mod;

    public bool Load(SteamUGCDetails_t mod)
    {
        try
        {
            this.mod = mod;
            TitleText.SetText(mod.m_rgchTitle);
            DescriptionText.SetText(mod.m_rgchDescription);
            CSteamID author = new CSteamID(mod.m_ulSteamIDOwner);
            // Passing true requests only the name, not the avatar. Only a null name is replaced
            // with an empty string.
            SteamFriends.RequestUserInformation(author, true);
            string authorName = SteamFriends.GetFriendPersonaName(author);
            if (authorName != null)
            {
                AuthorText.SetText(authorName);
            }
            else
            {
                AuthorText.SetText("");
            }
            RemoveButton.onClick.AddListener(RemoveMod);
            ViewButton.onClick.AddListener(ViewMod);
            // Matching is by prefix, so the tag string must begin with Track or Car to get a
            // preview.
            if (mod.m_rgchTags.StartsWith("Track"))
            {
                string cutTitle = mod.m_rgchTitle;
                ModPreviewImage.sprite =
                    CachedResources.LoadTrackImage(cutTitle, false);
            }
            else if (mod.m_rgchTags.StartsWith("Car"))
            {
                // The title is used as the car model name; a miss leaves the preview empty.
                CarSO carModel = CachedResources.GetFactoryOrWorkshopCarByModel(mod.m_rgchTitle);
                if (carModel != null)
                {
                    Debug.LogFormat("Loading workshop car model: {0}", carModel.Model); 
                    ModPreviewImage.sprite = CachedResources.GetCarPartSprite(carModel.GraphicsType, "Preview");
                }
                else
                {
                    ModPreviewImage.sprite = null;
                }
            }
            else
            {
                ModPreviewImage.sprite = null;
            }
            return true;
        } catch (Exception e)
        {
            // The warning is always logged, and the full exception is logged as well unless debug
            // mode is on.
            Debug.LogWarningFormat("Could not load mod: {0}: {1}", mod.m_rgchTitle, e.Message);
            if (!GameRuntime.GetBool(Const.DebugMode))
                Debug.LogException(e);
        }
        return false;
    }

    private void ViewMod()
    {
        Application.OpenURL(SteamMods.GetModUrl(mod.m_nPublishedFileId));
    }

    private void RemoveMod()
    {
        SteamMods.Unsubscribe(mod);
        // Uses the same prefix rule and title as Load, so the removed cache entry is the one the
        // preview used.
        if (mod.m_rgchTags.StartsWith("Track"))
        {
            CachedResources.RemoveWorkshopTrack(mod.m_rgchTitle);
        }
        else if (mod.m_rgchTags.StartsWith("Car"))
        {
            CachedResources.RemoveWorkshopCar(mod.m_rgchTitle);
        }
        Destroy(gameObject);
    }
}
