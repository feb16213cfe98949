/// <summary>
/// Supplies two government lines for a prank that enlarges the car; the second picks a fresh entry
/// from govLaughter on each read of govText.
/// </summary>
public class HugeCarMissionCutscene : CarPrankMissionCutscene
{
    protected override string[] govText
    {
        get
        {
            return new string[]
            {
                $"You'll never believe what happened! Your car! {this.CurseWord}! They enlarged it. Let's hope you'll find an oversized android to control it.",
                $"Someone in the lab tested the matter density adjustment ray... On your car. Don't worry, you can still control it remotely, through an oversized android. {this.RandomFrom(this.govLaughter)}",
            };
        }
    }
}
