/*
 * Draws an arrow and a distance label that point from a car toward one target, updated each
 * LateUpdate. Initialize must run first to set the target, the owning car, its camera and a
 * visibility range based on the target count. The compass hides when the target is too near or too
 * far, or inside a hide window, and tells the target's Marker whether to show on the minimap.
 * CompareTo sorts active compasses first, then nearer ones.
 */
using System;
using SelteNia;
using TMPro;
using UnityEngine;

public class TargetCompass : MonoBehaviour, System.IComparable<TargetCompass>
{
	private const string TextFormat = "{0:0}m";

	public float BaseScale = .2f;

	public int MinDistToTarget = 30;

	public int MaxDistToTarget = 1000;

	public float CompassDistance = 10f;

	public SpriteRenderer Arrow;

	private HittableObject target;

	public TargetMarker Marker;

	public TextMeshPro DistText;

	private Car hitman;

	private Camera carCam;

	public float HiddenAt;

	public float HideDuration = 3;

	private float distanceToTarget;

	private Vector3 lastTargetPosition;

	public Car Owner
	{
		get { return hitman; }
	}

	public void SetLayer(int layer)
	{
		Arrow.gameObject.layer = layer;
		DistText.gameObject.layer = layer;
		gameObject.layer = layer;
	}

	public void Initialize(HittableObject target, Car hitman, int targetCount)
	{
		this.target = target;
		this.hitman = hitman;
		// One target allows up to 1000 units, two to four targets allow 300, and five or more
		// allow 100.
		if (targetCount < 2)
		{
			MaxDistToTarget = 1000;
		}
		else if (targetCount < 5)
		{
			MaxDistToTarget = 300;
		}
		else
		{
			MaxDistToTarget = 100;
		}

		carCam = hitman.CarCameraTarget.Camera.Cam;
		lastTargetPosition = target.transform.position;
	}

	void LateUpdate()
	{
		float time = UnityEngine.Time.unscaledTime;
		if (target.IsConsumed)
		{
			gameObject.SetActive(false);
		}

		bool targetExists = false;

		// This is Unity's null check: after the target is destroyed, the compass keeps pointing at
		// its last known position.
		if (target)
		{
			targetExists = true;
			lastTargetPosition = target.transform.position;
		}

		Vector3 targetPos = lastTargetPosition;
		Vector3 myPos = hitman.transform.position;
		// Vector2.Distance ignores the z axis.
		distanceToTarget = Vector2.Distance(myPos, targetPos);
		bool visible = distanceToTarget > MinDistToTarget && distanceToTarget < MaxDistToTarget;
		// HiddenAt is compared with unscaled time, so the hide window runs even while game time is
		// paused or slowed.
		if (time - HiddenAt < HideDuration)
		{
			visible = false;
		}

		Arrow.enabled = visible;
		DistText.enabled = visible;
		if (targetExists)
		{
			Marker.ShowInMinimap(visible);
		}

		if (!visible)
		{
			return;
		}

		// Both size and offset scale with orthographicSize, so the arrow looks the same on screen
		// as the camera zooms.
		Arrow.transform.localScale = new Vector2(BaseScale, BaseScale) * carCam.orthographicSize;
		transform.position = Vector3.MoveTowards(myPos, targetPos, CompassDistance * carCam.orthographicSize);
		transform.rotation = Quaternion.LookRotation(Vector3.forward, targetPos - myPos);

		DistText.transform.rotation = carCam.transform.rotation;
		// The label shows twice the measured distance, with no decimals.
		DistText.SetText(TextFormat, distanceToTarget * 2);
	}

	public int CompareTo(TargetCompass other)
	{
		// Null counts as equal.
		if (other == null)
		{
			return 0;
		}

		bool otherIsEnabled = other.gameObject.activeSelf;
		if (gameObject.activeSelf)
		{
			if (!otherIsEnabled)
			{
				return -1;
			}
		}
		else if (otherIsEnabled)
		{
			return 1;
		}

		return distanceToTarget.CompareTo(other.distanceToTarget);
	}
}
