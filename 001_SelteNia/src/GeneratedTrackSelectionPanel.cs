/*
 * Shows two cards for generated custom tracks and reloads them when a quick-race update is
 * broadcast, either with no part or with the "GenTracks" part. The generate prompt is hidden once
 * loading leaves the first card active.
 */
using UnityEngine;

public class GeneratedTrackSelectionPanel : MonoBehaviour
{
    public const string DashPart = "GenTracks";
    public RaceTrackCard Card1;
    public RaceTrackCard Card2;
    public GameObject GeneratePromptText;

    private void RefreshPart(string part)
    {
        if (part == DashPart)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        Card1.LoadGenerated("CustomRaceRandom_0");
        Card2.LoadGenerated("CustomRaceRandom_1");
        // The prompt is only ever hidden here and stays hidden once the first card has shown.
        if (Card1.gameObject.activeSelf)
        {
            GeneratePromptText.SetActive(false);
        }
    }

    private void OnEnable()
    {
        Msg.Subscribe(Msgs.ON_QUICK_RACE_UPDATED, Refresh);
        Msg.Subscribe<string>(Msgs.ON_QUICK_RACE_UPDATED, RefreshPart);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe(Msgs.ON_QUICK_RACE_UPDATED, Refresh);
        Msg.Unsubscribe<string>(Msgs.ON_QUICK_RACE_UPDATED, RefreshPart);
    }
}
