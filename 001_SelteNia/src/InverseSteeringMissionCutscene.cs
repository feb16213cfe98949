/// <summary>
/// Supplies two government lines for a prank that inverts the steering; govText is rebuilt, and
/// CurseWord re-read, on every access.
/// </summary>
public class InverseSteeringMissionCutscene : CarPrankMissionCutscene
{
    protected override string[] govText
    {
        get
        {
            return new string[]
            {
                $"You'll never believe what happened! Your car! {this.CurseWord}! They have inversed the steering. Hahah, I'll be personally watching you drive that thing!",
                $"We had a trainee mechanic working on your car, and he might have switched some wrong wires. Controls could feel a little odd. *Tries to hold laughter*",
            };
        }
    }
}
