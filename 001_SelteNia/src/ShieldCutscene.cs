/*
 * Builds one randomly picked mission briefing by queuing lines into a DialogBox and returns the
 * name of the backdrop to show. CreateDialogue chooses between two scenes. Each scene first
 * records the official in Mission.ResponsibleAgent, then alternates speakers, setting
 * Characters.CurrentSpeaker before each line it queues for a speaker. The briefing joins a random
 * intro with a fixed requirement sentence that hands over a force field.
 */
using System;
using System.Linq;
using static DialogController;
using UnityEngine;

public class ShieldCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // The int overload of Random.Range excludes its upper bound, so this yields 0 or 1 and the
        // default branch is not reached.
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
        // AppendFormat reads the text as a format string with no arguments, so the requirement
        // must contain no braces; TrimEnd with an empty array strips trailing whitespace.
        builder.AppendFormat(MissionRequirement().TrimEnd(System.Array.Empty<char>()));
        return builder.ToString();
    }

    private string MissionRequirement()
    {
        return "Here's a Force Field, and some extra batteries for it. You can thank me later.";
    }

    /// <summary>
    /// The array is built fresh on each read, so InsultPlural is evaluated again every time an
    /// intro is picked.
    /// </summary>
    private string[] govPositiveIntros => new[]
    {
        $"I see you're not doing well this season. We decided to help you out a little bit this next race.",
        $"Looks like the other {InsultPlural} are bullying you all the time. Here's something to even out the odds.",
    };

    /// <summary>
    /// The closing lines each play with a chance of about one half, and the backdrop is Office or
    /// Limo.
    /// </summary>
    private string VPOfDiversityAsks(DialogBox dialog)
    {
        Mission.ResponsibleAgent = VPofDiversity;
        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, MakeSentence(Lines_CallsToAttention, VPofDiversity, Player));

        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_ResponsesToCallsToAttention, Player, VPofDiversity));

        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, MakeMissionStatement());

        // This overload takes no speaker, and CurrentSpeaker is still the VP set above.
        dialog.Enqueue(MakeGovRewardAndPunishmentSentence(VPofDiversity, Player));

        // Random.value lies in 0..1, so each of the two closing lines is queued independently
        // about half the time, giving both, one or neither.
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

    /// <summary>
    /// Always plays both closing lines and always uses the Backyard backdrop.
    /// </summary>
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

        // Unlike the VP scene, the official speaks first here and the player has the last word.
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, MakeSentence(Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, MakeSentence(Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }
}
