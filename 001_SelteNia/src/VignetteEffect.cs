/*
 * Applies a vignette post-processing effect. Awake builds a hidden material from the assigned
 * shader and sets it up with the camera aspect and the falloff; OnRenderImage then blits every
 * frame through the material's first pass. It also runs in edit mode, and aspect and falloff are
 * set only once, at Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VignetteEffect : MonoBehaviour
{
	[SerializeField]
	private float vignetteFalloff = 0.5f;
	
	[System.NonSerialized]
	private Material vignette;
	[SerializeField]
	private Shader vignetteShader;

#region Unity events
	private void Awake()
	{
		InitMaterial();
	}

	private void InitMaterial()
	{
		vignette = new Material(vignetteShader);
		// HideAndDontSave keeps the runtime material out of the hierarchy and out of saved scenes.
		vignette.hideFlags = HideFlags.HideAndDontSave;
		vignette.SetVector("_Aspect", new Vector2(GetComponent<Camera>().aspect, 1));
		vignette.SetFloat("_Falloff", vignetteFalloff);
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dst)
	{
		Graphics.Blit(src, dst, vignette, 0);
	}
#endregion
}
