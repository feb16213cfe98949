/// <summary>
/// Base for prank missions in which the VP of Diversity laughs, reveals what was done to the
/// player's car and closes the talk. Subclasses supply only the statement pool through govText. The
/// VP is recorded as Mission.ResponsibleAgent before any line is queued. The player's reaction to
/// the statement is added only on a roll above 0.4, about 60 percent of the time.
/// </summary>
public abstract class CarPrankMissionCutscene : MissionCutscene
{
    protected abstract string[] govText { get; }
    
    public override string CreateDialogue(DialogBox dialog)
    {
        // With integer bounds the upper bound is exclusive, so roll is always 0 and
        // VPOfDiversitySays runs every time.
        int roll = UnityEngine.Random.Range(0, 1);
        if(roll == 0) return VPOfDiversitySays(dialog);
        return null;
    }
    
    private string MakeMissionStatement()
    {
        return RandomFrom(govText);
    }

    protected string[] govLaughter
    {
        get {return new string[] {
            "*Laughing out loud*",
            string.Format("Haha, {0}", CurseWord),
            string.Format("{0}, they are killing me!", CurseWord),
            "*Chuckles*"
        };}
    }
    
    /// <summary>
    /// These entries pass through MakeSentence together with the speaker and listener, and two of
    /// them carry a {0} slot.
    /// </summary>
    protected string[] racerLaughterReactions
    {
        get {return new string[] {
            "I have to admit, this laughter is contageous.",
            string.Format("What's so {0} funny?", CurseAdverb),
            "I have a feeling this is not going to be that funny for me, am I right, {0}?",
            "Ok, now tell me the joke please, {0}."
        };}
    }
    
    /// <summary>
    /// The last reaction names the player's car model, or sneakers when there is no current car.
    /// </summary>
    protected string[] racerReactionsToStatement
    {
        get {return new string[] {
            string.Format("Are you {0} kidding me?", CurseAdverb),
            "WAT?!",
            string.Format("Who were they? I want {0} names!", CurseAdjective),
            string.Format("Oh {0}...", CurseWord),
            string.Format("{0}...", CurseWord),
            string.Format("{0}!", CurseWord),
            string.Format("{0}.", CurseWord),
            string.Format("{0}, {1}.", CurseWord, CurseWord),
            "Damn...",
            "Bring it on!",
            string.Format("And I just repainted my {0}", Player.CurrentCar != null ? Player.CurrentCar.Car.Model : "sneakers")
        };}
    }

    private string VPOfDiversitySays(DialogBox dialog)
    {
        Mission.ResponsibleAgent = Characters.VPofDiversity;

        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            RandomFrom(govLaughter));

        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(racerLaughterReactions, Characters.Player, Characters.VPofDiversity));

        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeMissionStatement());

        if(UnityEngine.Random.value > .4f)
        {
            Characters.CurrentSpeaker = Characters.Player;
            dialog.Enqueue(
                Characters.Player,
                RandomFrom(racerReactionsToStatement));
        }
        
        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeSentence(Lines_EndGov, Characters.VPofDiversity, Characters.Player));

        return "Office";
    }
}
