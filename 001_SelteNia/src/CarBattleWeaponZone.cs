/*
 * Battle-mode pickup zone that gives a weapon to a car driving over it, then closes and reopens
 * after a random delay. Each zone is listed in the static All list between Awake and OnDestroy.
 * Start opens the zone silently and removes scenery overlapping it. A car skid point entering the
 * trigger gets an instance of WeaponPrefab and replaces its current weapon. The zone then picks a
 * random next prefab and starts a countdown, and Update ticks it down and reopens the zone.
 */
using System.Collections.Generic;
using SelteNia;
using TMPro;
using UnityEngine;

public class CarBattleWeaponZone : MonoBehaviour
{
  void Awake()
  {
    All.Add(this);
  }

  void OnDestroy()
  {
    All.Remove(this);
  }

  void Start()
  {
    // The int overload excludes the maximum, so the delay is 15 to 29 seconds.
    updateFrequency = Random.Range(15, 30);
    carSkidPointLayer = LayerMask.NameToLayer("CarSkidPoint");
    LoadWeapon(true);

    // Clears any objects on these layers within 3 units so the zone stays reachable.
    var touching = Physics.OverlapSphere(transform.position, 3f, LayerMask.GetMask("Objects", "LightObjects", "Forest"));
    foreach (var col in touching)
    {
        if (col.gameObject != this.gameObject)
            ObjectsEditor.Instance.Remove(col.gameObject);
    }
  }

  public SpriteRenderer WeaponSR;

  public BaseWeapon WeaponPrefab;

  public TextMeshPro TimerText;

  public SpriteRenderer ZoneSprite;

  public Sprite OpenSprite;
  public Sprite ClosedSprite;

  public SpriteRenderer MinimapSprite;

  public AudioClip ZoneOpenedClip;
  public AudioClip ZoneClosedClip;

  bool hasWeapon = false;

  int carSkidPointLayer;

  float updateFrequency;
  float updateTimer = 0f;

  /// <summary>
  /// updateTimer stays 0 until the first pickup, so an untouched zone reports true. After a pickup
  /// it reports true again once fewer than 3 seconds remain.
  /// </summary>
  public bool HasOrWillHaveWeaponSoon => hasWeapon || updateTimer < 3f;

  public float WillHaveWeaponIn => updateTimer;

  public void SetWeapon(BaseWeapon basew)
  {
    WeaponSR.sprite = basew.MainSprite.sprite;
    WeaponPrefab = basew;
    hasWeapon = true;
  }

  void LoadWeapon(bool silent = false)
  {
    if (!silent)
        AudioResources.PlayEffect(ZoneOpenedClip, transform.position);
    ZoneSprite.sprite = OpenSprite;
    MinimapSprite.sprite = OpenSprite;
    TimerText.SetText("");
    hasWeapon = true;
    WeaponSR.enabled = true;
  }

  void Update()
  {
    if (BattleAreaWall.IsOutside(transform.position))
        Destroy(gameObject);
    if (updateTimer > 0)
    {
      updateTimer -= Time.deltaTime;
      // Rounds up, so 2.3 seconds left shows "3" and the display reaches 0 only at expiry.
      int secondsLeft = Mathf.CeilToInt(updateTimer);
      TimerText.SetText(secondsLeft.ToString());

      if (updateTimer <= 0f)
        LoadWeapon();
    }
  }

  void OnTriggerEnter(Collider other)
  {
    if (!hasWeapon)
      return;

    // Only skid-point colliders count. Clearing hasWeapon at the end makes a second skid point of
    // the same car return early.
    if (other.gameObject.layer == carSkidPointLayer)
    {
      AudioResources.PlayEffect(ZoneClosedClip, transform.position);
      var car = other.gameObject.GetComponentInParent<Car>();
      WeaponSR.enabled = false;
      updateTimer = updateFrequency;
      ZoneSprite.sprite = ClosedSprite;
      MinimapSprite.sprite = ClosedSprite;

      // The old weapon is dropped first, so its Unequip runs before the new weapon's Equip.
      if (car.Weapon.IsEquipped)
        car.Weapon.Weapon.Drop();
      // The current prefab is instantiated before SetWeapon replaces it with the next random one.
      Instantiate(WeaponPrefab).PickUp(car);

      SetWeapon(GameResources.Instance.RandomBattleWeaponPrefab);
      hasWeapon = false;
    }
  }

  public static List<CarBattleWeaponZone> All = new List<CarBattleWeaponZone>();
}
