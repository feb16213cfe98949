/*
 * Adds up hit counts per track object over a race, with hits made while drifting and other hits in
 * separate dictionaries. Each accepted hit is also passed to the mission set through SetMission,
 * if there is one.
 */
using System.Collections.Generic;

namespace SelteNia
{
    public class CarRaceStats
    {
        private Mission Mission;
        private Dictionary<string, int> HitStats;
        private Dictionary<string, int> HitStatsInDrift;

        public CarRaceStats()
        {
            HitStats = new Dictionary<string, int>();
            HitStatsInDrift = new Dictionary<string, int>();
        }

        public void SetMission(Mission mission)
        {
            Mission = mission;
        }

        /// <summary>
        /// Returns false only for a null stat. Counts add up per TrackObject key: registering Count
        /// 2 and then Count 3 for one key leaves 5. With no mission set, only the local totals
        /// change.
        /// </summary>
        internal bool Register(HitStat incStat, bool inDrift)
        {
            if (incStat == null)
            {
                return false;
            }
            int count = 0;
            var statsDict = inDrift ? HitStatsInDrift : HitStats;
            if (statsDict.TryGetValue(incStat.TrackObject, out count))
            {
                count += incStat.Count;
                statsDict[incStat.TrackObject] = count;
            }
            else
            {
                count = incStat.Count;
                statsDict.Add(incStat.TrackObject, count);
            }
            Mission?.TrackStat(incStat, inDrift);
            return true;
        }
    }
}
