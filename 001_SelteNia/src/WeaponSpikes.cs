/*
 * A spiked hedge mounted on top of the car that turns into a self-steering missile when fired.
 * Pickup joins it to the car with a fixed joint and ignores collisions with that car. OnFire
 * unequips it, breaks the joint, unparents it and sets its loose physics values. A one-second
 * coroutine then lets it hit the owner again, marks it loose and picks a target. While loose,
 * FixedUpdate steers toward the target, replaces dead or missing targets, and destroys the hedge
 * after 30 seconds.
 */
using System.Collections;
using SelteNia;
using UnityEngine;

public class WeaponSpikes : BaseWeapon
{
    public override WeaponPosition Position => WeaponPosition.CENTER_TOP;
    public override bool CanFire => true;

    public override float ShotsLeft 
        => 1;

    public override int ShotsMax
        => 1;

    private bool isLoose;
    private Rigidbody rb;
    private SphereCollider col;
    private Car car;
    private Car targetCar;

    public FixedJoint Joint;
    public float ReleasedMass = 5;
    public float ReleasedDrag = 1;
    public float ReleasedAngularDrag = 5;
    /// <summary>
    /// Counts down only after release, so the hedge lives about 31 seconds after firing, including
    /// the one-second delay.
    /// </summary>
    private float looseTimeLeft = 30;

    private float wantSteer;
    private float actSteer;

    protected override void OnAwake()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<SphereCollider>();
    }

    public override string Title
        => "Homing Hedge";
    public override string Hint
        => "Drop to cause mayhem";
    
    protected override void OnFire()
    {
        AudioResources.PlayEffect(DropSound, transform.position, 1f);
        Car.Weapon.Unequip();
        
        Joint.connectedBody = null;
        Destroy(Joint);
        transform.SetParent(null);

        StartCoroutine(SetDropped());
        
        rb.mass = ReleasedMass;
        rb.drag = ReleasedDrag;
        rb.angularDrag = ReleasedAngularDrag;
    }

    public float SteerSpeed = 4;
    public float SteerForce = 100;
    public float RunForce = 100;

    private void FixedUpdate()
    {
        if (!isLoose) return;
        
        looseTimeLeft -= Time.fixedDeltaTime;
        if (looseTimeLeft <= 0)
        {
            // Destroy takes effect after this step, so the rest of the method still runs.
            Destroy(gameObject);
        }

        if (!targetCar || targetCar.CarHealth.Health <= 0)
        {
            ChooseTarget();
            // Steering is skipped for the step in which a new target is chosen.
            return;
        }

        // Signed angle in degrees, in the 2D plane, from the hedge's up axis to the target. A
        // target straight to its left gives 90.
        wantSteer = Vector2.SignedAngle(transform.up, targetCar.CarPhysics.Position - (Vector2)rb.position);
        // Eases toward the wanted angle by 8% per step with SteerSpeed 4 and a 0.02 step, so turns
        // start gently.
        actSteer = Mathf.Lerp(actSteer, wantSteer, Time.fixedDeltaTime * SteerSpeed);
        
        // Spin about z is proportional to the smoothed angle: with SteerForce 100, an angle of 10
        // gives 20.
        rb.angularVelocity = new Vector3(0, 0, SteerForce * 0.02f * actSteer);
        rb.AddForce(transform.up * RunForce);
    }

    private void ChooseTarget()
    {
        Car closest = null;
        // Cars farther than 9999 units are never chosen. With no living rival, the hedge targets
        // its own car.
        var closestDist = 9999f;
        var ourPosition = transform.position;
        foreach (var otherCar in Car.CarsInGame)
        {
            if(otherCar == car) continue;
            if(otherCar.CarHealth.Health <= 0) continue;
            
            var dist = Vector2.Distance(ourPosition, otherCar.CarPhysics.Position);
            if (dist < closestDist)
            {
                closestDist = dist;
                closest = otherCar;
            }
        }
        
        if (closest == null)
            closest = car;

        targetCar = closest;
    }

    private IEnumerator SetDropped()
    {
        yield return new WaitForSeconds(1f);

        isLoose = true;
        MainSprite.sortingOrder = 5;
        // Collision with the owner car comes back on only after the delay, giving the hedge time
        // to move clear.
        Physics.IgnoreCollision(carCollider, col, false);

        ChooseTarget();
    }

    protected override void OnPickup(Car car)
    {
        this.car = car;
        if (car.IsPlayer)
        {
            StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_SPIKES, 1f, true));
        }
        Physics.IgnoreCollision(carCollider, col);
        Joint.connectedBody = car.CarPhysics.RB;
    }

    public override bool OnCarCollision(Collision col)
    {
        return true;
    }

    public override bool TargetInSightFor()
    {
        // True when any collider in carLayerMask lies within 15 units of the hedge.
        return Physics.CheckSphere(transform.position, 15, carLayerMask, QueryTriggerInteraction.Ignore);
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.layer == carLayer)
        {
            other.gameObject.GetComponent<CarHealth>().TakeDamage(car, 15);
        }

        if (other.rigidbody != null)
            other.rigidbody.AddExplosionForce(15, transform.position, 2, 1);
    }
}
