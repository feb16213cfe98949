/*
 * A serializable record of a player-owned car: id, graphics type, health, tuning and paint job.
 * The CarSO definition is looked up by id only when first read, then cloned, given this record's
 * paint job and tuning, and cached outside serialization.
 */
using System;
using UnityEngine;

namespace SelteNia
{
    [Serializable]
    public class OwnedCar
    {
        [NonSerialized]
        private CarSO CachedCar;
        public string Id;
        public string GraphicsType;
        public float Health;
        public CarTuning Tuning;
        public CarPaintJob PaintJob;
        public CarSO Car
        {
            get
            {
                // Stays null for a blank Id or an unknown car, and the next read tries again.
                if (CachedCar == null && !string.IsNullOrWhiteSpace(Id))
                {
                    var car = CachedResources.GetCar(Id);
                    if (car != null)
                    {
                        CachedCar = car.Clone();
                        CachedCar.PaintJob = PaintJob;
                        CachedCar.Tuning = Tuning;
                    }
                }
                return CachedCar;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Two records count as equal whenever their hash codes match.
            return obj is OwnedCar && GetHashCode() == obj.GetHashCode();
        }

        public override int GetHashCode()
        {
            // The hash sums the Id, Tuning, PaintJob and resolved Car hashes.
            return 13 + Id.GetHashCode() + Tuning.GetHashCode() + PaintJob.GetHashCode() + Car.GetHashCode();
        }

        public OwnedCar(CarSO car)
        {
            // The definition is resolved again from Id on first access.
            CachedCar = null;
            Id = car.Id;
            GraphicsType = car.GraphicsType;
            Health = car.MaxHealth;
            PaintJob = car.PaintJob;
            Tuning = car.Tuning;
        }

        public OwnedCar Copy
        {
            get
            {
                if (Car == null)
                {
                    return null;
                }
                var car = Car.Clone();
                // The copy keeps model and tuning, gets a random paint job, and starts at the
                // model's MaxHealth through the constructor.
                car.PaintJob = CarPaintJob.Random();
                return new OwnedCar(car);
            }
        }

        public override string ToString()
        {
            return string.Format("Owned Car: [{0}, {1}, {2}]", Car, Tuning, PaintJob);
        }
    }
}
