/*
 * Runs the battle-mode countdown and ranks the cars. On race start it sets the time limit, from
 * the campaign stage or 300 seconds otherwise, and disables itself outside battle mode.
 * FixedUpdate counts down only while not paused. At zero it marks every car finished and sends the
 * race-end message once. A static Instance serves the time queries, so they need a live tracker.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SelteNia;

public class BattleTracker : MonoBehaviour
{
    [SerializeField]
    public List<Car> DeadCars = new List<Car>();
    public List<Car> FinishedCars = new List<Car>();
    public Dictionary<Car, int> DamageDealt = new Dictionary<Car, int>();
    public Dictionary<Car, int> DamageTaken = new Dictionary<Car, int>();
    public Dictionary<Car, int> Frags = new Dictionary<Car, int>();

    static BattleTracker Instance;

    bool isRaceStarted = false;
    bool isPaused = false;
    bool isRaceEndTriggered = false;

    public float TimeLeft = 0f;
    float battleTime = 0f;

    /// <summary>
    /// Rank order: most frags, then most damage given, then least damage taken. Two cars on 3 frags
    /// are split by damage given. A new array is built on every access.
    /// </summary>
    public static Car[] CarsByPosition => Car.CarsInGame
            .OrderByDescending(c => c.Frags)
            .ThenByDescending(c => c.DamageGiven)
            .ThenBy(c => c.CarHealth.DamageTaken)
            .ToArray();

    /// <summary>
    /// Before OnRaceStart battleTime is 0, so this returns 0/0, which is NaN.
    /// </summary>
    public static float TimeLeftPercent => Instance.TimeLeft / Instance.battleTime;
    public static float TimeLeftSeconds => Instance.TimeLeft;

    void Awake()
    {
        Instance = this; 
        isRaceStarted = false;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void OnRaceStart()
    {
        // Setting enabled to false fires OnDisable, which unsubscribes from all messages, so a
        // non-battle race gets no countdown.
        enabled = RaceMode.IsBattle;

        if (GameRuntime.GetBool(Const.IsCampaignMode))
        {
            battleTime = CampaignStage.Current.TimeLimitSeconds;
        }
        else // 5 mins
            battleTime = 300f;

        TimeLeft = battleTime;
        isRaceStarted = true;
    }

    void FixedUpdate()
    {
        if (!isRaceStarted || isPaused || isRaceEndTriggered)
            return;

        // Counts in fixed steps, so paused time is never deducted and the countdown does not
        // depend on render frame rate.
        TimeLeft -= Time.fixedDeltaTime;

        if (TimeLeft <= 0f)
        {
            // Clamped so the displayed time never goes negative.
            TimeLeft = 0f;
            TriggerRaceEnd();
        }
    }

    void TriggerRaceEnd()
    {
        // Guards against sending the race-end message twice.
        if (isRaceEndTriggered) return;
        isRaceEndTriggered = true;

        // Mark all cars as finished
        foreach (var car in Car.CarsInGame)
        {
            car.Checkpoints.IsFinished = true;
            car.RaceEnded = true;
        }

        Msg.Trigger("msg.on_race_end");
    }

    void OnCarPosition()
    {
        var carsOrderedByPosition = CarsByPosition;
        for(int i=0;i<carsOrderedByPosition.Length;i++)
        {
            // Writes 1-based ranks back onto the cars in CarsByPosition order.
            carsOrderedByPosition[i].Position = i + 1;
        }
    }

    void OnLocked() { isPaused = true; }
    void OnUnlocked() { isPaused = false; }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
        Msg.Subscribe("msg.on_car_position_change", OnCarPosition);
        Msg.Subscribe("msg.on_pause", OnLocked);
        Msg.Subscribe("msg.on_unpause", OnUnlocked);
    }
    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
        Msg.Unsubscribe("msg.on_car_position_change", OnCarPosition);
        Msg.Unsubscribe("msg.on_pause", OnLocked);
        Msg.Unsubscribe("msg.on_unpause", OnUnlocked);
    }
}
