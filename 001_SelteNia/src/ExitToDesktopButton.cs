/*
 * Quits the application from a button, optionally after a confirmation dialog. The campaign or
 * quick-race state is saved first. A coroutine then fades the music, shows the loading screen,
 * flushes analytics and retries leaderboard score uploads before calling Application.Quit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class ExitToDesktopButton : MonoBehaviour
{
    public bool IsConfirmable = true;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Confirm);
    }
    
    void Confirm()
    {
        if (IsConfirmable)
        {
            DialogInput.Instance.ShowConfirmationDialog("Are you sure you want to exit to Desktop?", (x) => OnQuit(), null);
        }
        else
        {
            OnQuit();
        }
    }

    void OnQuit()
    {
        SteamStats.Instance.FlushStats(false);
        if(Campaign.Current != null)
        {
            Campaign.SaveState();
        }
        if(QuickRace.Current != null)
        {
            QuickRace.Save();
        }
        StartCoroutine(QuitAsync());
    }

    IEnumerator QuitAsync()
    {
        // Exceptions in the music, loading-screen or analytics step are logged so that the quit
        // still proceeds.
        try
        {
            MenuMusic.Instance.FadeOut();

            LoadingScreen.Instance.HideProgress();
            LoadingScreen.Instance.ShowNow();

            Analytics.FlushEvents();
        }
        catch (System.Exception ex)
        {
            Debug.LogErrorFormat("Exception when trying to quit: {0}", ex);
            Debug.LogError(ex);
        }

        // Realtime waits are used so that the coroutine advances even if time scale is zero.
        yield return new WaitForSecondsRealtime(0.01f);

        int timeoutCounter = 0;

        Msg.Trigger("msg.on_loading_detail", "Flushing Steam Stats");

        int numsent = 0;
        // FlushScores returns how many scores remain. It is retried every 0.1 s for at most 10
        // attempts, about a second, and the game quits afterwards whether or not any remain.
        while ((numsent = SteamLeaderboards.FlushScores()) > 0 && timeoutCounter < 10)
        {
            Msg.Trigger("msg.on_loading_detail", string.Format("Flushing Steam Stats ({0} remaining)", numsent));

            yield return new WaitForSecondsRealtime(0.1f);
            timeoutCounter++;
        }

        Msg.Trigger("msg.on_loading_detail", "Exiting");

        yield return new WaitForSecondsRealtime(0.1f);

        Application.Quit();
    }
}
