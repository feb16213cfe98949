/// <summary>
/// Builds the dialogue for a mission in which the player goes on foot and is asked for close-up car
/// photos. The setup is given at random by the VP of Diversity, the current top racer or the
/// Director. The government scripts record themselves as Mission.ResponsibleAgent, while the racer
/// script records Mission.ChallengingRacer instead. Each mission statement joins a random intro
/// with MissionRequirement, and both the photo request and the following reward and punishment line
/// depend on Mission.HitObjectTargetAmount being above zero.
/// </summary>
public class BePedestrianMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Integer Range excludes 3, so one of the three scripts always runs and the null default
        // is not reached.
        switch (UnityEngine.Random.Range(0, 3))
        {
            case 0:  return VPOfDiversityAsks(dialog);
            case 1:  return TopRacerChallenges(dialog);
            case 2:  return DirectorAsks(dialog);
            default: return null;
        }
    }

    /// <summary>
    /// Single-entry pool of intros used only by the racer script. The concatenated insult, curse
    /// and item members are read again on every access.
    /// </summary>
    private string[] racerIntros
    {
        get {return new string[] {
            "Guess what " + InsultSingular + ". I finally figured out who took a dump through my sunroof, and now it's time to "
            + CurseAdverb + " pay. I've poured " + HipsterItemSlippery + " into your " + CurseAdjective + " gas tank, so you might "
            + "need to flush your " + CurseAdjective + " system. Too bad you won't make it to this race, " + InsultSingular + "!"
        };}
    }

    /// <summary>
    /// Three intros for the government scripts, each explaining why the player's car is taken.
    /// </summary>
    private string[] govPositiveIntros
    {
        get {return new string[] {
            "Don't get mad at me for this, but here's the deal. We're filming an... Uhhh... Adult entertainment movie, "
            + "and the car you've prepared for this stage had just enough room for 5 people and a camera man. "
            + "They also made a mess with " + HipsterItemSlippery + ", but don't you worry, we will clean it up afterwards!",

            "So, you thought you could take down the big guy, huh? Think again. You're going to be a pedestrian for the next "
            + "few days, and we're taking your car as well. You better remember this next time...",

            "Thought you could get away with that stunt of yours, little " + InsultSingular + "? Your car is going to be staying "
            + "with us for the next few races. Do it again and you're gonna regret it..."
        };}
    }

    /// <summary>
    /// The racer and government statements differ only in the intro pool. Both end with
    /// MissionRequirement with trailing whitespace trimmed.
    /// </summary>
    private string MakeMissionStatementRacer()
    {
        var build = new System.Text.StringBuilder();
        build.Append(RandomFrom(racerIntros));
        build.Append(' ');
        build.AppendFormat(MissionRequirement().TrimEnd());
        return build.ToString();
    }

    private string MakeMissionStatement()
    {
        var build = new System.Text.StringBuilder();
        build.Append(RandomFrom(govPositiveIntros));
        build.Append(' ');
        build.AppendFormat(MissionRequirement().TrimEnd());
        return build.ToString();
    }

    /// <summary>
    /// Maps the target count to the photo request. A count of 3 gives "take 3 nice close-up car
    /// photos" and 1 uses the singular wording. A count of 0 or less gives an empty string, leaving
    /// the intro followed by a lone space.
    /// </summary>
    private string MissionRequirement()
    {
        if(Mission.HitObjectTargetAmount > 1)
        {
            return string.Format("Oh, and while you're strolling on foot, take {0} nice close-up car photos for me.", Mission.HitObjectTargetAmount);
        }

        if(Mission.HitObjectTargetAmount == 1)
        {
            return "Oh, and while you're strolling on foot, take one nice close-up car photo for me.";
        }

        return "";
    }

    private string VPOfDiversityAsks(DialogBox dialog)
    {
        // Records who gave the mission.
        Mission.ResponsibleAgent = Characters.VPofDiversity;

        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeSentence(Lines_CallsToAttention, Characters.VPofDiversity, Characters.Player));

        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_ResponsesToCallsToAttention, Characters.Player, Characters.VPofDiversity));

        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeMissionStatement());

        // Skips the reward and punishment line when there is nothing to photograph, which matches
        // the empty requirement text.
        if(Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeGovRewardAndPunishmentSentence(Characters.VPofDiversity, Characters.Player));
        }

        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_EndPlayerToGov, Characters.Player, Characters.VPofDiversity));
        
        Characters.CurrentSpeaker = Characters.VPofDiversity;
        // The closing line gets a fixed taunt appended after the generated sentence.
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeSentence(Lines_EndGov, Characters.VPofDiversity, Characters.Player) + " And try to stay alive, " + InsultSingular + ".");

        return UnityEngine.Random.value > .5f ? "Limo" : "Office";
    }

    private string TopRacerChallenges(DialogBox dialog)
    {
        // The top racer is read once into a local, so the challenger recorded on the mission is
        // the one who speaks and is addressed.
        Racer topRacer = TopRacer;
        Mission.ChallengingRacer = topRacer;

        Characters.CurrentSpeaker = topRacer;
        dialog.Enqueue(
            topRacer,
            MakeSentence(Lines_RacerToRacerFirstGreetings, topRacer, Characters.Player));

        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_RacerToRacerRespToGreetings, Characters.Player, topRacer));

        Characters.CurrentSpeaker = topRacer;
        dialog.Enqueue(
            topRacer,
            MakeMissionStatementRacer());
        
        if(Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeRacerRewardAndPunishmentSentence(TopRacer, Characters.Player));
        }

        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_EndPlayerToRacer, Characters.Player, topRacer));
        
        // The racer's closing line also gets a fixed taunt appended, and this script always
        // returns Garage.
        Characters.CurrentSpeaker = topRacer;
        dialog.Enqueue(
            topRacer,
            MakeSentence(Lines_EndRacerToPlayer, topRacer, Characters.Player) + " And try not to die, " + InsultSingular + ".");

        return "Garage";
    }

    /// <summary>
    /// Same shape as the VP script, but the Director's closing line is queued before the player's
    /// and the result is always Backyard.
    /// </summary>
    private string DirectorAsks(DialogBox dialog)
    {
        Mission.ResponsibleAgent = Characters.DirectorOfBR;
        Characters.CurrentSpeaker = Characters.DirectorOfBR;
        dialog.Enqueue(
            Characters.DirectorOfBR,
            MakeSentence(Lines_CallsToAttention, Characters.DirectorOfBR, Characters.Player));

        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_ResponsesToCallsToAttention, Characters.Player, Characters.DirectorOfBR));

        Characters.CurrentSpeaker = Characters.DirectorOfBR;
        dialog.Enqueue(
            Characters.DirectorOfBR,
            MakeMissionStatement());

        if(Mission.HitObjectTargetAmount > 0)
        {
            dialog.Enqueue(MakeGovRewardAndPunishmentSentence(Characters.DirectorOfBR, Characters.Player));
        }
        
        Characters.CurrentSpeaker = Characters.DirectorOfBR;
        dialog.Enqueue(
            Characters.DirectorOfBR,
            MakeSentence(Lines_EndGov, Characters.DirectorOfBR, Characters.Player));
        
        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_EndPlayerToGov, Characters.Player, Characters.DirectorOfBR));
        
        return "Backyard";
    }
}
