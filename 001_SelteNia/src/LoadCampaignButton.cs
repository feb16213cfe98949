/*
 * Fills one row of the saved-campaign list and handles its load and delete buttons. Load must run
 * first with the state, because both handlers read the stored CampaignState. Loading shows the
 * loading screen, loads the state, pops the menu and switches scene. Deleting asks for
 * confirmation only for valid saves; when the last save is gone it returns to the campaign options
 * menu instead of just removing the row.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoadCampaignButton : MonoBehaviour
{
    public TMP_Text CampaignNameText;
    public TMP_Text CampaignDifficultyText;
    public TMP_Text CampaignDateText;
    public TMP_Text CampaignTimeText;
    public Button LoadButton;
    public Button DeleteButton;
    private CampaignState CampaignState;

    public void Load(CampaignState cs)
    {
        this.CampaignState = cs;
        LoadButton.onClick.AddListener(OnLoad);
        DeleteButton.onClick.AddListener(OnDelete);
        CampaignNameText.SetText(cs.Name);
        // Example: season 2, week 5, with the highest human racer at level 7, reads "S2 / W5 /
        // <difficulty title> / LVL 7". With no human racers the level shows 1.
        CampaignDifficultyText.SetText(
            string.Format("S{0} / W{1} / {2} / LVL {3}",
            cs.CurrentSeason, cs.CurrentWeek,
            CampaignDifficultyToggler.DifficultyTitles[cs.DifficultyLevel],
            cs.HumanRacerCount > 0 ? cs.HumanRacers.Max(r => r.Level) : 1));
        // UpdatedAt is read as a Windows file time and converted to local time for both the date
        // and time fields.
        CampaignDateText.SetText(
            System.DateTime
                .FromFileTime(cs.UpdatedAt)
                .ToString("yyyy-MM-dd"));
        CampaignTimeText.SetText(System.DateTime
                .FromFileTime(cs.UpdatedAt)
                .ToString("HH:mm"));
        name = "CampaignLoadButton_" + cs.Name;
        // Finished is checked first, so a save that is both finished and invalid gets the finished
        // tooltip.
        if (cs.IsGameOver)
        {
            LoadButton.interactable = false;
            LoadButton.gameObject.AddComponent<WithTooltip>().Tooltip = "Finished Campaign";
        }
        else if (!cs.IsValid)
        {
            LoadButton.interactable = false;
            LoadButton.gameObject.AddComponent<WithTooltip>().Tooltip = "Incompatible campaign version";
        }
        DeleteButton.name = "CampaignDeleteButton_" + cs.Name;
    }

    private void OnLoad()
    {
        LoadingScreen.Instance.HideProgress();
        LoadingScreen.Instance.ShowNow();
        Campaign.LoadState(CampaignState);
        MenuSwitch.PopMenu();
        Msg.Trigger("msg.on_switch_scene", "Campaign");
    }

    private void OnDelete()
    {
        // Invalid saves are deleted without a prompt. The dialog's callback passes a string, but
        // deletion uses the stored state.
        if (CampaignState.IsValid)
        {
            DialogInput.Instance.ShowReadOnlyDialog("Are you sure you want to delete this campaign?", CampaignState.Name,
                new Action<string>(OnConfirmedDelete));
        }
        else
        {
            OnConfirmedDelete(CampaignState.Name);
        }
    }

    private void OnConfirmedDelete(string cmpName)
    {
        Campaign.DeleteState(CampaignState);
        // While other saves remain, only this row is destroyed.
        if (Campaign.AvailableSaves.Count > 0)
        {
            Destroy(gameObject);
        }
        else
        {
            DialogInput.Instance.HideDialog();
            MenuSwitch.MenuStack.Clear();
            Msg.Trigger("msg.on_switch_menu", "Campaign Options Menu");
        }
    }
}
