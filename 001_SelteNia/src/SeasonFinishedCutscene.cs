/// <summary>
/// Queues the end-of-season dialogue and returns "Office" in both branches. When exactly one racer
/// is still alive, the VP and the player have a four-line exchange praising that win. Otherwise the
/// director ends the season, three racers react, and the VP announces that the next season starts
/// tomorrow, followed by a random curse from a random player. CurrentSpeaker is set to the VP
/// before the insults in the VP's lines are built.
/// </summary>
public class SeasonFinishedCutscene : ICutscene
{
	public string CreateDialogue( DialogBox dialog )
	{
		Characters.CurrentSpeaker = Characters.VPofDiversity;

		if ( Campaign.Current.AliveRacers.Count == 1 )
		{
			dialog.Enqueue( Characters.VPofDiversity, $"{Racer.Player.Name}, how the hell did you pull this off? We have to finish the season early because of you!" );
			dialog.Enqueue( Racer.Player, $"What can I say, they were a bunch of {RandomText.RandomShortInsult(false, 1f, 1f)}" );
			dialog.Enqueue( Characters.VPofDiversity, "I have to admit I always liked you. We need people like you here in SOFACT. When you're done with your racing career, I might offer you a job." );
			dialog.Enqueue( Racer.Player, $"I'm flattered, but I want to go back to burning rubber now. Till next time!" );
		}
		else
		{
			dialog.Enqueue( Characters.DirectorOfBR, $"Season is over, folks! Time for everyone to go home." );
			dialog.Enqueue( Characters.TopRacer(Racer.Player), "Finally!" );
			dialog.Enqueue( Characters.RandomPlayer, "Finally!" );
			dialog.Enqueue( Characters.WorstRacer(Racer.Player), "Woo-hoo!" );

			Characters.CurrentSpeaker = Characters.VPofDiversity;
			dialog.Enqueue( Characters.VPofDiversity, $"Home? Home! You {RandomText.RandomShortInsult(false, 1f, 1f)} won't get out of here alive! Next season starts tomorrow, I expect you all have your rust buckets polished and lined up for the race. Home... Hahahah. {RandomText.RandomShortInsult(false, 1f, 1f)}..." );
			dialog.Enqueue( Characters.RandomPlayer, $"{RandomText.RandomCurseWord()}" );
		}

		return "Office";
	}
}
