using UnityEngine;

/// <summary>
/// Turns the object around its z axis at a constant speed while enabled, as a busy spinner.
/// </summary>
public class ConstantRotator : MonoBehaviour
{
    /// <summary>
    /// Degrees per second; negative turns clockwise.
    /// </summary>
    public float Speed = -180f;

    void Update()
    {
        transform.Rotate(0, 0, Speed * Time.deltaTime);
    }
}
