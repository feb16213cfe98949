/*
 * Destroys its game object at start once Steam has initialized.
 */
using UnityEngine;

public class DestroyIfSteamWorks : MonoBehaviour
{
    private void Start()
    {
        if (SteamManager.Initialized)
        {
            Destroy(gameObject);
        }
    }
}
