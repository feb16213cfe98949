using System;
using UnityEngine;

// Script that gives this object a random rotation on start.
public class InitializeWithRandomRotation : MonoBehaviour
{
    private void Start()
    {
        transform.rotation = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0f, 360f));
        LimitRotation comp = GetComponent<LimitRotation>();
        if (comp != null && comp.enabled)
        {
            // Passing false replaces an invalid random angle with a random angle from a valid
            // range rather than restoring.
            comp.ValidateRotation(false);
        }
    }
}
