/*
 * Creates a new campaign when msg.on_campaign_create_new arrives, after validating the request. A
 * blank name or a name that equals an existing save after trimming shows a shaking information
 * dialog and stops. A failed difficulty check also stops creation.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewCampaignMenuPanel : MonoBehaviour
{
    public TMP_InputField CampaignNameText;
    public RandomizeTextFieldButton RandNameButton;
    public CampaignDifficultyToggler DifficultyToggler;

    private void OnCreateCampaign()
    {
        if (string.IsNullOrWhiteSpace(CampaignNameText.text))
        {
            DialogInput.Instance.ShowInformationDialog("You have to enter campaign name!", null);
            DialogInput.Instance.Shake();
            return;
        }

        // Names are trimmed for this check only; CreateNew gets the raw text, so the stored name
        // may still carry spaces.
        if (Campaign.AvailableSaves.Select(s => s.Name.Trim()).Contains(CampaignNameText.text.Trim()))
        {
            DialogInput.Instance.ShowInformationDialog("There is already a campaign with this name!", null);
            DialogInput.Instance.Shake();
            return;
        }

        // The difficulty is checked last, so name errors are reported first.
        if (!DifficultyToggler.Validate()) return;

        Campaign.CreateNew(CampaignNameText.text);
        // Runs only after a successful CreateNew and refreshes the name field for the next
        // campaign.
        RandNameButton.Act();
    }

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_campaign_create_new", OnCreateCampaign);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe("msg.on_campaign_create_new", OnCreateCampaign);
    }
}
