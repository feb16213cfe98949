/// <summary>
/// Queues a fixed farewell after the player's racer dies: the director announces it by name and
/// pronoun, three characters answer with the same line, and the last line ends in an insult. Always
/// returns "Office".
/// </summary>
public class RacerDiedCutscene : ICutscene
{
	public string CreateDialogue( DialogBox dialog )
	{
		dialog.Enqueue( Characters.DirectorOfBR, $"Unfortunately, {Racer.Player.Name} didn't make it. But {Racer.Player.HeOrShe()} will always remain in our leaderboards." );
		dialog.Enqueue( Characters.VPofDiversity, "*Presses F on the keyboard*" );
		dialog.Enqueue( Characters.TopRacer(Racer.Player), "*Presses F on the keyboard*" );
		dialog.Enqueue( Characters.WorstRacer(Racer.Player), "*Presses F on the keyboard*" );
		dialog.Enqueue( Characters.VPofDiversity, "Stop messing with my keyboard you " + Characters.VPofDiversity.RandomShortInsult( 4 ) + "!" );
		return "Office";
	}
}
