/*
 * Builds a randomly picked briefing announcing that racers have been given weapons, queuing lines
 * into a DialogBox and returning a backdrop name. CreateDialogue picks the VP scene or the
 * director scene. Each scene sets Mission.ResponsibleAgent, then sets Characters.CurrentSpeaker
 * before each line it queues for a speaker. The statement joins a random intro, a space and a
 * fixed requirement sentence.
 */
using System;
using System.Linq;
using static DialogController;
using UnityEngine;

public class WeaponizeMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Range(0, 2) on ints returns only 0 or 1, so the default branch is not taken.
        switch (UnityEngine.Random.Range(0, 2))
        {
            case 0:
                return VPOfDiversityAsks(dialog);
            case 1:
                return DirectorofBRAsks(dialog);
            default:
                return null;
        }
    }

    private string MakeMissionStatement()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(RandomFrom(govPositiveIntros));
        builder.Append(' ');
        // The requirement is used as a format string with no arguments, so it must stay free of
        // braces; trailing whitespace is trimmed.
        builder.AppendFormat(MissionRequirement().TrimEnd(System.Array.Empty<char>()));
        return builder.ToString();
    }

    private string MissionRequirement()
    {
        return "We've given everyone a weapon. This is going to get crazy, I love it!";
    }

    /// <summary>
    /// Rebuilt per read, so InsultPlural is evaluated anew on each pick.
    /// </summary>
    private string[] govPositiveIntros => new[]
    {
        $"Viewers of Bloody Rally Show are quite bored recently, so we are going to spice things up a bit.",
        $"I see most of you {InsultPlural} got brand new paint jobs. Let's hope they stay this way after next race.",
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

        // Queued unconditionally here, with no speaker argument and CurrentSpeaker still the VP.
        dialog.Enqueue(MakeGovRewardAndPunishmentSentence(VPofDiversity, Player));

        // The two closing lines and the backdrop are three independent coin flips, so a briefing
        // can end with neither closing line.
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

        // Both closing lines are always queued, and the director's comes before the player's.
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeSentence(Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }
}
