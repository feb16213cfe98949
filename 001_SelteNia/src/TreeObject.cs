/*
 * Places a tree with a random size and tint and keeps every registered tree in the static
 * AllTreeObjects list. RedrawTexture scales the sprite, shadow and both colliders by one factor,
 * taken from the collider sizes it first saw, so repeated redraws do not compound. Collisions
 * subtract the squared relative speed from health, and DealDamage subtracts the squared damage. At
 * zero health the tree is deactivated if it belongs to a forest, or otherwise removed through
 * ObjectsEditor with a save. The play-mode message toggles the box collider and the static flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TreeObject : MonoBehaviour, ITrackObject
{
	/// <summary>
	/// Register adds each tree at most once, guarded by isAdded, and OnDestroy removes it.
	/// </summary>
	public static List<TreeObject> AllTreeObjects = new List<TreeObject>();

	public SpriteRenderer SpriteRenderer;

	public SpriteRenderer ShadowRenderer;

	public float MinSize = 5f;

	public float MaxSize = 10f;

	public Color TintFrom = Color.white;

	public Color TintTo = Color.white;

	/// <summary>
	/// The value -1 means the sphere radius has not been captured yet.
	/// </summary>
	private float originalCircleRadius = -1f;

	/// <summary>
	/// Zero means the box size has not been captured; the depth is kept apart because
	/// originalBoxSize is only two-dimensional.
	/// </summary>
	private Vector2 originalBoxSize = Vector2.zero;
	private float originalBoxDepth;

	public bool IsWithLeaves = true;

	private float health = 400f;

	private bool isPartofForest;

	private bool isAdded;

	private bool isSubscribed;

	private void Start()
	{
		RedrawTexture();
		Register();
		health = UnityEngine.Random.Range(12f, 18f);
		// Health is a random value from 12 to 18, squared, giving 144 to 324; for example, 15
		// gives 225.
		health *= health;
	}

	public void Register()
	{
		if (!isAdded)
		{
			AllTreeObjects.Add(this);
			isAdded = true;
		}
	}

	public void RedrawTexture()
	{
		if (SpriteRenderer.sprite == null)
		{
			Debug.Log("Sprite renderer null on tree: " + base.name);
		}
		// Example: a target size of 8 and a sprite diagonal of 4 give a scale of 2.
		float scale = UnityEngine.Random.Range(MinSize, MaxSize) / SpriteRenderer.sprite.bounds.size.magnitude;
		SpriteRenderer.transform.localScale = Vector3.one * scale;
		if ((bool)ShadowRenderer)
		{
			ShadowRenderer.transform.localScale = Vector3.one * scale;
		}
		SpriteRenderer.color = Color.Lerp(TintFrom, TintTo, UnityEngine.Random.value);
		if (originalCircleRadius < 0f)
		{
			originalCircleRadius = GetComponent<SphereCollider>().radius;
		}
		if (originalBoxSize == Vector2.zero)
		{
			var boxSize = GetComponent<BoxCollider>().size;
			originalBoxSize = boxSize;
			originalBoxDepth = boxSize.z;
		}
		GetComponent<SphereCollider>().radius = originalCircleRadius * scale;
		// The box is rebuilt from the captured x, y and depth, times the same scale.
		GetComponent<BoxCollider>().size = new Vector3(originalBoxSize.x, originalBoxSize.y, originalBoxDepth) * scale;
	}

	private void OnCollisionEnter(Collision other)
	{
		Vector2 hitVelocity = other.relativeVelocity;
		// Hits with a relative speed under 1 do no damage. A speed of 10 removes 100, so a tree
		// with 225 health breaks on the third such hit.
		if (!(hitVelocity.sqrMagnitude < 1f))
		{
			health -= hitVelocity.sqrMagnitude;
			if (IsWithLeaves)
			{
				GraphicsResources.TreeHitEffectAt(base.transform.position);
			}
			if (!DestoryIfDamagedTooMuch())
			{
				// Shakes the sprite child 0.5 units toward the hit over 0.5 s.
				LeanTween.moveLocal(SpriteRenderer.gameObject, hitVelocity.normalized * 0.5f, 0.5f).setEase(LeanTweenType.easeShake);
			}
			else
			{
				GraphicsResources.TreeBreakEffectAt(base.transform.position);
			}
		}
	}

	public void DealDamage(float damage)
	{
		// Damage is squared, so 5 removes 25.
		health -= damage * damage;
		if (IsWithLeaves)
		{
			GraphicsResources.TreeHitEffectAt(base.transform.position);
		}
		if (!DestoryIfDamagedTooMuch())
		{
			LeanTween.moveLocal(SpriteRenderer.gameObject, UnityEngine.Random.insideUnitCircle * 0.5f, 0.5f).setEase(LeanTweenType.easeShake);
		}
		else
		{
			GraphicsResources.TreeBreakEffectAt(base.transform.position);
		}
	}

	/// <summary>
	/// Returns true only when the tree was deactivated or removed. In renderer mode it returns
	/// false, so the caller shakes the tree instead, and health stays at zero or below, so every
	/// later hit repeats the check.
	/// </summary>
	private bool DestoryIfDamagedTooMuch()
	{
		if (health > 0f)
		{
			return false;
		}
		if (isPartofForest)
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			if (GameRuntime.GetBool(Const.IS_RENDERER))
			{
				return false;
			}
			ObjectsEditor.Instance.Remove(base.gameObject, withSave: true);
		}
		return true;
	}

	public void MakePartOfForest(bool propTree)
	{
		isPartofForest = true;
		// Forest trees keep their box collider off; SetPendingAddition and OnPlayMode then leave
		// the colliders alone.
		GetComponent<BoxCollider>().enabled = false;
	}

	private void OnPlayMode(bool isPlayMode)
	{
		if (!isPartofForest)
		{
			BoxCollider component = GetComponent<BoxCollider>();
			if (component != null)
			{
				component.enabled = !isPlayMode;
			}
		}
		base.gameObject.isStatic = isPlayMode;
	}

	private void OnEnable()
	{
		if (!isSubscribed)
		{
			isSubscribed = true;
			Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
		}
	}

	private void OnDestroy()
	{
		if (isAdded)
		{
			AllTreeObjects.Remove(this);
		}
		Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
		// Stops pending shake tweens on this object before it goes away.
		LeanTween.cancel(base.gameObject);
		CancelInvoke();
		StopAllCoroutines();
	}

	public void SetPendingAddition(bool pending)
	{
		if (!isPartofForest)
		{
			GetComponent<SphereCollider>().enabled = !pending;
			GetComponent<BoxCollider>().enabled = !pending;
		}
	}

	public float GetRadius()
	{
		return 2f;
	}
}
