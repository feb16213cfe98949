/*
 * Outside editing mode, a rock destroys itself in battle mode and otherwise destroys its
 * BoxCollider. SetPendingAddition toggles every child collider during placement.
 */
using SelteNia;
using UnityEngine;

public class Rock : MonoBehaviour, ITrackObject {
    void Start()
    {
        if (!GameRuntime.GetBool(Const.BOOL_EDITING_MODE))
        {
            if (RaceMode.IsBattle)
            {
                Destroy(gameObject);
            }
            else
            {
                Destroy(GetComponent<BoxCollider>());
            }
        }
    }
    public void SetPendingAddition(bool pending) {
        var cols = GetComponentsInChildren<Collider>();
        foreach (var c in cols) {
            c.enabled = !pending;
        }
    }

    public float GetRadius() {
        return 3f;
    }
}
