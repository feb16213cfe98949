/*
 * Tracks the racing-path point nearest the car and turns the car's sideways offset from it into a
 * bounded steering correction. Initialize must supply the path. FixedUpdate then searches again at
 * random 0.05–0.15 s intervals, shortened by skill, while GetDistance and GetSteeringAdjustment
 * read the cached point between searches.
 */
using UnityEngine;
namespace SelteNia
{
	public class DistanceToMiddleOfTheRoad : MonoBehaviour
	{
		internal Vector2 RoadPoint => lastPoint;
		internal int RoadPointIndex => pointIndex;

		[SerializeField]
		private float adjustmentStrength = 0.2f;

		private RacingPath racingPath;

		private int pointIndex = -1;

		private Vector2 lastPoint;

		private float lastDistance;

		private float lastSteering;

		private float trackWidth;

		private bool hasRacingPath;

		private float timeTillNextRecalculation;

		private float distRecalculationMultiplier = 1f;

		private void FixedUpdate()
		{
			if (!hasRacingPath)
			{
				hasRacingPath = (racingPath != null);
				return;
			}
			timeTillNextRecalculation -= Time.fixedDeltaTime;
			if (timeTillNextRecalculation < 0f)
			{
				timeTillNextRecalculation = Random.Range(0.05f, 0.15f) * distRecalculationMultiplier;
				FindClosestPointToMiddle();
			}
		}

		internal void Initialize(RacingPath path, float skill)
		{
			racingPath = path;
			trackWidth = Track.Current.Data.RoadWidth;
			// Skill 0 keeps the full interval and skill 1 halves it, so higher skill refreshes
			// more often.
			distRecalculationMultiplier = Mathf.Lerp(1f, 0.5f, skill);
		}

		private void FindClosestPointToMiddle()
		{
			Vector2 carPos = transform.position;
			int nodesCount = racingPath.NodesArray.Length;
			int startIndex = (pointIndex > -1) ? pointIndex : 0;
			RacingPath.Node closestNode = racingPath.NodesArray[startIndex];
			float closestSqrDistance = Vectors.QuickSqrMagnitude(closestNode.MidPoint, carPos);
			// If the car is already near the cached node, the previous point is kept.
			if (closestSqrDistance < 1f)
			{
				return;
			}
			bool foundCloser = false;
			int missesAfterCloser = 0;
			// Scans forward around the loop from the last index. The pointIndex == -1 test forces
			// node 0 to be taken on the first search. Nodes that are no closer are skipped until
			// an improvement is found; after that, the fifth consecutive miss ends the scan.
			for (int i = 0; i < nodesCount; i++)
			{
				int nodeIndex = (i + startIndex) % nodesCount;
				RacingPath.Node candidate = racingPath.NodesArray[nodeIndex];
				float sqrDistance = Vectors.QuickSqrMagnitude(candidate.MidPoint, carPos);
				if (sqrDistance < closestSqrDistance || pointIndex == -1)
				{
					foundCloser = true;
					closestSqrDistance = sqrDistance;
					pointIndex = nodeIndex;
					closestNode = candidate;
					missesAfterCloser = 0;
				}
				else
				{
					if (!foundCloser)
					{
						continue;
					}
					if (missesAfterCloser++ > 3)
					{
						break;
					}
				}
			}
			RacingPath.Node nextNode = racingPath.NodesArray[(pointIndex + 1) % nodesCount];
			// Picks whichever is nearest the car: this node, the next node, or their midpoint.
			lastPoint = FindMidpoint(carPos, closestNode.MidPoint, nextNode.MidPoint);
		}

		internal float GetDistance()
		{
			Vector3 localPoint = transform.InverseTransformPoint(lastPoint);
			float lateralOffset = localPoint.x;
			// A point almost straight ahead or behind, with the lateral part under a tenth of the
			// distance, counts as centred.
			if (Mathf.Abs(lateralOffset / localPoint.magnitude) < 0.1f)
			{
				lastDistance = 0f;
				return lastDistance;
			}
			// Keeps whichever is smaller in magnitude, the lateral offset or the straight-line
			// distance, signed by side. For example, an offset of 3 with a distance of 5 gives 3.
			float signedDistance = Mathf.Sign(lateralOffset) * Vector2.Distance(lastPoint, transform.position);
			if (Mathf.Sign(lateralOffset) > 0f)
			{
				lastDistance = Mathf.Min(lateralOffset, signedDistance);
			}
			else
			{
				lastDistance = Mathf.Max(lateralOffset, signedDistance);
			}
			return lastDistance;
		}

		internal float GetSteeringAdjustment(float range)
		{
			// The offset is taken as a fraction of road width, scaled by adjustmentStrength and
			// clamped to ±range. For example, 2 units off on a road 10 wide with strength 0.2
			// gives 0.04.
			lastSteering = Mathf.Clamp(GetDistance() / trackWidth * adjustmentStrength, -range, range);
			return lastSteering;
		}

		private Vector2 FindMidpoint(Vector2 carPos, Vector2 p1, Vector2 p2)
		{
			float distToP1 = Vector2.Distance(carPos, p1);
			float distToP2 = Vector2.Distance(carPos, p2);
			Vector2 midpoint = (p1 + p2) / 2f;
			float distToMidpoint = Vector2.Distance(carPos, midpoint);
			if (distToP1 < distToP2 && distToP1 < distToMidpoint)
			{
				return p1;
			}
			if (distToP2 < distToP1 && distToP2 < distToMidpoint)
			{
				return p2;
			}
			return midpoint;
		}
	}
}
