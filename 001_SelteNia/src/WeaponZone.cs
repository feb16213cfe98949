/*
 * A road strip that hands a weapon or powerup to any car whose skid-point collider enters it
 * without a weapon already equipped. It flips between the weapon and powerup states at a random
 * interval and shows the matching sprite. It picks a random prefab from the pool that fits the
 * car's race position. Resize must run before Start, because it fetches the sprite renderer and
 * collider that SetState and the trigger use. In the menu demo the zone removes itself.
 */
using SelteNia;
using UnityEngine;

public class WeaponZone : MonoBehaviour
{
    public BaseWeapon[] WeaponsForPos1;
    public BaseWeapon[] WeaponsForPos2;
    public BaseWeapon[] WeaponsForPos3;
    public BaseWeapon[] WeaponsForPosLast1;
    public BaseWeapon[] WeaponsForPosLast2;
    public BaseWeapon[] WeaponsForPosLast3;
    public BaseWeapon[] WeaponsForTheRest;
    
    public BaseWeapon[] PowerupsForPos1;
    public BaseWeapon[] PowerupsForPos2;
    public BaseWeapon[] PowerupsForPos3;
    public BaseWeapon[] PowerupsForLast1;
    public BaseWeapon[] PowerupsForLast2;
    public BaseWeapon[] PowerupsForLast3;
    public BaseWeapon[] PowerupsForTheRest;
    
    public BaseWeapon NitroWeapon;
    public BaseWeapon[] Wrenches;

    private SpriteRenderer SpriteRen;
    public Sprite[] StateSprites;

    private BoxCollider Collider;

    /// <summary>
    /// Values index StateSprites: GIVES_WEAPON uses element 0 and GIVES_POWERUP element 1.
    /// </summary>
    private enum State { GIVES_WEAPON, GIVES_POWERUP }

    private State state = State.GIVES_WEAPON;
    
    // Cache
    private int carSkidPointLayer;
    private int numPositions;
    private float updateFrequency;

    private void Start()
    {
        if (MenuDemoLogic.IsRunning)
        {
            Destroy(gameObject);
            return;
        }
        // Each zone flips at its own rate, between 0.5 and 1.5 seconds, so neighbouring zones
        // drift out of step.
        updateFrequency = Random.Range(0.5f, 1.5f);
        carSkidPointLayer = LayerMask.NameToLayer("CarSkidPoint");
        // Random start state, which SetNextState immediately flips and displays.
        state = MiscUtils.RandomEnum<State>();
        numPositions = GameRuntime.GetInt(Const.CAR_COUNT);
        
        SetNextState();
    }

    private void SetState(State st)
    {
        state = st;
        SpriteRen.sprite = StateSprites[(int)st];
    }

    private void SetNextState()
    {
        if (state == State.GIVES_WEAPON)
        {
            SetState(State.GIVES_POWERUP);
        }
        else if (state == State.GIVES_POWERUP)
        {
            SetState(State.GIVES_WEAPON);
        }
    }

    float updateTimer = 0;

    void FixedUpdate()
    {
        // The timer resets to zero rather than carrying over the overshoot, so each period lasts
        // slightly longer than updateFrequency.
        if (updateTimer > updateFrequency)
        {
            SetNextState();
            updateTimer = 0;
        }
        else
        {
            updateTimer += Time.fixedDeltaTime;
        }
    }

    public void Resize(float road)
    {
        SpriteRen = GetComponent<SpriteRenderer>();
        Collider = GetComponent<BoxCollider>();
        
        // Two units wider than the road and two units deep. The box collider copies the sprite
        // size.
        SpriteRen.size = new Vector2(road + 2, 2);
        Collider.size = SpriteRen.size;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == carSkidPointLayer)
        {
            var car = other.gameObject.GetComponentInParent<Car>();
            // A car that already has a weapon equipped drives through without receiving anything.
            if (car.Weapon.IsEquipped)
                return;

            if (state == State.GIVES_WEAPON)
            {
                GiveAppropriateWeapon(car);
            }
            else if (state == State.GIVES_POWERUP)
            {
                GiveAppropriatePowerup(car);
            }
        }
    }

    private void GiveAppropriatePowerup(Car car)
    {
        // Positions 1 to 3 are tested before the last places. In a four-car race, position 3
        // therefore takes the Pos3 pool, and only position 4 reaches a Last pool.
        var pos = car.Position;
        BaseWeapon bw = null;
        
        if (pos == 1)
        {
            bw = MiscUtils.RandomFrom(PowerupsForPos1);
        }
        else if (pos == 2)
        {
            bw = MiscUtils.RandomFrom(PowerupsForPos2);
        }
        else if (pos == 3)
        {
            bw = MiscUtils.RandomFrom(PowerupsForPos3);
        }
        else if (pos == numPositions)
        {
            bw = MaybeSwitchNitroAndWrench(car, MiscUtils.RandomFrom(PowerupsForLast1));
        }
        else if (pos == numPositions - 1)
        {
            bw = MaybeSwitchNitroAndWrench(car, MiscUtils.RandomFrom(PowerupsForLast2));
        }
        else if (pos == numPositions - 2)
        {
            bw = MaybeSwitchNitroAndWrench(car, MiscUtils.RandomFrom(PowerupsForLast3));
        }
        else
        {
            bw = MaybeSwitchNitroAndWrench(car, MiscUtils.RandomFrom(PowerupsForTheRest));
        }

        // Powerups for the top three places skip the nitro and wrench adjustment.
        Instantiate(bw).PickUp(car);
    }

    private void GiveAppropriateWeapon(Car car)
    {
        var pos = car.Position;
        BaseWeapon bw = null;
        
        if (pos == 1)
        {
            bw = MiscUtils.RandomFrom(WeaponsForPos1);
        }
        else if (pos == 2)
        {
            bw = MiscUtils.RandomFrom(WeaponsForPos2);
        }
        else if (pos == 3)
        {
            bw = MiscUtils.RandomFrom(WeaponsForPos3);
        }
        else if (pos == numPositions)
        {
            bw = MiscUtils.RandomFrom(WeaponsForPosLast1);
        }
        else if (pos == numPositions - 1)
        {
            bw = MiscUtils.RandomFrom(WeaponsForPosLast2);
        }
        else if (pos == numPositions - 2)
        {
            bw = MiscUtils.RandomFrom(WeaponsForPosLast3);
        }
        else
        {
            bw = MiscUtils.RandomFrom(WeaponsForTheRest);
        }

        // Instantiates a fresh copy of the chosen prefab and gives it to the car.
        Instantiate(bw).PickUp(car);
    }

    /// <summary>
    /// Half the time it returns the roll unchanged. Otherwise, health below 40% forces a random
    /// wrench, and a wrench at over 90% health becomes the nitro. A nitro for a car with over 0.8
    /// nitro becomes a wrench below 80% health and the nitro prefab otherwise. For example, a car
    /// at 30% health gets a wrench whatever was rolled.
    /// </summary>
    private BaseWeapon MaybeSwitchNitroAndWrench(Car car, BaseWeapon curWeapon)
    {
        // 50% chance to not switch around
        if (Random.value < 0.5f)
            return curWeapon;

        // Low health? Get that wrench u bozo
        if (car.CarHealth.HealthPercent < 0.4f)
        {
            return MiscUtils.RandomFrom(Wrenches);
        }

        // Exact type match, so subclasses of WeaponWrench or WeaponNitro are not swapped.
        if (curWeapon.GetType() == typeof(WeaponWrench) &&
            car.CarHealth.HealthPercent > 0.9f)
        {
            return NitroWeapon;
        }
        
        if (curWeapon.GetType() == typeof(WeaponNitro) &&
            car.CarPhysics.NitroValue > 0.8f)
        {
            if (car.CarHealth.HealthPercent < 0.8f)
            {
                return MiscUtils.RandomFrom(Wrenches);
            }

            return NitroWeapon;
        }

        return curWeapon;
    }
}
