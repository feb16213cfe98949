/*
 * Handles car-to-car hits. It takes the first contact point in both cars' local space and,
 * depending on how high that point sits on each car, pushes this car or spins it about the z axis.
 */
using UnityEngine;

namespace SelteNia
{
  public class CarBumpiness : MonoBehaviour
  {
    private const string CarTag = "Car";
    public float BumpMagnifier = 1.0f;
    public float SpinMagnifier = 1.0f;

    private CapsuleCollider col;
    private Rigidbody rb;
    private float colHeight;

    void Awake()
    {
      col = GetComponent<CapsuleCollider>();
      rb = GetComponent<Rigidbody>();
      // Example: a capsule 2 high gives 0.6; a contact above local y 0.6 counts as high on this
      // car and one below -0.6 as low.
      colHeight = col.height * 0.3f;
    }

    void OnCollisionEnter(Collision other)
    {
      if (!other.gameObject.CompareTag(CarTag))
      {
        return;
      }

      var c = other.GetContact(0);
      var otherPoint = c.point;
      var localPoint = transform.InverseTransformPoint(otherPoint);
      var localOtherPoint = other.transform.InverseTransformPoint(otherPoint);

      var tipHeavy = localPoint.y > colHeight;
      var otherTipHeavy = localOtherPoint.y > 0.1f;
      var floorHeavy = localPoint.y < -colHeight;

      // The contact is high on the other car but not on this one, so an impulse along the relative
      // velocity is applied at the contact point, scaled by BumpMagnifier.
      if (otherTipHeavy && !tipHeavy)
      {
        rb.AddForceAtPosition(other.relativeVelocity * BumpMagnifier, otherPoint, ForceMode.Impulse);
      }

      if (otherTipHeavy & floorHeavy)
      {
        // The spin sign is opposite to the contact's local x, and its size grows with impact
        // speed.
        var spinForce = -localPoint.x * other.relativeVelocity.magnitude * SpinMagnifier;
        rb.AddRelativeTorque(new Vector3(0.0f, 0.0f, spinForce), ForceMode.Impulse);
      }
    }

  }
}
