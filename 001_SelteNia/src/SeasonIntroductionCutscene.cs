/// <summary>
/// Queues the season-opening dialogue, with one branch for season 1 and one for later seasons. In
/// season 1, six lines introduce the director and the VP and explain the player's debt, with a
/// sentence about favors added only when missions are allowed; some Enqueue calls also pass a place
/// name, and the method returns "Backyard". Later seasons get three lines, where the VP's insult
/// takes the number of alive racers as its argument, and the method returns "Office".
/// CurrentSpeaker is set before each speaker's lines so that insults follow that character.
/// </summary>
public class SeasonIntroductionCutscene : ICutscene
{
	public string CreateDialogue( DialogBox dialog )
	{
		if ( Campaign.Current.CurrentSeason == 1 )
		{
			Characters.CurrentSpeaker = Characters.DirectorOfBR;
			dialog.Enqueue( Characters.DirectorOfBR, $"Hey, rookie, you're late! I am the director of Bloody Rally Show. There is someone else I'd like you to meet.", "Backyard" );

			Characters.CurrentSpeaker = Characters.VPofDiversity;
			dialog.Enqueue( Characters.VPofDiversity, $"There you are, {Characters.VPofDiversity.RandomShortInsult( 1 )}. We brought you in since they say you know how to drive those old school race cars well. Now go make a good show!" +
															( Campaign.Current.IsMissionsAllowed ? " Oh, and we will ask you to do us some favors from time to time. Nothing big, don't worry about it!" : "" ), "Limo" );

			Characters.CurrentSpeaker = Characters.Player;
			dialog.Enqueue( Characters.Player, "Wait a moment. Why do I have to do this for you?" );

			dialog.Enqueue( Characters.VPofDiversity, $"Because you owe us for the cryo-sleep, {Characters.VPofDiversity.RandomShortInsult( 1 )}! Repay $500000 at the end of any season and you're free to do anything you want. Until then your ass belongs to SOFACT.", "Limo" );

			Characters.CurrentSpeaker = Characters.Player;
			dialog.Enqueue( Characters.Player, "Looks like I don't have much choice... When do I start?" );

			Characters.CurrentSpeaker = Characters.DirectorOfBR;
			dialog.Enqueue( Characters.DirectorOfBR, $"Follow me rookie, I'll show you around. Let's meet the other racers first.", "Backyard" );

			return "Backyard";
		}
		else
		{
			Characters.CurrentSpeaker = Characters.VPofDiversity;
			dialog.Enqueue( Characters.VPofDiversity, $"So, {Characters.VPofDiversity.RandomShortInsult(Campaign.Current.AliveRacers.Count)}, you're back for more? I'm impressed!" );
			dialog.Enqueue( Characters.Player, "I still feel that there's something left for me to do, you know" );

			Characters.CurrentSpeaker = Characters.DirectorOfBR;
			dialog.Enqueue( Characters.DirectorOfBR, $"Happy you're back! Now follow me, there are some papers you need to sign.", "Backyard" );

			return "Office";
		}
	}
}
