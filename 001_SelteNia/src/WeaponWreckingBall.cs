/*
 * Wrecking ball hung from the rear of the car for a set time. Pickup resets the timer to Timeout,
 * joins the anchor rigidbody to the car below its centre, and tells the WreckingBall to ignore its
 * owner. Each physics step counts down until Drop. OnDrop breaks the car joint, strips every child
 * hinge joint and rigidbody, disables the ball's collider and leaves the trail behind.
 */
using SelteNia;
using UnityEngine;

public class WeaponWreckingBall : BaseWeapon
{
    public override WeaponPosition Position => WeaponPosition.REAR_TOP;
    public override bool CanFire => false;

    public override float ShotsLeft 
        => timeLeft;

    /// <summary>
    /// With the default Timeout of 600, the maximum reported is 600, which matches the value
    /// timeLeft starts at after pickup.
    /// </summary>
    public override int ShotsMax
        => (int) Timeout;
    public override string Title 
        => "Wrecking Ball";
    public override string Hint
        => $"{timeLeft:0} seconds left";
    public float Timeout = 600;
    /// <summary>
    /// Overwritten with Timeout in OnPickup.
    /// </summary>
    private float timeLeft = 5;

    public Rigidbody AttachmentRB;
    public FixedJoint AttachmentJoint;
    public WreckingBall WreckingBall;
        
    protected override void OnPickup(Car car)
    {
        timeLeft = Timeout;
        AttachToCar();
        if (car.IsPlayer)
        {
            StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.WEAPON_WRECKING_BALL, 1f, true));
        }
    }
    
    private void FixedUpdate()
    {
        if (IsBeingDropped) return;
        
        timeLeft -= Time.fixedDeltaTime;
        if (timeLeft < 0) Drop();
    }

    protected override void OnDrop()
    {
        AttachmentJoint.connectedBody = null;
        Destroy(AttachmentJoint);

        foreach (var oldStuff in GetComponentsInChildren<HingeJoint>())
        {
            oldStuff.connectedBody = null;
            Destroy(oldStuff);
        }
        
        foreach (var oldStuff in GetComponentsInChildren<Rigidbody>())
        {
            Destroy(oldStuff);
        }

        if (WreckingBall != null)
        {
            WreckingBall.Disable();
            var trailRen = WreckingBall.GetComponentInChildren<TrailRenderer>();
            // Unparented so the trail outlives the weapon and removes its own GameObject once it
            // has finished.
            trailRen.transform.SetParent(null);
            trailRen.autodestruct = true;
        }
    }

    private void AttachToCar()
    {
        if (Car != null)
        {
            // Moves the anchor half the capsule height along the car's negative up axis. This is
            // the same point the joint's connected anchor names in the car's local space.
            AttachmentRB.MovePosition(Car.transform.position - Car.transform.up * Car.CarSO.CapsuleColliderSize.y * .5f);
            AttachmentRB.MoveRotation(Car.transform.rotation);
            AttachmentJoint.connectedBody = Car.GetComponent<Rigidbody>();
            // Auto-configuration is off so the connected anchor set below is used as given.
            AttachmentJoint.autoConfigureConnectedAnchor = false;
            AttachmentJoint.connectedAnchor = new Vector3(0, Car.CarSO.CapsuleColliderSize.y * -.5f, 0);

            WreckingBall.SetOwner(Car.gameObject);
        }
    }
    
        
    public override bool OnCarCollision(Collision col)
    {
        return true;
    }

    public override bool TargetInSightFor()
    {
        return false;
    }
}
