/*
 * Builds a randomly chosen briefing telling the player their car was stolen and they will race on
 * foot. It queues lines into a DialogBox and returns a backdrop name. CreateDialogue first unlocks
 * a Steam achievement, then picks among a VP scene, a top-racer challenge and a director scene.
 * Each statement joins an intro, a space and a photo requirement worded from
 * Mission.HitObjectTargetAmount. The reward line is queued only when that amount is positive.
 */
using System;
using System.Linq;
using UnityEngine;
using static DialogController;

public class YourCarStolenMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Runs on every call, before a scene is picked, so each stolen-car briefing generated
        // requests the unlock.
        SteamStats.UnlockAchievement("ACH_GRAND_THEFT_AUTO");
        
        // Yields 0, 1 or 2, because the int Range excludes its upper bound.
        switch (UnityEngine.Random.Range(0, 3))
        {
            case 0:
                return VPOfDiversityAsks(dialog);
            case 1:
                return TopRacerChallenges(dialog);
            case 2:
                return DirectorAsks(dialog);
            default:
                return null;
        }
    }

    private string MakeMissionStatementRacer()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(RandomFrom(racerIntros));
        builder.Append(' ');
        // AppendFormat sees the requirement as a format string without arguments, so it must not
        // contain braces.
        builder.AppendFormat(MissionRequirement().TrimEnd(System.Array.Empty<char>()));
        return builder.ToString();
    }

    private string MakeMissionStatement()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(RandomFrom(govPositiveIntros));
        builder.Append(' ');
        builder.AppendFormat(MissionRequirement().TrimEnd(System.Array.Empty<char>()));
        return builder.ToString();
    }

    private string MissionRequirement()
    {
        // An amount of 3 gives "take 3 nice close-up car photos for me."; an amount of exactly 1
        // uses the singular wording below.
        if (Mission.HitObjectTargetAmount > 1)
        {
            return $"Oh, and while you're strolling on foot, take {Mission.HitObjectTargetAmount} nice close-up car photos for me.";
        }
        else if (Mission.HitObjectTargetAmount == 1)
        {
            return "Oh, and while you're strolling on foot, take one nice close-up car photo for me.";
        }
        // For zero or a negative amount the requirement is empty, so the statement is the intro
        // followed by a single space.
        return "";
    }

    /// <summary>
    /// A readonly field built once per instance, unlike the intro properties that rebuild their
    /// arrays on every read.
    /// </summary>
    private readonly string[] racerIntros = new[]
    {
        $"Listen, man, I've got bad news for you. Some clown just stole your car, I saw him drive away. I hope you were insured. You'll also have to walk on foot in the next race.",
    };

    private string[] govPositiveIntros => new[]
    {
        $"Have you ever played a century old game called Grand Theft Auto? Well, someone just literally played it with your car, so looks like you'll have to go on foot. Sucks to be you if you had no insurance.",
    };

    private string VPOfDiversityAsks(DialogBox dialog)
    {
        Mission.ResponsibleAgent = VPofDiversity;
        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, MakeSentence(Lines_CallsToAttention, VPofDiversity, Player));

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_ResponsesToCallsToAttention, Player, VPofDiversity));

        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, MakeMissionStatement());

        if (Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeGovRewardAndPunishmentSentence(VPofDiversity, Player));
        }

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, VPofDiversity));

        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, MakeSentence(Lines_EndGov, VPofDiversity, Player) + " And try to stay alive.");
        // Random.value above 0.5 picks Limo, otherwise Office.
        return UnityEngine.Random.value > 0.5f ? "Limo": "Office";
    }

    private string TopRacerChallenges(DialogBox dialog)
    {
        Racer challenger = TopRacer;
        // Records the challenger as ChallengingRacer; ResponsibleAgent is not set in this scene.
        Mission.ChallengingRacer = challenger;
        Characters.CurrentSpeaker = challenger;
        dialog.Enqueue(challenger, MakeSentence(Lines_RacerToRacerFirstGreetings, challenger, Player));

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_RacerToRacerRespToGreetings, Player, challenger));

        Characters.CurrentSpeaker = challenger;
        dialog.Enqueue(challenger, MakeMissionStatementRacer());

        if (Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeRacerRewardAndPunishmentSentence(TopRacer, Player));
        }

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToRacer, Player, challenger));

        Characters.CurrentSpeaker = challenger;
        // The suffix follows the generated farewell, so it ends the racer's last line.
        dialog.Enqueue(challenger, MakeSentence(Lines_EndRacerToPlayer, challenger, Player) + " And try not to die.");
        return "Garage";
    }

    private string DirectorAsks(DialogBox dialog)
    {
        Mission.ResponsibleAgent = DirectorOfBR;
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeSentence(Lines_CallsToAttention, DirectorOfBR, Player));

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_ResponsesToCallsToAttention, Player, DirectorOfBR));

        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeMissionStatement());

        if (Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeGovRewardAndPunishmentSentence(DirectorOfBR, Player));
        }

        // CurrentSpeaker is not reassigned before this line. Its last assignment in this method
        // was DirectorOfBR, and the player then takes the final line.
        dialog.Enqueue(DirectorOfBR, MakeSentence(Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }
}
