/*
 * Supplies the official's prank texts for a shrunken-car mission by overriding govText from
 * CarPrankMissionCutscene.
 */
using static DialogController;
using UnityEngine;

public class TinyCarMissionCutscene : CarPrankMissionCutscene
{
    protected override string[] govText
    {
        // A new array is built on each read, so RandomFrom(govLaughter) picks again every time.
        get => new[]
        {
            $"You'll never believe what happened! Your car! {CurseWord}! They pulled a prank and shrunk it down. You're going to need to control it with a joystick, because your ass won't fit in there. Hilarious!",
            $"Someone in the lab tested the shrink ray... On your car. Don't worry, here's a remote, you can still drive it, but it's going to be tough. {RandomFrom(govLaughter)}",
        };
    }
}
