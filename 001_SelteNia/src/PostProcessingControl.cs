/*
 * Keeps the vignette and FXAA effects on this object enabled only while the PostProcessing setting
 * equals 1. The setting is applied in Awake and again whenever a toggle message arrives. Both
 * components must be present on the same object, since they are used without checks.
 */
using UnityEngine;

public class PostProcessingControl : MonoBehaviour
{
	private VignetteEffect vignette;
	private FXAAEffect fxaa;

#region Unity events
	private void Awake()
	{
		vignette = GetComponent<VignetteEffect>();
		fxaa = GetComponent<FXAAEffect>();

		TogglePostProcessing();
	}

	private void TogglePostProcessing()
	{
		bool post_proc_enabled = ConfigurationState.PostProcessing == 1;

		vignette.enabled = post_proc_enabled;
		fxaa.enabled = post_proc_enabled;
	}

	/// <summary>
	/// The message value is ignored, and the setting is reread from ConfigurationState.
	/// </summary>
	private void OnSettingChanged(int newValue)
	{
		TogglePostProcessing();
	}
#endregion

#region States
	private void OnEnable()
	{
		Msg.Subscribe("msg.on_toggle_post_processing", OnSettingChanged);
	}

	private void OnDisable()
	{
		Msg.Unsubscribe("msg.on_toggle_post_processing", OnSettingChanged);
	}
#endregion
}
