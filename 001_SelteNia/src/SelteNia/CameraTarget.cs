/*
 * Moves a camera look-ahead point along its parent's local y axis by an amount taken from a speed
 * curve, so that faster movement shifts the view further. Speed comes from CarPhysics for cars and
 * from the Rigidbody for pedestrians.
 */
using UnityEngine;
using Rewired;

namespace SelteNia
{
	public class CameraTarget : MonoBehaviour
	{
		public bool IsForACar = true;
		internal CarPhysics CarPhysics;
		internal Rigidbody Rigidbody;
		public AnimationCurve[] VelocityDistanceCurves;
		public int CameraType = 1;
		private bool hasCamera;
		private float carScale = 1f;
		public CameraFollow Camera;

		public Player GetPlayerInput
		{
			get
			{
				if (IsForACar)
				{
					return CarPhysics.CarInput.Player;
				}
				else
				{
					return Rigidbody.GetComponent<PedestrianInput>().Player;
				}
			}
		}

		private void Start()
	    {
			if (CarPhysics != null)
	        {
				carScale = CarPhysics.transform.localScale.z;
	        }
	    }

		private void Update()
		{
			if (!hasCamera)
			{
				// The first frame that finds both Camera and its Cam only sets the flag, so
				// positioning starts on the next frame.
				hasCamera = Camera != null && Camera.Cam != null;
				return;
			}
			float mag;
			if (IsForACar)
	        {
				mag = CarPhysics.VelocityMagnitude;
			}
			else
	        {
				mag = Rigidbody.velocity.magnitude;
			}
			// The target offset is the curve value divided by the car's z scale, capped at three
			// quarters of the orthographic size. For example, a curve value of 8 with scale 2 and
			// size 10 gives min(7.5, 4) = 4. Lerping by deltaTime eases toward the target, and
			// assigning a Vector2 zeroes local z.
			transform.localPosition = Vector2.Lerp(transform.localPosition, new Vector2(0, Mathf.Min(Camera.Cam.orthographicSize * 0.75f, (VelocityDistanceCurves[CameraType].Evaluate(mag))/ carScale)), Time.deltaTime);
		}
	}
}
