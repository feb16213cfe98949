/*
 * Builds one of three random dialogues telling the player where to finish the next race, and
 * returns the scene name to display. Each branch records the issuer on the shared Mission and
 * queues lines. It keeps Characters.CurrentSpeaker matched to each line's speaker. It also inserts
 * a statement whose requirement depends on the sign of Mission.HitObjectTargetAmount: a positive
 * value asks for a top placing, anything else for a bottom one. Unlike the flyer mission, every
 * branch queues the reward line unconditionally.
 */
using System;
using System.Text;
using UnityEngine;

public class FinishXthMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Integer Random.Range excludes 3, so only cases 0 to 2 occur and default is unreachable.
        var num = UnityEngine.Random.Range(0, 3);
        switch (num)
        {
            case 0:
                return this.VPOfDiversityAsks(dialog);
            case 1:
                return this.TopRacerChallenges(dialog);
            case 2:
                return this.DirectorofBRAsks(dialog);
            default:
                return null;
        }
    }

    /// <summary>
    /// Racer intro, a space, then the trimmed requirement; the requirement already ends with a
    /// period.
    /// </summary>
    private string MakeMissionStatementRacer()
    {
        var messageBuilder = new StringBuilder();
        messageBuilder.Append(this.RandomFrom(this.racerIntros));
        messageBuilder.Append(' ');
        messageBuilder.AppendFormat(this.MissionRequirement().TrimEnd());
        return messageBuilder.ToString();
    }

    /// <summary>
    /// Same layout as the racer statement, but drawn from the government intros for the VP and
    /// director branches.
    /// </summary>
    private string MakeMissionStatement()
    {
        var messageBuilder = new StringBuilder();
        messageBuilder.Append(this.RandomFrom(this.govPositiveIntros));
        messageBuilder.Append(' ');
        messageBuilder.AppendFormat(this.MissionRequirement().TrimEnd());
        return messageBuilder.ToString();
    }

    /// <summary>
    /// A positive target gives a top placing, e.g. 3 gives "You must finish in top 3.". Any other
    /// value is negated, so -2 gives "You must finish in bottom 2." and 0 gives "bottom 0".
    /// </summary>
    private string MissionRequirement()
    {
        if (this.Mission.HitObjectTargetAmount > 0)
        {
            return $"You must finish in top {this.Mission.HitObjectTargetAmount}.";
        }
        return $"You must finish in bottom {-this.Mission.HitObjectTargetAmount}.";
    }

    /// <summary>
    /// Rebuilt on each read, so RandomCall(Player) runs for both entries every time one is picked.
    /// </summary>
    private string[] racerIntros => new string[]
        {
            "Yo, " + RandomCall(Player) + "! A powerful friend of mine has made some shady bets, and long story short, they are threatening us all to rig the race.",
            RandomCall(Player) + ", wait. VP of Diversity is threatening us all to finish in predetermined spots. Nothing personal, just wanted you to know.",

        };

    private string[] govPositiveIntros => new string[]
    {
            "I made some personal bets on the next race, and I want you to help me out a little.",
            "Would you like to stay alive a little longer? Then don't mess this up.",
            "I don't have much time. Next race has to be rigged, don't ask why, just do what you have to.",
    };


    /// <summary>
    /// After the statement and reward line, two independent coin flips decide whether the player's
    /// and the VP's closing lines are queued, so zero, one or both may appear.
    /// </summary>
    private string VPOfDiversityAsks(DialogBox dialog)
    {
        this.Mission.ResponsibleAgent = VPofDiversity;
        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, this.MakeSentence(this.Lines_CallsToAttention, VPofDiversity, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_ResponsesToCallsToAttention, Player, VPofDiversity));
        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, this.MakeMissionStatement());
        dialog.Enqueue(this.MakeGovRewardAndPunishmentSentence(VPofDiversity, Player));
        if (UnityEngine.Random.value > 0.5f)
        {
            Characters.CurrentSpeaker = Player;
            dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToGov, Player, VPofDiversity));
        }
        if (UnityEngine.Random.value > 0.5f)
        {
            Characters.CurrentSpeaker = VPofDiversity;
            dialog.Enqueue(VPofDiversity, this.MakeSentence(this.Lines_EndGov, VPofDiversity, Player));
        }

        // A third, separate flip picks the scene; values above 0.5 give Office here.
        if (UnityEngine.Random.value > 0.5f)
        {
            return "Office";
        }
        return "Limo";
    }

    /// <summary>
    /// Records the challenger on the Mission and always returns Garage; the reward line is queued
    /// while CurrentSpeaker is still the racer.
    /// </summary>
    private string TopRacerChallenges(DialogBox dialog)
    {
        var racer = this.TopRacer;
        this.Mission.ChallengingRacer = racer;
        Characters.CurrentSpeaker = racer;
        dialog.Enqueue(racer, this.MakeSentence(this.Lines_RacerToRacerFirstGreetings, racer, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_RacerToRacerRespToGreetings, Player, racer));
        Characters.CurrentSpeaker = racer;
        dialog.Enqueue(racer, this.MakeMissionStatementRacer());
        dialog.Enqueue(this.MakeRacerRewardAndPunishmentSentence(TopRacer, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToRacer, Player, racer));
        Characters.CurrentSpeaker = racer;
        dialog.Enqueue(racer, this.MakeSentence(this.Lines_EndRacerToPlayer, racer, Player));
        return "Garage";
    }

    /// <summary>
    /// Director branch: the director's closing line precedes the player's, and the scene is always
    /// Backyard.
    /// </summary>
    private string DirectorofBRAsks(DialogBox dialog)
    {
        this.Mission.ResponsibleAgent = DirectorOfBR;
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeSentence(this.Lines_CallsToAttention, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_ResponsesToCallsToAttention, Player, DirectorOfBR));
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeMissionStatement());
        dialog.Enqueue(this.MakeGovRewardAndPunishmentSentence(DirectorOfBR, Player));
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeSentence(this.Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }

    public FinishXthMissionCutscene() { }
}
