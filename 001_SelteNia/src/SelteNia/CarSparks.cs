/*
 * Plays sparks at the contact point while the car scrapes a wall fast enough.
 */
using UnityEngine;

namespace SelteNia
{
	public class CarSparks : MonoBehaviour
	{
		public ParticleSystem Sparks;
		private const string WallTag = "Wall";

		private void Start()
		{
			// Above 15 opponents, the component removes itself and no sparks play.
			if (GameRuntime.GetInt(Const.OPPONENTS) > 15)
			{
				Destroy(this);
			}
		}

		private void OnCollisionStay(Collision other)
		{
			// sqrMagnitude above 4 means a relative speed above 2. Play is called only when the
			// sparks are not already playing, so contact in every physics step does not restart
			// them.
			if (other.relativeVelocity.sqrMagnitude > 4f && other.gameObject.CompareTag(WallTag))
			{
				Sparks.transform.position = other.GetContact(0).point;
				Sparks.transform.rotation = Quaternion.LookRotation(other.relativeVelocity, Vector3.back);
				if (!Sparks.isPlaying)
				{
					Sparks.Play();
				}
			}
		}
	}
}
