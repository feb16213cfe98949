/// Weapons and battle mode: pickups from the zones, guns firing from the pools, hits and drops, the powerups, and the
/// battle's clock, frags and results.
public class WeaponTests : GameTest
{
    Transform prefabs;
    GameResources res;

    /// A weapon prefab with its own parts; a gun also gets the bullet and shell prefabs it fires.
    T Weapon<T>() where T : BaseWeapon
    {
        var w = Obj(typeof(T).Name, prefabs).AddComponent<T>();
        switch (w)
        {
            case WeaponM2 m2:
                m2.BulletPrefab = Add<WeaponBullet>("Bullet", prefabs, typeof(Rigidbody), typeof(BoxCollider));
                (m2.BulletPrefab.tag, m2.BulletPrefab.HandleCollision) = ("Bullet", true);
                m2.ShellPrefab = Add<Rigidbody>("Shell", prefabs, typeof(BoxCollider));
                break;
            case WeaponShield shield:
                shield.ForceField = Add<WeaponShieldForceField>("ForceField", shield);
                Obj("Glow", shield.ForceField, typeof(ParticleSystem));
                break;
            case WeaponSaw saw:
                saw.SawDisc = Add<WeaponSawDisc>("Disc", saw);
                break;
            case WeaponRailgun railgun:
                railgun.BulletPrefab = Add<WeaponRailgunBullet>("Bolt", prefabs, typeof(ParticleSystem), typeof(SpriteRenderer), typeof(Rigidbody), typeof(CapsuleCollider));
                railgun.BulletPrefab.Damage = 35f;
                break;
            case WeaponNailgun nailgun:
                nailgun.BulletPrefab = Add<WeaponBullet>("Nail", prefabs, typeof(Rigidbody), typeof(BoxCollider));
                (nailgun.BulletPrefab.tag, nailgun.BulletPrefab.HandleCollision, nailgun.BulletPrefab.Damage) = ("Bullet", true, 8f);
                break;
            case WeaponPedCannon cannon:
                var ped = Add<Observer>("Pedestrian", prefabs, typeof(Rigidbody), typeof(SphereCollider));
                (ped.tag, ped.rbAlive, cannon.PedestrianPrefab) = ("Observer", ped.GetComponent<Rigidbody>(), ped.gameObject);
                break;
            case WeaponSpikes hedge:
                hedge.gameObject.AddComponent<Rigidbody>();
                hedge.gameObject.AddComponent<SphereCollider>();
                break;
            case WeaponWreckingBall ball:
                ball.WreckingBall = Add<WreckingBall>("Ball", ball, typeof(Rigidbody), typeof(SphereCollider));
                Obj("Trail", ball.WreckingBall, typeof(TrailRenderer));
                break;
        }
        return (T)Fill(w);
    }

    /// The race scene's objects: resources with the weapons, the track, the battle area wall, the battle tracker and the
    /// results panel.
    void LoadScene(RaceMode.RaceModeType mode)
    {
        Boot();
        ConfigurationState.RaceModeType = mode;
        Load("Race Scene", AddTrack, (scene, p) =>
        {
            prefabs = p;
            res = scene.GetComponentInChildren<GameResources>(true);
            res.FirearmPrefabs = res.BattleWeaponPrefabs = new BaseWeapon[] { Weapon<WeaponM2>() };
            res.CarBattleWeaponZonePrefab = Add<CarBattleWeaponZone>("Weapon Zone", prefabs, typeof(BoxCollider));
            var area = Add<BattleAreaWall>("Battle Area", scene);
            (area.WallPrefab, area.AngleFactor) = (Add<BattleWall>("Battle Wall", prefabs), 2000f);
            Add<BattleTracker>("Battle Tracker", scene);
            var panel = Add<BattleFinishedPanel>("Battle Results", scene, typeof(CanvasGroup));
            panel.ExitButton = Add<RaceExitButton>("Exit", panel, typeof(Button));
            Obj("Label", panel.ExitButton, typeof(TextMeshProUGUI));
            (panel.RankingsView = Add<BattleRankingsView>("Rankings", panel)).ItemPrefab = Add<BattleFinishedItem>("Row", prefabs);
        });
        // The race lays the track's road before it starts.
        Host.Frame();
        Track.Current.Load();
    }

    /// A car as the race spawns it from the template: a player's, or an AI's with its battle driver and driftometer.
    Car SpawnCar(string name, Vector2 at, int carIndex = 0, int player = 0)
    {
        var car = Object.Instantiate(res.CarTemplatePrefab);
        var racer = new Racer { Name = name, IsHuman = player > 0, PlayerNumber = player, AiSkill = 0.5f };
        (car.CarSO, car.Racer, car.PlayerNumber) = (CachedResources.AllFactoryCars[carIndex], racer, player);
        car.MoveTo(at, Quaternion.identity);
        if (player == 0) car.CarIntelligence = car.gameObject.AddComponent<CarIntelligenceBattle>();
        car.Initialize();
        if (player == 0)
            car.gameObject.AddComponent<Driftometer>().Target = car;
        else
        {
            // A player's driftometer is on the HUD.
            GameObject hud = Root("HUD " + player);
            AddDriftometer(hud).Target = car;
            hud.SetActive(true);
        }
        return car;
    }

    /// A battle weapon zone as the race places it.
    CarBattleWeaponZone Zone(Vector2 at)
    {
        var zone = Object.Instantiate(res.CarBattleWeaponZonePrefab, at, Quaternion.identity);
        zone.SetWeapon(res.RandomBattleWeaponPrefab);
        return zone;
    }

    /// What the race does when its countdown starts.
    static void StartRace()
    {
        Msg.Trigger("msg.on_play_mode", true);
        Msg.Trigger("msg.on_race_start");
    }

    static Collider SkidPoint(Car c) => c.CarWheels.WheelFL.GetComponent<Collider>();
    static WeaponBullet[] Bullets => Object.FindObjectsOfType<WeaponBullet>(true);

    /// One shot of the car's gun, hitting the target.
    static void ShootAt(Car shooter, Car target)
    {
        shooter.Weapon.FirePressed();
        shooter.Weapon.FireReleased();
        Host.Collide(Bullets.Single(b => b.gameObject.activeInHierarchy).gameObject, Body(target));
        Host.RunFrames(10);
    }

    [Fact]
    public void ACarInAWeaponZoneTakesAGunWhosePooledBulletsHurtCarsAndDropsItWhenSpent()
    {
        LoadScene(RaceMode.RaceModeType.CarBattle);
        var ann = SpawnCar("Ann", new Vector2(0, -10));
        var bob = SpawnCar("Bob", new Vector2(0, 10), 1);
        var zone = Zone(new Vector2(0, -10));
        StartRace();
        Host.Frame();

        Host.Trigger(zone.GetComponent<Collider>(), SkidPoint(ann));
        var gun = Assert.IsType<WeaponM2>(ann.Weapon.Weapon);
        Assert.Equal(ann.Weapon.transform, gun.transform.parent);
        Assert.Equal(150f, gun.ShotsLeft);
        Assert.False(zone.HasOrWillHaveWeaponSoon);

        ann.Weapon.FirePressed();
        Assert.Equal(149f, gun.ShotsLeft);
        var bullet = Bullets.Single(b => b.gameObject.activeInHierarchy);
        Assert.Same(ann.gameObject, bullet.Shooter);
        Host.Collide(bullet.gameObject, Body(bob));
        Assert.Equal(bob.CarSO.MaxHealth - 15f, bob.CarHealth.Health);
        Assert.Equal(15, ann.DamageGiven);
        Assert.False(bullet.gameObject.activeSelf);

        // The driver keeps pulling the trigger until the gun is spent; bullets and shells come back to their pools.
        for (int i = 0; i < 200 && ann.Weapon.IsEquipped; i++)
        {
            ann.Weapon.FirePressed();
            Host.RunFrames(6);
        }
        Assert.False(ann.Weapon.IsEquipped);
        // Pulling the trigger with no weapon left does nothing.
        ann.Weapon.FirePressed();
        Assert.Equal(0f, gun.ShotsLeft);
        Assert.Null(gun.transform.parent);
        Assert.InRange(Bullets.Length, 1, 149);
        Host.RunFrames(400);
        Assert.True(gun == null);
        var shells = Object.FindObjectsOfType<Rigidbody>(true).Where(r => r.name.StartsWith("Shell (")).ToArray();
        Assert.True(shells.Length is > 0 and < 150 && shells.All(sh => !sh.gameObject.activeSelf));
    }

    [Fact]
    public void TheShieldGuardsTheCarNitroRefillsAndTheSawGrindsUntilEachRunsOut()
    {
        LoadScene(RaceMode.RaceModeType.CarBattle);
        var ann = SpawnCar("Ann", new Vector2(-10, 0));
        var bob = SpawnCar("Bob", new Vector2(0, 0), 1);
        var cid = SpawnCar("Cid", new Vector2(10, 0), 2);
        StartRace();
        Host.Frame();

        Object.Instantiate(Weapon<WeaponShield>()).PickUp(ann);
        var saw = Object.Instantiate(Weapon<WeaponSaw>());
        saw.PickUp(bob);
        Object.Instantiate(Weapon<WeaponNitro>()).PickUp(cid);
        Assert.True(ann.CarHealth.ForceInvincible);
        Assert.Equal(WeaponPosition.FRONT_TOP, saw.Position);
        Assert.Same(bob.CarPhysics.RB, saw.SawDisc.Attachment.connectedBody);

        // A bullet flying at Ann is turned back by the force field at its own speed.
        var shot = Obj("Shot", null, typeof(Rigidbody), typeof(SphereCollider)).GetComponent<Rigidbody>();
        (shot.tag, shot.gameObject.layer, shot.position, shot.velocity) = ("Bullet", LayerMask.NameToLayer("Objects"), ann.CarPhysics.RB.position - new Vector3(1f, 0f, 0f), new Vector3(20f, 0f, 0f));
        Host.Frame();
        Assert.Equal(-20f, shot.velocity.x, 1);

        // The saw grinds every car it touches, but not through the force field.
        Host.Collide(saw.SawDisc.gameObject, Body(cid), default, "OnCollisionStay");
        Assert.Equal(cid.CarSO.MaxHealth - 5f, cid.CarHealth.Health);
        Host.Collide(saw.SawDisc.gameObject, Body(ann), default, "OnCollisionStay");
        Assert.Equal(ann.CarSO.MaxHealth, ann.CarHealth.Health);
        Assert.Equal(5, bob.DamageGiven);

        float before = cid.CarPhysics.NitroValue;
        Host.RunFrames(30);
        Assert.True(cid.CarPhysics.NitroValue > before, before + " " + cid.CarPhysics.NitroValue);
        Assert.True(Host.RunUntil(() => !cid.Weapon.IsEquipped, 330));
        Assert.True(ann.Weapon.IsEquipped && bob.Weapon.IsEquipped);

        Assert.True(Host.RunUntil(() => !ann.Weapon.IsEquipped && !bob.Weapon.IsEquipped, 1600));
        Assert.False(ann.CarHealth.ForceInvincible);
        Assert.True(saw.SawDisc.Attachment == null);
    }

    [Fact]
    public void ABattleCountsFragsAndTimeAndEndsWhenTimeRunsOutWithTheCarsRanked()
    {
        var ended = 0;
        Msg.Subscribe("msg.on_race_end", () => ended++);
        LoadScene(RaceMode.RaceModeType.CarBattle);
        var ann = SpawnCar("Ann", new Vector2(-10, 0), 0, 1);
        var bob = SpawnCar("Bob", new Vector2(0, 10), 1, 2);
        var cid = SpawnCar("Cid", new Vector2(10, 0), 2, 3);
        foreach (var c in new[] { ann, bob, cid }) res.RandomFirearmInstance.PickUp(c);
        StartRace();
        Msg.Trigger("msg.on_pause");
        Host.RunFrames(60);
        Assert.Equal(300f, BattleTracker.TimeLeftSeconds);
        Msg.Trigger("msg.on_unpause");

        Assert.True(Host.RunUntil(() => BattleTracker.TimeLeftSeconds < 4f, 2000, 0.2f));
        Assert.InRange(BattleTracker.TimeLeftPercent, 0f, 0.02f);
        // The wall has closed in around the cars; Ann shoots Bob down in the last seconds.
        Assert.NotEmpty(Object.FindObjectsOfType<BattleWall>());
        Assert.All(Car.CarsInGame, c => Assert.False(BattleAreaWall.IsOutside(c.transform.position)));
        while (!bob.CarHealth.Totalled) ShootAt(ann, bob);
        Assert.Equal(1, ann.Frags);
        Assert.Equal(new[] { 1, 3, 2 }, new[] { ann, bob, cid }.Select(c => c.Position));
        Assert.Equal(0, ended);

        Assert.True(Host.RunUntil(() => ended > 0, 300));
        Assert.Equal(0f, BattleTracker.TimeLeftSeconds);
        Assert.All(Car.CarsInGame, c => Assert.True(c.RaceEnded && c.Checkpoints.IsFinished));
        var rows = Object.FindObjectsOfType<BattleFinishedItem>();
        Assert.Equal(new[] { "Ann", "Cid", "Bob" }, rows.OrderBy(r => r.transform.GetSiblingIndex()).Select(r => r.NameText.text));
        Assert.Equal(1f, Object.FindObjectOfType<BattleFinishedPanel>().GetComponent<CanvasGroup>().alpha);
        Host.RunFrames(10);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void InARaceWithWeaponsAZoneGivesByPositionSkipsArmedCarsAndFlipsAndTheBattlePartsStandDown()
    {
        GameRuntime.SetParam(Const.UseWeapons, true);
        LoadScene(RaceMode.RaceModeType.Race);
        var prefab = Add<WeaponZone>("Race Weapon Zone", prefabs, typeof(SpriteRenderer), typeof(BoxCollider));
        (prefab.WeaponsForPos1, prefab.PowerupsForPos1) = (new BaseWeapon[] { Weapon<WeaponM2>() }, new BaseWeapon[] { Weapon<WeaponNitro>() });
        prefab.StateSprites = new[] { Art("Weapon"), Art("Powerup") };
        var ann = SpawnCar("Ann", new Vector2(0, 0), 0, 1);
        var bob = SpawnCar("Bob", new Vector2(5, 0), 1, 2);
        (ann.Position, bob.Position) = (1, 1);
        var zone = Object.Instantiate(prefab, new Vector2(0, 10), Quaternion.identity);
        zone.Resize(8f);
        StartRace();
        Host.Frame();
        bool GivesWeapon() => zone.GetComponent<SpriteRenderer>().sprite == prefab.StateSprites[0];

        bool gaveWeapon = GivesWeapon();
        Host.Trigger(zone.GetComponent<Collider>(), SkidPoint(ann));
        var first = ann.Weapon.Weapon;
        Assert.IsType(gaveWeapon ? typeof(WeaponM2) : typeof(WeaponNitro), first);
        Assert.True(ann.Weapon.enabled);
        if (gaveWeapon) Assert.Equal(30f, first.ShotsLeft);
        Host.Trigger(zone.GetComponent<Collider>(), SkidPoint(ann));
        Assert.Same(first, ann.Weapon.Weapon);

        Assert.True(Host.RunUntil(() => GivesWeapon() != gaveWeapon, 120));
        Host.Trigger(zone.GetComponent<Collider>(), SkidPoint(bob));
        Assert.IsType(gaveWeapon ? typeof(WeaponNitro) : typeof(WeaponM2), bob.Weapon.Weapon);

        // Outside battle mode the battle clock, the results panel and the battle area stand down.
        Assert.False(Object.FindObjectOfType<BattleTracker>().enabled);
        Assert.Null(Object.FindObjectOfType<BattleFinishedPanel>());
        Assert.Empty(Object.FindObjectsOfType<BattleWall>());
    }

    [Fact]
    public void ACarHitBelowAQuarterOfItsHealthSpillsOilThatMakesAnotherCarsWheelSlip()
    {
        LoadScene(RaceMode.RaceModeType.Race);
        var ann = SpawnCar("Ann", new Vector2(0, 0), 0, 1);
        var bob = SpawnCar("Bob", new Vector2(10, 0), 0, 2);
        StartRace();
        var wall = Add<BoxCollider>("Wall", null);
        wall.tag = "Wall";
        // Hits of 10 pass half of the health at 50 without crossing it, and a quarter from 30 to 20; a draw that spills.
        UnityEngine.Random.InitState(1);
        for (int i = 0; i < 8; i++)
        {
            Host.RunFrames(5);
            Host.Collide(ann.gameObject, wall, new Vector3(0f, 10f, 0f));
        }
        Assert.Equal(20f, ann.CarHealth.Health);
        Host.RunFrames(150);
        var oil = Assert.Single(Object.FindObjectsOfType<Puddle>());
        Host.Trigger(oil.GetComponent<Collider>(), SkidPoint(bob));
        Assert.True(bob.CarWheels.WheelFL.ForceFactor < 1f);
    }

    [Fact]
    public void NailsRailgunPedestrianCannonWreckingBallWrenchAndHomingHedgeHitKnockHealAndHome()
    {
        LoadScene(RaceMode.RaceModeType.Race);
        // Bob is parked right in front of Ann, Cid right behind her; Dee is far off to the right.
        var ann = SpawnCar("Ann", new Vector2(0, 0), 0, 1);
        var bob = SpawnCar("Bob", new Vector2(0, 1.5f), 0, 2);
        var cid = SpawnCar("Cid", new Vector2(0, -2.3f), 0, 3);
        var dee = SpawnCar("Dee", new Vector2(25, 0), 0, 4);
        StartRace();
        Host.Frame();

        // Cid touching Ann's wrecking ball slowly stays put; hitting it fast knocks him away.
        var ball = Object.Instantiate(Weapon<WeaponWreckingBall>());
        ball.PickUp(ann);
        Host.Frame();
        Host.Collide(ball.WreckingBall.gameObject, Body(cid), new Vector3(0f, 0.5f, 0f));
        Host.RunFrames(2);
        Assert.Equal(Vector3.zero, cid.CarPhysics.RB.velocity);
        Host.Collide(ball.WreckingBall.gameObject, Body(cid), new Vector3(0f, 8f, 0f));
        Host.RunFrames(2);
        Assert.True(cid.CarPhysics.RB.velocity.y < -1f);

        // A nail takes 8, the railgun's bolt 35 and pushes the car on.
        Object.Instantiate(Weapon<WeaponNailgun>()).PickUp(ann);
        ShootAt(ann, bob);
        Assert.Equal(92f, bob.CarHealth.Health);
        Object.Instantiate(Weapon<WeaponRailgun>()).PickUp(ann);
        ShootAt(ann, bob);
        Assert.Equal(57f, bob.CarHealth.Health);
        Assert.True(bob.transform.position.y > 2f);

        // The pedestrian fired from the cannon hurts the car it hits and explodes: the blast reaches Ann too.
        var cannon = Object.Instantiate(Weapon<WeaponPedCannon>());
        cannon.PickUp(ann);
        var ped = cannon.SuckedInPedestrian;
        ann.Weapon.FirePressed();
        Host.Collide(ped, Body(bob));
        Assert.True(bob.CarHealth.Health < 57f && ann.CarHealth.Health < 100f);

        // The wrench heals about 25 over 5 s and drops itself.
        float hurt = bob.CarHealth.Health;
        Object.Instantiate(Weapon<WeaponWrench>()).PickUp(bob);
        Assert.True(Host.RunUntil(() => !bob.Weapon.IsEquipped, 400));
        Assert.InRange(bob.CarHealth.Health - hurt, 24f, 26f);

        // The homing hedge Dee drops closes in on the nearest other car.
        Object.Instantiate(Weapon<WeaponSpikes>()).PickUp(dee);
        dee.Weapon.FirePressed();
        var hedge = Object.FindObjectOfType<WeaponSpikes>().transform;
        Assert.True(Host.RunUntil(() => Vector2.Distance(hedge.position, ann.transform.position) < 5f, 300));
    }

    [Fact]
    public void ABattleZoneSwapsTheHeldWeaponAndRefillsAfterItsTimer()
    {
        LoadScene(RaceMode.RaceModeType.CarBattle);
        var ann = SpawnCar("Ann", new Vector2(0, 0), 0, 1);
        var zone = Zone(new Vector2(0, 10));
        StartRace();
        var fax = Object.Instantiate(Weapon<WeaponMadFax>());
        fax.PickUp(ann);
        // Three prints, three seconds apart; the spent fax drops itself three seconds after the last one.
        for (int i = 0; i < 3; i++)
        {
            Host.RunFrames(i == 0 ? 1 : 190);
            ann.Weapon.FirePressed();
        }
        Assert.Equal(0f, fax.ShotsLeft);
        Assert.Same(fax, ann.Weapon.Weapon);

        Host.Trigger(zone.GetComponent<Collider>(), SkidPoint(ann));
        var gun = Assert.IsType<WeaponM2>(ann.Weapon.Weapon);
        Assert.Null(fax.transform.parent);
        Assert.False(zone.HasOrWillHaveWeaponSoon);
        Assert.InRange(zone.WillHaveWeaponIn, 15f, 30f);
        Host.RunFrames(300);
        Assert.Same(gun, ann.Weapon.Weapon);
        Assert.Equal(Mathf.CeilToInt(zone.WillHaveWeaponIn).ToString(), zone.TimerText.text);

        Assert.True(Host.RunUntil(() => zone.HasOrWillHaveWeaponSoon, 1800));
        Assert.False(zone.WeaponSR.enabled);
        Assert.True(Host.RunUntil(() => zone.WeaponSR.enabled, 200));
        Host.Trigger(zone.GetComponent<Collider>(), SkidPoint(ann));
        Assert.NotSame(gun, ann.Weapon.Weapon);
    }
}
