/*
 * Holds one predicted future state of a car and turns it into suggested steering, throttle and
 * brake for the AI. Move stores the pose and runs an on-track sphere test. CalculateSteering then
 * fills in the heading angle and the steering-times-speed figure that CalculateAcceleration and
 * CalculateBrake read, so CalculateSteering must run before them in each step.
 */
using UnityEngine;
namespace SelteNia
{
	public class CarSuggestionNode
	{
		/// <summary>
		/// Look-ahead distance along the track: the current speed multiplied by how far ahead in
		/// time this node sits.
		/// </summary>
		private float distance => velocityMag * timeInFuture;
		private Vector2 position;
		private Vector2 velocity;
		private float velocityMag;
		private Vector3 angularVelocity;
		private Quaternion rotation;
		internal CarSuggestionNode Previous;
		internal CarSuggestionNode Next;
		internal const int Iterations = 5;

		private float suggestedSteering;

		private float suggestedAcceleration;

		private float suggestedBrake;

		private float angleBetweenCarAndTrack;

		private Vector2[] path;

		private int index;

		private Vector2 closestTrackPoint;

		private Vector2 relativePointBeforeRotation;
		private Vector2 relativePointAfterRotation;

		private float timeInFuture;

		internal float SuggestedSteering => suggestedSteering;

		internal float SuggestedAcceleration => suggestedAcceleration;

		internal float SuggestedBrake => suggestedBrake;

		internal bool IsOnTrack => isOnTrack;

		internal Vector2[] Path { set => path = value; }

		internal float Time => timeInFuture;

		private LayerMask trackLayerMask;

		private float gripPrev;
		private float gripNow;

		private bool isOnTrack;

		private float velocitySteeringAmount;

		private float predictedRemainingGrip;

		internal void RecordRemainingGrip(float rGrip, float dt)
		{
			gripPrev = gripNow;
			gripNow = rGrip;
			// Linear extrapolation of grip out to timeInFuture. For example, previous 0.5, now
			// 0.4, dt 0.02 and timeInFuture 0.1 give 0.4 + (-0.1) * 5 = -0.1.
			predictedRemainingGrip = gripNow + (gripNow - gripPrev) * timeInFuture / dt;
		}

		internal void CalculateSteering(TrackColliderPiece currentTC)
		{
			if (currentTC == null)
			{
				return;
			}
			TrackColliderPiece start = currentTC;
			TrackColliderPiece CurrentTrackPiece = currentTC;
			float minDist = Vector2.Distance(position, start.Position);
			float traveled = 0f;
			// Walks forward piece by piece until the summed gaps exceed the look-ahead distance
			// plus 4, keeping the last piece reached as the aim point. It stops early if the chain
			// ends.
			while (currentTC != null && traveled <= distance + 4f)
			{
				traveled += currentTC.DistanceToNext;
				currentTC = currentTC.Next;
				if (currentTC != null)
				{
					if (Vector2.Distance(position, currentTC.Position) < minDist)
					{
						start = currentTC;
					}
					CurrentTrackPiece = currentTC;
				}
			}
			Vector2 trackPoint = CurrentTrackPiece.Position;
			closestTrackPoint = trackPoint;
			relativePointBeforeRotation = trackPoint - this.position;
			relativePointAfterRotation = Quaternion.Inverse(rotation) * relativePointBeforeRotation;
			angleBetweenCarAndTrack = Quaternions.SignedAngle(rotation, CurrentTrackPiece.Rotation, Vector3.up);
			// Maps a heading error of -90..90 degrees onto -1..1; errors beyond that range clamp
			// to ±1.
			float headingSteering = (Mathf.InverseLerp(-90f, 90f, angleBetweenCarAndTrack) - 0.5f) * 2f;
			// This is read before suggestedSteering is overwritten, so it holds the previous
			// call's steering times the current speed. CalculateBrake uses it.
			velocitySteeringAmount = Mathf.Abs(suggestedSteering) * velocityMag;
			float aimSteering = headingSteering;
			if (relativePointAfterRotation.sqrMagnitude > 1f)
			{
				// Sine of the bearing to the aim point in car space. Within one unit of the aim
				// point, only the heading error is used.
				aimSteering = relativePointAfterRotation.x / relativePointAfterRotation.magnitude;
			}
			if (isOnTrack)
			{
				if (Mathf.Abs(angleBetweenCarAndTrack) > 45f)
				{
					suggestedSteering = (aimSteering + headingSteering) / 2f;
				}
				else suggestedSteering = aimSteering;
			}
			else suggestedSteering = aimSteering;
		}

		internal void CalculateAcceleration(float currentAcceleration)
		{
			float acceleration = currentAcceleration;
			if (!isOnTrack)
			{
				acceleration *= 0.5f;
			}
			if (predictedRemainingGrip < 0.1f)
			{
				acceleration *= 0.5f;
			}
			else if (predictedRemainingGrip > 0.3f && isOnTrack)
			{
				acceleration *= 1.5f;
			}
			if (isOnTrack)
			{
				suggestedAcceleration = Mathf.Clamp(acceleration, 0.25f, 1f);
			}
			else
			{
				suggestedAcceleration = acceleration;
			}
			suggestedAcceleration -= Mathf.InverseLerp(70f, 135f, Mathf.Abs(angleBetweenCarAndTrack));
			suggestedAcceleration = Mathf.Clamp01(suggestedAcceleration);
			float lowSpeedBoost = Mathf.InverseLerp(15f, 3f, velocityMag) * 0.75f;
			// The boost is 0.75 at speed 3 or below and fades to 0 at 15, so the result can exceed
			// 1. For example, on track with grip 0.5, an input of 0.8 at speed 5 becomes 1.2,
			// clamps to 1, then gains 0.625 to reach 1.625.
			suggestedAcceleration += lowSpeedBoost;
		}


		internal void CalculateBrake(float currentBrake)
		{
			float targetBrake = 0f;
			float steeringBrakeStart = 15f;
			float steeringBrakeFull = 25f;
			if (!isOnTrack)
			{
				steeringBrakeStart *= 0.5f;
				steeringBrakeFull *= 0.5f;
			}
			if (predictedRemainingGrip < -0.5f)
			{
				// Only strongly negative predicted grip adds brake; a grip of -2 adds 0.2.
				float gripBrake = predictedRemainingGrip * -0.1f;
				targetBrake = gripBrake;
			}
			targetBrake += Mathf.InverseLerp(steeringBrakeStart, steeringBrakeFull, velocitySteeringAmount);
			targetBrake += Mathf.InverseLerp(45f, 100f, Mathf.Abs(angleBetweenCarAndTrack));
			// Brake moves toward the target by 0.1 per call, or by half the current brake if that
			// is larger. For example, starting at 0.2 with a target of 1, it moves to 0.3.
			suggestedBrake = Mathf.MoveTowards(currentBrake, Mathf.Clamp01(targetBrake), Mathf.Max(0.1f, currentBrake * 0.5f));
			float lowSpeedRelief = Mathf.InverseLerp(15f, 3f, velocityMag) * 0.75f;
			suggestedBrake -= lowSpeedRelief;
			suggestedBrake = Mathf.Clamp01(suggestedBrake);
		}

		private void CheckIfOnTrack()
		{
			// The 2D position becomes z = 0 for the 3D sphere test, and trigger colliders also
			// count as track.
			isOnTrack = Physics.CheckSphere(position, 0.1f, trackLayerMask, QueryTriggerInteraction.Collide);
		}

		internal void Move(Vector2 pos, Quaternion rot, Vector2 v, Vector3 aV)
		{
			position = pos;
			rotation = rot;
			velocity = v;
			angularVelocity = aV;
			velocityMag = velocity.magnitude;
			CheckIfOnTrack();
		}
	}
}
