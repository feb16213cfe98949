/*
 * Builds a randomly picked briefing for a stay-on-track mission by queuing lines into a DialogBox
 * and returns a backdrop name. CreateDialogue chooses among three scenes. In two of them an
 * official is stored in Mission.ResponsibleAgent, and in the third TopRacer is stored as
 * Mission.ChallengingRacer. Every scene sets Characters.CurrentSpeaker before the lines it queues
 * for a speaker. Here the mission statements are only a random intro with no separate requirement
 * sentence.
 */
using System;
using System.Linq;
using static DialogController;
using UnityEngine;

public class StayOnTrackMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Range(0, 3) on ints returns 0, 1 or 2, so each scene has about a one-in-three chance.
        switch (UnityEngine.Random.Range(0, 3))
        {
            case 0:
                return VPOfDiversityAsks(dialog);
            case 1:
                return DirectorofBRAsks(dialog);
            case 2:
                return TopRacerChallenges(dialog);
            default:
                return null;
        }
    }

    /// <summary>
    /// The builder holds just one appended intro, so the result equals the picked string.
    /// </summary>
    private string MakeMissionStatement()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(RandomFrom(govPositiveIntros));
        return builder.ToString();
    }

    /// <summary>
    /// Holds a single line, which names a fixed racer instead of reading TopRacer.
    /// </summary>
    private string[] racerIntros => new[]
    {
        $"I made a bet with Brace Stone, he said there's no {CurseAdjective} way you can finish the race without ever going off-track. I'll lose a fair amount of cash if you do, so please drive very carefully!",
    };

    /// <summary>
    /// Rebuilt on each read, so TopRacer.Name and CurseAdjective are read again whenever an intro
    /// is picked.
    /// </summary>
    private string[] govPositiveIntros => new[]
    {
        $"I made a bet with {TopRacer.Name}, he says you can't stay on track, I tend to agree, but what the hell, I'm feeling lucky today, so I bet half a mil on your {CurseAdjective} ass. Don't you dare let me down!",
        $"Our gardeners work hard all day planting flowers, and you {InsultPlural} keep ruining them! Stay on track this time!",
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

        // No speaker is passed; CurrentSpeaker is still the VP set above.
        dialog.Enqueue(MakeGovRewardAndPunishmentSentence(VPofDiversity, Player));

        // Each closing line is queued independently about half the time, and the backdrop is a
        // separate coin flip between Office and Limo.
        if (UnityEngine.Random.value > 0.5f)
        {
            Characters.CurrentSpeaker = Player;
            dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, VPofDiversity));
        }
        if (UnityEngine.Random.value > 0.5f)
        {
            Characters.CurrentSpeaker = VPofDiversity;
            dialog.Enqueue(VPofDiversity, MakeSentence(Lines_EndGov, VPofDiversity, Player));
        }

        if (UnityEngine.Random.value > 0.5f)
        {
            return "Office";
        }
        else
        {
            return "Limo";
        }
    }

    private string MakeMissionStatementRacer()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(RandomFrom(racerIntros));
        return builder.ToString();
    }

    private string TopRacerChallenges(DialogBox dialog)
    {
        Racer challenger = TopRacer;
        Mission.ChallengingRacer = challenger;
        Characters.CurrentSpeaker = challenger;
        dialog.Enqueue(challenger, MakeSentence(Lines_RacerToRacerFirstGreetings, challenger, Player));

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_RacerToRacerRespToGreetings, Player, challenger));

        Characters.CurrentSpeaker = challenger;
        dialog.Enqueue(challenger, MakeMissionStatementRacer());

        // The reward and punishment line is queued only when HitObjectTargetAmount is positive;
        // with zero or less the scene goes straight to the farewells.
        if (Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeRacerRewardAndPunishmentSentence(TopRacer, Player));
        }

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToRacer, Player, challenger));

        Characters.CurrentSpeaker = challenger;
        // The suffix is appended after the generated farewell, so it ends the racer's last line.
        dialog.Enqueue(challenger, MakeSentence(Lines_EndRacerToPlayer, challenger, Player) + $" And try not to die.");
        return "Garage";
    }

    private string DirectorofBRAsks(DialogBox dialog)
    {
        Mission.ResponsibleAgent = DirectorOfBR;
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeSentence(Lines_CallsToAttention, DirectorOfBR, Player));

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_ResponsesToCallsToAttention, Player, DirectorOfBR));

        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeMissionStatement());

        dialog.Enqueue(MakeGovRewardAndPunishmentSentence(DirectorOfBR, Player));

        // The official speaks before the player here, the reverse of the VP scene's closing order.
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeSentence(Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }
}
