/*
 * Unlocks ACH_COSMOS when a car flagged IsPlayer enters this object's trigger, unless temporary
 * disable is set.
 */
using UnityEngine;

public class CosmosAchievement : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Car") && other.gameObject.GetComponent<SelteNia.Car>().IsPlayer && !GameRuntime.GetBool(Const.IsTemporaryDisable))
        {
            SteamStats.UnlockAchievement("ACH_COSMOS");
        }
    }
}
