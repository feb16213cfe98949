/*
 * Builds one of three random dialogues for a mission that forbids changing camera settings, and
 * returns the scene name to show. CreateDialogue chooses between the VP, the top racer and the
 * director. Each branch writes the issuer or challenger onto the shared Mission and queues lines,
 * setting Characters.CurrentSpeaker to each line's speaker. The mission statement joins a random
 * intro with a requirement built from a random lead-in. Unlike the hit-object mission, nothing
 * here depends on Mission flags or counts, and every branch queues the reward line.
 */
using System;
using System.Text;
using UnityEngine;

public class LockedCameraMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Integer Random.Range excludes 3, so num is 0, 1 or 2 and the default branch is
        // unreachable.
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
    /// Racer intro, a space, then the requirement with trailing whitespace trimmed; the requirement
    /// supplies its own closing punctuation.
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
    /// Same layout, drawn from the government intros for the VP and director branches.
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
    /// Each lead-in ends in a space and the template adds another before "do not". The empty entry
    /// leaves only a leading space. The joined text goes through TextUtils.CleanupSentences with
    /// true before it is returned.
    /// </summary>
    private string MissionRequirement()
    {
        var pretext = this.RandomFrom(new string[]
        {
            "Whatever you do, ",
            "Come hell or high water, ",
            "If you have enough guts, ",
            "Here's a vomit bag, ",
            "Open your window if you want to barf, but ",
            ""
        });
        // CurseAdjective is read here on every call, so two statements in one session can differ
        // in wording.
        return TextUtils.CleanupSentences(($"{pretext} do not change {CurseAdjective} camera settings!"), true);
    }


    /// <summary>
    /// A property because it uses InsultSingular, which a field initializer cannot reach; the array
    /// is rebuilt on every read.
    /// </summary>
    private string[] racerIntros => new string[]
        {
            "Here's a new fun challenge for you. I'll reconfigure your vision drone the way you won't like it.",
            "I couldn't sleep last night, so I messed with your vision drone. Why? Because your are " + this.InsultSingular + ", that's why!",
            "I want to challenge you to play a game with me! I tweaked our vision drones to be in an uncomfortable position. The first one to give up is a loser!",
        };

    /// <summary>
    /// Rebuilt on each read, so InsultSingular, CurseAdverb, CurseAdjective and InsultPlural are
    /// evaluated again whenever an intro is chosen.
    /// </summary>
    private string[] govPositiveIntros => new string[]
    {
            "Wait a moment, you " + this.InsultSingular + ". Our viewers are complaining about your vision drone settings. I have adjusted them the way they want it, ok?",
            "I am " + this.CurseAdverb + " irritated because you keep changing that " + CurseAdjective + " vision drone settings. Can't you just keep them steady, like all the other " + this.InsultPlural + " racers do?",
            "Ladies and gentlemen, prepare your barf bags. Vision drone broke down, and until it's fixed, our technicians begged to stay away from changing any of it's settings.",
    };


    /// <summary>
    /// VP branch: statement and reward line, then the player's closing line before the VP's. The
    /// scene is Limo or Office on a coin flip of Random.value.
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
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToGov, Player, VPofDiversity));
        Characters.CurrentSpeaker = VPofDiversity;
        dialog.Enqueue(VPofDiversity, this.MakeSentence(this.Lines_EndGov, VPofDiversity, Player));
        if (UnityEngine.Random.value > 0.5f)
        {
            return "Limo";
        }
        return "Office";
    }

    /// <summary>
    /// Records the racer as challenger on the Mission; the reward line is queued while
    /// CurrentSpeaker is still the racer, and the scene is always Garage.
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
    /// Director branch: the director's closing line comes before the player's, and the scene is
    /// always Backyard.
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
        dialog.Enqueue(this.MakeGovRewardAndPunishmentSentence(DirectorOfBR, Player));
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeSentence(this.Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }
}
