/*
 * Logs an error naming its object whenever this component is enabled.
 */
using UnityEngine;

public class AudibleHitSource : MonoBehaviour
{
    private void OnEnable()
    {
        Debug.LogErrorFormat(gameObject, "Audible hit source on {0}", name);
    }
}
