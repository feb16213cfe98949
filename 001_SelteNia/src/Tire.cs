/*
 * Pending addition disables the tire's SphereCollider; its radius is fixed at 0.5.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Tire : MonoBehaviour, ITrackObject
{
	public void SetPendingAddition(bool pending)
	{
		GetComponent<SphereCollider>().enabled = !pending;
	}

	public float GetRadius()
	{
		return 0.5f;
	}
}
