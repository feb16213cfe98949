/*
 * Shows an upgrade-available icon on the campaign garage button. CheckForUpgrade, which the
 * dashboard calls after loading the player's car, waits one second, then shows the icon only when
 * a campaign exists, Racer.Selected is alive and Campaign.CanGetABetterCar agrees. If the
 * car-unlocked tutorial is unseen it opens it, and it marks that tutorial seen only when the
 * button is destroyed.
 */
using System.Collections;

using SelteNia;

using UnityEngine;
using UnityEngine.UI;

public class CampaignGarageButton : MonoBehaviour
{
    public GameObject UpgradeAvailableIcon;
    bool showedTutorial;

    void Start()
    {
        UpgradeAvailableIcon.SetActive(false);
    }

    public void CheckForUpgrade()
    {
        StartCoroutine(CheckForCarUpgrade());
    }

    IEnumerator CheckForCarUpgrade()
    {
        // A real-time wait, so it still finishes when the time scale is zero.
        yield return new WaitForSecondsRealtime(1);
        // No campaign yet
        if (Campaign.Current == null || Racer.Selected == null || !Racer.Selected.IsAlive)
        {
            UpgradeAvailableIcon.SetActive(false);
            yield break;
        }

        if (Campaign.CanGetABetterCar(Racer.Selected))
        {
            UpgradeAvailableIcon.SetActive(true);

            if (!Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_CAR_UNLOCKED))
            {
                showedTutorial = true;
                StartCoroutine(
                    TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_CAR_UNLOCKED, 1, true)
                );
            }
        }
        else
        {
            UpgradeAvailableIcon.SetActive(false);
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void OnDestroy()
    {
        if (showedTutorial)
            Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_CAR_UNLOCKED);
    }
}
