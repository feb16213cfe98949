/*
 * Swaps this object's sprite to match the current track's ground surface whenever a play-mode
 * message arrives. The surface name is looked up in EnvironmentNames, and the sprite at the same
 * index in EnvironmentSprites is used; if no name matches, DefaultSprite is used.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class EnvironmentBasedSprite : MonoBehaviour
{
    public string[] EnvironmentNames;
    public Sprite[] EnvironmentSprites;
    public Sprite DefaultSprite;

    private SpriteRenderer sr;
    private bool isSub;

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    private void OnPlayMode(bool enabled)
    {
        string surface = Track.Current.Data.GroundSurface.ToString();
        bool found = false;
        // EnvironmentSprites must have at least as many entries as EnvironmentNames; the first
        // exact, case-sensitive name match wins.
        for (int i = 0; i < EnvironmentNames.Length; i++)
        {
            if (surface == EnvironmentNames[i])
            {
                found = true;
                sr.sprite = EnvironmentSprites[i];
                break;
            }
        }
        if (!found)
            sr.sprite = DefaultSprite;
    }

    private void OnEnable()
    {
        // The flag limits the component to one subscription across repeated enables. It is only
        // cleared on destroy, so the sprite still updates while disabled.
        if (!isSub)
        {
            isSub = true;
            Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
        }
    }

    private void OnDestroy()
    {
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }
}
