/*
 * Removes the wall at start in battle races unless SHOW_WALLS is set. Pending placement makes it
 * non-static with its collider off, and the gizmo outlines the collider's bounds.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Wall : MonoBehaviour, ITrackObject
{
	private void Start()
	{
		if (!GameRuntime.GetBool(Const.SHOW_WALLS) && RaceMode.IsBattle)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void SetPendingAddition(bool pending)
	{
		base.gameObject.isStatic = !pending;
		base.GetComponent<Collider>().enabled = !pending;
	}

	private void OnDrawGizmos()
	{
		Bounds bounds = GetComponent<Collider>().bounds;
		Gizmos.DrawWireCube(bounds.center, bounds.extents * 2f);
	}

	public float GetRadius()
	{
		return 4f;
	}
}
