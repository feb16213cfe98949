/*
 * Generates a random custom track when the msg.on_generate_quick message arrives and saves it to
 * one of two alternating slots. A request only sets a flag. FixedUpdate picks the flag up,
 * shuffles the generation params and starts a coroutine. The coroutine stops the menu demo,
 * regenerates the track from a copy of the Demo track data and records the objects that were
 * placed. It then saves a screenshot and the zipped track JSON, and announces the update. While
 * isGeneratingNow is set, new requests are ignored, and the menu demo restarts three seconds after
 * generation ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GenerateQuick : MonoBehaviour
{
    private bool isDemoStopped;
    private Queue<TrackGenerationParamsSO> paramQueue;
    /// <summary>
    /// Static, so the alternation between the two save slots carries on across instances.
    /// </summary>
    private static int sequence;
    private bool doGenerateOne;
    private bool isGeneratingNow;

    public Track Track;
    public GenerateTrack Gen;
    public ObjectsEditor ObjEd;
    public ScreenshotCamera ScreenshotCamera;

    void OnGenerateOne()
    {
        // A request that arrives during generation is dropped, not queued.
        if (isGeneratingNow)
        {
            return;
        }

        doGenerateOne = true;
    }

    private void FixedUpdate()
    {
        if (isGeneratingNow)
        {
            return;
        }

        if (doGenerateOne)
        {
            this.RandomizeParams();
            this.DoGenerateOne();
        }
    }

    private void RandomizeParams()
    {
        // Every request rebuilds the queue from at most five shuffled entries, and DoGenerate
        // dequeues one of them.
        var paramList = GameResources.Instance.GenParams.ToList();
        paramQueue = new Queue<TrackGenerationParamsSO>(
            paramList
            .OrderBy(i => UnityEngine.Random.value)
            .Take(5));
    }

    private void DoGenerateOne()
    {
        isGeneratingNow = true;
        // Cancels a pending StartMenuDemo so the demo does not start again in the middle of this
        // generation.
        CancelInvoke();
        doGenerateOne = false;

        GameRuntime.SetParam(Const.IsGeneratingQuickRace, true);
        // The stop message is sent only once until StartMenuDemo starts the demo again.
        if (!isDemoStopped)
        {
            isDemoStopped = true;
            Msg.Trigger("msg.on_menu_demo_stop");
        }

        StartCoroutine(DoGenerate());
    }

    private IEnumerator DoGenerate()
    {
        yield return new WaitForSeconds(0.5f);

        // A copy, so that the cached factory track is not cleared and overwritten.
        this.Track.Data = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(CachedResources.LoadTrackData("Demo")));
        // The editor's objects and the track data are cleared before generating, so only objects
        // placed by the generator are recorded below.
        yield return ObjEd.ClearAsync();
        this.Track.Data.ClearAll();
        this.Track.Load();

        Gen.TrackSeed = Random.Range(int.MinValue, int.MaxValue);
        Gen.Params = paramQueue.Dequeue();
        yield return Gen.DoGenerateTrack(0);
        // The three object lists are rebuilt from what the editor holds after generation. They
        // stay index-aligned because each object adds to all three or to none.
        this.Track.Data.ObjectTypes.Clear();
        this.Track.Data.ObjectPositions.Clear();
        this.Track.Data.ObjectRotations.Clear();

        foreach (var g in ObjEd.Objects)
        {
            if (g == null)
            {
                Debug.LogFormat("Found null game object in objects editor!");
                continue;
            }

            var editable = g.GetComponent<EditableObject>();
            if (editable == null)
            {
                Debug.LogErrorFormat("No EditableObject on {0}! Skipping!", g.name);
                continue;
            }

            this.Track.Data.ObjectTypes.Add(editable.PrefabName);
            this.Track.Data.ObjectPositions.Add(g.transform.position);
            this.Track.Data.ObjectRotations.Add(g.transform.rotation.eulerAngles);
        }

        this.Track.Save();
        this.Track.Data.Title = RandomText.TrackName();

        // sequence++ % 2 gives the suffixes 0, 1, 0, 1, and so on, so the third generated track
        // overwrites the first.
        var trackName = QuickRace.RandomCustomTrackPrefix + (sequence++ % 2);
        FileUtils.EnsureDir(CachedResources.CustomTrackSavePath(trackName));

        // we want the screenshot to contain track metadata
        this.ScreenshotCamera.TakeScreenshot($"{CachedResources.CustomTrackSavePath(trackName, "jpg")}");
        // Waits one frame between taking the screenshot and writing the track file.
        yield return null;

        FileUtils.WriteTextZipped(CachedResources.CustomTrackSavePath(trackName, "track"), JsonUtility.ToJson(this.Track.Data));
        yield return null;

        Msg.Trigger("msg.on_quick_race_updated", "GenTracks");

        GameRuntime.SetParam(Const.IsGeneratingQuickRace, false);
        isGeneratingNow = false;
        // The slot names repeat while their files change, so QuickRace's cached copy of a
        // generated track has to be dropped.
        QuickRace.Current.ClearTrackDataCache();

        // allow screenshot to happen - need half of second at least for completion of the old one
        Invoke("StartMenuDemo", 3.0f);
    }

    private void StartMenuDemo()
    {
        // Restarts the demo only if this component stopped it and no new generation has begun
        // since.
        if (isDemoStopped && !isGeneratingNow)
        {
            isDemoStopped = false;
            Msg.Trigger("msg.on_menu_demo_start");
        }
        else
        {
            Debug.LogWarning("Trying to start menu demo while still generating!");
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_generate_quick", OnGenerateOne);
    }

    void OnDisable()
    {
        // Pending demo restarts are dropped when disabled; a generation cut short is asked for
        // again, so it runs once the component is enabled.
        CancelInvoke();
        StopAllCoroutines();
        doGenerateOne |= isGeneratingNow;
        isGeneratingNow = false;

        Msg.Unsubscribe("msg.on_generate_quick", OnGenerateOne);
    }
}
