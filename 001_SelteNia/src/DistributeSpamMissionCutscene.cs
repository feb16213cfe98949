/*
 * Builds one of three randomly chosen dialogues that hand the player a flyer-printing mission, and
 * returns the name of the scene to show with it. CreateDialogue picks a branch. Each branch
 * records on the shared Mission who issued it, then queues lines on the DialogBox. Before each
 * line it sets Characters.CurrentSpeaker to the speaker of that line. The mission statement joins
 * a random intro with requirement text built from Mission.HitObjectTargetAmount.
 */
using System;
using System.Text;
using UnityEngine;

public class DistributeSpamMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Unity's integer Random.Range excludes the upper bound, so num is 0, 1 or 2 with equal
        // odds and the default case is never reached.
        var num = UnityEngine.Random.Range(0, 3);
        switch (num)
        {
            case 0:
                return this.VPOfDiversityAsks(dialog);
            case 1:
                return this.TopRacerChallenges(dialog);
            case 2:
                return this.DirectorAsks(dialog);
            default:
                return null;
        }
    }

    /// <summary>
    /// Joins a random racer intro, one space and the requirement with trailing whitespace trimmed;
    /// only the top-racer branch uses it.
    /// </summary>
    private string MakeMissionStatementRacer()
    {
        var messageBuilder = new StringBuilder();
        messageBuilder.Append(this.RandomFrom(this.racerIntros));
        messageBuilder.Append(' ');
        messageBuilder.AppendFormat(this.MissionRequirement().TrimEnd());
        return messageBuilder.ToString();
    }

    private string MakeMissionStatement()
    {
        var messageBuilder = new StringBuilder();
        messageBuilder.Append(this.RandomFrom(this.govPositiveIntros));
        messageBuilder.Append(' ');
        messageBuilder.AppendFormat(this.MissionRequirement().TrimEnd());
        return messageBuilder.ToString();
    }

    /// <summary>
    /// The target is read at call time, so a target of 4 gives "Print at least 4 batches of
    /// flyers", with no closing period.
    /// </summary>
    private string MissionRequirement()
    {
        return $"Print at least {this.Mission.HitObjectTargetAmount} batches of flyers";
    }

    /// <summary>
    /// A property, so the array is rebuilt on every read; with a single entry, RandomFrom can only
    /// return that one line.
    /// </summary>
    private string[] racerIntros => new string[]
        {
            "Psssst... Listen, I have a favor to ask, we are organizing a secret underground movement against SOFACT. We want as many people as possible to join our movement. If you could help out spread the word, it would mean a world to us!",
        };

    /// <summary>
    /// Rebuilt on each read, so CurseAdjective and the item properties are evaluated again every
    /// time an intro is picked.
    /// </summary>
    private string[] govPositiveIntros => new string[]
    {
            $"We want to spread some new propoganda about health benefits of {this.CurseAdjective} {this.HipsterItemSlippery}. We went ahead and attached a printer on top of your car. Now go use it.",
            $"We faked the results of some {this.CurseAdjective} research study about {this.HipsterItemSolid}, and we want everyone to read it. We went ahead and welded a printer on top of your car. Keep using it throughout your next race.",
    };

    /// <summary>
    /// Marks the VP as the responsible agent and queues a greeting, a reply, the statement, an
    /// optional reward line, then the player's closing line before the VP's.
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
        // The reward and punishment line is queued only for a positive target; at zero or below
        // the dialogue goes straight to the closing exchange.
        if (this.Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(this.MakeGovRewardAndPunishmentSentence(VPofDiversity, Player));
        }
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToGov, Player, VPofDiversity));
        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, this.MakeSentence(this.Lines_EndGov, VPofDiversity, Player));
        // Random.value lies in [0, 1], so each scene name comes up about half the time.
        if (UnityEngine.Random.value > 0.5f)
        {
            return "Limo";
        }
        return "Office";
    }

    /// <summary>
    /// Stores the racer as the challenger rather than as a responsible agent; this branch always
    /// ends in the Garage scene.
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
        if (this.Mission.HitObjectTargetAmount > 0)
        {
            // This Enqueue overload takes no speaker, and CurrentSpeaker is still the racer from
            // the mission statement.
            dialog.Enqueue(this.MakeRacerRewardAndPunishmentSentence(TopRacer, Player));
        }
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToRacer, Player, racer));
        Characters.CurrentSpeaker = racer;
        dialog.Enqueue(racer, this.MakeSentence(this.Lines_EndRacerToPlayer, racer, Player));
        return "Garage";
    }

    /// <summary>
    /// Same as the VP branch with the director as responsible agent, but the director's closing
    /// line comes before the player's and the scene is always Backyard.
    /// </summary>
    private string DirectorAsks(DialogBox dialog)
    {
        this.Mission.ResponsibleAgent = DirectorOfBR;
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeSentence(this.Lines_CallsToAttention, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_ResponsesToCallsToAttention, Player, DirectorOfBR));
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeMissionStatement());
        if (this.Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(this.MakeGovRewardAndPunishmentSentence(DirectorOfBR, Player));
        }
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeSentence(this.Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }

    public DistributeSpamMissionCutscene() { }
}
