/// <summary>
/// Queues the end-of-season scene for a player who did not reach the top three. The Director
/// announces it, other racers react, the player admits it, and the VP of Diversity closes the
/// scene. Reaction lines come from Characters.RandomRacer and WorstRacer with the player excluded,
/// and each call draws separately, so the same racer may speak more than once.
/// </summary>
public class CampaignFailCutscene : ICutscene
{
    public string CreateDialogue(DialogBox dialog)
    {
        Characters.CurrentSpeaker = Characters.DirectorOfBR;
        dialog.Enqueue(
            Characters.DirectorOfBR,
            string.Format(
                "Season is over, folks! And we have a celebrity here, who didn't even make it into Top 3, so we will be freezing that {0} back to cryo-sleep!",
                Characters.VPofDiversity.RandomShortInsult(1))
        );
        
        dialog.Enqueue(Characters.RandomRacer(Racer.Player), "Boo!");
        
        // CurrentSpeaker becomes a random human racer, while the queued lines come from other
        // racers and the player.
        Characters.CurrentSpeaker = Characters.RandomPlayer;
        dialog.Enqueue(Characters.RandomRacer(Racer.Player), "Who is it?!");
        dialog.Enqueue(Racer.Player, "It's me. I'm really sorry...");
        dialog.Enqueue(Characters.RandomRacer(Racer.Player), "Why!");
        dialog.Enqueue(Characters.WorstRacer(Racer.Player), "*Bursts into tears*");
        
        Characters.CurrentSpeaker = Characters.VPofDiversity;
        dialog.Enqueue(
            Characters.VPofDiversity, 
            string.Format(
                "OK, Enough drama! {0}, security will escort you to the freezer! And for the rest of you {1}, get the hell outta here, before I stuff your helmets with {2} and smear their visors with {3}",
                Racer.Player.Name, Characters.VPofDiversity.RandomShortInsult(5),
                RandomText.HipsterItemSolid, RandomText.HipsterItemSlippery
            ),
            "Limo"
        );

        return "Backyard";
    }
}
