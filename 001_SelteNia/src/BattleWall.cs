/*
 * A hazard that, every few frames, collects the colliders inside a capsule along its local right
 * axis and handles each one by tag. Cars take 10 damage per check, observers are killed, and tires
 * and traffic cones are ignored. Anything else is destroyed, with an explosion effect only if its
 * sprite is visible.
 */
using SelteNia;

using UnityEngine;
using UnityEngine.Audio;

public class BattleWall : MonoBehaviour
{

  /// <summary>
  /// Fixed-size buffer, so any overlaps beyond 32 go unreported in that check.
  /// </summary>
  private Collider[] touchingColliders = new Collider[32];
  [SerializeField]
  private LayerMask layerMask;
  private const string CarTag = "Car";
  private const string PedestrianTag = "Observer";
  private const string TireTag = "Tire";
  private const string ConeTag = "TrafficCone";
  public Vector2 InitialPosition;
  private ObjectsEditor objects;
  private int myFrame;
  [SerializeField]
  private AudioMixerGroup mixerGroup;

  private void Start()
  {
    // Random.Range with int bounds excludes the upper bound, so the interval is 4 or 5 frames.
    myFrame = Random.Range(4, 6);
    objects = ObjectsEditor.Instance;
    InitialPosition = transform.position;
  }

  private void Update()
  {
    if (Time.frameCount % myFrame == 0)
    {
      CheckCollisions();
    }
  }

  private void CheckCollisions()
  {
    Vector3 _p0 = transform.position;
    Vector3 _p2 = transform.right;
    int _itemsCount = Physics.OverlapCapsuleNonAlloc(_p0 + (_p2 * 2), _p0 + (_p2 * -2), 1.5f, touchingColliders, layerMask);
    for (int _index = 0; _index < _itemsCount; _index++)
    {
      HandleCollision(touchingColliders[_index]);
    }
  }

  private void HandleCollision(Collider other)
  {
    GameObject _obj = other.gameObject;

    if (_obj.CompareTag(CarTag))
    {
      _obj.GetComponent<CarHealth>().TakeDamage(null, 10f);
    }
    else if (_obj.CompareTag(PedestrianTag))
    {
      _obj.GetComponent<Observer>().Kill();
    }
    else if (_obj.CompareTag(TireTag) || _obj.CompareTag(ConeTag))
    {
      // NOP
    }
    else
    {
      SpriteRenderer _renderer = other.GetComponentInChildren<SpriteRenderer>();
      if (_renderer != null && _renderer.isVisible)
      {
        PhysicsUtils.CreateExplosion(null, _obj.transform.position);
      }

      Destroy(other.gameObject);
    }
  }
}
