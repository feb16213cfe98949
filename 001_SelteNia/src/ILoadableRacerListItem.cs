/*
 * A racer list entry that loads a racer's row and attaches under a transform.
 */
using UnityEngine;

public interface ILoadableRacerListItem
{
    void Load(Racer r, int seq, bool showTotalPoints);
    void SetParent(Transform t);
}
