/*
 * Grappling hook weapon that never fires, because CanFire is always false. On pickup it moves its
 * attachment rigidbody behind the car and links it with a FixedJoint. On drop it unlinks the joint
 * and disables the hook's collider. OnCarCollision always returns true and TargetInSightFor always
 * returns false.
 */
using UnityEngine;

public class WeaponGrapplingHook : BaseWeapon
{
    public Rigidbody AttachmentRB;


    public FixedJoint AttachmentJoint;

    public GrapplingHook GrapplingHook;

    public override WeaponPosition Position => WeaponPosition.FRONT_TOP;

    public override bool CanFire => false;

    public override string Title => "Grappling Hook";

    public override string Hint => "Grapple the enemy!";

    public override float ShotsLeft => 1f;
    
    public override int ShotsMax => 1;

    protected override void OnPickup(SelteNia.Car car)
    {
        AttachToCar();
    }

    protected override void OnDrop()
    {
        AttachmentJoint.connectedBody = null;
        GrapplingHook.Disable();
    }

    void AttachToCar()
    {
        if (Car != null)
        {
            // Half the capsule height behind the car centre, so a height of 4 puts it 2 units back
            // along -up.
            AttachmentRB.MovePosition(Car.transform.position - Car.transform.up * (Car.CarSO.CapsuleColliderSize.y * 0.5f));
            AttachmentRB.MoveRotation(Car.transform.rotation);

            AttachmentJoint.connectedBody = Car.GetComponent<Rigidbody>();
            // The joint works out its anchor from the current positions of both bodies.
            AttachmentJoint.autoConfigureConnectedAnchor = true;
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
