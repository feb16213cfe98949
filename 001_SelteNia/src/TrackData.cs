/*
 * Serializable description of a track: surfaces, sprite names, road width, the curve path and the
 * placed objects. The objects are stored as three parallel lists of type, position and rotation
 * that share one index. Fields marked NonSerialized (validity, randomness, seed and workshop
 * folder) hold runtime values and must be set again after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelteNia;

[Serializable]
public class TrackData
{
    public enum Surface
    {
        Grass,
        Dirt,
        Snow,
        Tarmac,
        Gravel,
    }

    public string     Id   = "";
    [NonSerialized]
    public bool     IsValid;
    public string     Title;
    public string     GroundSpriteName;
    public string     GroundSprite2Name;
    public float      GroundSprite2NoiseScale;
    public float      GroundSprite2Blend;
    public string     RoadSpriteName;
    public float      RoadWidth;
    public Surface    GroundSurface;
    public Surface    RoadSurface;
    public CurvePath  Path;

    /// <summary>
    /// Entry i of each of these lists describes the same object, so the lists must be added to and
    /// removed from together.
    /// </summary>
    public List<string>   ObjectTypes     = new List<string>();
    public List<Vector2>  ObjectPositions = new List<Vector2>();
    public List<Vector3>  ObjectRotations = new List<Vector3>();

    public float InitialLapRecord = 0;

    public string TrackGenerationTemplate;

    [NonSerialized]
    public bool IsRandom;

    [NonSerialized]
    public int Seed;

    [NonSerialized]
    public string WorkshopDirectory;

    public ulong WorkshopId = 0;

    public void CalculateValidity()
    {
        // Validity comes from the path's fast check. The evenly spaced point cache is expired
        // afterwards whatever the outcome.
        IsValid = Path.IsValidFast;

        if (!IsValid)
            Debug.LogWarningFormat("Track invalid: {0}. {1}", Title, string.Join(", ", Path.LastValidationErrors));

        Path.ExpireEvenlySpacedPointsCache();
    }

    public void EnsureId()
    {
        if (string.IsNullOrEmpty(Id))
        {
            Id = Guid.NewGuid().ToString();
        }
    }

    public void ClearAll()
    {
        IsRandom = false;
        Seed = 0;
        WorkshopId = 0;
        // Leaves Id null so that EnsureId assigns a new GUID next time. Title and Path are not
        // reset here.
        Id = null;

        ClearObjects();

        GroundSpriteName    = "Grass01";
        GroundSprite2Name   = null;
        RoadSpriteName      = "Asphalt01";
        GroundSurface       = Surface.Grass;
        RoadSurface         = Surface.Tarmac;
        RoadWidth           = 8;
    }

    public void ClearObjects()
    {
        ObjectTypes.Clear();
        ObjectPositions.Clear();
        ObjectRotations.Clear();
    }

    public void ClearObjects(string objType)
    {
        List<string> otype = new List<string>();
        List<Vector2> opos = new List<Vector2>();
        List<Vector3> orot = new List<Vector3>();

        // Keeps every object whose type does not start with objType, so the argument acts as a
        // prefix: "Tree" would remove both "Tree01" and "Tree02". The three lists are rebuilt
        // together so their indices stay aligned.
        for (int i = 0; i < ObjectTypes.Count; i++)
        {
            if (!ObjectTypes[i].StartsWith(objType))
            {
                otype.Add(ObjectTypes[i]);
                opos.Add(ObjectPositions[i]);
                orot.Add(ObjectRotations[i]);
            }
        }

        ObjectTypes = otype;
        ObjectPositions = opos;
        ObjectRotations = orot;
    }

    public override string ToString() { return string.Format("TrackData [Width: {0:0.0}]", RoadWidth); }
}
