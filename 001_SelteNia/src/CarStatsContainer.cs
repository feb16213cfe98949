using System.Collections.Generic;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stat bars of a car with a tuning. Each stat has a bar of the car with the tuning over a bar of
/// the same car without upgrades, both measured against the best fully upgraded car the player can
/// pick from: every car in quick race, the campaign cars otherwise.
/// </summary>
public class CarStatsContainer : MonoBehaviour
{
    /// <summary>
    /// Order of the bars and texts.
    /// </summary>
    public enum Stat { TopSpeed, Acceleration, Handling, Grip }

    public Image[] TunedBars;
    public Image[] BaseBars;
    public TMP_Text[] ValueTexts;

    public bool IsForQuickRace;

    static readonly CarTuning FullTuning = new CarTuning { Engine = 3, Turbo = 3, Aero = 3, Grip = 3, Transmission = 3 };

    public void Load(OwnedCar car, CarTuning tuning)
    {
        Load(car.Car, tuning);
    }

    public void Load(CarSO car, CarTuning tuning)
    {
        float[] tuned = Values(car, tuning);
        float[] plain = Values(car, CarTuning.Blank);
        float[] best = BestValues(tuned);
        for (int i = 0; i < tuned.Length; i++)
        {
            TunedBars[i].fillAmount = tuned[i] / best[i];
            BaseBars[i].fillAmount = plain[i] / best[i];
            ValueTexts[i].SetText(Format((Stat)i, tuned[i]));
        }
    }

    static string Format(Stat stat, float value)
    {
        switch (stat)
        {
            case Stat.TopSpeed:
                return Mathf.RoundToInt(value) + " KM/H";
            case Stat.Grip:
                return value.ToString("0.00");
            default:
                return Mathf.RoundToInt(value).ToString();
        }
    }

    /// <summary>
    /// The largest value of each stat among the fully upgraded cars of the pool, never below the
    /// shown car's own, so a bar is at most full.
    /// </summary>
    float[] BestValues(float[] shown)
    {
        float[] best = (float[])shown.Clone();
        List<CarSO> pool = IsForQuickRace ? CachedResources.AllCars : CachedResources.CampaignCars;
        foreach (var c in pool)
        {
            float[] v = Values(c, FullTuning);
            for (int i = 0; i < best.Length; i++)
                best[i] = Mathf.Max(best[i], v[i]);
        }
        for (int i = 0; i < best.Length; i++)
            best[i] = Mathf.Max(best[i], 0.0001f);
        return best;
    }

    /// <summary>
    /// Top speed in km/h, power per tonne, steering power and grip, as the speed index weighs them.
    /// </summary>
    static float[] Values(CarSO car, CarTuning tuning)
    {
        return WithTuning(car, tuning, c => new float[]
        {
            c.MaxSpeedKMHTuned,
            c.EnginePowerTuned / (0.001f * c.MassKGTuned),
            c.MaxSteerPowerTuned,
            c.GripTuned,
        });
    }

    /// <summary>
    /// Reads the car as if it had the tuning; the car's own tuning is put back after.
    /// </summary>
    static T WithTuning<T>(CarSO car, CarTuning tuning, System.Func<CarSO, T> read)
    {
        CarTuning own = car.Tuning;
        car.Tuning = tuning;
        try
        {
            return read(car);
        }
        finally
        {
            car.Tuning = own;
        }
    }
}
