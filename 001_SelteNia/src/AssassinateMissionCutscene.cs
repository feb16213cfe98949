/// <summary>
/// Builds the dialogue for a mission in which the player must run down one or more targets, picking
/// one of three scripted conversations at random. Each variant sets Characters.CurrentSpeaker
/// before it queues a line on the DialogBox. Each variant also queues exactly one mission statement
/// from MakeMissionStatement, which picks a singular, pair or group script from
/// Mission.HitObjectTargetAmount. That script stitches a sentence from the phrase arrays and writes
/// the target label into Mission.HitObjectTypeDisplay. Extra in-drift lines appear only when
/// Mission.InDrift is set, and CreateDialogue returns the string from the variant that ran.
/// </summary>
public class AssassinateMissionCutscene : MissionCutscene
{
    public override string CreateDialogue(DialogBox dialog)
    {
        // Range with integer bounds excludes the upper bound, so it yields 0, 1 or 2 and the
        // default branch is not reached.
        switch (UnityEngine.Random.Range(0, 3))
        {
            case 0:  return Variant1(dialog);
            case 1:  return Variant2(dialog);
            case 2:  return Variant3(dialog);
            default: return null;
        }
    }

    /// <summary>
    /// Verb phrases for slot {1} of the tplKill templates. This array is built once per instance,
    /// unlike the property-backed arrays below.
    /// </summary>
    private readonly string[] whoDidWhat = new string[]
    {
        "messed with", "played with", "screwed with", "took selfies with", "stole something from"
    };

    /// <summary>
    /// Opening templates for a single target: {0} is the subject type, {1} a whoDidWhat phrase, {2}
    /// a whoGotHarmed victim and {3} an andWhat ending. Like every array property here, each read
    /// builds a new array, so the concatenated insult and curse members are read again on every
    /// access.
    /// </summary>
    private string[] tplKill1
    {
        get {return new string[] {
            "There is this {0} who {1} {2}, {3}",
            "How should I put this gently. A {0} {1} {2}, {3}",
            "Let me put this straight. {0} {1} {2}, {3}"
        };}
    }

    /// <summary>
    /// Same four slots as tplKill1, worded for exactly two targets and used only by KillTwo.
    /// </summary>
    private string[] tplKill2
    {
        get {return new string[] {
            "This couple of {0} {1} {2}, {3}",
            "How should I put this gently. Two {0} {1} {2}, {3}",
            "Let me put this straight. {0} {1} {2}, {3}"
        };}
    }

    /// <summary>
    /// Group version of the opening, used by KillBunch whenever the target count is neither 1 nor
    /// 2.
    /// </summary>
    private string[] tplKill3
    {
        get {return new string[] {
            "There is a bunch of {0} {1} {2}, {3}",
            "How should I put this gently. A bunch of {0} {1} {2}, {3}",
            "Let me put this straight. {0} {1} {2}, {3}"
        };}
    }

    /// <summary>
    /// Closing sentences for one target. They hold no format slots, so KillSingle passes them to
    /// AppendFormat with no arguments.
    /// </summary>
    private string[] tplEnd1
    {
        get {return new string[] {
            "You'll find details of his location in your on-board computer when you start the race.",
            "Get rid of that " + InsultSingular + " for me, will ya?",
            "Make him check your undercarriage.",
            "Make him go *splat*, ok?",
            "Send him flying.",
            "I want that " + InsultSingular + " carried away on a stretcher.",
            "Give him a free ride on your hood.",
            "You understand what I want, right?"
        };}
    }

    /// <summary>
    /// Closing sentences for a pair, matching tplEnd1 entry for entry with plural wording.
    /// </summary>
    private string[] tplEnd2
    {
        get {return new string[] {
            "You'll find details of their location in your on-board computer when you start the race.",
            "Get rid of those two " + InsultPlural + " for me, will ya?",
            "Make them check your undercarriage.",
            "Make them go *splat*, ok?",
            "Send them flying.",
            "I want them both " + CurseAdverb + " carried away on a stretcher.",
            "Give them a free ride on your hood.",
            "You understand what I want, right?"
        };}
    }

    /// <summary>
    /// Group closings, paired with tplKill3 in KillBunch.
    /// </summary>
    private string[] tplEnd3
    {
        get {return new string[] {
            "You'll find details of their location in your on-board computer when you start the race.",
            "Get rid of all those " + InsultPlural + " for me, will ya?",
            "Find them all, and make those " + InsultPlural + " check your undercarriage.",
            "Make all those " + InsultPlural + " go *splat*, ok?",
            "Send all those " + InsultPlural + " flying.",
            "I want all those " + CurseAdverb + " carried away on a " + CurseAdjective + " stretcher.",
            "Give all these " + InsultPlural + " a free ride on your hood.",
            "You understand what I want, right?"
        };}
    }

    /// <summary>
    /// Middle sentence naming the single target, where {0} is the generated full name. The second
    /// entry uses that name twice.
    /// </summary>
    private string[] tplMidSingular
    {
        get {return new string[] {
            "His name is {0}.",
            "{0}. " + CurseAdjective + " {0}.",
            "He is {0}.",
            "We found that " + InsultSingular + ", he is {0}.",
            "{0}, I hate that " + InsultSingular + " so much."
        };}
    }

    /// <summary>
    /// Plural middle sentences. KillTwo and KillBunch fill {0} with the same subject type used in
    /// the opening, not a personal name.
    /// </summary>
    private string[] tplMidPlural
    {
        get {return new string[] {
            "I know who those " + CurseAdjective + " {0} are.",
            "Those " + CurseAdjective + " {0}.",
            "{0}!",
            "Those " + CurseAdjective + " {0} are as good as dead.",
            "Deal with those {0} for me!",
            "{0}, I hate those " + InsultPlural + " so much."
        };}
    }

    /// <summary>
    /// Subject types for slot {0} of tplKill1. Ten of the 23 entries read InsultSingular, so a
    /// per-entry pick lands on an insult more often than on any single named type.
    /// </summary>
    private string[] subjectsSingular
    {
        get {return new string[] {
            "Hipster", "Dumbass", "Clown", "Streamer", "Content Creator", "YouTuber",
            "Influencer", "Broker", "Liar", "Enemy of SOFACT", "Journalist",
            "Rebel", "Misogynist",
            InsultSingular, InsultSingular, InsultSingular, InsultSingular,
            InsultSingular, InsultSingular, InsultSingular, InsultSingular,
            InsultSingular, InsultSingular
        };}
    }

    /// <summary>
    /// Plural counterpart used by KillTwo and KillBunch: 13 named types plus nine InsultPlural
    /// entries, 22 in all.
    /// </summary>
    private string[] subjectsPlural
    {
        get {return new string[] {
            "Hipsters", "Dumbasses", "Brokers", "Clowns", "Streamers", "Content Creators", "YouTubers",
            "Influencers", "Liars", "Enemies of SOFACT", "Journalists",
            "Rebels", "Misogynists",
            InsultPlural, InsultPlural, InsultPlural, InsultPlural, InsultPlural, InsultPlural,
            InsultPlural, InsultPlural, InsultPlural
        };}
    }

    /// <summary>
    /// Victims for slot {2}, shared by all three kill scripts whatever the target count.
    /// </summary>
    private string[] whoGotHarmed
    {
        get {return new string[] {
            "me",
            "a guy you don't need to know about",
            "someone important",
            "President of SOFACT",
            "The Board of Directors",
            "SOFACT",
            "yours truly",
            "friend of mine",
            "a dear friend",
            "a " + CurseAdjective + " relative",
            "the wrong guy",
            "the wrong fellas",
            "our affiliate social media influencer"
        };}
    }

    /// <summary>
    /// Endings for slot {3}. Each already ends in punctuation because the templates end right after
    /// {3} and add none.
    /// </summary>
    private string[] andWhatSingular
    {
        get {return new string[] {
            "and thought he could get away with it.",
            "and you wouldn't believe what he did in the shower afterwards!",
            "and leaked some, ehm... Sensitive information.",
            "and never even appologized!",
            "and thought nobody would notice.",
            "like there's no tomorrow.",
            "and then said \"How do you like that, " + InsultSingular + "?\""
        };}
    }

    /// <summary>
    /// Endings for the pair and group scripts, in the same order as andWhatSingular but worded with
    /// they/them.
    /// </summary>
    private string[] andWhatPlural
    {
        get {return new string[] {
            "and thought they could get away with it.",
            "and you wouldn't believe what they did in the shower afterwards!",
            "and leaked some, ehm... Sensitive information.",
            "and never even " + CurseAdverb + " appologized!",
            "and thought nobody would notice.",
            "like there's no tomorrow.",
            "and then said \"How do you like that, " + InsultSingular + "?\""
        };}
    }

    private string MakeMissionStatement()
    {
        // Dispatches on target count: 1 goes to KillSingle and 2 to KillTwo. Any other value,
        // including 0 or a negative count, goes to KillBunch.
        switch(Mission.HitObjectTargetAmount)
        {
            case 1: return KillSingle();
            case 2: return KillTwo();
            default: return KillBunch();
        }
    }

    private string KillSingle()
    {
        // The name is drawn even when the label ends up being the type, because the middle
        // sentence from tplMidSingular always names the target.
        string name  = RandomText.FullName(true);
        var    build = new System.Text.StringBuilder();
        string type  = RandomFrom(subjectsSingular);

        // Roughly half the time the player sees the person's name as the target label, otherwise
        // the subject type. Random.value spans 0 to 1 inclusive, so the name is chosen only for
        // values strictly above 0.5.
        Mission.HitObjectTypeDisplay = UnityEngine.Random.value > 0.5f ? name : type;

        // Opening, middle and closing are joined by single spaces. For example, type Clown,
        // "played with", "me" and "like there's no tomorrow." through the first template give
        // "There is this Clown who played with me, like there's no tomorrow."
        build.AppendFormat(RandomFrom(tplKill1), type, RandomFrom(whoDidWhat), RandomFrom(whoGotHarmed), RandomFrom(andWhatSingular));
        build.Append(' ');
        build.AppendFormat(RandomFrom(tplMidSingular), name);
        build.Append(' ');
        build.AppendFormat(RandomFrom(tplEnd1));
        return build.ToString();
    }

    private string KillTwo()
    {
        var build = new System.Text.StringBuilder();
        string type  = RandomFrom(subjectsPlural);

        // Pair missions always show the plural subject type, never a personal name.
        Mission.HitObjectTypeDisplay = type;

        build.AppendFormat(RandomFrom(tplKill2), type, RandomFrom(whoDidWhat), RandomFrom(whoGotHarmed), RandomFrom(andWhatPlural));
        build.Append(' ');
        // The middle line reuses type, so the opening and the middle refer to the same group.
        build.AppendFormat(RandomFrom(tplMidPlural), type);
        build.Append(' ');
        build.AppendFormat(RandomFrom(tplEnd2));
        return build.ToString();
    }

    private string KillBunch()
    {
        var build = new System.Text.StringBuilder();
        string type  = RandomFrom(subjectsPlural);

        // Group missions likewise label the target with the plural subject type.
        Mission.HitObjectTypeDisplay = type;

        build.AppendFormat(RandomFrom(tplKill3), type, RandomFrom(whoDidWhat), RandomFrom(whoGotHarmed), RandomFrom(andWhatPlural));
        build.Append(' ');
        build.AppendFormat(RandomFrom(tplMidPlural), type);
        build.Append(' ');
        build.AppendFormat(RandomFrom(tplEnd3));
        return build.ToString();
    }

    /// <summary>
    /// VP of Diversity script in this order: greeting exchange, mission statement, closing
    /// exchange, then the reward and punishment line. CurrentSpeaker is set to the coming speaker
    /// before each Enqueue.
    /// </summary>
    private string Variant1(DialogBox dialog)
    {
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
        
        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_EndPlayerToGov, Characters.Player, Characters.VPofDiversity));
        
        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeSentence(Lines_EndGov, Characters.VPofDiversity, Characters.Player));

        // This line uses the single-argument Enqueue overload and passes the speaker and listener
        // to the sentence builder instead.
        dialog.Enqueue(MakeGovRewardAndPunishmentSentence(Characters.VPofDiversity, Characters.Player));
        
        // In-drift missions add the VP's request, and a player reply only when a second roll
        // exceeds 0.5.
        if (Mission.InDrift)
        {
            Characters.CurrentSpeaker = Characters.VPofDiversity;
            dialog.Enqueue(
                Characters.VPofDiversity,
                MakeSentence(Lines_InDriftReqGov, Characters.VPofDiversity, Characters.Player));

            if (UnityEngine.Random.value > 0.5f)
            {
                Characters.CurrentSpeaker = Characters.Player;
                dialog.Enqueue(
                    Characters.Player,
                    MakeSentence(Lines_InDriftRespGov, Characters.Player, Characters.VPofDiversity));
            }
        }

        // The returned label comes from its own roll, independent of the dialogue rolls above.
        return UnityEngine.Random.value > .5f ? "Office" : "Limo";
    }
 
    /// <summary>
    /// Player-led script in which the player greets first. The reward and punishment line follows
    /// the mission statement directly, before the closing exchange.
    /// </summary>
    private string Variant2(DialogBox dialog)
    {
        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_RacerToGovFirstGreetings, Characters.Player, Characters.VPofDiversity));

        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeSentence(Lines_GovFirstGreetingsResp, Characters.VPofDiversity, Characters.Player));

        // CurrentSpeaker is not reassigned here. It still holds the VP from the previous line,
        // which matches this speaker.
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeMissionStatement());

        dialog.Enqueue(MakeGovRewardAndPunishmentSentence(Characters.VPofDiversity, Characters.Player));
        
        Characters.CurrentSpeaker = Characters.Player;
        dialog.Enqueue(
            Characters.Player,
            MakeSentence(Lines_EndPlayerToGov, Characters.Player, Characters.VPofDiversity));
        
        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity,
            MakeSentence(Lines_EndGov, Characters.VPofDiversity, Characters.Player));

        if (Mission.InDrift)
        {
            Characters.CurrentSpeaker = Characters.VPofDiversity;
            dialog.Enqueue(
                Characters.VPofDiversity,
                MakeSentence(Lines_InDriftReqGov, Characters.VPofDiversity, Characters.Player));

            if (UnityEngine.Random.value > 0.5f)
            {
                Characters.CurrentSpeaker = Characters.Player;
                dialog.Enqueue(
                    Characters.Player,
                    MakeSentence(Lines_InDriftRespGov, Characters.Player, Characters.VPofDiversity));
            }
        }

        return UnityEngine.Random.value > .5f ? "Office" : "Limo";
    }

    /// <summary>
    /// Director script. A present in-drift exchange comes before the reward and punishment line,
    /// and the player's reply to it is always queued rather than rolled. In the closing, the
    /// Director speaks before the player, and the script always returns Backyard.
    /// </summary>
    private string Variant3(DialogBox dialog)
    {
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
        
        if (Mission.InDrift)
        {
            Characters.CurrentSpeaker = Characters.DirectorOfBR;
            dialog.Enqueue(
                Characters.DirectorOfBR,
                MakeSentence(Lines_InDriftReqGov, Characters.DirectorOfBR, Characters.Player));

            Characters.CurrentSpeaker = Characters.Player;
            dialog.Enqueue(
                Characters.Player,
                MakeSentence(Lines_InDriftRespGov, Characters.Player, Characters.DirectorOfBR));
        }
        
        Characters.CurrentSpeaker = Characters.DirectorOfBR;
        // CurrentSpeaker stays the Director across this line and the Director's closing line, then
        // switches to the player.
        dialog.Enqueue(MakeGovRewardAndPunishmentSentence(Characters.DirectorOfBR, Characters.Player));
        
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
