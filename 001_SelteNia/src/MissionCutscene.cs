/*
 * Base for mission briefing cutscenes: ForMission creates the subclass for a mission type, and
 * each subclass's CreateDialogue queues lines and returns a location name. Lines come from
 * template pools: MakeSentence fills {0} with a random form of address for the listener, and the
 * reward and punishment builders fill {0} and {1} with texts chosen from the Mission's reward and
 * punishment types. Pools written as getters are rebuilt on every read, so their curses and
 * insults re-roll, while readonly arrays stay fixed. Insults follow Characters.CurrentSpeaker, and
 * Mission must be assigned before any of this runs.
 */
using UnityEngine;

public abstract class MissionCutscene : ICutscene
{
	/// <summary>
	/// Reads through Mission, so Mission has to be assigned before this or any dialogue builder is
	/// used.
	/// </summary>
	public Racer Player => Mission.Player;

	public string Backdrop;
	public Mission Mission;

	protected GovernmentAgent DirectorOfBR => Characters.DirectorOfBR;

	protected GovernmentAgent VPofDiversity => Characters.VPofDiversity;

	/// <summary>
	/// Evaluated anew on each read, relative to the mission's player, rather than being stored.
	/// </summary>
	protected Racer TopRacer => Characters.TopRacer( Mission.Player );

	public abstract string CreateDialogue( DialogBox dialog );

	/// <summary>
	/// Returns a new instance on each call. A type with no case logs a warning and returns null, so
	/// callers have to handle null.
	/// </summary>
	public static MissionCutscene ForMission( Mission.Type type )
	{
		switch ( type )
		{
			case Mission.Type.ASSASSINATE: return new AssassinateMissionCutscene();
			case Mission.Type.HIT_OBJ: return new HitObjMissionCutscene();
			case Mission.Type.BE_A_PED: return new BePedestrianMissionCutscene();
			case Mission.Type.YOUR_CAR_STOLEN: return new YourCarStolenMissionCutscene();
			case Mission.Type.TINY_CAR: return new TinyCarMissionCutscene();
			case Mission.Type.HUGE_CAR: return new HugeCarMissionCutscene();
			case Mission.Type.INVERSE_STEERING: return new InverseSteeringMissionCutscene();
			case Mission.Type.FULL_THROTTLE: return new FullThrottleMissionCutscene();
			case Mission.Type.TAKE_DMG: return new TakeDamageMissionCutscene();
			case Mission.Type.STAY_ON_TRACK: return new StayOnTrackMissionCutscene();
			case Mission.Type.FINISH_XTH: return new FinishXthMissionCutscene();
			case Mission.Type.LOCKED_CAMERA: return new LockedCameraMissionCutscene();
			case Mission.Type.MAKE_SURE_CAR_X_COMES_LAST: return new MakeCarFinishLastCustscene();
			case Mission.Type.WEAPONIZE: return new WeaponizeMissionCutscene();
			case Mission.Type.SHIELD: return new ShieldCutscene();
			case Mission.Type.DISTRIBUTE_SPAM: return new DistributeSpamMissionCutscene();
		}

		Debug.LogWarningFormat( "Cannot set cutscene for mission type: {0}", type );
		return null;
	}

	/// <summary>
	/// In every pool, {0} where it appears receives the listener's form of address from RandomCall
	/// through MakeSentence; templates without {0} ignore that argument.
	/// </summary>
	protected readonly string[] Lines_RacerToGovFirstGreetings = new string[]
	{
		"{0}, I've heard you wanted to see me.",
		"{0}, do you have a minute?",
		"Hey {0}, you mind if I ask something of you?",
		"*Knock knock*",
		"{0}, I've been meaning to ask you something.",
		"May I come in?",
		"Hey {0}, do you have any extra work I could do for you? I'm a little short on cash.",
	};

	protected readonly string[] Lines_RacerToRacerFirstGreetings = new string[]
	{
		"Hey {0}! How are you doing?",
		"{0}! Just the person I've been looking for!",
		"Hey, fellow Racer!",
		"Oh hi there {0}, I didn't notice you.",
	};

	/// <summary>
	/// Built fresh on each read, so CurseAdjective and InsultSingular are rolled again, with the
	/// insult voiced by whoever is CurrentSpeaker at that moment.
	/// </summary>
	protected string[] Lines_RacerToRacerRespToGreetings
	{
		get
		{
			return new[]{ "Hey {0}, how's your turbo hanging?", "Right, let me guess, you want to ask me something?",
				"Not you again, I don't like your " + CurseAdjective + " face, {0}.", "Oh no, it was not me who punctured your tires last night!",
				"What do you want, " + InsultSingular + "?" };
		}
	}

	protected string[] Lines_GovFirstGreetingsResp
	{
		get
		{
			return new[]{ "{0}, yes, please come in!", "{0}, I've been expecting you.", "Please sit down and listen carefully.",
				"You would like to earn some extra " + CurseAdjective + " cash, wouldn't you?",
				"Let me guess, you would like to earn some extra " + CurseAdjective + " cash, wouldn't you?" };
		}
	}

	/// <summary>
	/// Callers read this pool before MakeSentence runs, so InsultSingular here uses the speaker set
	/// ahead of the call, not the byWho that MakeSentence sets.
	/// </summary>
	protected string[] Lines_CallsToAttention
	{
		get
		{
			return new[]{ "Hey, you! " + InsultSingular + "! Come over here.", "Hey! " + InsultSingular + "!",
				"{0}. I've been looking for you!", "{0}, wait a moment, why are you in such a hurry?", "So, we meet again.",
				"Oh, just the " + InsultSingular + " I've been looking for", "It has been a while, {0}.", "Greetings, {0}.", "Welcome, {0}.",
				"Not you again, " + InsultSingular + ", what do you want? But since you're here, I've got something for you." };
		}
	}

	protected string[] Lines_ResponsesToCallsToAttention
	{
		get
		{
			return new[]{ "What do you want?", "...", "Yeah, yeah, cut to the " + CurseAdjective + " point.",
				"Oh, such a pleasure to see you, {0}.", "Greetings, {0}.", "I've been needing a bit more cash lately, do you have anything I could do?",
				"Some of the drivers have been giving me a really rough time, think you could help me out?",
				"Do you have any sort of special event I can enter, something to boost the show's ratings?" };
		}
	}

	protected string[] Lines_EndPlayerToRacer
	{
		get
		{
			return new[]{ "Sure man, it will be fun.", "Anything for you, dear {0}.", "It's on, " + InsultSingular + "!",
				"Yes, finally something worthwhile.", "Oh, with pleasure!", "I'll think about it.",
				"I don't like you {0}, but " + CurseWord + ", why not.", "Sure, whatever.", "Whatever, " + InsultSingular + "." };
		}
	}

	/// <summary>
	/// A readonly array, so unlike the getter pools these lines are fixed and contain no rolled
	/// curses or insults.
	/// </summary>
	protected readonly string[] Lines_EndPlayerToGov = new string[]
	{
		"I'll see what I can do.", "Anything for you, dear {0}.", "Do I have a choice?", "Not again...",
		"Will this ever end?", "OK, OK, I got it.", "This is fine.", "Yes, sure, whatever.", "Fine, I'll try.",
		"I want to go home.", "Bye, {0}.", "Thank you so much for the opportunity!"
	};

	protected string[] Lines_EndRacerToPlayer
	{
		get
		{
			return new[]{ "Peace out.", "Allright, see you soon.", "I'll be watching you.", "Watch your six.",
				"Let's go, time for you to eat my dust, " + InsultSingular + ".", "Now let's hit the road.",
				"Less talking, more doing.", "Bye.", "Whatever.", "Whatever, " + InsultSingular + "." };
		}
	}

	protected string[] Lines_EndGov
	{
		get
		{
			return new[]{ "Now go, or I'll call " + CurseAdjective + " security.", "Beat it, " + InsultSingular + ".",
				"Please, " + CurseAdverb + " leave, and don't come back until you do it.", "Good bye, {0}.", "Good bye." };
		}
	}

	/// <summary>
	/// The drift pools come in government and racer variants so that the requirement and the reply
	/// match who is giving the mission.
	/// </summary>
	protected string[] Lines_InDriftReqGov
	{
		get
		{
			return new[]{ "Almost forgot. You have to do it sideways to make it count!",
				"Oh, and please do it while drifting, viewers enjoy it so much.", "And better be sliding while you do it.",
				"{0} wait, forgot to tell you. Do it in a drift, audience loves it.",
				"And they told me you've got " + CurseAdjective + " skill, so prove it, do it while drifting." };
		}
	}

	protected string[] Lines_InDriftReqRacer
	{
		get
		{
			return new[]{ "Almost forgot. You have to do it sideways to make it count!",
				"Oh, and please do it while drifting, to prove how skilled you are.",
				"Also, better be " + CurseAdverb + " sliding while you do it.", "{0} wait, one more condition, it has to be done in a drift.",
				"And they told me you've got " + CurseAdjective + " skill, so prove it, do it while drifting." };
		}
	}

	protected string[] Lines_InDriftRespGov
	{
		get
		{
			return new[]{ "Not again, it's impossible to win this way!", "Oh, " + CurseWord + "...", CurseWord + ", this is going to be difficult.",
				"All right, got it.", "Affirmative.", "With pleasure, {0}.", "Sir yes sir!", "Then sideways it will be.",
				"I'd do it sideways even without you asking!", "Say no more!" };
		}
	}

	protected string[] Lines_InDriftRespRacer
	{
		get
		{
			return new[]{ "It's on, " + InsultSingular + "!", "Oh, " + CurseWord + "...", CurseWord + ", this is going to be difficult.",
				"All right, let's do this.", "Whatever.", "With pleasure, {0}.", "Allright.", "Then sideways it will be.",
				"I'd do it sideways even without you asking!", "Say no more!" };
		}
	}

	/// <summary>
	/// Reward-only intros: {0} takes the reward clause, so CASH with an amount of 200 gives "For
	/// your trouble, you will get $200."
	/// </summary>
	protected readonly string[] Lines_RewardStatementsIntrosGov = new string[]
	{
		"For your trouble, {0}.", "If you are successful, {0}.", "If you don't disappoint us, {0}.",
		"If this happens, {0}.", "If you don't fail, {0}."
	};

	protected readonly string[] Lines_RewardStatementsIntrosRacer = new string[]
	{
		"For your trouble, {0}.", "If you do this, {0}.", "If you don't disappoint me, {0}.", "If this happens, {0}.",
		"If you succeed, {0}."
	};

	/// <summary>
	/// Punishment-only intros, used when the mission has a punishment but no reward; {0} takes the
	/// punishment clause.
	/// </summary>
	protected readonly string[] Lines_PunishmentStatementsIntrosGov = new string[]
	{
		"If you fail, {0}!", "If you are not successful, {0}.", "If you fail me like you always do, {0}!",
		"If you mess up, {0}!", "If you don't do it, {0}."
	};

	protected readonly string[] Lines_PunishmentStatementsIntrosRacer = new string[]
	{
		"If you fail, {0}.", "If you are not successful, {0}.", "If you fail like you always do, {0}!",
		"If you screw up, {0}.", "If you don't do it, {0}!"
	};

	/// <summary>
	/// Combined templates, used only when the mission has both a reward and a punishment: {0} is
	/// the reward clause and {1} the punishment clause.
	/// </summary>
	protected string[] Lines_RewardAndPunishmentGov
	{
		get
		{
			return new[]{ "Do this, and {0}, but if you fail, {1}!", "As a reward, {0}, but if you chicken out, {1}!",
				"If this happens, {0}, otherwise {1}!", "Do this, and {0}, but there's also a punishment for failure. {1}!",
				"If you do this, {0}. But if you don't, {1}!" };
		}
	}

	protected string[] Lines_RewardAndPunishmentRacer
	{
		get
		{
			return new[]{ "Do this, and {0}, but try to weasel out of it, and {1}!", "For this, {0}, but if you don't, {1}.",
				"As a token of my gratitude, {0}. But don't you fail me, or {1}!", "For success, {0}, but fail me like you always do, and {1}!",
				"If you succeeed, {0}, otherwise {1}." };
		}
	}

	/// <summary>
	/// Sets the speaker, picks one template, fills {0} with a random address for toWho and passes
	/// the result through TextUtils.CleanupSentences. The inputs array has already been built when
	/// this runs, so the speaker set here affects only later reads, not the insults already inside
	/// inputs.
	/// </summary>
	protected string MakeSentence( string[] inputs, IPerson byWho, IPerson toWho )
	{
		Characters.CurrentSpeaker = byWho;
		return TextUtils.CleanupSentences( string.Format( RandomFrom( inputs ), RandomCall( toWho ) ), true );
	}

	/// <summary>
	/// Person is the agent. The form of the line depends on what the mission has: with both a
	/// reward and a punishment it uses a combined template, with only a reward a reward intro, and
	/// with only a punishment a punishment intro. If both types are NONE, no branch runs and Line
	/// keeps whatever value a new DialogueLine has.
	/// </summary>
	protected DialogueLine MakeGovRewardAndPunishmentSentence( GovernmentAgent agent, Racer player )
	{
		var dl = new DialogueLine();
		dl.Person = agent;

		// Both clauses are built before the type checks, so a NONE type still goes through its
		// switch below, gets the fallback text and logs a warning even when that text is not used.
		string reward = MakeRewardSentenceGov();
		string punish = MakePunishmentSentenceGov();

		if ( Mission.CompleteRewardType != Mission.RewardType.NONE && Mission.FailPunishmentType != Mission.PunishmentType.NONE )
		{
			dl.Line = string.Format( RandomFrom( Lines_RewardAndPunishmentGov ), reward, punish );
		}
		else if ( Mission.CompleteRewardType != Mission.RewardType.NONE )
		{
			dl.Line = string.Format( RandomFrom( Lines_RewardStatementsIntrosGov ), reward );
		}
		else if ( Mission.FailPunishmentType != Mission.PunishmentType.NONE )
		{
			dl.Line = string.Format( RandomFrom( Lines_PunishmentStatementsIntrosGov ), punish );
		}

		return dl;
	}

	/// <summary>
	/// Chooses the same way as the government version, but uses the racer pools and racer-voiced
	/// clauses, with who as the speaking Person.
	/// </summary>
	protected DialogueLine MakeRacerRewardAndPunishmentSentence( Racer who, Racer player )
	{
		var dl = new DialogueLine();
		dl.Person = who;

		string reward = MakeRewardSentenceRacer();
		string punish = MakePunishmentSentenceRacer();

		if ( Mission.CompleteRewardType != Mission.RewardType.NONE && Mission.FailPunishmentType != Mission.PunishmentType.NONE )
		{
			dl.Line = string.Format( RandomFrom( Lines_RewardAndPunishmentRacer ), reward, punish );
		}
		else if ( Mission.CompleteRewardType != Mission.RewardType.NONE )
		{
			dl.Line = string.Format( RandomFrom( Lines_RewardStatementsIntrosRacer ), reward );
		}
		else if ( Mission.FailPunishmentType != Mission.PunishmentType.NONE )
		{
			dl.Line = string.Format( RandomFrom( Lines_PunishmentStatementsIntrosRacer ), punish );
		}

		return dl;
	}

	/// <summary>
	/// Maps the reward type to a clause for the templates. The $ before {Mission.RewardAmount} is a
	/// literal dollar sign, so CASH with 500 gives "you will get $500". Any type without a case,
	/// NONE included, logs a warning and returns a fallback clause.
	/// </summary>
	protected string MakeRewardSentenceGov()
	{
		switch ( Mission.CompleteRewardType )
		{
			case Mission.RewardType.CASH: return $"you will get ${Mission.RewardAmount}";
			case Mission.RewardType.NEXT_CAR: return $"I will personally buy you a brand new {CurseAdjective} car";
			case Mission.RewardType.POINTS: return $"I will tamper the stats, you will get {Mission.RewardAmount} extra points for this race";
			case Mission.RewardType.RANDOM: return $"there will be a pleasant surprise waiting for you";
			case Mission.RewardType.UPGRADE_AERO: return $"my technicians will upgrade your AERO";
			case Mission.RewardType.UPGRADE_TURBO: return $"you will get a free TURBO upgrade";
			case Mission.RewardType.UPGRADE_ENGINE: return $"you will get an ENGINE upgrade";
			case Mission.RewardType.UPGRADE_GEARS: return $"your GEARS will get an upgrade";
			case Mission.RewardType.UPGRADE_GRIP: return $"your GRIP will be upgraded for free";
		}
		Debug.LogWarningFormat( "No gov dialog for mission reward type: {0}", Mission.CompleteRewardType );
		return $"you will get absolutely nothing! Ha ha ha";
	}

	/// <summary>
	/// Differs from the government wording only for NEXT_CAR, POINTS and RANDOM; the other cases
	/// and the fallback match it.
	/// </summary>
	protected string MakeRewardSentenceRacer()
	{
		switch ( Mission.CompleteRewardType )
		{
			case Mission.RewardType.CASH: return $"you will get ${Mission.RewardAmount}";
			case Mission.RewardType.NEXT_CAR: return $"I will personally buy you a brand new car";
			case Mission.RewardType.POINTS: return $"I will tamper the stats and you will get {Mission.RewardAmount} extra points for this race";
			case Mission.RewardType.RANDOM: return $"you will not be disappointed";
			case Mission.RewardType.UPGRADE_AERO: return $"my technicians will upgrade your AERO";
			case Mission.RewardType.UPGRADE_TURBO: return $"you will get a free TURBO upgrade";
			case Mission.RewardType.UPGRADE_ENGINE: return $"you will get an ENGINE upgrade";
			case Mission.RewardType.UPGRADE_GEARS: return $"your GEARS will get an upgrade";
			case Mission.RewardType.UPGRADE_GRIP: return $"your GRIP will be upgraded for free";
		}
		Debug.LogWarningFormat( "No racer dialog for mission reward type: {0}", Mission.CompleteRewardType );
		return $"you will get absolutely nothing! Ha ha ha";
	}

	/// <summary>
	/// Maps the punishment type to a clause. Types without a case log a warning and get the
	/// fallback, the same as the reward lookups.
	/// </summary>
	protected string MakePunishmentSentenceGov()
	{
		switch ( Mission.FailPunishmentType )
		{
			case Mission.PunishmentType.CASH: return $"you will have to pay us ${Mission.PunishmentAmount}";
			case Mission.PunishmentType.LOSE_CURRENT_CAR: return $"I will make sure your car is turned into {CurseAdjective} spare parts";
			case Mission.PunishmentType.POINTS: return $"I will make you lose {Mission.PunishmentAmount} points";
			case Mission.PunishmentType.RANDOM: return $"you will {CurseAdverb} pay! I'll think of something";
			case Mission.PunishmentType.DEGRADE_AERO: return $"my technicians will downgrade your AERO";
			case Mission.PunishmentType.DEGRADE_TURBO: return $"I will personally stick a {RandomText.HipsterItemSolid} in your TURBO";
			case Mission.PunishmentType.DEGRADE_ENGINE: return $"we will remove a couple of extra parts from your ENGINE";
			case Mission.PunishmentType.DEGRADE_GEARS: return $"we will mess your GEARS up";
			case Mission.PunishmentType.DEGRADE_GRIP: return $"I will rub {RandomText.HipsterItemSlippery} on your tires to mess with your GRIP";
		}
		Debug.LogWarningFormat( "No gov dialog for mission punishment type: {0}", Mission.FailPunishmentType );
		return $"nothing will happen! Ha ha ha";
	}

	/// <summary>
	/// Racer-voiced punishment clauses; CurseAdverb and CurseAdjective may add a curse or add
	/// nothing, depending on their roll.
	/// </summary>
	protected string MakePunishmentSentenceRacer()
	{
		switch ( Mission.FailPunishmentType )
		{
			case Mission.PunishmentType.CASH: return $"you will have to {CurseAdverb} pay me ${Mission.PunishmentAmount}";
			case Mission.PunishmentType.LOSE_CURRENT_CAR: return $"I will make sure your {CurseAdjective} car is turned into {CurseAdjective} spare parts";
			case Mission.PunishmentType.POINTS: return $"I've got a friend who can make you lose {Mission.PunishmentAmount} points";
			case Mission.PunishmentType.RANDOM: return $"there will be a {CurseAdjective} unpleasant surprise waiting for you";
			case Mission.PunishmentType.DEGRADE_AERO: return $"I will mess your AERO up";
			case Mission.PunishmentType.DEGRADE_TURBO: return $"I will destroy your TURBO with a crowbar";
			case Mission.PunishmentType.DEGRADE_ENGINE: return $"I will remove a couple of extra parts from your ENGINE";
			case Mission.PunishmentType.DEGRADE_GEARS: return $"I will mess your GEARS up";
			case Mission.PunishmentType.DEGRADE_GRIP: return $"I will shiv your {CurseAdjective} tires to mess your GRIP up";
		}
		Debug.LogWarningFormat( "No racer dialog for mission punishment type: {0}", Mission.FailPunishmentType );
		return $"nothing will happen! Ha ha ha";
	}

	/// <summary>
	/// Random.value lies between 0 and 1, so a value above 0.8 means roughly one read in five gets
	/// a curse adjective; otherwise this adds nothing to the sentence.
	/// </summary>
	protected string CurseAdjective => Random.value > 0.8f ? RandomText.RandomCurseAdjective() : "";

	protected string CurseAdverb => Random.value > 0.8f ? RandomText.RandomCurseAdverb() : "";

	/// <summary>
	/// Unlike the two properties above, this always returns a curse word, so templates that open
	/// with it are never left without one.
	/// </summary>
	protected string CurseWord => RandomText.RandomCurseWord();

	/// <summary>
	/// Calls on Characters.CurrentSpeaker, so the speaker must be set before any template that uses
	/// this is built, or the insult will come from the wrong character.
	/// </summary>
	protected string InsultSingular => Characters.CurrentSpeaker.RandomShortInsult(1);

	protected string InsultPlural => Characters.CurrentSpeaker.RandomShortInsult(100);

	protected string HipsterItemSlippery => RandomText.HipsterItemSlippery;

	protected string HipsterItemSolid => RandomText.HipsterItemSolid;

	/// <summary>
	/// Integer Random.Range excludes the upper bound, so indices run from 0 to Length - 1 with
	/// equal chance; the array must not be empty.
	/// </summary>
	protected string RandomFrom( string[] fromWhat )
	{
		return fromWhat[Random.Range( 0, fromWhat.Length )];
	}

	/// <summary>
	/// Picks one of five forms of address with equal chance: the first space-separated word of the
	/// name, the full name, the formal title, the gender prefix followed by that first word, or the
	/// informal title. For a one-word name the first two forms give the same text.
	/// </summary>
	protected string RandomCall( IPerson person )
	{
		string shortName = person.GetName().Split( ' ' )[0];
		switch ( Random.Range( 0, 5 ) )
		{
			case 0: return shortName;
			case 1: return person.GetName();
			case 2: return person.GetFormalTitle();
			case 3: return $"{person.GetGenderPrefix()} {shortName}";
			case 4: return person.GetInformalTitle();
			default: return person.GetName();
		}
	}
}
