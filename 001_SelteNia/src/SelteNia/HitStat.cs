/*
 * Tally of hits on a track object and the car responsible.
 */
using SelteNia;
using UnityEngine;

namespace SelteNia
{
    public class HitStat
    {
        public string TrackObject;
        public int Count;
        public Car HitByCar;
        public HittableObject Hittable;

        public HitStat(string ob, int cnt, Car hitByCar, HittableObject hittable)
        {
            Hittable = hittable;
            HitByCar = hitByCar;
            TrackObject = ob;
            Count = cnt;
        }

        public bool IsTargetOf(Car car)
        {
            // Without a hittable object the stat matches no car.
            if (Hittable == null)
            {
                return false;
            }
            return Hittable.IsTargetOf(car);
        }

        public override string ToString()
        {
            // Null-conditionals let a missing car or racer print as blank.
            return string.Format("HitStat: TrOb: {0}: HitCnt: {1} (HitBy: {2})", TrackObject, Count, HitByCar?.Racer?.Name);
        }
    }
}
