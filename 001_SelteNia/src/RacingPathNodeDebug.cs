/*
 * Marks a racing path node with a small red sphere and a label showing its biggest upcoming angle,
 * rounded to a whole number. The marker destroys itself when a play-mode message reports false.
 */
using UnityEngine;
using TMPro;

public class RacingPathNodeDebug : MonoBehaviour
{
	public void Initialize(RacingPath.Node node, Vector2 point, int i)
	{
		var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		go.transform.SetParent(transform);
		gameObject.layer = go.layer = LayerMask.NameToLayer("TransparentFX");
		transform.position = point;
		transform.localScale = Vector3.one * 0.5f;
		// The collider is removed so the marker takes no part in physics.
		Destroy (go.GetComponent<Collider>());
		go.GetComponent<Renderer>().material.color = Color.red;

		var text = gameObject.AddComponent<TextMeshPro>();
		text.sortingOrder = 10;
		text.SetText("{0:0}", node.BiggestUpcomingAngle);
	}

	void OnPlayMode(bool isPlayMode)
	{
		if (!isPlayMode) DestroyImmediate(gameObject);
	}

	void OnEnable()
	{
		Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
	}

	void OnDisable()
	{
		Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
	}
}
