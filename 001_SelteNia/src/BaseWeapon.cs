/*
 * Abstract base for a weapon carried by a car. Subclasses supply the mount position, fire
 * readiness, ammo counts and text, plus the OnFire, OnPickup, OnDrop and OnAwake hooks. This class
 * handles equipping, dropping, sounds and sprite sorting. PickUp must run before Fire, Drop,
 * Nozzle (for car weapons) or SetGraphicsScale, because it sets Car and caches the child sprites.
 * FirePressed fires at once only for non-holdable weapons; for holdable ones it just sets
 * IsFirePressed for the subclass to act on.
 */
using UnityEngine;

using Rewired;
using SelteNia;

public abstract class BaseWeapon : MonoBehaviour, IWeapon
{
  public AudioClip FireSound;
  public AudioClip EquipSound;
  public AudioClip ReloadSound;
  public AudioClip DropSound;
  public AudioClip EmptyClickSound;
  public SpriteRenderer MainSprite;

  /// <summary>
  /// Not serialized, so the inspector cannot set it and every instance starts false.
  /// </summary>
  [System.NonSerialized]
  public bool InfiniteBullets = false;

  /// <summary>
  /// Parallel arrays filled in PickUp. Entry i of the orders is the sorting order that sprite i had
  /// at pickup, and it is the base for SetGraphicsScale.
  /// </summary>
  private SpriteRenderer[] ChildSprites;
  private int[] ChildSpriteSortingOrders;

  protected const string BulletTag = "Bullet";

  protected Collider carCollider;

  public abstract WeaponPosition Position { get; }
  public abstract bool CanFire { get; }
  public abstract float ShotsLeft { get; }
  public abstract int ShotsMax { get; }
  public abstract string Title { get; }
  public abstract string Hint { get; }
  public bool IsFireHoldable = false;
  protected bool IsBeingDropped = false;
  protected bool IsFirePressed = false;

  public abstract bool OnCarCollision(Collision col);
  public abstract bool TargetInSightFor();

  public bool IsForHelicopter;

  protected SelteNia.Car Car;

  protected int carLayer;
  protected int carLayerMask;

  /// <summary>
  /// Nozzle lies along transform.up: 2 units out for helicopter weapons, otherwise 0.55 of the car
  /// capsule height. That is just past the 0.5 FRONT_TOP mount, so a height of 4 gives 2.2 units.
  /// </summary>
  protected Vector3 Nozzle => transform.position + transform.up * (IsForHelicopter ? 2f : Car.CarSO.CapsuleColliderSize.y * 0.55f);

  public void Drop()
  {
    // A weapon is dropped once: a late second call (e.g. a delayed Drop after the car already
    // swapped weapons) would unequip the car's next weapon.
    if (IsBeingDropped) return;
    // The flag is set before unequipping, so re-entrant calls also return early.
    IsBeingDropped = true;
    IsFirePressed = false;
    Car.Weapon.Unequip();
    OnDrop();
    // Unity's bool conversion is false once the object is destroyed. In that case the sound plays
    // once at the car's position instead of following.
    if (transform)
    {
      transform.SetParent(null);
      if (DropSound != null)
        AudioResources.PlayEffectFollow(DropSound, transform);
    }
    else
    {
      if (DropSound != null)
        AudioResources.PlayEffect(DropSound, Car.CarPhysics.Position);
    }

    // Shrinks the weapon to zero over 3 seconds, then destroys it.
    LeanTween.scale(gameObject, Vector3.zero, 3f).setOnComplete(() => Destroy(gameObject));
  }

  protected void Fire()
  {
    if (CanFire)
    {
      if (FireSound != null)
        AudioResources.PlayEffectFollow(FireSound, transform);
      OnFire();
    }
    else if (!IsFireHoldable && EmptyClickSound != null)
      AudioResources.PlayEffectFollow(EmptyClickSound, transform);
  }

  public void FirePressed()
  {
    IsFirePressed = true;
    // Holdable weapons only set the flag; the subclass decides when to call Fire.
    if (!IsFireHoldable)
      Fire();
  }

  public void FireReleased()
  {
    IsFirePressed = false;
  }

  protected virtual void OnFire() {}
  protected virtual void OnAwake() {}
  protected virtual void OnPickup(SelteNia.Car car) {}
  protected virtual void OnDrop() {}

  protected void PlayReloadSound()
  {
    if (ReloadSound != null)
      AudioResources.PlayEffectFollow(ReloadSound, transform);
  }

  public void PickUp(SelteNia.Car car)
  {
    Car = car;
    car.Weapon.Equip(this);

    carCollider = Car.GetComponent<CapsuleCollider>();

    // OnPickup runs while the weapon sits at the car position. PositionWeapon then replaces that
    // with the mount offset.
    transform.SetParent(car.Weapon.transform, false);
    transform.position = car.CarPhysics.Position;
    OnPickup(car);
    PositionWeapon();

    // Captured after OnPickup, so any sprites added there are included.
    ChildSprites = GetComponentsInChildren<SpriteRenderer>();
    ChildSpriteSortingOrders = new int[ChildSprites.Length];
    for(int i = 0; i < ChildSprites.Length; ++i)
      ChildSpriteSortingOrders[i] = ChildSprites[i].sortingOrder;

    
    // No equip sound while the loading screen is showing.
    if (EquipSound != null && !LoadingScreen.Instance.IsVisible)
      AudioResources.PlayEffectFollow(EquipSound, transform);
  }

  void PositionWeapon()
  {
    // FRONT_TOP and REAR_TOP offset half the capsule height forward or back along local y; for a
    // height of 4 that is ±2. Every other position sits at the mount origin.
    switch(Position)
    {
      case WeaponPosition.FRONT_TOP:
        transform.localPosition = new Vector2(0, Car.CarSO.CapsuleColliderSize.y * 0.5f);
        break;
      case WeaponPosition.REAR_TOP:
        transform.localPosition = new Vector2(0, -Car.CarSO.CapsuleColliderSize.y * 0.5f);
        break;
      default:
        transform.localPosition = Vector3.zero;
        break;
    }
    transform.localRotation = Quaternion.identity;
  }

  protected void Awake()
  {
    // carLayer is a layer index for comparing gameObject.layer. carLayerMask is the bit mask used
    // in physics queries.
    carLayer = LayerMask.NameToLayer("Car");
    carLayerMask = LayerMask.GetMask("Car");
    OnAwake();
  }

  public void SetGraphicsScale(int sortingOrder)
  {
    // Adds the offset to each saved base order; for example, base 2 with sortingOrder 100 gives
    // 102.
    for(int i = 0; i < ChildSprites.Length; ++i)
      ChildSprites[i].sortingOrder = sortingOrder + ChildSpriteSortingOrders[i];
  }

  public void RestoreGraphicsScale()
  {
    for(int i = 0; i < ChildSprites.Length; ++i)
      ChildSprites[i].sortingOrder = ChildSpriteSortingOrders[i];
  }

  protected void OnDisable()
  {
    // Stops pending Invoke calls and coroutines on this behaviour when it is disabled.
    CancelInvoke();
    StopAllCoroutines();
  }
}
