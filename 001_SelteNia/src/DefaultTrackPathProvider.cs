/*
 * Builds a random track outline as a coroutine that hands each intermediate point list to
 * pathCreator through RecreatePathPoints. It yields along the way so the work spreads over frames.
 * Random clusters are pushed apart, reduced with ConvexHull.Calculate, padded, shrunk and thinned.
 * They are then reshaped with bumps, curves, rotations, an optional split and sharpening. Around
 * each reshaping step the path is saved and scored, and it is loaded back when the score drops or
 * a validity check fails. Bumps, curves, point count and angles live in fields, so each retry
 * edits the previous attempt's values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DefaultTrackPathProvider : TrackPathProvider
{
	public static void Register()
	{
		TrackPathProvider.RegisterProvider(new DefaultTrackPathProvider());
	}

	float minAngle = 20, maxAngle = 30;
	int trackBumps, trackCurves;
	int numPoints;

	private float islandScale { get { return genParams.IslandScale; } }
	/// <summary>
	/// Nine centers on a 3x3 grid at -50, 0 and 50 on each axis, times IslandScale; a new array is
	/// built on every read.
	/// </summary>
	private Vector2[] islandCenters { get
		{
			return new[]
				{
					new Vector2(-50, -50)*islandScale,
					new Vector2(50, -50)*islandScale,
					new Vector2(-50, 50)*islandScale,
					new Vector2(50, 50)*islandScale,
					new Vector2(0, 50)*islandScale,
					new Vector2(50, 0)*islandScale,
					new Vector2(-50, 0)*islandScale,
					new Vector2(0, -50)*islandScale,
					new Vector2(0, 0)*islandScale,
				};
		}}

    public override string Name => "Default";

    public override IEnumerator GeneratePath(int attempt, int seed = 0)
	{
		AdjustParamsFor(attempt);
        yield return RandomPathPoints();
    }

	private void AdjustParamsFor(int attempt)
	{
		// Random.Range with ints excludes the upper bound, so bumps and curves start at 1, 2 or 3.
		if(attempt == 0)
		{
			trackBumps = Random.Range(1, 4);
			trackCurves = Random.Range(1, 4);
			numPoints = genParams.NumInitPoints;
			minAngle = 20;
			maxAngle = 60;
		}
		else
		{
			// Bumps and curves each get two independent 50% chances per retry to drop by one,
			// floored at 0, so one retry can lower each by up to two.
			if(Random.value > 0.5f)
				trackBumps = Mathf.Max(0, trackBumps-1);

			if(Random.value > 0.5f)
				trackCurves = Mathf.Max(0, trackCurves-1);

			if(Random.value > 0.5f && minAngle > 30)
				minAngle += 5;

			if(Random.value > 0.5f && maxAngle > 90)
				maxAngle -= 15;

			if(Random.value > 0.5f && trackBumps > 0)
				trackBumps--;

			if(Random.value > 0.5f && trackCurves > 0)
				trackCurves--;

			if(Random.value > 0.5f)
				numPoints = Mathf.Max(6, numPoints - 1);
		}
	}

	private List<Vector2> CreateInitialPoints()
	{
		List<Vector2> res = new List<Vector2>();
		var numIslands = Random.Range(genParams.IslandsMin, genParams.IslandsMax + 1);
		var islandPoints = new List<Vector2>();
		for(int islIdx =0; islIdx < numIslands; islIdx++)
		{
			var points = new List<Vector2>();
			var center = RandomVector(islandCenters[Random.Range(0, islandCenters.Length)], 0.5f);
			res.Add(center);
			for (int i = 0; i < numPoints; i++)
			{
				points.Add(RandomVector(center, 1f));
			}

			// Only the ConvexHull.Calculate output of each cluster is kept; these outputs are
			// concatenated into the returned list.
			islandPoints.AddRange(ConvexHull.Calculate(points.ToArray()));
		}

		return islandPoints;
	}

	IEnumerator RandomPathPoints()
	{
		float[] scoreArr = new float[1];
		var res = CreateInitialPoints();
        // Pushing apart runs on the raw cluster points before the combined ConvexHull.Calculate,
        // so the reduced set comes from the spread-out positions.
        PushApartSync(res, genParams.PushApartIterations);

        var convexPoints = new List<Vector2>(ConvexHull.Calculate(res.ToArray()));
		CenterPoints(res);

        yield return RecreatePathPoints(convexPoints, "After convex hull");

		// Fewer than six points are topped up with random points around the origin before the path
		// is rebuilt and its start shifted.
		if(convexPoints.Count < 6)
		{
			while(convexPoints.Count < 6)
			{
				convexPoints.Add(RandomVector(Vector2.zero, 1.0f));
			}

            yield return RecreatePathPoints(convexPoints, "After enhancing convex points, were too few");
            pathCreator.ShiftToBestStartPosition();
        }

        var pts = convexPoints;

        pts = ShrinkPoints(pts);
        yield return RecreatePathPoints(pts, "After shrink points");
        pts = AddInBetweenDistant(pts);
        yield return RecreatePathPoints(pts, "After add in between distant");

        List<Vector2> outPts = new List<Vector2>();
		// Long lists use the coroutine variant, which can yield inside its nested loop; short ones
		// finish within this frame.
		if (pts.Count > 100)
			yield return RemoveDuplicatePoints(pts, outPts);
		else
			RemoveDuplicatePointsSync(pts, outPts);
		pts = outPts;
        yield return RecreatePathPoints(pts, "After removing dupes");
        pathCreator.ShiftToBestStartPosition();

		//Save state
		pathCreator.path.Save();

		//Get current score
		yield return pathCreator.path.CurvatureScoreAsync(scoreArr);
		float score = scoreArr[0];

		pts = AddBumps(pts, trackBumps);
        yield return RecreatePathPoints(pts, "After adding bumps");

		//Check new score
		yield return pathCreator.path.CurvatureScoreAsync(scoreArr);
		// A lower curvature score counts as worse here, so bumps are kept only when the score
		// stays equal or rises.
		if(scoreArr[0] < score)
		{
			//WORSE!
			pathCreator.path.Load();
			pts = pathCreator.path.ControlPoints;
			yield return RecreatePathPoints(pts, "After recovering from bad bumps");
		}

		//Save state
		pathCreator.path.Save();

		//Get current score
		yield return pathCreator.path.CurvatureScoreAsync(scoreArr);
		score = scoreArr[0];
		
		pts = InjectCurves(pts, trackCurves);
        yield return RecreatePathPoints(pts, "After inject curves: "+trackCurves);

		//Check new score
		if (pathCreator.path.CurvatureScore < score)
		{
			//WORSE!
			pathCreator.path.Load();
			pts = pathCreator.path.ControlPoints;
			yield return RecreatePathPoints(pts, "After recovering from bac curves");
		}

		pathCreator.path.Rotate(Random.Range(0, 360));
		CenterPoints(pts);

        yield return AdjustPathSize(pts);

        yield return RecreatePathPoints(pts, "After adjust size");

		//First time we test, so saving
		pathCreator.path.Save();

		//Get current score
		yield return pathCreator.path.CurvatureScoreAsync(scoreArr);
		score = scoreArr[0];
		// The state saved and the score taken just before let the randomized rotations be undone
		// when they lower the score.
		pathCreator.RandomizeRotations(40, maxAngle, minAngle);

		if(FrameTimer.HasToYield()) yield return null;
		yield return pathCreator.path.CurvatureScoreAsync(scoreArr);

		if(scoreArr[0] < score)
		{
			//WORSE!
			pathCreator.path.Load();
			pathCreator.ShiftToBestStartPosition();

			if(FrameTimer.HasToYield()) yield return null;
		}

		// The split is tried only when the score from before the rotations is under 20, and then
		// with about 60% chance.
		if(score < 20 && Random.value > 0.4f)
		{
			pathCreator.path.Save();

			//Lets split a segment
			var pt = Random.insideUnitCircle.normalized * Random.Range(10, 100);
			int closest = pathCreator.path.FindClosestSegmentTo(pt, 200);
			// Only a non-negative index is passed to SplitSegment.
			if(closest >= 0)
				pathCreator.path.SplitSegment(pt, closest);

			pts = pathCreator.path.ControlPoints;
			if(FrameTimer.HasToYield()) yield return null;
			// A path failing IsValidFast after the split is restored from the save taken just
			// before it.
			if(!pathCreator.path.IsValidFast)
			{
				pathCreator.path.Load();
				pts = pathCreator.path.ControlPoints;
				if(FrameTimer.HasToYield()) yield return null;
			}
		}

        outPts = new List<Vector2>();
        if (pts.Count > 100)
            yield return RemoveDuplicatePoints(pts, outPts);
        else
            RemoveDuplicatePointsSync(pts, outPts);
        pts = outPts;
        yield return RecreatePathPoints(pts, "After removing dupes");


        pathCreator.path.AutoRandomize(20, 30, 10);

        if(FrameTimer.HasToYield()) yield return null;

		// Saving after AutoRandomize means a failed sharpen reverts only the sharpening, not the
		// randomizing.
		pathCreator.path.Save();

		yield return pathCreator.path.AutoRandomizeSharpenAsync(15, 60);

		if(!pathCreator.path.IsValid)
		{
			pathCreator.path.Load();

			if(FrameTimer.HasToYield()) yield return null;
		}

        pathCreator.ShiftToBestStartPosition();
    }

	/// <summary>
	/// Coroutine twin of RemoveDuplicatePointsSync: it compares the QuickSqrMagnitude result with
	/// the squared minimum distance and may yield after any pair check. Lists under six points pass
	/// through untouched.
	/// </summary>
	IEnumerator RemoveDuplicatePoints(List<Vector2> points, List<Vector2> outPoints)
	{
        if(points.Count < 6)
		{
			//Cannot remove a bit, already too few.
			outPoints.AddRange(points);
			yield break;
		}

		var toRemove = new HashSet<Vector2>();
		var toKeep = new List<Vector2>();
		float sqrDistBetweenPoints = genParams.MinDistanceBetweenTrackPoints;
		sqrDistBetweenPoints *= sqrDistBetweenPoints;
		for (int i = 0; i < points.Count; i++)
		{
			for (int j = 0; j < points.Count; j++)
			{
				if (i != j)
				{
					if (Vectors.QuickSqrMagnitude(points[i], points[j]) < sqrDistBetweenPoints)
					{
						// For close A and B: at i=A, B is marked and A kept; at i=B, A is already
						// kept, so B is marked again and A survives.
						if (toKeep.Contains(points[j]))
						{
							toRemove.Add(points[i]);
						}
						else
						{
							toRemove.Add(points[j]);
							toKeep.Add(points[i]);
						}
					}

					if(FrameTimer.HasToYield()) yield return null;
				}
			}
		}

		// If fewer than four points would remain, the input is copied unchanged instead.
		if (toRemove.Count > 0 && points.Count - toRemove.Count < 4)
		{
			//Cannot remove a bit, already too few.
			outPoints.AddRange(points);
            yield break;
        }

        var newPt = new List<Vector2>();
		foreach (var pp in points)
		{
			if (!toRemove.Contains(pp))
			{
				newPt.Add(pp);
			}
		}

		outPoints.AddRange(newPt);
	}

	/// <summary>
	/// Same pairing and limits as RemoveDuplicatePoints, but with plain distances, no yielding, and
	/// a warning when the four-point limit blocks removal.
	/// </summary>
	void RemoveDuplicatePointsSync(List<Vector2> points, List<Vector2> outPoints)
	{
		if(points.Count < 6)
		{
			//Cannot remove a bit, already too few.
			outPoints.AddRange(points);
			return;
        }

        var toRemove = new HashSet<Vector2>();
		var toKeep = new List<Vector2>();
		for (int i = 0; i < points.Count; i++)
		{
			for (int j = 0; j < points.Count; j++)
			{
				if (i != j)
				{
					if (Vector2.Distance(points[i], points[j]) < genParams.MinDistanceBetweenTrackPoints)
					{
						if (toKeep.Contains(points[j]))
						{
							toRemove.Add(points[i]);
						}
						else
						{
							toRemove.Add(points[j]);
							toKeep.Add(points[i]);
						}
					}
				}
			}
		}

		if (toRemove.Count > 0 && points.Count - toRemove.Count < 4)
		{
			//Cannot remove a bit, already too few.
			outPoints.AddRange(points);
            Debug.LogWarningFormat("Will not remove {0} points as ther would be too few ({1}) left!", toRemove.Count, points.Count - toRemove.Count);
			return;
        }

        var newPt = new List<Vector2>();
		foreach (var pp in points)
		{
			if (!toRemove.Contains(pp))
			{
				newPt.Add(pp);
			}
		}

		outPoints.AddRange(newPt);
	}

	private List<Vector2> AddBumps(List<Vector2> points, int trackBumps)
	{
		var res = new List<Vector2>();
		// A new Bounds starts at the origin with zero size, so the box, and thus its center, also
		// covers the origin.
		Bounds b = new Bounds();
		int bumps = trackBumps;
		bool wasBump = false;

		//Create centerb
		foreach (Vector2 pt in points)
			b.Encapsulate(pt);
		var center = (Vector2)b.center;

		for (int i = 0; i < points.Count-2; i++)
		{
			res.Add(points[i]);
			// An insert happens with 50% chance when bumps is positive and the previous point got
			// none, so two bumps never sit back to back.
			if(!wasBump && bumps > 0 && Random.value > 0.5f)
			{
				// The bump averages two neighbours and the center, pulling inward; e.g. (0,0),
				// (6,0) and center (0,3) give (2,1).
				res.Add((points[i]+points[i+1]+center) / 3);
				wasBump = true;
			}
			else
				wasBump = false;
		}

		res.Add(points[points.Count-2]);
		res.Add(points[points.Count-1]);

		return res;
	}

	private List<Vector2> InjectCurves(List<Vector2> points, int numCurves)
	{
		if(numCurves == 0) return points;
		var res = new List<Vector2>();
		Vector2 nextPt = Vector2.zero;
		bool wasInter = false;
		List<float> angles = new List<float>();
		int dirCounter = 0;
		int toComeCurves = numCurves;
		res.Add(points[0]);
		// The loop reads up to points[i+2], so it stops two before the end; the last two points
		// are appended after it.
		for (int i = 1; i < points.Count-2; i++)
		{
			res.Add(points[i]);
			if(wasInter)
			{
				res.Add(nextPt);
				wasInter = false;
			}
			float angle = Vectors.AnglesBetween(points[i], points[i+1], points[i+2]);
			angles.Add(angle);
			if(angle < 90)
			{
				dirCounter++;
			}
			// A curve needs an AnglesBetween result over 150, a QuickSqrMagnitude over 160 between
			// points i and i+2, a 70% roll and curves left.
			if(angle > 150 && Vectors.QuickSqrMagnitude(points[i], points[i+2]) > 160 && Random.value > 0.3f && toComeCurves > 0)
			{
				//We have an angle bigger than 150 degrees, which is a major turn
				//lets inteject a "curve" in
				toComeCurves--;
				var mid1 = (points[i]+points[i+1])/2;
				var distToMidPt3 = Vector2.Distance(points[i], points[i+1]);
				// insideUnitCircle has length up to 1, so the offset from the first midpoint is at
				// most 0.7 to 1.5 times that segment's length; half the time its mirror is added
				// too.
				var inject1 = Random.insideUnitCircle * Random.Range(distToMidPt3*0.7f, distToMidPt3*1.5f);
				res.Add(mid1 + inject1);

				if(Random.value > 0.5f)
				{
					res.Add(mid1 - inject1);
				}

                var mid2 = (points[i+1]+points[i+2])/2;
                var distToMidPt4 = Vector2.Distance(points[i+1], points[i+2]);
                // The second midpoint's offset, up to 0.4 to 0.7 times its segment, waits in
                // nextPt and is placed after the next original point.
                nextPt = mid2 + Random.insideUnitCircle * Random.Range(distToMidPt4*0.4f, distToMidPt4*0.7f);
				wasInter = true;
			}
		}

		res.Add(points[points.Count-2]);
		if(wasInter)
			res.Add(nextPt);
		res.Add(points[points.Count-1]);
		return res;
	}

	private List<Vector2> ShrinkPoints(List<Vector2> ppoints)
	{
		var points = ppoints.ToArray();
		Bounds b = new Bounds();
		foreach (var pt in points) b.Encapsulate(pt);
		for (int i = 0; i < points.Length; i++)
		{
			for (int j = i+1; j < points.Length; j++)
			{
				// Each pair farther apart than MaxDistanceBetweenTrackPoints pulls both points 10%
				// to 20% toward the bounds center; e.g. (100,0) with center (0,0) and 0.15 becomes
				// (85,0).
				if (Vector2.Distance(points[i], points[j]) > genParams.MaxDistanceBetweenTrackPoints)
				{
					var dir1 = (points[i] - new Vector2(b.center.x, b.center.y)) *  Random.Range(0.1f, 0.2f);
					var dir2 = (points[j] - new Vector2(b.center.x, b.center.y)) *  Random.Range(0.1f, 0.2f);
					points[i] -= dir1;
					points[j] -= dir2;
				}
			}
		}

		for (int i = 0; i < points.Length; i++)
		{
			if(Vector2.Distance(points[i], Vector2.zero) > 2000)
			{
				Debug.LogWarning("Reducing point that is further than 2000 from center of the map!");
				points[i] *= 0.5f;
			}
		}

		return new List<Vector2>(points);
	}

	/// <summary>
	/// Points closer than PushApartMinDist are pushed out from a local center by a factor of 1.5-2.5.
	/// The method recurses once per iteration, so the recursion depth equals iterations.
	/// </summary>
	private void PushApartSync(List<Vector2> points, int iterations = 1)
	{
		if (iterations <= 0)
			return;

		Bounds b = new Bounds();
		foreach (var pt in points)
			b.Encapsulate(pt);

		var minDist = genParams.PushApartMinDist;
		for (int i = 0; i < points.Count; i++)
		{
			for (int j = i + 1; j < points.Count; j++)
			{
				var p1 = points[i];
				var p2 = points[j];
				if (Vector2.Distance(p1, p2) < minDist)
				{
					// The push origin mixes both points and the bounds center; e.g. p1 (0,0), p2
					// (2,0) and center (4,0) give (2,0), so factor 2 sends p1 to (-2,0) while p2
					// stays.
					var center = (p1 + p2 + (Vector2)b.center) / 3;
					var p1Push = center + Random.Range(1.5f, 2.5f) * (p1 - center);
					var p2Push = center + Random.Range(1.5f, 2.5f) * (p2 - center);
					p1 = p1Push;
					p2 = p2Push;
					points[i] = p1;
					points[j] = p2;
				}
			}
		}

		if (iterations > 1)
			PushApartSync(points, iterations - 1);
	}
}
