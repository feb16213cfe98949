/*
 * Decides whether a car's collision counts as a hit on this object, and keeps the markers and
 * compasses that point players at it for each mission. Missions attach a marker with
 * MarkAsTargetFor or MarkAsOptionalTarget and hide and forget it again with ClearForMission; the
 * three dictionaries are created on first use. Hit filters impacts by speed, and optionally by
 * relative velocity, then reports a HitStat. A single-hit object is consumed by its first accepted
 * hit, which hides its markers and fails the missions of every other car that held it as an
 * exclusive target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Script that handles logic and registration of
// hits on traffic & other "hittable" objects.
public class HittableObject : MonoBehaviour
{
    // Variables to store registered markers on this object.
    private Dictionary<Mission, TargetMarker> TargetMarkers;
    /// <summary>
    /// Compasses are keyed by mission like the markers, but exist only where a compass was drawn,
    /// so a mission can have a marker here and no compass.
    /// </summary>
    private Dictionary<Mission, TargetCompass> TargetCompasses;
    /// <summary>
    /// Maps a car to the one mission that claims this object for it; Dictionary.Add throws if the
    /// same car is added twice.
    /// </summary>
    private Dictionary<SelteNia.Car, Mission> ExclusiveTargets;

    // Settings & variables
    public string ObjectType;
    /// <summary>
    /// When true, the first hit that passes the speed checks consumes the object.
    /// </summary>
    public bool IsSingleHit;

    /// <summary>
    /// Turns on the relative-velocity check in Hit, which compares against MinRelVelSqr.
    /// </summary>
    public bool IsRelativeVelocity;
    /// <summary>
    /// Squared threshold filled in by Start, so Hit can compare squared magnitudes without a square
    /// root.
    /// </summary>
    private float MinRelVelSqr;
    public bool FailOnAccidentalConsume;

    // Hit values used for computational stuff outside generic tasks.
    public int GenericHitValue;
    /// <summary>
    /// Starts as GenericHitValue and is set to -2 once the object is consumed.
    /// </summary>
    [NonSerialized] public int HitValue;
    /// <summary>
    /// Once set, Hit ignores every later impact.
    /// </summary>
    [NonSerialized] public bool IsConsumed;

    /// <summary>
    /// Hides rather than destroys this mission's marker and compass, drops their entries, and
    /// removes the first car found whose exclusive mission is this one; calling it for an unknown
    /// mission does nothing.
    /// </summary>
    public void ClearForMission(Mission mission)
    {
        // Remove target marker & compass
        if (TargetMarkers != null)
        {
            TargetMarker marker = null;
            if (TargetMarkers.TryGetValue(mission, out marker))
            {
                if (marker != null)
                {
                    marker.gameObject.SetActive(false);
                }
                TargetMarkers.Remove(mission);
            }
        }

        if (TargetCompasses != null)
        {
            TargetCompass compass = null;
            if (TargetCompasses.TryGetValue(mission, out compass))
            {
                if (compass != null)
                {
                    compass.gameObject.SetActive(false);
                }
                TargetCompasses.Remove(mission);
            }
        }

        // Remove from exclusive targets
        if (ExclusiveTargets != null)
        {
            // Removal happens after the loop because changing a Dictionary while enumerating it
            // throws.
            SelteNia.Car key = null;
            foreach (var keyPair in ExclusiveTargets)
            {
                if (keyPair.Value == mission)
                {
                    key = keyPair.Key;
                    break;
                }
            }
            if (key != null)
                ExclusiveTargets.Remove(key);
        }
    }

    // Marks this object as target for the specified car and mission.
    public void MarkAsTargetFor(SelteNia.Car car, Mission mission, int targetCount)
    {
        if (TargetMarkers == null)
            TargetMarkers = new Dictionary<Mission, TargetMarker>();
        if (TargetCompasses == null)
            TargetCompasses = new Dictionary<Mission, TargetCompass>();
        if (ExclusiveTargets == null)
            ExclusiveTargets = new Dictionary<SelteNia.Car, Mission>();

        // Recorded first so IsTargetOf and Consume know which car owns this target; a second call
        // for the same car throws here, before any marker is made.
        ExclusiveTargets.Add(car, mission);

        // Marker and compass go on the camera layer of this car's player, so only that player's
        // view shows them.
        int layer = GameResources.GetPlayerCameraLayer(car);

        TargetMarker marker = GraphicsResources.CreateTargetMarker();
        marker.SetLayer(layer);
        marker.transform.SetParent(transform, false);
        marker.transform.localPosition = Vector3.zero;

        // Add throws if this mission already has a marker on this object.
        TargetMarkers.Add(mission, marker);

        TargetCompass compass = GraphicsResources.CreateTargetCompass();
        // The compass is given the mission's total target count, unlike the optional path, which
        // passes the existing object count.
        compass.Initialize(this, car, targetCount);
        compass.SetLayer(layer);
        compass.Marker = marker;

        TargetCompasses.Add(mission, compass);
    }

    // Marks this type of object as an optional target.
    public void MarkAsOptionalTarget(SelteNia.Car car, Mission mission)
    {
        // Pedestrian missions get no optional markers at all.
        if (mission.HitObjectType == "Pedestrian")
            return;

        if (TargetMarkers == null)
            TargetMarkers = new Dictionary<Mission, TargetMarker>();

        // Stays 0 when the object type has no entry in BaseRace.HittableObjectCounts.
        int existingCount = 0;
        BaseRace.HittableObjectCounts.TryGetValue(mission.HitObjectType, out existingCount);

        // A compass is drawn only when both the mission's target amount and the existing count of
        // this type are under 30; for example 12 targets among 40 existing objects gives a marker
        // but no compass.
        bool drawCompass = mission.HitObjectTargetAmount < 30 && existingCount < 30;
        if (drawCompass && TargetCompasses == null)
            TargetCompasses = new Dictionary<Mission, TargetCompass>();

        TargetMarker marker = GraphicsResources.CreateTargetMarker();
        int layer = GameResources.GetPlayerCameraLayer(car);
        marker.transform.SetParent(transform, false);
        marker.transform.localPosition = Vector3.zero;
        marker.SetLayer(layer);

        // Optional targets are never added to ExclusiveTargets, so IsTargetOf stays false for them
        // and Consume fails no mission over them.
        TargetMarkers.Add(mission, marker);

        if (drawCompass)
        {
            TargetCompass compass = GraphicsResources.CreateTargetCompass();
            compass.Initialize(this, car, existingCount);
            compass.SetLayer(layer);
            compass.Marker = marker;

            TargetCompasses.Add(mission, compass);
        }
    }

    // Setup basic stuff!
    private void Start()
    {
        // With the default MinRelVelKMH of 10 this gives about 0.926, so MinRelVelSqr is about
        // 0.857.
        float minRelVel = (MinRelVelKMH / 10.799999f);
        MinRelVelSqr = minRelVel * minRelVel;
        HitValue = GenericHitValue;
    }

    // Returns whether the car is targeting this object.
    public bool IsTargetOf(SelteNia.Car car)
    {
        // A null car, or an object never marked as an exclusive target, is never a target.
        if (ExclusiveTargets == null || car == null)
            return false;

        return ExclusiveTargets.ContainsKey(car);
    }

    // Registers a hit to this object.
    public SelteNia.HitStat Hit(SelteNia.Car hitBy, float impactSpeedKMH, float impactRelVelocitySqrMag)
    {
        // Don't register a hit if we've already been consumed by a mission.
        if (IsConsumed)
            return null;

        // Skipped entirely when IsRelativeVelocity is false.
        if (IsRelativeVelocity &&
            impactRelVelocitySqrMag < MinRelVelSqr)
        {
            return null;
        }

        // With the default MinHitSpeedKMH of 10, an impact at 9.5 returns null while one at 10
        // counts.
        if (impactSpeedKMH < MinHitSpeedKMH)
            return null;

        // Non-single-hit objects are never consumed here, so they keep producing a HitStat on
        // every qualifying impact.
        if (IsSingleHit)
        {
            Consume(hitBy);
            return new SelteNia.HitStat(ObjectType, 1, hitBy, this);
        }

        return new SelteNia.HitStat(ObjectType, 1, hitBy, this);
    }

    // Consume functionality
    public void Consume(SelteNia.Car car)
    {
        IsConsumed = true;
        // Consumed objects report -2 to code that reads HitValue.
        HitValue = -2;

        // Deactivate target markers
        if (TargetMarkers != null)
        {
            // Only markers are hidden here; compasses are left active.
            foreach (TargetMarker marker in TargetMarkers.Values)
                marker.gameObject.SetActive(false);
        }

        // Fail mission targeting us if we're hit by a different car!
        if (ExclusiveTargets != null)
        {
            // The consuming car's own exclusive mission is skipped; every other car's mission is
            // failed.
            foreach (var keyPair in ExclusiveTargets)
            {
                if (keyPair.Key == car)
                    continue;

                keyPair.Value.Fail();
            }
        }
    }

    /// <summary>
    /// Serialized defaults, in the same km/h unit as the impact speed passed to Hit.
    /// </summary>
    public float MinHitSpeedKMH = 10f;
    public float MinRelVelKMH = 10f;
}
