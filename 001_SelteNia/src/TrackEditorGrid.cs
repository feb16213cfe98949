/*
 * Shows the editor grid sprite while it is toggled on and no test drive runs. Its alpha follows
 * camera zoom through a curve. Editor actions toggle the grid or switch it between white and
 * black.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrackEditorGrid : MonoBehaviour {

	private Camera cam;
	private bool toggled = true;

	public AnimationCurve alphaByOrthoCurve;
	
	private SpriteRenderer sr;
	private float color = 1f;
	private float lastAlpha = -1f;

	private void Start()
	{
		cam = Camera.main;
		sr = GetComponent<SpriteRenderer>();
	}

	private void Update()
	{
		var enabled = toggled && !isDriving;
		sr.enabled = toggled && !isDriving;
		if (!enabled)
			return;
		float alpha = alphaByOrthoCurve.Evaluate(cam.orthographicSize);
		// The color is only rewritten when the zoom-based alpha or the grey level changes.
		if (Mathf.Approximately(alpha, lastAlpha))
			return;
		sr.color = new Color(color, color, color, alpha);
		lastAlpha = alpha;
	}

	private bool isDriving;

	/// <summary>
	/// Tracks the shared test-drive message, so the grid hides during any drive.
	/// </summary>
	private void OnTestDrive(bool enabled, bool ai)
	{
		isDriving = enabled;
	}
	
	void OnEditorAction(MsgObject mso) {
		if (mso.ObjectType != "EditorAction")
			return;

		var eo = (EditorAction)mso;
		var a = eo.ActionName;

		if (a == "GridToggleAction") {
			toggled = !toggled;
		}

		if (a == "GridSetLightAction") {
			color = 1f;
			// Resetting lastAlpha forces Update to repaint next frame even without a zoom change.
			lastAlpha = -1f;
		} else if (a == "GridSetDarkAction") {
			color = 0f;
			lastAlpha = -1f;
		}
	}

	private void OnEnable() {
		Msg.Subscribe("msg.on_ed_action", OnEditorAction);
		Msg.SubscribeBool("msg.on_ed_test_drive", OnTestDrive);
	}
	
	private void OnDisable() {
		Msg.Unsubscribe("msg.on_ed_action", OnEditorAction);
		Msg.UnsubscribeBool("msg.on_ed_test_drive", OnTestDrive);
	}
}
