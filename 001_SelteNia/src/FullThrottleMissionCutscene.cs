/// <summary>
/// Supplies the government lines for a car-prank cutscene about the throttle. govText builds a new
/// array on every read, so CurseWord, HipsterItemSolid and CurseAdverb are evaluated again each
/// time. The fourth entry uses string.Format, where {0} appears twice and both slots take
/// HipsterItemSolid. The last entry has no placeholders.
/// </summary>
public class FullThrottleMissionCutscene : CarPrankMissionCutscene
{
    protected override string[] govText
    {
        get
        {
            return new string[]
            {
                $"You'll never believe what happened! Your car! {this.CurseWord}! They have put {this.HipsterItemSolid} inside your throttle valve. I'll be laughing my ass off {this.CurseAdverb} watching you drive that thing!",
                $"{this.CurseWord}! Those idiots messed with your car again! This time they have put {this.HipsterItemSolid} inside your throttle valve. I'll be laughing my ass off {this.CurseAdverb} watching you drive that thing!",
                $"You'll never believe what happened! Your car! They have put {this.HipsterItemSolid} inside your throttle valve. I'll be laughing my ass off {this.CurseAdverb} watching you drive that thing!",
                string.Format("You'll never believe what happened! Your car! {0}! They have put {0} inside your throttle valve. I'll be laughing my ass off {1} watching you drive that thing!", this.HipsterItemSolid, this.CurseAdverb),
                $"Don't get mad, but we had a trainee mechanic working on your car, and he might have switched some wrong wires. Test your brakes. *Tries to hold laughter*"
            };
        }
    }
}
