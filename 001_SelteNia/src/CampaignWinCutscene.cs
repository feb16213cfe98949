/// <summary>
/// Queues a three-line farewell for a player who won the campaign: the Director's congratulations,
/// the player's reply naming the current car model, and a closing narration using the player's
/// pronoun. Characters.CurrentSpeaker is left unchanged, and the scene always returns Backyard.
/// </summary>
public class CampaignWinCutscene : ICutscene
{
    public string CreateDialogue(DialogBox dialog)
    {
        dialog.Enqueue(
            Characters.DirectorOfBR, 
            string.Format(
                "Hey {0}, congratulations on earning your freedom! I'm sad to see you go though. Are you sure you don't want to stay for one more season?", 
                Racer.Player.Name
            )
        );
        
        dialog.Enqueue(
            Racer.Player, 
            string.Format(
                "Thanks, but I'm tired as hell. Need to wash the blood off my {0}.", 
                Racer.Player.CurrentCar.Car.Model
            )
        );
        
        dialog.Enqueue(
            Racer.Player, 
            string.Format(
            "*Walks away into the sunset, knowing that some day {0} will return to go through this hell again...*", 
                Racer.Player.HeOrShe()
            ),
            "Backyard"
        );

        return "Backyard";
    }
}
