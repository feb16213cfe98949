/*
 * Spectator circle placed on a track. Every instance registers in a static list that RandomCircle
 * draws from. Outside the race editor it listens for play mode, hiding its sprite and adding an
 * ObserverArea that pedestrians without an area adopt.
 */
using System.Collections.Generic;
using UnityEngine;
using SelteNia;

public class CrowdCircle : MonoBehaviour, ITrackObject
{
    public static List<CrowdCircle> Available = new List<CrowdCircle>();
    public static CrowdCircle RandomCircle
    {
        // The integer Random.Range excludes its upper bound, so any returned index is valid as
        // long as the list is not empty.
        get { return Available[Random.Range(0, Available.Count)]; }
    }

    private SpriteRenderer spriteRenderer;

    private ObserverArea Area;

    public Transform MinimapMarker;

    private bool isSubscribed;

    void Awake()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        Available.Add(this);
    }

    void OnPlayMode(bool enter)
    {
        gameObject.isStatic = true;
        spriteRenderer.enabled = !enter;
        if (enter)
        {
            Area = gameObject.AddComponent<ObserverArea>();
            Area.MinimapMarker = MinimapMarker;

            for(int i = 0; i < Pedestrian.PedsInGame.Count; ++i)
            {
                Pedestrian ped = Pedestrian.PedsInGame[i];
                // Only pedestrians without an area are assigned, so the first circle to enter play
                // mode claims them.
                if (ped.Observer.ObArea == null) ped.Observer.ObArea = Area;
            }
        }
        else
        {
            Destroy(gameObject.GetComponent<ObserverArea>());
        }
    }

    void OnDestroy()
    {
        Available.Remove(this);
        // Unsubscribes only if OnEnable subscribed, since instances in the race editor never do.
        if (isSubscribed) Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }

    void OnEnable()
    {
        if (!isSubscribed && !GameRuntime.GetBool(Const.IN_RACE_EDITOR))
        {
            isSubscribed = true;
            Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
        }
    }

    public void SetPendingAddition(bool pending)
    {
        GetComponent<Collider>().enabled = !pending;
    }

    public float GetRadius()
    {
        return 3f;
    }
}
