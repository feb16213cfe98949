/*
 * Ball on the wrecking-ball weapon that blasts other bodies on impact. Hits with a squared
 * relative speed of 1 or less, and hits on the owner set by SetOwner, are ignored. The impulse is
 * the squared speed times the magnified mass divided by the other's mass, capped at 20 times the
 * other's mass. For example, speed 5 against mass 10 with a magnified mass of 20 gives 25 × 2 =
 * 50.
 */
using SelteNia;
using UnityEngine;

public class WreckingBall : MonoBehaviour
{
    private Rigidbody myRB;
    private GameObject owner;
    private SphereCollider col;
    
    private float myMass = 10f;
    public float ImpactMassMagnifier = 20;

    void Start()
    {
        myRB = GetComponent<Rigidbody>();
        myMass = myRB.mass * ImpactMassMagnifier;
        col = GetComponent<SphereCollider>();
    }

    public void SetOwner(GameObject o)
    {
        owner = o;
    }

    public void Disable()
    {
        if (col != null)
        {
            col.enabled = false;
        }
    }
    
    void OnCollisionEnter(Collision col)
    {
        if (col.relativeVelocity.sqrMagnitude <= 1)
            return;

        if (col.gameObject == owner)
            return;

        var rb = col.rigidbody;
        if (rb != null)
        {
            var otherMass = rb.mass;

            col.rigidbody.AddExplosionForce(
                Mathf.Clamp(col.relativeVelocity.sqrMagnitude * (myMass / otherMass), 0, otherMass * 20), 
                myRB.position, 5f, 1, ForceMode.Impulse);
        }
    }
}
