/*
 * Builds a randomly chosen briefing for a mission where the player must take a set amount of
 * damage. It queues lines into a DialogBox and returns a backdrop name. CreateDialogue picks among
 * a VP scene, a top-racer challenge and a director scene. Both mission-statement builders join a
 * random intro, a space and a requirement sentence that reads Mission.HitObjectTargetAmount, so
 * that value must be set before the dialogue is created. Each scene queues the reward and
 * punishment line only when that amount is positive.
 */
using System;
using System.Linq;
using UnityEngine;
using static DialogController;

public class TakeDamageMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Int Range excludes 3, so the result is 0, 1 or 2.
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
        // AppendFormat gets no arguments, so the requirement text must not contain braces; the
        // number interpolated into it contains none.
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
        // With HitObjectTargetAmount = 40 this yields "Take at least 40 damage to your car.",
        // appended after the intro and a space.
        return $"Take at least {Mission.HitObjectTargetAmount} damage to your car.";
    }

    private string[] racerIntros => new[]
    {
        $"I know it was you who punctured my {CurseAdjective} tires last night! I am going to let it slide if you accept my challenge. I might even throw in something nice if you won't fail.",
    };

    /// <summary>
    /// A fresh array on each read, so CurseAdjective and RandomCall(Player) are evaluated again
    /// whenever an intro is chosen.
    /// </summary>
    private string[] govPositiveIntros => new[]
    {
        $"Just the person I wanted to see! We've got to make a new poster for Bloody Rally Show, and your car seems to be perfect for this! But there is just one catch, it has to look like \"right from the {CurseAdjective} action\", if you know what I mean.",
        $"I see you have a brand new shiny paint job. Nice, nice. Now, your next challenge... *Chuckles*",
        $"I never liked you, {RandomCall(Player)}. That's why I have thought of this nasty challenge.",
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

        // No speaker is passed; CurrentSpeaker is still the VP from the statement line.
        if (Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeGovRewardAndPunishmentSentence(VPofDiversity, Player));
        }

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, VPofDiversity));

        Characters.CurrentSpeaker = VPofDiversity;
        // Both closing lines are always queued in this scene, and the suffix follows the generated
        // farewell.
        dialog.Enqueue(VPofDiversity, MakeSentence(Lines_EndGov, VPofDiversity, Player) + " And try to stay alive.");
        // Random.value above 0.5 gives Limo, otherwise Office.
        return UnityEngine.Random.value > 0.5f ? "Limo": "Office";
    }

    private string TopRacerChallenges(DialogBox dialog)
    {
        Racer challenger = TopRacer;
        // The racer scene records the challenger in ChallengingRacer and does not set
        // ResponsibleAgent.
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
        // InsultSingular is interpolated into the suffix after the generated farewell.
        dialog.Enqueue(challenger, MakeSentence(Lines_EndRacerToPlayer, challenger, Player) + $" And try not to die, {InsultSingular}.");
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

        // The director closes before the player does, the reverse of the VP scene.
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeSentence(Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }
}
