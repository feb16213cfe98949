/*
 * Restarts the current race by reloading the QuickRace scene when the attached button is clicked.
 * In a couch race, it refuses in hardcore mode, after an unannounced death, or for a pedestrian
 * player, and it charges a fee. IsConfirmable asks for confirmation before OnAct runs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RaceRestartButton : MonoBehaviour
{
    public bool IsConfirmable;

    /// <summary>
    /// One percent of usable cash, rounded, with a minimum of 50. For example, 12000 gives 120, and
    /// 3000 gives 30, which is raised to 50.
    /// </summary>
    int restartCost
    {
        get { return Mathf.Max(Mathf.RoundToInt(Racer.Player.UsableCash * 0.01f), 50); }
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Act);
    }

    void Act()
    {
        if (GameRuntime.GetBool(Const.IsCouchRace))
        {
            if (Campaign.Current.IsHardcore)
            {
                DialogInput.Instance.ShowInformationDialog("Why did you choose Hardcore Mode, "+ Characters.VPofDiversity.RandomShortInsult(1) + "? No restarting for you!");
                DialogInput.Instance.Shake();
                return;
            }

            // Blocks the restart while any human is dead but not yet announced.
            if (Campaign.Current.HumanRacers.Count(r => !r.IsAnnouncedDead && r.IsDead) > 0)
            {
                DialogInput.Instance.ShowInformationDialog("Sorry, we cannot restart the race after someone dies. Please wait for the race to finish, and medics will try to do their job.");
                DialogInput.Instance.Shake();
                return;
            }

            if (Racer.Player.IsPedestrian)
            {
                DialogInput.Instance.ShowInformationDialog("Sorry, pedestrians have no right to restart the race!");
                DialogInput.Instance.Shake();
                return;
            }
        }

        if (IsConfirmable)
        {
            var confirmationText = "Are you sure?";
            if (GameRuntime.GetBool(Const.IsCouchRace))
            {
                // Affordability is checked when the dialog opens, but the cost is recomputed when
                // OnAct charges it.
                if (Racer.Player.CanAfford(restartCost))
                {
                    confirmationText = string.Format("Are you sure? Restart will cost you ${0}. You now have ${1}", restartCost, Racer.Player.UsableCash);
                    DialogInput.Instance.ShowConfirmationDialog(confirmationText, _ => OnAct());
                }
                else
                {
                    confirmationText = "Sorry, you can't affort to restart the race. Soldier it through.";
                    DialogInput.Instance.ShowInformationDialog(confirmationText);
                    DialogInput.Instance.Shake();
                }
            }

            else
            {
                if (RaceMode.IsTimeAttack)
                    confirmationText = "Are you sure? Current lap times will be discarded!";

                DialogInput.Instance.ShowConfirmationDialog(confirmationText, delegate (string _)
                {
                    OnAct();
                });
            }
        }
        else OnAct();
    }

    void OnAct()
    {
        // Cancels the countdown and resets the time scale to the configured value before switching
        // scenes, so the new race starts at normal speed.
        RaceCountdownTimer.Instance.CancelCountdown();

        if (GameRuntime.GetBool(Const.IsCouchRace))
        {
            Racer.Player.TakeCash(restartCost);
        }

        LoadingScreen.Instance.ShowNow();

        Time.timeScale = ConfigurationState.TimeScale;

        Msg.Trigger("msg.on_switch_scene", "QuickRace");
    }
}
