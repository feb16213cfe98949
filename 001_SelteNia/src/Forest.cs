/*
 * Fills a circular forest marker with tree instances while play mode is active and deletes them
 * when it ends, driven by the "msg.on_play_mode" message. On entry the marker sprite and collider
 * are hidden. A tree set is then picked for the ground surface, and candidate points are sampled
 * with PoissonDiscSampling. Each point is kept by a random chance unless an existing TreeObject
 * lies too close to it. The spawned trees are parented under TreeContainer, and on exit every
 * child of that container is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Forest : MonoBehaviour, ITrackObject
{
    public float radius = 5f;

    /// <summary>
    /// Filled by SelectTreePrefabs before each generation pass; snow has a single set, while other
    /// surfaces choose randomly between two sets.
    /// </summary>
    private GameObject[] TreePrefabs;
    public GameObject[] GrassTreePrefabs;
    public GameObject[] GrassTreePrefabs2;
    public GameObject[] DirtTreePrefabs;
    public GameObject[] DirtTreePrefabs2;
    public GameObject[] SnowTreePrefabs;
    private SpriteRenderer spriteRenderer;
    public Transform TreeContainer;
    private bool isSubscribed;

    private void Awake()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private void SelectTreePrefabs()
    {
        switch (Track.Current.Data.GroundSurface)
        {
            case TrackData.Surface.Dirt:
                if (UnityEngine.Random.value > 0.5f)
                    TreePrefabs = DirtTreePrefabs;
                else
                    TreePrefabs = DirtTreePrefabs2;
                break;
            case TrackData.Surface.Snow:
                TreePrefabs = SnowTreePrefabs;
                break;
            case TrackData.Surface.Grass:
                if (UnityEngine.Random.value > 0.5f)
                    TreePrefabs = GrassTreePrefabs;
                else
                    TreePrefabs = GrassTreePrefabs2;
                break;
            // Any surface other than dirt or snow uses the grass sets.
            default:
                if (UnityEngine.Random.value > 0.5f)
                    TreePrefabs = GrassTreePrefabs;
                else
                    TreePrefabs = GrassTreePrefabs2;
                break;
        }
    }

    private void GenerateTrees()
    {
        // Called before the seed is set, so the choice of tree set comes from the global random
        // sequence and can differ between runs.
        SelectTreePrefabs();

        Vector3 pos = transform.position;
        UnityEngine.Random.State preState = UnityEngine.Random.state;
        // The seed depends only on position, so the same forest gives the same layout each time.
        // For example, at (2, 3) the seed is 2 + 51 + 6 = 59.
        UnityEngine.Random.InitState(Mathf.RoundToInt(pos.x + pos.y * 17f + pos.x * pos.y));
        float treeRad = UnityEngine.Random.Range(1.9f, 2.3f);
        float treeChance = 0.8f;
        if (Track.Current.Data.GroundSurface == TrackData.Surface.Dirt)
            treeChance *= UnityEngine.Random.Range(0.5f, 0.7f);

        DoGenerateTrees(treeRad, pos, treeChance);
        // Restoring the saved state keeps this seeded run from changing random values drawn
        // elsewhere.
        UnityEngine.Random.state = preState;
    }

    private void DoGenerateTrees(float treeRad, Vector3 pos, float treeChance)
    {
        List<Vector2> points = PoissonDiscSampling.GeneratePoints(treeRad, new Vector2(8f, 8f), 5);
        for (int i = 0; i < points.Count; i++)
        {
            // The offset of (4, 4) is half the requested 8 by 8 size, which centres the samples on
            // the forest.
            Vector2 treePoint = points[i] - new Vector2(4f, 4f);
            bool hasRoom = true;
            Vector2 origin = pos;
            for (int j = 0; j < TreeObject.AllTreeObjects.Count; j++)
            {
                Vector3 position = TreeObject.AllTreeObjects[j].transform.position;
                if (position.x - origin.x < 10f || position.y - origin.y < 10f)
                {
                    float distance = Vector2.Distance(TreeObject.AllTreeObjects[j].transform.position, treePoint + origin);
                    // Another tree within 2 units of the candidate's world position blocks it, and
                    // the scan stops early.
                    if (distance < 2f)
                    {
                        hasRoom = false;
                        break;
                    }
                }
            }
            if (hasRoom && UnityEngine.Random.value < treeChance)
            {
                GameObject gameObject = UnityEngine.Object.Instantiate(TreePrefabs[UnityEngine.Random.Range(0, TreePrefabs.Length)]);
                TreeObject component = gameObject.GetComponent<TreeObject>();
                // Because worldPositionStays is false, the local position set next is measured
                // from TreeContainer.
                gameObject.transform.SetParent(TreeContainer, false);
                gameObject.transform.localPosition = treePoint;
                component.MakePartOfForest(false);
                component.Register();
            }
        }
    }

    private void RemoveTrees()
    {
        Transform[] componentsInChildren = TreeContainer.GetComponentsInChildren<Transform>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            // The result includes TreeContainer itself, which is skipped so that only the spawned
            // trees are destroyed.
            if (TreeContainer != componentsInChildren[i])
                UnityEngine.Object.Destroy(componentsInChildren[i].gameObject);
        }
    }

    private void OnPlayMode(bool enter)
    {
        gameObject.isStatic = true;
        if (spriteRenderer == null)
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        // In play mode the marker sprite and collider are hidden; editing brings them back.
        spriteRenderer.enabled = !enter;
        GetComponent<SphereCollider>().enabled = !enter;
        if (enter)
            GenerateTrees();
        else
            RemoveTrees();
    }

    private void OnEnable()
    {
        if (!isSubscribed)
        {
            isSubscribed = true;
            Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
        }
    }

    private void OnDestroy()
    {
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }

    public void SetPendingAddition(bool pending)
    {
        // While the forest is pending addition its collider is switched off.
        GetComponent<SphereCollider>().enabled = !pending;
    }

    public float GetRadius()
    {
        // This returns 1.5 times the radius, so the default of 5 gives 7.5.
        return radius * 2f * 0.75f;
    }
}
