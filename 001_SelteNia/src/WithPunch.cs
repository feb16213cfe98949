/*
 * Flings any rigidbody it hits with a force equal to the squared impact speed, so a speed of 4
 * gives 16.
 */
using SelteNia;
using UnityEngine;

public class WithPunch : MonoBehaviour
{
    private void OnCollisionEnter(Collision col)
    {
        if (!col.rigidbody)
            return;
        
        col.rigidbody.AddExplosionForce(col.relativeVelocity.sqrMagnitude, 
            col.GetContact(0).point, 5f, 1);
    }
}
