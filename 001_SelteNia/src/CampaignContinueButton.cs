/*
 * Drives the continue button: on click it takes the save with the latest UpdatedAt and either
 * refuses a finished campaign with a shaking dialog, or shows the loading screen, loads that
 * state, pops the menu and requests the Campaign scene. SetText and Reload label the button with
 * that newest save's name and enable it only while the save reports IsValid.
 */
using System.Linq;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CampaignContinueButton : MonoBehaviour
{
    TMP_Text text;
    public Button Button;

    public void Start()
    {
        Button = GetComponent<Button>();
        Button.onClick.AddListener(OnLoad);
        text = GetComponentInChildren<TMP_Text>();
    }

    public void SetText()
    {
        target = Campaign.AvailableSaves.OrderByDescending(c => c.UpdatedAt).First();
        SetCampaignName(target.Name);
        Button.interactable = target.IsValid;
    }

    public void SetBlankText()
    {
        text.SetText("CONTINUE");
    }

    public void SetCampaignName(string name)
    {
        // The rich-text size tags draw the name at half size, then reset to full size before
        // CONTINUE.
        text.SetText("<size=50%>" + name + "<size=100%> CONTINUE");
    }

    private void OnLoad()
    {
        var target = Campaign.AvailableSaves.OrderByDescending(c => c.UpdatedAt).First();

        if (target.IsGameOver)
        {
            DialogInput.Instance.ShowInformationDialog("This campaign is finished, start a new one!", null);
            DialogInput.Instance.Shake();
            return;
        }

        LoadingScreen.Instance.HideProgress();
        LoadingScreen.Instance.ShowNow();
        Campaign.LoadState(target);
        MenuSwitch.PopMenu();
        Msg.Trigger("msg.on_switch_scene", "Campaign");
    }

    public void Reload()
    {
        SetText();
    }

    CampaignState target;
}
