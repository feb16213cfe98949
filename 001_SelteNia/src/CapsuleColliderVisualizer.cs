/*
 * Shows a collider outline whose scale follows width and height messages, and fades it out after
 * each change. Every size change restores the colour saved in Start, and Update then fades the
 * alpha back to zero. Start must run before any size message, or the restored colour is the
 * default clear one. Reading Renderer.material gives this renderer its own material copy, so the
 * colour changes don't touch the shared material.
 */
using UnityEngine;

public class CapsuleColliderVisualizer : MonoBehaviour
{
	public Renderer Renderer;
	public string SortingLayer;
	public int SortingOrder;

	Color c;

	public void SetWidth(float w)
	{
		Vector3 scale = transform.localScale;
		transform.localScale = new Vector3(w, scale.y, scale.z);
		Renderer.material.color = c;
	}

	public void SetHeight(float h)
	{
		Vector3 scale = transform.localScale;
		// Height is halved into the y scale, so an h of 3 gives a y scale of 1.5.
		transform.localScale = new Vector3(scale.x, h / 2f, scale.z);
		Renderer.material.color = c;
	}

	void Start()
	{
		c = Renderer.material.color;
		Renderer.material.color = new Color(0, 0, 0, 0);
		Renderer.sortingLayerName = SortingLayer;
		Renderer.sortingOrder = SortingOrder;
	}

	void Update()
	{
		// A Lerp by deltaTime*0.5 each frame decays the alpha roughly exponentially, halving it in
		// about 1.4 seconds; the check stops the work once the outline is invisible.
		if (Renderer.material.color.a > 0)
			Renderer.material.color = Color.Lerp(Renderer.material.color, new Color(c.r, c.g, c.b, 0), Time.deltaTime * 0.5f);
	}

	void OnEnable()
	{
		Msg.SubscribeFloat("msg.on_ed_car_collider_height", SetHeight);
		Msg.SubscribeFloat("msg.on_ed_car_collider_width", SetWidth);

		Msg.SubscribeFloat("msg.on_ed_car_collider_height_init", SetHeight);
		Msg.SubscribeFloat("msg.on_ed_car_collider_width_init", SetWidth);
	}

	void OnDisable()
	{
		Msg.UnsubscribeFloat("msg.on_ed_car_collider_height", SetHeight);
		Msg.UnsubscribeFloat("msg.on_ed_car_collider_width", SetWidth);

		Msg.UnsubscribeFloat("msg.on_ed_car_collider_height_init", SetHeight);
		Msg.UnsubscribeFloat("msg.on_ed_car_collider_width_init", SetWidth);
	}
}
