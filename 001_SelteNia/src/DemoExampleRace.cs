/*
 * Sets up the demo menu's example race: six to eight random opponents with one or two human slots,
 * a random demo car with random tuning for each racer, and a random time attack track. The human
 * slots take player 1's last used name and avatar or the platform name, and the racer list is
 * shuffled before it is returned.
 */
using System.Linq;
using SelteNia;
using UnityEngine;

public class DemoExampleRace : BaseRace
{
    protected override string RaceType => "DemoExampleRace";

    private SelteNia.CarSO randomTimeAttackCar;

    protected override System.Linq.IOrderedEnumerable<Racer> Racers
    {
        get
        {
            // Integer Random.Range excludes its upper bound, so carCount is 6, 7 or 8 and
            // playerOrder is always a valid slot index.
            var carCount = Random.Range(6, 9);
            var playerOrder = Random.Range(0, carCount);
            var isP2 = HumanCount > 1;
            // P2 takes the next slot and wraps around. With 7 cars and playerOrder 6, p2Order is
            // 0.
            var p2Order = (playerOrder + 1) % carCount;

            var racers = new System.Collections.Generic.List<Racer>();
            for (var i = 0; i < carCount; i++)
            {
                var racer = Racer.RandomOpponent;

                if (i == playerOrder || (isP2 && i == p2Order))
                {
                    racer.IsHuman = true;
                    // Player 1's slot always gets number 1 and player 2's slot gets number 2,
                    // whatever the slot order.
                    racer.PlayerNumber = i == playerOrder ? 1 : 2;

                    if (i == playerOrder)
                    {
                        // A saved name wins over the platform name. If both are blank, the random
                        // opponent's own name stays.
                        if (!string.IsNullOrWhiteSpace(Progression.State.LastUsedNameForP1))
                        {
                            racer.Name = Progression.State.LastUsedNameForP1;
                        }
                        else
                        {
                            var name = PlatformUtils.GetPlayerName();
                            if (!string.IsNullOrWhiteSpace(name))
                            {
                                racer.Name = name;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(Progression.State.LastUsedAvatarForP1))
                        {
                            racer.Avatar = Progression.State.LastUsedAvatarForP1;
                        }
                    }

                    else if (isP2 && i == p2Order)
                    {
                        racer.Name = "Player 2";
                    }
                }

                racers.Add(racer);
            }

            // The returned order is random, whatever slot indexes the humans were given.
            return racers.OrderBy(r => UnityEngine.Random.value);
        }
    }

    protected override SelteNia.OwnedCar CarFor(Racer racer)
    {
        return new OwnedCar(CachedResources.GetRandomDemoCar())
        {
            Tuning = CarTuning.Random
        };
    }

    protected override void PrepareStage()
    {
        ConfigurationState.DemoMode = 0;

        // Weapons follow the separate example-race flag, not the saved weapons setting.
        GameRuntime.SetParam(Const.UseWeapons, GameRuntime.GetBool(Const.DemoExampleRaceUseWeapons));

        this.LoadRandomDemoExampleTrack();
    }

    protected override void AfterCarsLoaded(System.Collections.Generic.List<Car> cars)
    {
        // Only an activity message is sent here. This race adds no ghost recorders.
        Msg.Trigger("msg.on_discord_activity_instanced", "In Demo Race", null);
    }

    /// <summary>
    /// A random factory track with its objects, raced over the configured number of laps.
    /// </summary>
    void LoadRandomDemoExampleTrack()
    {
        Track.Data = CachedResources.LoadRandomTimeAttackTrack();
        // Same clamp as the custom race: a configured 0 laps still gives 1.
        GameRuntime.SetParam(Const.NumberOfLaps, Mathf.Max(1, ConfigurationState.NumberOfLaps));

        LoadTrackObjects();
        Track.Load();
    }
}
