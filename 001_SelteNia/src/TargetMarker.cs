/*
 * Pulses a target's circle and arrows in opposite phase. It keeps larger minimap copies scaled
 * against the parent's scale and upright against the parent's z rotation.
 */
using UnityEngine;

public class TargetMarker : MonoBehaviour
{
	public Transform Arrows;
	public Transform Circle;
	public Transform ArrowsM;
	public Transform CircleM;
	public int MinimapScaleMultiplier = 20;
	public float Amplitude = .05f;
	public float Speed = 5;

	private float parentScale;

	public void ShowInMinimap(bool show)
	{
		ArrowsM.gameObject.SetActive(show);
		CircleM.gameObject.SetActive(show);
	}

	public void SetLayer(int layer)
	{
		Arrows.gameObject.layer = layer;
		Circle.gameObject.layer = layer;
		gameObject.layer = layer;
	}

	void Update()
	{
		// parentScale is read once, on the first Update, and must be nonzero for the divisions
		// below.
		if (parentScale == 0)
		{
			parentScale = transform.parent.localScale.x;
		}

		// With Amplitude 0.05 at the sine peak, comp is 0.95 and comp2 is 1.05, so the minimap
		// circle scale is 20 + 20 × 0.95 = 39 before dividing by parentScale.
		float sin = Amplitude * Mathf.Sin(Time.time * Speed);
		float comp = 1 - sin;
		float comp2 = 1 + sin;
		float scale = MinimapScaleMultiplier + MinimapScaleMultiplier * comp;
		float scale2 = MinimapScaleMultiplier + MinimapScaleMultiplier * comp2;

		Circle.localScale = new Vector3(comp, comp, 1);
		Arrows.localScale = new Vector3(comp2, comp2, 1);
		CircleM.localScale = new Vector3(scale, scale, 1) / parentScale;
		ArrowsM.localScale = new Vector3(scale2, scale2, 1) / parentScale;

		Vector3 barImgRot = transform.parent.eulerAngles;
		// Cancels the parent's z rotation so the marker stays upright.
		transform.localRotation = Quaternion.Euler(0, 0, -barImgRot.z);
	}
}
