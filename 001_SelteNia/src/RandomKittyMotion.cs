/*
 * Slides a sprite up from a hidden bottom position and makes it wander, pulse and sway while it is
 * showing. Slide tweens write only the Y of expectedPosition. Update adds a drifting offset on top
 * each frame, and random scale and rotation targets are eased toward. All motion uses unscaled
 * time multiplied by ConfigurationState.TimeScale. Slide durations are divided by the same factor,
 * so they speed up or slow down together. Motion stops once SlideOut completes.
 */
using UnityEngine;
public class RandomKittyMotion : MonoBehaviour {
	public float MotionSpeed = 0.1f;
	public float ScaleSpeed = 0.1f;
	public float RotateSpeed = 0.2f;
	/// <summary>
	/// targetYPosition is the resting height when shown, and targetYPositionBottom is the hidden
	/// height.
	/// </summary>
	[SerializeField] float targetYPosition = -25f;
	[SerializeField] float targetYPositionBottom = -300f;
	[SerializeField] float randomXOffset = 600f;
	/// <summary>
	/// The drift offset is drawn from a circle of this radius.
	/// </summary>
	float offsetScale = 12f;

	float scaleFrom = 1f;
	float scaleTo = 1.3f;
	float wantedScale = 1f;
	float currentScale = 1f;

	float rotateFrom = -10f;
	float rotateTo = 10f;
	float wantedRotation = 0f;
	float currentRotation = 0f;

	Vector2 extraOffset;
	Vector2 extraOffsetTarget;
	/// <summary>
	/// The base position set by the slides. The drift offset is added to it and is never stored
	/// back into it.
	/// </summary>
	Vector2 expectedPosition;
	float currentXPosition;

	RectTransform rekt;
	bool isShowing = false;
	public bool IsShowing {
		get {
			return isShowing;
		}
	}

	void Awake() {
		rekt = GetComponent<RectTransform>();
		// currentXPosition is still 0 here, so the object starts hidden at x 0 until SlideIn picks
		// a random x.
		rekt.anchoredPosition = new Vector2(currentXPosition, targetYPositionBottom);
		expectedPosition = rekt.anchoredPosition;
	}

	private void Update() {
		if (!isShowing) {
			return;
		}
		MovePosition();
		MoveScale();
		MoveRotation();
	}

	private void MovePosition() {
		extraOffset = Vector2.Lerp(extraOffset, extraOffsetTarget, UnityEngine.Time.unscaledDeltaTime * MotionSpeed * ConfigurationState.TimeScale);
		// Once the offset is within 0.1 of its target, a new random target is picked, so the drift
		// never settles.
		if (Vector2.Distance(extraOffset, extraOffsetTarget) < 0.1f) {
			extraOffsetTarget = UnityEngine.Random.insideUnitCircle * offsetScale;
		}
		var newPos = expectedPosition + extraOffset;
		// The Y is capped at targetYPosition, so the drift can never lift the object above its
		// resting height.
		rekt.anchoredPosition = new Vector2(newPos.x, Mathf.Min(newPos.y, targetYPosition));
	}

	private void MoveScale() {
		// A new scale target from 1 to 1.3 is picked once the current scale is within 0.05 of the
		// old one.
		if (Mathf.Abs(currentScale - wantedScale) < 0.05f) {
			wantedScale = UnityEngine.Random.Range(scaleFrom, scaleTo);
		}
		currentScale = Mathf.Lerp(currentScale, wantedScale, UnityEngine.Time.unscaledDeltaTime * ScaleSpeed * ConfigurationState.TimeScale);
		transform.localScale = Vector3.one * currentScale;
	}

	private void MoveRotation() {
		// The same scheme as the scale, with angles from -10 to 10 degrees.
		if (Mathf.Abs(currentRotation - wantedRotation) < 0.05f) {
			wantedRotation = UnityEngine.Random.Range(rotateFrom, rotateTo);
		}
		currentRotation = Mathf.Lerp(currentRotation, wantedRotation, UnityEngine.Time.unscaledDeltaTime * RotateSpeed * ConfigurationState.TimeScale);
		transform.localRotation = Quaternion.Euler(0f, 0f, currentRotation);
	}

	public LTDescr SlideIn(float durationMultiplier = 1.0f) {
		// Example: at TimeScale 2 with a multiplier of 1, the slide lasts 5 to 10 seconds instead
		// of 10 to 20.
		durationMultiplier /= ConfigurationState.TimeScale;
		isShowing = true;
		// A new x from -600 to 600 is chosen on each SlideIn. The y tween starts from wherever the
		// object is now.
		currentXPosition = UnityEngine.Random.Range(-randomXOffset, randomXOffset);
		expectedPosition = new Vector2(currentXPosition, expectedPosition.y);
		return LeanTween.value(gameObject, rekt.anchoredPosition.y, targetYPosition, UnityEngine.Random.Range(10f, 20f) * durationMultiplier)
			.setOnUpdate(UpdatePosition)
			.setIgnoreTimeScale(true)
			.setEaseInOutCubic();
	}

	public LTDescr SlideOut(float time, System.Action onComplete = null) {
		time /= ConfigurationState.TimeScale;
		return LeanTween.value(gameObject, targetYPosition, targetYPositionBottom, time)
			.setOnUpdate(UpdatePosition)
			.setEaseInOutCubic()
			.setIgnoreTimeScale(true)
			.setOnComplete(() => {
				if (onComplete != null) {
					onComplete();
				}
				isShowing = false;
			});
	}

	private void UpdatePosition(float y) {
		expectedPosition = new Vector2(expectedPosition.x, y);
	}
}
