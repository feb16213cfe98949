/*
 * Holds one serializable lap recording: parallel lists with one position and one rotation per
 * recorded step, plus total time and identifiers. Copy gives the new object its own lists; when
 * there are no positions, the copy keeps its fresh empty lists. A lap under 1 s counts as blank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelteNia {

  [Serializable]
  public class GhostData
  {
    public string TrackName;
    public string GhostName;
    public string CarId;
    public float Time;
    public List<Vector2> Positions;
    public List<Quaternion> Rotations;

    public GhostData(string trackName, string carId, string ghostName)
    {
      TrackName = trackName;
      GhostName = ghostName;
      CarId = carId;
      Positions = new List<Vector2>(100);
      Rotations = new List<Quaternion>(100);
    }

    public bool IsBlank => Time < 1f;

    public CarSO CarSO => CachedResources.GetCar(CarId);

    /// <summary>
    /// Example: track "Hill", model "GT" and Time 62.3456 give "Hill-GT-62346.ghost".
    /// </summary>
    public string FileName => $"{TrackName}-{CarSO.Model}-{Mathf.RoundToInt(Time * 1000)}.ghost";

    public GhostData Copy
    {
      get
      {
        var copy = new GhostData(TrackName, CarId, GhostName);

        copy.Time = Time;
        if (Positions != null && Positions.Count > 0)
        {
          copy.Positions = new List<Vector2>(this.Positions);
          copy.Rotations = new List<Quaternion>(this.Rotations);
        }

        return copy;
      }

    }
  }
}
