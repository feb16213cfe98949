/*
 * Drives a spinning saw disc that is mounted on a car through a hinge joint. AttachTo links the
 * disc to the car's rigidbody and starts the idle loop. Collisions switch to the grind sound and
 * fling and damage what they touch, and Detach breaks the disc loose. The car stored in AttachTo
 * is credited with damage and receives vibration, so AttachTo must run before any collision.
 */
using SelteNia;
using UnityEngine;

public class WeaponSawDisc : MonoBehaviour
{
    public Rigidbody SawRB;
    public Collider DiscCollider;
    public HingeJoint Attachment;
    public AudioClip IdleClip;
    public AudioClip GrindClip;
    public AudioSource SawAudio;

    private int carLayer;
    private Car car;
    private const float offset = .265f;
    
    public void AttachTo(Car car, Collider carCollider, WeaponPosition pos)
    {
        this.car = car;
        carLayer = LayerMask.NameToLayer("Car");
        
        Attachment.connectedBody = car.CarPhysics.RB;
        // The anchor sits 0.265 plus half the capsule height above the car's centre for the front
        // mount, and the same distance below it for the rear mount. Other positions leave the
        // anchor unchanged.
        if(pos == WeaponPosition.FRONT_TOP)
            Attachment.connectedAnchor = Vector3.up * (offset + car.CarSO.CapsuleColliderSize.y * .5f);
        else if(pos == WeaponPosition.REAR_TOP)
            Attachment.connectedAnchor = Vector3.up * -(offset + car.CarSO.CapsuleColliderSize.y * .5f);

        SawAudio.clip = IdleClip;
        SawAudio.Play();
    }


    private void Update()
    {
        // Pitch follows time scale, so a time scale of 0.5 halves the pitch and a pause at 0
        // silences it.
        SawAudio.pitch = Time.timeScale;
    }

    public void Detach()
    {
        if (Attachment)
            Attachment.connectedBody = null;
        Destroy(Attachment);
        
        if(DiscCollider != null)
            DiscCollider.enabled = false;
        
        Destroy(SawRB);
    }

    public void UpdatePosition(Vector3 position) => SawRB.MovePosition(position);

    private void OnCollisionEnter(Collision other)
    {
        // Each new contact restarts the clip from its beginning, and exit does the same with the
        // idle clip.
        SawAudio.clip = GrindClip;
        SawAudio.Play();

        if (!other.rigidbody) return;
        other.rigidbody.AddExplosionForce(10, transform.position, 5, 1, ForceMode.Impulse);
    }
    
    private void OnCollisionStay(Collision other)
    {
        // Runs on every physics step of contact. At a 0.02 s step, a car pinned for one second
        // takes 50 hits of 5 damage, all credited to the owner.
        if (other.gameObject.layer == carLayer)
        {
            other.gameObject.GetComponent<CarHealth>().TakeDamage(car, 5);
        }
        
        if (other.rigidbody != null) 
            other.rigidbody.AddExplosionForce(5, transform.position, 5, 1);

        car.CarInput.AddVibration(.1f);
    }

    private void OnCollisionExit(Collision other)
    {
        SawAudio.clip = IdleClip;
        SawAudio.Play();
    }
}
