/*
 * Builds one of three randomly chosen briefing dialogues, queues their lines into the DialogBox
 * and returns the name of the scene's location. Each branch runs in the same order: greeting,
 * reply, mission statement, a reward and punishment line, then closing lines.
 * Characters.CurrentSpeaker is set before each line so that insults inside the templates come from
 * the character who is talking. The mission statement joins a random intro to the fixed
 * requirement sentence, so the briefer must already be the current speaker when it is built.
 */
using System.Text;
using UnityEngine;

public class MakeCarFinishLastCustscene : MissionCutscene
{
	public override string CreateDialogue( DialogBox dialog )
	{
		// Integer Random.Range excludes the upper bound, so the result is 0, 1 or 2, and each
		// briefer is picked one time in three.
		switch ( Random.Range( 0, 3 ) )
		{
			case 0: return VPOfDiversityAsks( dialog );
			case 1: return TopRacerChallenges( dialog );
			case 2:
			default: return DirectorofBRAsks( dialog );
		}
	}

	private string MakeMissionStatementRacer()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append( RandomFrom( racerIntros ) );
		sb.Append( ' ' );
		// TrimEnd removes trailing whitespace from the requirement, which is joined to the intro
		// by the single space appended above.
		sb.AppendFormat( MissionRequirement().TrimEnd() );
		return sb.ToString();
	}

	private string MakeMissionStatement()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append( RandomFrom( govPositiveIntros ) );
		sb.Append( ' ' );
		sb.AppendFormat( MissionRequirement().TrimEnd() );
		return sb.ToString();
	}

	private string MissionRequirement()
	{
		// InsultSingular reads Characters.CurrentSpeaker, so the insult here is voiced by whoever
		// was set as speaker before the statement was built.
		return $"I'll give you a weapon and mark the target car on your HUD. Make that {InsultSingular} pay!";
	}

	private string[] racerIntros
	{
		get
		{
			// A getter, so the array is rebuilt on every read and RandomCall and the item names
			// re-roll each time.
			return new[]{ "Hey, " + RandomCall( Player ) + "! I've got a favor to ask. One of the racers stuck a " + HipsterItemSolid +
				" in my exhaust pipe last night, and I want revenge!", RandomCall( Player ) + ", wait. I need some help. One of the racers rubbed " + HipsterItemSlippery +
				" all over my steering wheel, and I want revenge!" };
		}
	}

	private string[] govPositiveIntros
	{
		get
		{
			return new[]{ $"You wouldn't believe it. One of those clown buddies of yours sneaked into my office last night and rubbed some " +
				$"{HipsterItemSlippery} all over my keyboard! I want you to show them what happens when you mess with SOFACT.",
				$"Listen, there's one {InsultSingular} I really don't like. Let's make his life a living hell together." };
		}
	}

	private string VPOfDiversityAsks( DialogBox dialog )
	{
		// Set before any lines are queued, so the mission records this agent as the one who gave
		// it.
		Mission.ResponsibleAgent = VPofDiversity;

		// Call to attention...
		Characters.CurrentSpeaker = VPofDiversity;
		dialog.Enqueue( VPofDiversity, MakeSentence( Lines_CallsToAttention, VPofDiversity, Player ) );

		// Response...
		Characters.CurrentSpeaker = Player;
		dialog.Enqueue( Player, MakeSentence( Lines_ResponsesToCallsToAttention, Player, VPofDiversity ) );

		// Statement of the mission...
		Characters.CurrentSpeaker = VPofDiversity;
		dialog.Enqueue( VPofDiversity, MakeMissionStatement() );
		dialog.Enqueue( MakeGovRewardAndPunishmentSentence( VPofDiversity, Player ) );

		// End dialog...
		if ( Random.value > 0.5f )
		{
			Characters.CurrentSpeaker = Player;
			dialog.Enqueue( Player, MakeSentence( Lines_EndPlayerToGov, Player, VPofDiversity ) );
		}
		if ( Random.value > 0.5f )
		{
			Characters.CurrentSpeaker = VPofDiversity;
			dialog.Enqueue( VPofDiversity, MakeSentence( Lines_EndGov, VPofDiversity, Player ) );
		}

		// Picks one of two locations at even odds; the returned string is the scene's location.
		return Random.value > 0.5f ? "Office" : "Limo"; // LOCATION
	}

	private string TopRacerChallenges( DialogBox dialog )
	{
		var racer = TopRacer;
		// The racer is read once into a local and stored as the mission's challenger, and the
		// greetings and closing lines use that same local.
		Mission.ChallengingRacer = racer;

		// First greetings
		Characters.CurrentSpeaker = racer;
		dialog.Enqueue( racer, MakeSentence( Lines_RacerToRacerFirstGreetings, racer, Player ) );

		// Response to greetings...
		Characters.CurrentSpeaker = Player;
		dialog.Enqueue( Player, MakeSentence( Lines_RacerToRacerRespToGreetings, Player, racer ) );

		// Statement of the mission...
		Characters.CurrentSpeaker = racer;
		dialog.Enqueue( racer, MakeMissionStatementRacer() );
		dialog.Enqueue( MakeRacerRewardAndPunishmentSentence( TopRacer, Player ) );

		// End dialog...
		Characters.CurrentSpeaker = Player;
		dialog.Enqueue( Player, MakeSentence( Lines_EndPlayerToRacer, Player, racer ) );

		Characters.CurrentSpeaker = racer;
		dialog.Enqueue( racer, MakeSentence( Lines_EndRacerToPlayer, racer, Player ) );

		return "Garage"; // LOCATION
	}

	private string DirectorofBRAsks( DialogBox dialog )
	{
		// Call to attention...
		Characters.CurrentSpeaker = DirectorOfBR;
		dialog.Enqueue( DirectorOfBR, MakeSentence( Lines_CallsToAttention, DirectorOfBR, Player ) );

		// Response...
		Characters.CurrentSpeaker = Player;
		dialog.Enqueue( Player, MakeSentence( Lines_ResponsesToCallsToAttention, Player, DirectorOfBR ) );

		// Statement of the mission...
		Characters.CurrentSpeaker = DirectorOfBR;
		dialog.Enqueue( DirectorOfBR, MakeMissionStatement() );
		dialog.Enqueue( MakeGovRewardAndPunishmentSentence( DirectorOfBR, Player ) );

		// Accept the mission...
		Characters.CurrentSpeaker = DirectorOfBR;
		dialog.Enqueue( DirectorOfBR, MakeSentence( Lines_EndGov, DirectorOfBR, Player ) );

		Characters.CurrentSpeaker = Player;
		dialog.Enqueue( Player, MakeSentence( Lines_EndPlayerToGov, Player, DirectorOfBR ) );

		return "Backyard"; // LOCATION
	}
}
