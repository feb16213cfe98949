/*
 * Pushes everything near a shielded car on each physics step. AttachTo records the car, its
 * collider and any Mad Fax collider to skip, and uses the capsule height as the sphere radius.
 * Nearby bullets are turned away at their current speed and cost the owning WeaponShield time.
 * Other bodies and the car push each other apart, while static colliders push only the car.
 * Disable stops the pushing and the child particle effect, and Start must set the layer mask
 * before the first push.
 */
using SelteNia;
using UnityEngine;

public class WeaponShieldForceField : MonoBehaviour
{
    private Rigidbody carRB;
    private float forceRadius;
    private Collider myCollider;
    private Collider myMadFaxCollider;
    private LayerMask layerMask;
    /// <summary>
    /// Reused buffer for the overlap query. Colliders beyond the first 16 found are ignored for
    /// that step.
    /// </summary>
    private Collider[] collisions = new Collider[16];

    private const string BulletTag = "Bullet";

    public float ForceMassMultiplier = 5;
    private Car car;
    private WeaponShield shield;
    private bool isAttached = false;
    
    public void AttachTo(Car car, Collider carCollider, WeaponPosition pos, WeaponShield shield)
    {
        this.shield = shield;
        myCollider = carCollider;
        var madFaxTarget = car.GetComponentInChildren<WeaponMadFaxTarget>();
        if (madFaxTarget != null)
        {
            myMadFaxCollider = madFaxTarget.Collider;
        }
        this.car = car;
        // The radius is the full capsule height, so a capsule 1.2 tall pushes anything within 1.2
        // of the car's rigidbody.
        forceRadius = car.CarSO.CapsuleColliderSize.y;
        myCollider = carCollider;
        carRB = car.CarPhysics.RB;
        isAttached = true;
    }

    private void Start()
    {
        layerMask = LayerMask.GetMask("Car", "Objects", "LightObjects", "Pedestrian", "Forest", "Mad Fax");
    }

    private void FixedUpdate()
    {
        if(isAttached)
            PushSurroundingObjects();
    }
    
    public void Disable()
    {
        isAttached = false;
        GetComponentInChildren<ParticleSystem>().Stop();
    }

    private void PushSurroundingObjects()
    {
        var size = Physics.OverlapSphereNonAlloc(
            carRB.position,
            forceRadius,
            collisions,
            layerMask,
            QueryTriggerInteraction.Ignore);

        for (int i = 0; i < size; i++)
        {
            PushObject(collisions[i]);
        }
    }

    private void PushObject(Collider collider)
    {
        if (collider == myCollider)
            return;
        if (collider == myMadFaxCollider)
            return;

        // Not normalised, so pushes grow with distance from the car. An object 2 units away with
        // mass 3 and multiplier 5 gets a force of 30, and the same amount pushes back on the car.
        var direction = collider.transform.position - carRB.position;
        var otherRB = collider.attachedRigidbody;
        if (otherRB != null)
        {
            if (collider.CompareTag(BulletTag))
            {
                var damage = 0f;
                if (collider.TryGetComponent<WeaponBullet>(out var bullet))
                {
                    damage = bullet.Damage;
                }
                // Each damage point costs 0.025 seconds, so a bullet with 40 damage takes one
                // second off the shield. A bullet without WeaponBullet costs nothing.
                shield.ReduceTime(0.025f * damage);
                // Keeps the bullet's speed but points it straight away from the car's centre.
                otherRB.velocity = direction.normalized * otherRB.velocity.magnitude;
                return;
            }
            otherRB.AddForce(direction * ForceMassMultiplier * otherRB.mass, ForceMode.Force);
            carRB.AddForce(-direction * ForceMassMultiplier * otherRB.mass, ForceMode.Force);
        }
        else
        {
            carRB.AddForce(-direction * ForceMassMultiplier * carRB.mass, ForceMode.Force);
        }
    }
}
