using UnityEngine;
namespace SelteNia
{
	/// <summary>
	/// Tracks the racing path node nearest the car and turns the car's lateral offset from it into
	/// a steering correction.
	/// </summary>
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
				// Waits until Initialize has supplied a path before doing any work.
				hasRacingPath = (racingPath != null);
				return;
			}
			timeTillNextRecalculation -= Time.fixedDeltaTime;
			if (timeTillNextRecalculation < 0f)
			{
				// A random interval keeps cars from recalculating on the same frame. Higher skill
				// shortens it, down to half at skill 1.
				timeTillNextRecalculation = Random.Range(0.05f, 0.15f) * distRecalculationMultiplier;
				FindClosestPointToMiddle();
			}
		}

		internal void Initialize(RacingPath path, float skill)
		{
			racingPath = path;
			trackWidth = Track.Current.Data.RoadWidth;
			distRecalculationMultiplier = Mathf.Lerp(1f, 0.5f, skill);
		}

		private void FindClosestPointToMiddle()
		{
			Vector2 carPos = transform.position;
			int nodesCount = racingPath.NodesArray.Length;
			int num = (pointIndex > -1) ? pointIndex : 0;
			RacingPath.Node node = racingPath.NodesArray[num];
			// Within one unit of the current node, the search is skipped.
			float num2 = Vectors.QuickSqrMagnitude(node.MidPoint, carPos);
			if (num2 < 1f)
			{
				return;
			}
			bool flag = false;
			int num3 = 0;
			// Scans circularly from the last index and stops once the distance has failed to
			// improve five times after a better node was found. The first pass (index -1) accepts
			// every node, so on that pass the last node scanned wins.
			for (int i = 0; i < nodesCount; i++)
			{
				int num4 = (i + num) % nodesCount;
				RacingPath.Node node2 = racingPath.NodesArray[num4];
				float num5 = Vectors.QuickSqrMagnitude(node2.MidPoint, carPos);
				if (num5 < num2 || pointIndex == -1)
				{
					flag = true;
					num2 = num5;
					pointIndex = num4;
					node = node2;
					num3 = 0;
				}
				else
				{
					if (!flag)
					{
						continue;
					}
					if (num3++ > 3)
					{
						break;
					}
				}
			}
			RacingPath.Node node3 = racingPath.NodesArray[(pointIndex + 1) % nodesCount];
			lastPoint = FindMidpoint(carPos, node.MidPoint, node3.MidPoint);
		}

		internal float GetDistance()
		{
			Vector3 vector = transform.InverseTransformPoint(lastPoint);
			float num = vector.x;
			// A point almost straight ahead or behind, with lateral ratio under 0.1, counts as
			// centred.
			if (Mathf.Abs(num / vector.magnitude) < 0.1f)
			{
				lastDistance = 0f;
				return lastDistance;
			}
			float num2 = Mathf.Sign(num) * Vector2.Distance(lastPoint, transform.position);
			if (Mathf.Sign(num) > 0f)
			{
				// Takes whichever of the lateral offset and the signed straight-line distance has
				// the smaller magnitude.
				lastDistance = Mathf.Min(num, num2);
			}
			else
			{
				lastDistance = Mathf.Max(num, num2);
			}
			return lastDistance;
		}

		internal float GetSteeringAdjustment(float range)
		{
			// Offset as a fraction of road width, scaled and then clamped to plus or minus range.
			lastSteering = Mathf.Clamp(GetDistance() / trackWidth * adjustmentStrength, -range, range);
			return lastSteering;
		}

		private Vector2 FindMidpoint(Vector2 carPos, Vector2 p1, Vector2 p2)
		{
			float num = Vector2.Distance(carPos, p1);
			float num2 = Vector2.Distance(carPos, p2);
			Vector2 vector = (p1 + p2) / 2f;
			float num3 = Vector2.Distance(carPos, vector);
			if (num < num2 && num < num3)
			{
				return p1;
			}
			if (num2 < num && num2 < num3)
			{
				return p2;
			}
			return vector;
		}
	}
}
