/*
 * Central registry of cutscene speakers. It holds fixed government agents built on demand, racer
 * lookups over the current campaign, and the shared CurrentSpeaker that scripts set before queuing
 * each line.
 */
using System.Linq;

public static class Characters
{
    /// <summary>
    /// Each read constructs a new GovernmentAgent, so two reads give different instances.
    /// </summary>
    public static GovernmentAgent DirectorOfBR
    {
        get
        {
            return new GovernmentAgent(
                "Nicholas Merryland",
                "Director of Bloody Rally Show",
                "Director",
                "_GvmtAvatar01",
                0.8f, 0.8f, 0.8f);
        }
    }
    
    public static GovernmentAgent VPofDiversity
    {
        get
        {
            return new GovernmentAgent(
                "Brace Stone",
                "Vice President of Diversity",
                "VP of Diversity",
                "_GvmtAvatar02",
                1f, 0.95f, 1f);
        }
    }

    public static GovernmentAgent AnonRacer
    {
        get
        {
            return new GovernmentAgent(
                "Anonymous Racer",
                "Racer",
                "Mystery Racer",
                "_GvmtAnonRacer",
                0.5f, 0.2f, 0.5f
            );
        }
    }
    
    /// <summary>
    /// Considers living racers other than except and puts the highest PointsTotal first. It returns
    /// null when none remain, and ties keep campaign list order because OrderByDescending is
    /// stable.
    /// </summary>
    public static Racer TopRacer(Racer except) => Campaign.Current.Racers.Where(r => !r.IsDead && r != except).OrderByDescending(r => r.PointsTotal).FirstOrDefault();

    public static Racer WorstRacer(Racer except) => Campaign.Current.Racers.Where(r => !r.IsDead && r != except).OrderBy(r => r.PointsTotal).FirstOrDefault();

    public static Racer Player => Racer.Player;

    /// <summary>
    /// Shuffles human racers by a random key. Unlike the other lookups, it does not skip dead
    /// racers.
    /// </summary>
    public static Racer RandomPlayer => Campaign.Current.HumanRacers.OrderBy(r => UnityEngine.Random.value).FirstOrDefault();

    public static Racer RandomRacer(Racer except) => Campaign.Current.Racers.Where(r => !r.IsDead && r != except).OrderBy(r => UnityEngine.Random.value).FirstOrDefault();

    public static IPerson CurrentSpeaker;
}
