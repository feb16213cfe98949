/*
 * Builds one of three random dialogues for a mission about hitting or avoiding objects, and
 * returns the scene name to show. Mission.IsNegative picks the tone of the intro and the wording
 * of the requirement. Mission.InDrift adds a follow-up exchange, but only when the mission is not
 * negative. Each branch writes the issuer or challenger onto the shared Mission. It keeps
 * Characters.CurrentSpeaker matched to each queued speaker and ends with a fixed or coin-flipped
 * scene.
 */
using System;
using System.Text;
using UnityEngine;

public class HitObjMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Integer Random.Range excludes 3, so num is 0, 1 or 2 and default is never taken.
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
    /// Trims the requirement, then adds one closing period.
    /// </summary>
    private string MakeMissionStatementRacer()
    {
        var messageBuilder = new StringBuilder();
        messageBuilder.Append(this.RandomFrom(this.racerIntros));
        messageBuilder.Append(' ');
        messageBuilder.AppendFormat(this.MissionRequirement().TrimEnd());
        messageBuilder.Append('.');
        return messageBuilder.ToString();
    }

    /// <summary>
    /// IsNegative picks the intro list here and the matching requirement wording in
    /// MissionRequirement, so the intro and the request agree in tone.
    /// </summary>
    private string MakeMissionStatement()
    {
        var messageBuilder = new StringBuilder();
        if (this.Mission.IsNegative)
        {
            messageBuilder.Append(this.RandomFrom(this.govNegativeIntros));
        }
        else
        {
            messageBuilder.Append(this.RandomFrom(this.govPositiveIntros));
        }

        messageBuilder.Append(' ');
        messageBuilder.AppendFormat(this.MissionRequirement().TrimEnd());
        messageBuilder.Append('.');
        return messageBuilder.ToString();
    }

    /// <summary>
    /// Three cases, e.g. "Hit 5 X" when not negative; "Do not hit a single X" with a target of 0;
    /// "Do not hit more than 2 X" with 2. InDriftText appears only in the negative forms.
    /// </summary>
    string MissionRequirement()
    {
        if (this.Mission.IsNegative)
        {
            if (this.Mission.HitObjectTargetAmount == 0)
            {
                // If InDriftText is empty this string ends in a space, which the callers' TrimEnd
                // removes before the period is appended.
                return $"Do not hit a single {this.Mission.HitObjectTypeDisplay} {this.Mission.InDriftText}";
            }

            return $"Do not hit more than {this.Mission.HitObjectTargetAmount} {this.Mission.HitObjectTypeDisplay} {this.Mission.InDriftText}";
        }
        return $"Hit {this.Mission.HitObjectTargetAmount} {this.Mission.HitObjectTypeDisplay}";
    }

    /// <summary>
    /// Plain readonly fields work for intros with no instance values. govNegativeIntros uses
    /// instance members, which a C# field initializer cannot reference, so it is a property and is
    /// rebuilt on every read.
    /// </summary>
    private readonly string[] racerIntros = {
            "I know you can't drive well, so I'm going to make a little bet.",
            "VP of Diversity asked for a favor, and I'm going to split the reward cash if you help me, ok?",
            "I've been impressed with your driving, and want to offer you a challenge.",
            "It's boring to just race, so let's have a bet.",
            "Are you up for some extra challenge?",
            "Help me out, I can't do this alone.",
    };

    private string[] govNegativeIntros => new string[]
        {
            "Listen, I'm fed up with you " + InsultPlural + " driving " + CurseAdverb + " carelessly all the " + CurseAdjective + " time.",
            "There has been a shortage of resources lately, so I want to ask you nicely.",
            "I'm in a mood for order today. Everything should remain in place."
        };

    private readonly string[] govPositiveIntros =
    {
            "Our viewers love it when stuff is knocked over, so this is what you have to do.",
            "I made a bet with someone who said you couldn't do it. Prove him wrong.",
            "I'm in a bad mood, and nothing would make me feel better than seeing some stuff flying around.",
            "Our janitors became too lazy, so I have a plan how to make them work harder.",
            "I've got a fun challenge for you, my friend.",
    };


    /// <summary>
    /// VP branch: the drift exchange, when present, comes after the closing goodbyes.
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
        // The drift follow-up is only for positive missions, since the negative requirement text
        // already carries InDriftText.
        if (!this.Mission.IsNegative && this.Mission.InDrift)
        {
            Characters.CurrentSpeaker = VPofDiversity;
            dialog.Enqueue(VPofDiversity, this.MakeSentence(this.Lines_InDriftReqGov, VPofDiversity, Player));
            Characters.CurrentSpeaker = Player;
            dialog.Enqueue(Player, this.MakeSentence(this.Lines_InDriftRespGov, Player, VPofDiversity));
        }
        if (UnityEngine.Random.value > 0.5f)
        {
            return "Limo";
        }
        return "Office";
    }

    /// <summary>
    /// Racer branch: the drift exchange comes before the reward line and the return is always
    /// Garage.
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
        if (!this.Mission.IsNegative && this.Mission.InDrift)
        {
            Characters.CurrentSpeaker = racer;
            dialog.Enqueue(racer, this.MakeSentence(this.Lines_InDriftReqRacer, racer, Player));
            Characters.CurrentSpeaker = Player;
            dialog.Enqueue(Player, this.MakeSentence(this.Lines_InDriftRespRacer, Player, racer));
        }
        // The drift exchange may have left the player as speaker, so the racer is set again before
        // the reward line.
        Characters.CurrentSpeaker = racer;
        dialog.Enqueue(this.MakeRacerRewardAndPunishmentSentence(TopRacer, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToRacer, Player, racer));
        Characters.CurrentSpeaker = racer;
        dialog.Enqueue(racer, this.MakeSentence(this.Lines_EndRacerToPlayer, racer, Player));
        return "Garage";
    }

    /// <summary>
    /// Director branch: the drift exchange sits between the reward line and the closing lines,
    /// where the director again speaks before the player.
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
        if (!this.Mission.IsNegative && this.Mission.InDrift)
        {
            Characters.CurrentSpeaker = DirectorOfBR;
            dialog.Enqueue(DirectorOfBR, this.MakeSentence(this.Lines_InDriftReqGov, DirectorOfBR, Player));
            Characters.CurrentSpeaker = Player;
            dialog.Enqueue(Player, this.MakeSentence(this.Lines_InDriftRespGov, Player, DirectorOfBR));
        }
        Characters.CurrentSpeaker = DirectorOfBR;
        dialog.Enqueue(DirectorOfBR, this.MakeSentence(this.Lines_EndGov, DirectorOfBR, Player));
        Characters.CurrentSpeaker = Player;
        dialog.Enqueue(Player, this.MakeSentence(this.Lines_EndPlayerToGov, Player, DirectorOfBR));
        return "Backyard";
    }
}
