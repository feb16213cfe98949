/*
 * Holds the hook's rigidbody and lets the owning weapon switch off its sphere collider.
 */
using UnityEngine;

public class GrapplingHook : MonoBehaviour
{

    Rigidbody myRB;

    float myMass = 10f;

    void Start()
    {
        
        myRB = GetComponent<Rigidbody>();
        myMass = myRB.mass * 5;
    }

    public void Disable()
    {
        GetComponent<SphereCollider>().enabled = false;
    }
}
