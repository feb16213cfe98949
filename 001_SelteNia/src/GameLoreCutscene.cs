/*
 * Queues a fixed lore monologue from the anonymous racer and returns Garage as the final scene.
 * Each line is tagged with the scene name to show while it plays. There are no random branches,
 * and the only computed value is the year count in the first line.
 */
using System;

public class GameLoreCutscene : ICutscene
{
    public string CreateDialogue(DialogBox dialog)
    {
        Characters.CurrentSpeaker = Characters.AnonRacer;
        // Both figures read the local clock. years is 2084 minus the year after the current one,
        // so the number drops by one each calendar year. The sleep year in the text is that same
        // following year.
        var ny = System.DateTime.Now.Year + 1;
        int years = 2084 - ny;
        dialog.Enqueue(
            Characters.AnonRacer,
            $"Hey! Aren't you that famous racer who got into a major accident {years} years ago? I know you've been in cryo-sleep since {DateTime.Now.Year + 1}, so let me bring you up to speed.",
            "Garage");
        dialog.Enqueue(
            Characters.AnonRacer,
            "There was this highly successful technology corporation, one you should know about, I just can’t remember its original name right now. It eliminated its competition and took control of the global economy back in 2030.",
            "Snow");
        dialog.Enqueue(
            Characters.AnonRacer,
            "Instead of seeking scientific discoveries, the corporation had been strangling itself with increasingly complex internal policies. At some point they renamed it to \"Social Frontier of Activism\", or SOFACT.",
            "Field");
        dialog.Enqueue(
            Characters.AnonRacer,
            "But eventually human nature took over. Activists were eliminated by force during an unexpected hostile takeover, and SOFACT, while still appearing as a considerate organization, now belongs to old school knuckleheaded thugs.",
            "Limo");
        dialog.Enqueue(
            Characters.AnonRacer,
            "New leaders focused on profits. They kept investing into entertainment to maximize ad revenue, and Bloody Rally Show happens to be the entertainment of choice for most people these days.",
            "Office");
        dialog.Enqueue(
            Characters.AnonRacer,
            "In Bloody Rally Show they are trying to recreate the golden age of rallying by using technologies of 1980s, ones from the infamous Group B. The amount of accidents is sky high, but social media influencers keep trying to get those hot action close-up photos.",
            "Field");
        dialog.Enqueue(
            Characters.AnonRacer,
            "Don't lose your car my friend, or you may have to join the crowd. Now good luck, and godspeed! Oh, by the way, I didn't catch your name.",
            "Garage");
        // The returned scene matches the scene tagged on the last queued line.
        return "Garage";
    }
}
